/*
 * Runs a step-by-step registration wizard. A list view selects a step, and each selection rebuilds
 * a two-row grid holding an optional header and one shared Frame, then sends that Frame to a new
 * page for the step. Guest users get a separate list without the user-registration step, so every
 * step's index is one lower than in the full list; the two enums mirror these two orders. Before
 * moving on, the selection handler checks the Frame's current page to read the chosen business
 * type and to stop the device page's USB timer. Child pages call NavigateToNextPage to advance the
 * selection, which fires the handler again; for non-guests each step reached this way is unlocked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
    public partial class NewRegisterPage : Page
    {
        /// <summary>
        /// These names are compared against the Frame content's type name after the "LumitesterSC."
        /// namespace prefix has been removed.
        /// </summary>
        private const string REGISTER_USER = "RegisterUserPage";
        private const string SET_BUSINESS_TYPE = "SetBusinessTypePage";
        private const string SET_MEASUREMENT_POINT = "SetMeasurementPointPage";
        private const string SET_MEASURER = "SetMeasurerPage";
        private const string SET_MEASUREMENT_FREQUENCY = "SetMeasurementFrequencyPage";
        private const string CONNECT_DEVICE = "ConnectDevicePage";

        /// <summary>
        /// Applied to the header's brief text block on the measurement-point step only.
        /// </summary>
        private const int HEADER_WIDTH = 150;

        /// <summary>
        /// Taken from mFrame once in the constructor; every step navigation goes through it.
        /// </summary>
        private NavigationService mNavigationService;

        /// <summary>
        /// Built in code rather than in XAML, and added to gridFrame again each time the layout is
        /// rebuilt.
        /// </summary>
        public Frame mFrame;

        /// <summary>
        /// Keeps the last ConnectDevicePage created so its USB timer can be stopped when the user
        /// changes step; selecting the connect step replaces it.
        /// </summary>
        private ConnectDevicePage mConnectDevicePage;

        /// <summary>
        /// Indices into listViewNewRegister; their order must match that list's items and the
        /// header title and brief arrays in Common.
        /// </summary>
        private enum mNewRegisterMenu
        {
            RegisterUser,
            SetBusinessType,
            SetMeasurementPoint,
            SetMeasurer,
            ConnectDevice
        }

        /// <summary>
        /// Set only on a non-guest page load and cleared once a RegisterUserPage has been created
        /// with it, so only the first such page receives true.
        /// </summary>
        private bool mIsFirstPageLoaded = false;
        private bool mIsGuestUser;

        public NewRegisterPage(bool isGuestUser)
        {
            InitializeComponent();
            mIsGuestUser = isGuestUser;

            mFrame = new Frame();
            mFrame.Name = "frameNewRegister";
            mFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            mFrame.VerticalAlignment = VerticalAlignment.Stretch;
            mFrame.HorizontalAlignment = HorizontalAlignment.Stretch;
            mNavigationService = mFrame.NavigationService;

            // Row 0 is a fixed 141-unit band for the header control and row 1 takes the rest for
            // the frame; the RegisterUser step ignores this split by spanning both rows.
            int height = 141;
            RowDefinition gridRow1 = new RowDefinition
            {
                Height = new GridLength(height)
            };

            RowDefinition gridRow2 = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            };

            this.gridFrame.RowDefinitions.Add(gridRow1);
            this.gridFrame.RowDefinitions.Add(gridRow2);
            // Only one menu is visible, so only that list gets a selection and only its
            // SelectionChanged handler runs.
            if (isGuestUser)
            {
                listViewNewRegister.Visibility = Visibility.Collapsed;
                listViewNewRegisterOffline.Visibility = Visibility.Visible;
            }
            else
            {
                listViewNewRegister.Visibility = Visibility.Visible;
                listViewNewRegisterOffline.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting SelectedIndex to 0 raises SelectionChanged, which builds the layout and opens
        /// the first step; the flag and the menu locking come first so that RegisterUserPage
        /// receives true and the later items start disabled.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (mIsGuestUser)
            {
                listViewNewRegisterOffline.SelectedIndex = 0;
            }
            else
            {
                mIsFirstPageLoaded = true;
                InitListViewMenu();
                listViewNewRegister.SelectedIndex = 0;
            }
        }

        private void listViewNewRegister_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // pageNumber indexes both header arrays in Common and is matched against
            // mNewRegisterMenu, so the list's item order has to agree with both.
            int pageNumber = ((ListView)sender).SelectedIndex;
            string title = Common.NewRegisterHeaderTitle[pageNumber];
            string brief = Common.NewRegisterHeaderBrief[pageNumber];

            // The layout is rebuilt before the Frame navigates, so mFrame.Content below is still
            // the page of the step being left.
            SetFrameAndHeaderPosition(pageNumber, title, brief);

            // Read business type from the current page
            int businessType = 0;
            // Content is null on the very first selection, before any navigation, so businessType
            // stays 0.
            if (mFrame.Content != null)
            {
                string app = "LumitesterSC.";
                string pageName;
                // Relies on ToString giving the full type name, e.g.
                // "LumitesterSC.SetBusinessTypePage" becomes "SetBusinessTypePage" after the
                // prefix is removed.
                pageName = mFrame.Content.ToString();
                pageName = pageName.Replace(app, "");

                // Runs on every selection change once a connect page has been created, whichever
                // step is being left.
                if (mConnectDevicePage != null)
                {
                    mConnectDevicePage.StopUsbConnetTimer();
                }
                switch (pageName)
                {
                    case SET_BUSINESS_TYPE:
                        {
                            // Only leaving the business-type step produces a value. For example,
                            // choosing Hospital and pressing Next reads Hospital's value here, and
                            // it is passed to SetMeasurementPointPage below; jumping to the point
                            // step from any other step passes 0.
                            businessType = ((SetBusinessTypePage)mFrame.Content).GetBusinessTypeRequest();

                            break;
                        }

                    case SET_MEASUREMENT_POINT:
                        {
                            break;
                        }

                    case SET_MEASURER:
                        {
                            break;
                        }

                    case CONNECT_DEVICE:
                        {
                            break;
                        }

                    default:
                        {
                            break;
                        }

                }
            }

            // Each selection creates a new page instance, so state held only inside a page is lost
            // when the user returns to that step.
            switch (pageNumber)
            {
                case (int)mNewRegisterMenu.RegisterUser:
                    {
                        RegisterUserPage registerUserPage = new RegisterUserPage(mIsFirstPageLoaded);
                        mNavigationService.Navigate(registerUserPage);
                        // Cleared after the first use, so any later RegisterUserPage is created
                        // with false.
                        if (mIsFirstPageLoaded)
                        {
                            mIsFirstPageLoaded = false;
                        }
                    }
                    break;

                case (int)mNewRegisterMenu.SetBusinessType:
                    {
                        SetBusinessTypePage setBusinessTypePage = new SetBusinessTypePage();
                        mNavigationService.Navigate(setBusinessTypePage);
                    }
                    break;

                case (int)mNewRegisterMenu.SetMeasurementPoint:
                    {
                        SetMeasurementPointPage setMeasurementPointPage = new SetMeasurementPointPage();
                        // Uses the value read above from the page being left, not any earlier
                        // choice.
                        setMeasurementPointPage.BusinessType = businessType;
                        setMeasurementPointPage.IsEditing = false;
                        mNavigationService.Navigate(setMeasurementPointPage);
                    }
                    break;

                case (int)mNewRegisterMenu.SetMeasurer:
                    {
                        SetMeasurerPage setMeasurerPage = new SetMeasurerPage();
                        setMeasurerPage.IsEditing = false;
                        mNavigationService.Navigate(setMeasurerPage);
                    }
                    break;

                case (int)mNewRegisterMenu.ConnectDevice:
                    {
                        mConnectDevicePage = new ConnectDevicePage();
                        mNavigationService.Navigate(mConnectDevicePage);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Guest-list indices: the same steps without RegisterUser, so SetBusinessType is 0 here
        /// but 1 in mNewRegisterMenu; the two enums must not be mixed up.
        /// </summary>
        private enum mNewRegisterOfflineMenu
        {
            SetBusinessType,
            SetMeasurementPoint,
            SetMeasurer,
            ConnectDevice
        }

        /// <summary>
        /// Works like the non-guest handler but uses the offline title arrays, always shows a
        /// header and has no user-registration step.
        /// </summary>
        private void listViewNewRegisterWithoutCloud_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int pageNumber = ((ListView)sender).SelectedIndex;
            string title = Common.NewRegisterOfflineHeaderTitle[pageNumber];
            string brief = Common.NewRegisterOfflineHeaderBrief[pageNumber];

            SetFrameAndHeaderPositionOffline(pageNumber, title, brief);

            // Read business type from the current page
            int businessType = 0;
            if (mFrame.Content != null)
            {
                string app = "LumitesterSC.";
                string pageName;
                pageName = mFrame.Content.ToString();
                pageName = pageName.Replace(app, "");

                if (mConnectDevicePage != null)
                {
                    mConnectDevicePage.StopUsbConnetTimer();
                }
                switch (pageName)
                {
                    case SET_BUSINESS_TYPE:
                        {
                            businessType = ((SetBusinessTypePage)mFrame.Content).GetBusinessTypeRequest();

                            break;
                        }

                    case SET_MEASUREMENT_POINT:
                        {
                            break;
                        }

                    case SET_MEASURER:
                        {
                            break;
                        }

                    case CONNECT_DEVICE:
                        {
                            break;
                        }

                    default:
                        {
                            break;
                        }

                }
            }
            switch (pageNumber)
            {
                case (int)mNewRegisterOfflineMenu.SetBusinessType:
                    {
                        SetBusinessTypePage setBusinessTypePage = new SetBusinessTypePage();
                        mNavigationService.Navigate(setBusinessTypePage);
                    }
                    break;

                case (int)mNewRegisterOfflineMenu.SetMeasurementPoint:
                    {
                        SetMeasurementPointPage setMeasurementPointPage = new SetMeasurementPointPage();
                        setMeasurementPointPage.BusinessType = businessType;
                        setMeasurementPointPage.IsEditing = false;
                        mNavigationService.Navigate(setMeasurementPointPage);
                    }
                    break;

                case (int)mNewRegisterOfflineMenu.SetMeasurer:
                    {
                        SetMeasurerPage setMeasurerPage = new SetMeasurerPage();
                        setMeasurerPage.IsEditing = false;
                        mNavigationService.Navigate(setMeasurerPage);
                    }
                    break;

                case (int)mNewRegisterOfflineMenu.ConnectDevice:
                    {
                        mConnectDevicePage = new ConnectDevicePage();
                        mNavigationService.Navigate(mConnectDevicePage);
                    }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Called by child pages. Incrementing SelectedIndex fires the active list's
        /// SelectionChanged, which reads the current page and navigates.
        /// </summary>
        public void NavigateToNextPage()
        {
            if (mIsGuestUser)
            {
                listViewNewRegisterOffline.SelectedIndex = listViewNewRegisterOffline.SelectedIndex + 1;
            }
            else
            {
                listViewNewRegister.SelectedIndex = listViewNewRegister.SelectedIndex + 1;
                // Enabled only after the selection has already moved. For example, going from
                // SetBusinessType (1) to index 2 unlocks itemMeasurementPoint, and earlier items
                // stay enabled so the user can jump back.
                SetListViewItemEnable(listViewNewRegister.SelectedIndex);
            }
        }

        /// <summary>
        /// Only ever enables items; InitListViewMenu is the only place that disables them.
        /// </summary>
        private void SetListViewItemEnable(int index)
        {
            switch (index)
            {
                case (int)mNewRegisterMenu.RegisterUser:
                    itemRegister.IsEnabled = true;
                    break;

                case (int)mNewRegisterMenu.SetBusinessType:
                    itemBusinessType.IsEnabled = true;
                    break;

                case (int)mNewRegisterMenu.SetMeasurementPoint:
                    itemMeasurementPoint.IsEnabled = true;
                    break;

                case (int)mNewRegisterMenu.SetMeasurer:
                    itemMeasurer.IsEnabled = true;
                    break;

                case (int)mNewRegisterMenu.ConnectDevice:
                    itemConnect.IsEnabled = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Locks every step except the first; called only on page load for non-guest users.
        /// </summary>
        private void InitListViewMenu()
        {
            bool isEnabled = false;
            itemRegister.IsEnabled = true;
            itemBusinessType.IsEnabled = isEnabled;
            itemMeasurementPoint.IsEnabled = isEnabled;
            itemMeasurer.IsEnabled = isEnabled;
            itemConnect.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Clearing the grid detaches mFrame, so it can be added again without already having a
        /// parent in the grid.
        /// </summary>
        private void SetFrameAndHeaderPosition(int pageNumber, string title = null, string brief = null)
        {
            if(gridFrame.Children.Count > 0)
            {
                gridFrame.Children.Clear();
            }
            // The registration step has no header; the frame fills both rows.
            if (pageNumber == (int)mNewRegisterMenu.RegisterUser)
            {
                mFrame.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                mFrame.SetValue(System.Windows.Controls.Grid.RowSpanProperty, 2);

                gridFrame.Children.Add(mFrame);
            }
            else
            {
                HeaderNewRegisterControl headerNewRegisterControl = new HeaderNewRegisterControl();
                headerNewRegisterControl.Title = title;
                headerNewRegisterControl.Brief = brief;
                headerNewRegisterControl.SetHeaderContents(pageNumber);
                if (pageNumber == (int)mNewRegisterMenu.SetMeasurementPoint)
                {
                    headerNewRegisterControl.textBlockBrief.Width = HEADER_WIDTH;
                }
                headerNewRegisterControl.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                // The row is reset here because the RegisterUser branch moves the frame to row 0.
                mFrame.SetValue(System.Windows.Controls.Grid.RowProperty, 1);

                gridFrame.Children.Add(headerNewRegisterControl);
                gridFrame.Children.Add(mFrame);
            }
        }

        /// <summary>
        /// Guest variant: always a header above the frame, with no full-height case.
        /// </summary>
        private void SetFrameAndHeaderPositionOffline(int pageNumber, string title = null, string brief = null)
        {
            if (gridFrame.Children.Count > 0)
            {
                gridFrame.Children.Clear();
            }

            HeaderNewRegisterControl headerNewRegisterControl = new HeaderNewRegisterControl();
            headerNewRegisterControl.Title = title;
            headerNewRegisterControl.Brief = brief;
            headerNewRegisterControl.SetHeaderOfflineContents(pageNumber);
            // Compares against the offline enum, where the measurement-point step is index 1.
            if (pageNumber == (int)mNewRegisterOfflineMenu.SetMeasurementPoint)
            {
                headerNewRegisterControl.textBlockBrief.Width = HEADER_WIDTH;
            }
            headerNewRegisterControl.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
            mFrame.SetValue(System.Windows.Controls.Grid.RowProperty, 1);

            gridFrame.Children.Add(headerNewRegisterControl);
            gridFrame.Children.Add(mFrame);

        }
    }
}
