/*
 * Hosts the steps of a measurement in a Frame and navigates by page number. The caller sets Point,
 * DisplayPage and IsReMeasure; Window_Loaded captures the frame's NavigationService and opens the
 * page for DisplayPage. OnNavigateToNextPage, which clears the back stack first, moves to later
 * steps. Each step creates a new page with the same MeasurementPoint and sets the title. As
 * delegate of its MeasurementDataController, the window closes at once from most pages, but from
 * the guidance or result page it first synchronizes results and closes from
 * OnDatabaseSynchronizeFinished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasurementWindow : Window, MeasurementDataController.MeasurementDataControllerDelegate
    {
        /// <summary>
        /// Steps of the measurement flow counted from 1; each value is the
        /// MeasurementWindowManager.DisplayPage that OnNavigateToNextPage opens for it.
        /// </summary>
        public enum PAGE_NUMBER
        {
            PAGE_NUMBER_2 = (int)MeasurementWindowManager.DisplayPage.MeasureGuidancePage,
            PAGE_NUMBER_3 = (int)MeasurementWindowManager.DisplayPage.MeasurePage
        }

        /// <summary>
        /// The page OnNavigateToNextPage opens once the device has started measuring.
        /// </summary>
        public enum MeasurementStep
        {
            MEASURING = (int)MeasurementWindowManager.DisplayPage.MeasureReplayPage
        }

        /// <summary>
        /// Pages given to OnNavigateToNextPage as plain int.
        /// </summary>
        public static class MEASUREMENT_MODE_ENUM
        {
            /// <summary>After the guidance: the page that checks the parts and starts measuring.</summary>
            public const int PARTS_COMFIRM = (int)MeasurementWindowManager.DisplayPage.MeasurePage;
        }

        /// <summary>
        /// Read only when a page is created, so changes after navigation do not reach the page
        /// already shown.
        /// </summary>
        MeasurementPoint mPoint;
        int mDisplayPage;
        bool mIsReMeasure;

        public MeasurementPoint Point
        {
            get { return mPoint; }
            set { mPoint = value; }
        }
        public int DisplayPage
        {
            get { return mDisplayPage; }
            set { mDisplayPage = value; }
        }

        public bool IsReMeasure
        {
            get { return mIsReMeasure; }
            set { mIsReMeasure = value; }
        }

        /// <summary>
        /// Set in Window_Loaded; the NavigateTo methods need it, so no navigation may happen before
        /// the window has loaded.
        /// </summary>
        private NavigationService mNavigationService;
        private String mUri;
        private MeasurementDataController mDataController;
        private ProcessingWindow mProcessingWindow;
        /// <summary>
        /// Kept in a field, unlike the other pages, which are only handed to the navigation
        /// service.
        /// </summary>
        private MeasuringPage mMeasuringPage;
        private ErrorWindow mErrorWindow;
        private SettingController mSettingController;
        /// <summary>
        /// Set when the result page opens or SetMeasureFinished is called; nothing here resets it
        /// to false.
        /// </summary>
        private bool mIsMeasureFinished = false;

        public MeasurementWindow()
        {
            InitializeComponent();

            //画面中央に表示させる
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mDataController = new MeasurementDataController();
            // Set in the constructor so the controller's callbacks reach this window.
            mDataController.Delegate = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mNavigationService = frame.NavigationService;
            NavigateToNextPage(mDisplayPage);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {

            // The title acts as state: only the result title (WD_NM_15) or the guidance title
            // (WD_NM_28) starts synchronization, so a title set through SetTitle(string) changes
            // how closing behaves.
            if (labelTitle.Content.Equals(Common.GetResource("WD_NM_15", null)) || labelTitle.Content.Equals(Common.GetResource("WD_NM_28", null)))   //MeasurementResult
            {
                // Called from the UI thread, Dispatcher.Invoke runs the action at once.
                Dispatcher.Invoke(() =>
                {
                    Common.SetPageEnable(this, false);
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10", null));
                    // The window stays disabled until OnDatabaseSynchronizeFinished closes it.
                    IsEnabled = false;
                });
                // The outcome arrives through OnDatabaseSynchronizeFinished; the window does not
                // close here.
                mDataController.SynchronizeMeasurementResult();
              
            }
            else
            {
                Close();
            }
        }

        public void SetTitle(string headerName)
        {
            labelTitle.Content = headerName;
        }

        public void SetTitle(int displayType)
        {
            // Only records the page number and sets the title; it does not navigate.
            mDisplayPage = displayType;

            switch (displayType)
            {
                case (int)MeasurementWindowManager.DisplayPage.UserInfoPage:
                    labelTitle.Content = Common.GetResource("WD_m1_01", null);
                    break;
                case (int)MeasurementWindowManager.DisplayPage.MeasureGuidancePage:
                    labelTitle.Content = Common.GetResource("WD_NM_28", null);
                    break;
                case (int)MeasurementWindowManager.DisplayPage.MeasurePage:
                    labelTitle.Content = Common.GetResource("WD_m3_01", null);
                    break;

                case (int)MeasurementWindowManager.DisplayPage.MeasureReplayPage:
                    labelTitle.Content = Common.GetResource("WD_m3_01", null);
                    break;
                case (int)MeasurementWindowManager.DisplayPage.ResultPage:
                    labelTitle.Content = Common.GetResource("WD_NM_15", null);
                    break;
                default:
                    break;
            }
        }

        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // The callback may come from another thread, so the UI work is marshalled through the
            // dispatcher.
            Dispatcher.Invoke(() =>
            {
                // Null when the close button never started a synchronization; then there is no
                // processing window to close.
                if (mProcessingWindow != null)
                {
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }


                // The window closes either way; on failure the error message is shown first.
                if (result)
                {
                    Close();
                }
                else
                {
                    Common.ShowError(errorMessage, null);
                    Close();
                }
            });
        }

        public void SetMeasureFinished()
        {
            mIsMeasureFinished = true;
        }

        public bool GetIsMeasureFinished()
        {
            return mIsMeasureFinished;
        }

        public void OnNavigateToNextPage(int displayPage)
        {
            // Clearing the frame's history keeps the user from stepping back to earlier pages.
            Common.RemoveAllBackStack(frame.NavigationService);
            NavigateToNextPage(displayPage);
        }

        private void NavigateToNextPage(int displayPage)
        {
            // Unknown numbers do nothing; the result step marks the measurement finished before
            // navigating.
            switch (displayPage)
            {
                case (int)MeasurementWindowManager.DisplayPage.UserInfoPage:
                    NavigateToInformation();
                    break;
                case (int)MeasurementWindowManager.DisplayPage.MeasureGuidancePage:
                    NavigateToGuidance();
                    break;
                case (int)MeasurementWindowManager.DisplayPage.MeasurePage:
                    NavigateToMeasureStart();
                    break;
                case (int)MeasurementWindowManager.DisplayPage.MeasureReplayPage:
                    NavigateToMeasuring();
                    break;
                case (int)MeasurementWindowManager.DisplayPage.ResultPage:
                    mIsMeasureFinished = true;
                    NavigateToResult();
                    break;
                default:
                    break;
            }
        }

        private void NavigateToMeasureStart()
        {
            labelTitle.Content = Common.GetResource("WD_m3_01", null);
            var page = new MeasureStartPage();
            page.Point = mPoint;
            page.IsReMeasure = mIsReMeasure;
            mNavigationService.Navigate(page);
        }

        private void NavigateToMeasuring()
        {
            labelTitle.Content = Common.GetResource("WD_m3_01", null);
            mMeasuringPage = new MeasuringPage();
            mMeasuringPage.Point = mPoint;
            mNavigationService.Navigate(mMeasuringPage);
        }


        private void NavigateToGuidance()
        {
            labelTitle.Content = Common.GetResource("WD_NM_28", null);
            var page = new MeasurementGuidancePage();
            page.Point = mPoint;
            mNavigationService.Navigate(page);
        }

        private void NavigateToInformation()
        {
            labelTitle.Content = Common.GetResource("WD_m1_01", null);
            var page = new MeasurementPointInformationPage();
            page.Point = mPoint;
            page.VisibleNextButton = Visibility.Visible;
            // Fixed size for the data area when the page is shown in this window, set before
            // navigation.
            page.borderMeasureData.Width = 394;
            page.borderMeasureData.Height = 224;
            mNavigationService.Navigate(page);
        }

        private void NavigateToResult()
        {
            labelTitle.Content = Common.GetResource("WD_NM_15", null);
            var page = new MeasurementResultPage();
            page.Point = mPoint;
            mNavigationService.Navigate(page);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs on every close path, including the one from OnDatabaseSynchronizeFinished.
            MainPage.SharedManager().SetMainPageDelegate();
        }
    }
}
