/*
 * Hosts the main menu and the measurer selector around a content frame, and watches the USB link
 * to the measuring device. SharedManager hands out one shared instance. The constructor and
 * OnLoaded start a countdown timer (interval 1.0) and a device connection request. The communicate
 * controller reports back through the delegate callbacks, and only the connect-sequence result and
 * the disconnect notice do work here. Menu clicks first pass discard-changes checks on the page in
 * the frame and then reach NavigateToPage. Menu locks and password prompts come from the admin
 * state and the bits of MeasurerKbn, and the combo box and menu entries are rebuilt whenever the
 * selection or the rights change.
 */
using System;
using System.Management;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace LumitesterSC
{
    public partial class MainPage : Page, CommunicateController.CommunicateControllerDeligate {
        /// <summary>
        /// Only Measurement and Setting of this enum are used. Their values, 0 and 6, equal those
        /// of mainMenu, so comparing them with mainMenu-based indexes gives the same result. The
        /// other members are in a different order from mainMenu; Notice, for example, is 1 here and
        /// 8 there.
        /// </summary>
        private enum Menu { Measurement, Notice, Analysis, Measurer, Group, Plan, Setting, Help }
        /// <summary>
        /// Position of each main-menu entry. CreateMenuList gives entry i the caption mMenuName[i]
        /// and the icons at index i, and it compares i against these values. The click handler,
        /// NavigateToPage and mMenuListSelectedIndex use the same numbering.
        /// </summary>
        private enum mainMenu { Measurement, Analysis, DataList, Measurer, Group, PlanSetting, Setting, Help, Notice }
        /// <summary>
        /// Menu indexes other pages use, in mainMenu order.
        /// </summary>
        public enum MENU_ID { MENU_MEASUREMENT = (int)mainMenu.Measurement }

        private const string MEASUREMENT    = "MeasurementPage";    //測定ページ
        private const string NOTICE         = "NoticePage";         //お知らせ確認ページ
        private const string ANALYSIS       = "AnalysisPage";       //分析ページ
        private const string MEASURER       = "MeasurerPage";       //測定者管理ページ
        private const string GROUP          = "GroupPage";          //所属管理ページ
        private const string SETTING        = "SettingPage";        //設定ページ
        private const string HELP           = "HelpPage";           //ヘルプページ

        /// <summary>
        /// Timer created by StartUsbConnectTimer with interval 1.0, whose callback is
        /// OnConnectTimeout. The field is null while stopped: StopUsbConnetTimer invalidates the
        /// timer and clears the field.
        /// </summary>
        private NSTimer mConnectTimer;
        /// <summary>
        /// Ticks left before the next connection attempt. It counts down from SEQ_TIMEOUT_TIME and
        /// is reset to it after a scan. When a request is still pending at 0, the next tick takes
        /// it to -1 (TIMER_STOP), and counting stays stopped until StartUsbConnectTimer resets it.
        /// </summary>
        private int mConnectTime;

        /// <summary>
        /// Number of timer ticks between USB scan attempts. Starting from 5, the fifth tick after
        /// StartUsbConnectTimer brings the count to 0 and triggers the scan.
        /// </summary>
        private const int SEQ_TIMEOUT_TIME = 5;//scan time
        /// <summary>
        /// Sentinel -1 with two uses. OnConnectTimeout stops counting while mConnectTime equals it,
        /// and NavigateToPage does nothing when given it as the menu index.
        /// </summary>
        private const int TIMER_STOP = -1;

        /// <summary>
        /// Menu captions read from resources when the page is constructed, because field
        /// initializers run before the constructor body. CreateMenuList takes entry i's caption
        /// from index i, so this array must have at least as many items as Common.MainMenuList. It
        /// holds nine, one per mainMenu member.
        /// </summary>
        private string[] mMenuName =
        {
            Common.GetResource("WD_AM_01", null),
            Common.GetResource("WD_AM_03", null),
            Common.GetResource("WD_AM_09", null),
            Common.GetResource("WD_AM_04", null),
            Common.GetResource("WD_AM_05", null),
            Common.GetResource("WD_SM_14", null),
            Common.GetResource("WD_AM_06", null),
            Common.GetResource("WD_AM_07", null),
            Common.GetResource("WD_AM_02", null)
        };

        /// <summary>
        /// IndustryKbn value that OnLoaded treats as "no industry chosen". For a non-guest login
        /// user it triggers the WD_INFO_12 information message.
        /// </summary>
        private const int INDUSTRY_NOT_SELECTED = 0;
        /// <summary>
        /// Return value of the last ConnectDeviceRequest made by OnConnectTimeout. While it is
        /// true, a tick that reaches 0 makes no new request. OnConnectSeqFinished sets it back to
        /// false.
        /// </summary>
        private bool                mConnecting;
        private int                 mSelectedIndex;
        private NavigationService   mNavigationService;
        /// <summary>
        /// Data context of the menu list view. CreateMenuList fills MenuDataSource, and
        /// UpdateDisplayMenu then edits those entries in place by index.
        /// </summary>
        public VMMainMenu           mViewModel;
        /// <summary>
        /// Items of the measurer combo box, in the order the measurer controller returns them.
        /// Entry 0 is drawn with the login user's AdminIcon. UpdateDisplayMeasurer reuses these
        /// item objects and only adds or removes the difference in count.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ViewMainMeasurer> mMeasurerList;
        private MeasurerController          mMeasurerController;
        private UserInformationController   mUserInformationController;
        /// <summary>
        /// Shared device controller. This page assigns itself as the controller's delegate whenever
        /// it asks for a connection, so the result callbacks come here. Dispose detaches the page
        /// again.
        /// </summary>
        private CommunicateController       mCommunicateController;
        /// <summary>
        /// Single instance returned by SharedManager. Dispose sets it back to null, so the next
        /// SharedManager call constructs a fresh page.
        /// </summary>
        private static MainPage             mMainPage;
        private NoticeController            mNoticeController;

        /// <summary>
        /// Progress window that OnConnectSeqFinished opens after a successful connection.
        /// CloseInformation closes it and re-enables the page.
        /// </summary>
        public ProcessingWindow             mProcessingWindow;
        private SavedMeasurer               mSavedMeasurer;
        /// <summary>
        /// Last index passed to NavigateToPage, in mainMenu numbering. OnSelectedMeasurer reads it
        /// to decide which page's rights to check against the newly chosen measurer.
        /// </summary>
        private int                         mMenuListSelectedIndex;
        private SettingController           mSettingController;
        /// <summary>
        /// Set when the firmware check after connecting finds an update and the user accepts it.
        /// The next navigation to Setting consumes it.
        /// </summary>
        private bool                        mIsDeviceUpdate;
        private bool                        mIsUpdatePasswordLock;
        /// <summary>
        /// Wraps mIsUpdatePasswordLock for other code. When it is true, the next navigation to
        /// Setting opens SettingPage in password-lock mode on a fixed tab and clears the flag.
        /// UpdatePasswordLock also clears it.
        /// </summary>
        public bool IsPasswordLock
        {
            get
            {
                return mIsUpdatePasswordLock;
            }
            set
            {
                mIsUpdatePasswordLock = value;
            }
        }
        /// <summary>
        /// Measurement set name and analysis search condition, stored on this long-lived page by
        /// their setters and returned unchanged by the getters. Nothing else in this class reads
        /// them.
        /// </summary>
        private string                      mSelectedSetName;
        private AnalysisSearchCondition     mAnalysisSearchCondition;

        /// <summary>
        /// Creates the shared page on the first call and returns the same instance until Dispose
        /// clears it. Creation runs the constructor, which starts the USB timer if no device is
        /// connected.
        /// </summary>
        public static MainPage SharedManager()
        {
            if (mMainPage == null)
            {
                mMainPage = new MainPage();
            }

            return mMainPage;
        }

        /// <summary>
        /// Tears down the shared page: clears the menu view model, stops the timer, detaches from
        /// the device controller and drops the singleton. The check is on the static mMainPage, so
        /// once it is null a further call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mMainPage != null)
            {
                mViewModel.Clear();
                StopUsbConnetTimer();
                mCommunicateController.communicateControllerDelegate = null;
                mCommunicateController = null;
                mMainPage = null;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainPage()
        {
            // Must run first, because it creates frameMain, the list views and the other named
            // controls that the following lines and methods use.
            InitializeComponent();

            // Navigation service of the inner content frame. Every menu page is shown through it,
            // and the discard-changes checks in the click handler inspect its Content.
            mNavigationService      = frameMain.NavigationService;
            mMeasurerController     = new MeasurerController();
            mUserInformationController = new UserInformationController();
            mNoticeController       = new NoticeController();
            mSettingController      = SettingController.SharedManager();
            mMeasurerList           = new System.Collections.ObjectModel.ObservableCollection<ViewMainMeasurer>();
            mViewModel              = new VMMainMenu();
            mCommunicateController  = CommunicateController.SharedManager();
            // When no device is connected yet, polling starts, so a connection attempt follows
            // after SEQ_TIMEOUT_TIME ticks.
            if (!mCommunicateController.IsDeviceConnecting())
            {
                StartUsbConnectTimer();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clears the back stack of the hosting navigation service through
            // Common.RemoveAllBackStack before the menu and the frame content are set up.
            Common.RemoveAllBackStack(NavigationService);
            // Builds the menu entries, selects the Measurement entry and navigates the frame to
            // its page.
            DisplayMenuList();
            var measurerController = new MeasurerController();
            // Combo index of the measurer saved for the login user, or 0 if there is none. The
            // combo box opens on that measurer.
            int index = this.GetSavedMeasurerIndex();

            this.DisplayMeasurerList(index);

            UserInformationController userInformationController = new UserInformationController();
            UserInformation userInformation = userInformationController.GetLoginUserInformation();

            // Guests are not prompted; only a logged-in user whose IndustryKbn is 0 sees the
            // information message.
            if (userInformation.IndustryKbn == INDUSTRY_NOT_SELECTED && !AppPreferences.IsGuestUser())
            {
                Common.ShowInformation(Common.GetResource("WD_INFO_12", null), "");
            }

            // A connection request is made only when no device is reported as connected. This page
            // is then set as the delegate, so the outcome arrives in OnConnectSeqFinished.
            if ( !mCommunicateController.IsDeviceConnecting())
            {
                Common.Log("Find connectable USB.");
                
                //Scan USB port for USB devices.
                mCommunicateController.ConnectDeviceRequest(null);

                mCommunicateController.communicateControllerDelegate = this;
            }
            // Refreshes the device icon, the button caption and the serial label, whether or not a
            // request was made above.
            this.DisplayDeviceImage();
        }

        /// <summary>
        /// Button on the main menu is pushed
        /// </summary>
        private void OnSelectedMenu(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops it from bubbling further. A change of list selection
            // by itself does not navigate; navigation is done in GridListViewItem_MouseDown.
            e.Handled = true;
        }

        /// <summary>
        /// メニューのクリックイベントを拾い確認ダイアログを表示する。
        /// 遷移元ページで未保存の変更があった場合に表示する。
        /// PlanSettingPage・SettingPageで設定変更後に遷移する場合は、
        /// それぞれのDependencyPropertyChangedCallback・mNavigatingからダイアログを表示。
        /// このイベントで実施しない理由：
        /// XAML側でImageをクリックした際に発火するイベントからParentListViewのSelectedIndexを変更するため、
        /// SelectionChangedイベントで納まらない。
        /// Behaviourを設定しても同様。
        /// </summary>
        /// <param name="sender">@see Grid mGridDataListMenu</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void GridListViewItem_MouseDown(object sender, MouseButtonEventArgs e) {
            // BrowseBack and BrowseForward are static commands, so clearing their input gestures
            // removes those history shortcuts for the whole application, not just this frame.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
            Grid grid = sender as Grid;

            // Only a Grid sender is handled. Its Tag must hold a boxed int, because the unboxing
            // cast throws for any other value.
            if(grid != null) {
                int idx = (int)grid.Tag;
                // For guests the Group entry does nothing: the click is consumed before any
                // navigation.
                if (AppPreferences.IsGuestUser() && idx == (int)mainMenu.Group) {
                    e.Handled = true;
                    return;
                }

                // When the plan setting page is on display and a different menu is clicked, that
                // page may cancel the switch. Clicking PlanSetting again skips the check.
                TestCoursePage planSettingPage = this.mNavigationService.Content as TestCoursePage;
                if (planSettingPage != null) {
                    if (idx != (int)mainMenu.PlanSetting) {
                        if (!planSettingPage.ConfirmDiscardChanges()) {
                            e.Handled = true;
                            return;
                        }
                    }
                }

                // For SettingPage, the unsaved-changes check belongs to the child page inside its
                // own frame. Bulk settings is asked first, then logo settings; any other child
                // page lets the click through.
                SettingPage settingPage = this.mNavigationService.Content as SettingPage;
                if(settingPage != null) {
                    BulkSettingsPage bulkSettingsPage = settingPage.frameSettingView.Content as BulkSettingsPage;
                    if(bulkSettingsPage != null) {
                        if(!bulkSettingsPage.ConfirmDiscardChanges()) {
                            e.Handled = true;
                            return;
                        }
                    } else {
                        LogoSettingPage logoSettingPage = settingPage.frameSettingView.Content as LogoSettingPage;
                        if(logoSettingPage != null) {
                            if(!logoSettingPage.ConfirmDiscardChanges()) {
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // Reached only when no check above returned false.
                this.NavigateToPage(idx);
            }
        }

        //---------------------------------------------
        // メニュー項目
        //---------------------------------------------
        private void NavigateToPage(int idx)
        {
            // Kept so that a change of measurer asks the password again for the page on display.
            mMenuListSelectedIndex = idx;
            // Any exception while constructing or navigating to a page, such as an index outside
            // Common.MainUriList, is caught and logged.
            try {
                // Menu.Setting is 6, the same as mainMenu.Setting, so Setting clicks land here and
                // get a newly built SettingPage instead of a URI.
                if ((int) Menu.Setting == idx)
                {
                    var settingPage = new SettingPage();

                    // Password-lock mode: the page receives the pending firmware flag through
                    // IsDeviceUpdate rather than a NavigateToFWUpdate call. In this branch
                    // mIsDeviceUpdate itself is left unchanged.
                    if(mIsUpdatePasswordLock)
                    {
                        settingPage.IsUpdatePasswordLock = true;
                        //パスワードロック解除→ログアウトのとき設定画面の表示タブ
                        settingPage.listViewSetting.SelectedIndex = 9;
                        //ページ遷移でアイコンが反応してしまうため無効化
                        mIsUpdatePasswordLock = false;
                        settingPage.IsDeviceUpdate = this.mIsDeviceUpdate;
                        mNavigationService.Navigate(settingPage);
                    }
                    else
                    {

                        // Navigation comes first and the firmware view is requested afterwards.
                        // The flag is then cleared, so later Setting visits open normally. After
                        // OnConnectSeqFinished sets the flag and calls SelectMenu, this branch
                        // runs once with it true.
                        mNavigationService.Navigate(settingPage);
                        if(this.mIsDeviceUpdate) {
                            settingPage.NavigateToFWUpdate();
                            this.mIsDeviceUpdate = false;
                        }
                    }
                }
                else if(idx != TIMER_STOP)
                {
                    // Every other index maps directly to an entry of Common.MainUriList. For
                    // example, idx 0 (Measurement) navigates to MainUriList[0], and idx -1 is
                    // skipped.
                    mNavigationService.Navigate(Common.MainUriList[idx]);
                    return;
                }
            } catch(Exception ex) {
                Common.Log(ex.ToString());
            }
        }

        //---------------------------------------------
        // Reads out Data
        //---------------------------------------------
        private void OnClickedReadData(object sender, RoutedEventArgs e)
        {
            // DisplayDeviceImage sets the button caption from the connection state: the WD_BTN_29
            // text while connected, the WD_NM_39 text otherwise. This handler branches on that
            // text.
            string buttonText = (string)this.buttonReadData.Content;

            if (buttonText.Equals(Common.GetResource("WD_BTN_29", null)))
            {
                // Connected: the sync dialog runs modally, and afterwards the frame reloads its
                // current content.
                var window = new SyncingWindow();
                window.ShowDialog();
                frameMain.Refresh();
            }
            else if (buttonText.Equals(Common.GetResource("WD_NM_39", null)))
            {
                // Not connected: a one-off connection request is made, with this page as the
                // delegate for the result.
                Common.Log("Find connectable USB.");
                
                // Scan USB port for USB devices.
                mCommunicateController.ConnectDeviceRequest(null);

                mCommunicateController.communicateControllerDelegate = this;
            }
        }

        /// <summary>
        /// Handles a measurer pick in the combo box. It saves the choice as the login user's
        /// measurer and keeps the menu locks and the displayed page in line with the new measurer's
        /// rights, asking for the password where needed.
        /// </summary>
        private void OnSelectedMeasurer(object sender, SelectionChangedEventArgs e)
        {
            int selectIndex = this.comboBoxMeasurer.SelectedIndex;
            // SelectedIndex is -1 when the combo has no selection, for example while its items are
            // being replaced. Nothing is saved in that case.
            if (selectIndex == -1)
            {
                return;
            }

            var userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            SavedMeasurerController savedMeasurerController = new SavedMeasurerController();
            // Measurer remembered for this login user before this change; it may be null.
            SavedMeasurer savedMeasurer = savedMeasurerController.GetSavedMeasurer(loginUserInformation.UserSeq);
           
            ViewMainMeasurer viewMainMeasurer = comboBoxMeasurer.SelectedItem as ViewMainMeasurer;

            // Guests save their choice without any password prompt or lock handling.
            if (AppPreferences.IsGuestUser())
            {
                this.saveSavedMeasurer(selectIndex, loginUserInformation);
                return;
            }

            // The entry whose name equals the login user's own ID was picked. Switching to it from
            // a different saved measurer requires the password.
            if(viewMainMeasurer.MeasurerName.Equals(loginUserInformation.UserID))
            {
                if (savedMeasurer != null && !savedMeasurer.MeasurerName.Equals(viewMainMeasurer.MeasurerName))
                {
                    // The dialog may change login data, so the user record is read again. A null
                    // record ends the handler without saving.
                    bool result = this.GetPasswordRequestResult();
                    loginUserInformation = userInformationController.GetLoginUserInformation();

                    if (loginUserInformation == null)
                    {
                        return;
                    }

                    // A correct password selects entry 0, and a failed one restores the saved
                    // measurer's entry. Assigning a different SelectedIndex raises
                    // SelectionChanged again, so this handler can run nested before the save
                    // below.
                    if (result == true)
                    {
                        //Change to admin's MeasurerName
                        selectIndex = 0;
                    }
                    else
                    {
                        //Change to saved mesurer index.
                        selectIndex = this.GetSavedMeasurerIndex();
                    }
                    this.comboBoxMeasurer.SelectedIndex = selectIndex;
                                
                    // Saves whichever entry is selected now, which may differ from the one the
                    // user clicked.
                    var newSavedMeasurer = new SavedMeasurer();
                    newSavedMeasurer.MeasurerName = this.mMeasurerList[this.comboBoxMeasurer.SelectedIndex].MeasurerName;
                    newSavedMeasurer.UserSeq =loginUserInformation.UserSeq;

                    savedMeasurerController.SaveMeasurer(newSavedMeasurer);
                }
                // Lock icons depend on the current measurer, so the menu is refreshed in either
                // case.
                this.UpdateMenuList();

            }
            else
            {
                // Any other measurer is stored at once. The menu locks are then refreshed, and the
                // page on display is checked against the new measurer's rights.
                SavedMeasurer saveMeasurer = new SavedMeasurer();
                saveMeasurer.MeasurerName = this.mMeasurerList[selectIndex].MeasurerName;
                saveMeasurer.UserSeq = loginUserInformation.UserSeq;

                savedMeasurerController.SaveMeasurer(saveMeasurer);

                this.UpdateMenuList();

                // For each lockable page, when its check returns true the password is asked. A
                // false result sends the frame to Measurement through
                // Common.NavigateToMeasurement. For example, with Analysis on display and bit 0x02
                // set, the prompt appears. Measurement and Help have no case and stay on display.
                switch (mMenuListSelectedIndex)
                {
                    case (int)mainMenu.Notice:
                        if (IsMeasurerAuthorityNotice() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.Analysis:
                        if (this.IsMeasurerAuthorityAnalysis() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.Measurer:
                        if (this.IsMeasurerAuthorityMeasurer() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.Group:
                        if (this.IsMeasurerAuthorityGroup() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.Setting:
                        if (this.IsMeasurerAuthoritySetting() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.PlanSetting:
                        if (this.IsMeasurerAuthorityPlanSetting() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                    case (int)mainMenu.DataList:
                        if (this.IsMeasurerAuthorityDataList() == true)
                        {
                            bool result = this.GetPasswordRequestResult();

                            if (result == false)
                            {
                                Common.NavigateToMeasurement();
                            }
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Stores entry index as the saved measurer of the given user. index must be a valid
        /// position in mMeasurerList.
        /// </summary>
        private void saveSavedMeasurer(int index, UserInformation userInfo) {
            var measurerController = new SavedMeasurerController();
            var newSavedMeasurer = new SavedMeasurer();
            newSavedMeasurer.MeasurerName = mMeasurerList[index].MeasurerName;
            newSavedMeasurer.UserSeq = userInfo.UserSeq;

            measurerController.SaveMeasurer(newSavedMeasurer);
        }
       
        
        /// <summary>
        /// Shows the password dialog modally and returns its outcome. An exception from ShowDialog
        /// is only logged, and PasswordRequestResult is still returned with whatever value it holds
        /// at that point.
        /// </summary>
        private bool GetPasswordRequestResult()
        {
            RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
            try
            {
                requestPasswordBox.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }

            return requestPasswordBox.PasswordRequestResult;
        }

        //--------------------------------------------
        // Publick method
        //--------------------------------------------
        public void UpdateDisplayData()
        {
            // Disables the page while the frame reloads its current content, then enables it
            // again.
            Common.SetPageEnable(this, false);
            frameMain.Refresh();
            Common.SetPageEnable(this, true);
        }

        /// <summary>
        /// Brings the combo items in line with the stored measurers, then reselects the saved
        /// measurer, falling back to entry 0.
        /// </summary>
        public void UpdateMeasurerList()
        {
            this.UpdateDisplayMeasurer();
            int selectIndex = GetSavedMeasurerIndex();
            this.comboBoxMeasurer.SelectedIndex = selectIndex;
        }

        /// <summary>
        /// Maps the connection state to the device icon, the read button's caption and the serial
        /// label.
        /// </summary>
        public void DisplayDeviceImage()
        {
            string imageUrl = "";
            string strButtonText = "";
            string lumitestarID = "";
            
            // OnClickedReadData relies on the two captions set in these branches to pick its
            // action.
            if (mCommunicateController.IsDeviceConnecting() == true)
            {
                imageUrl = "/Assets/ic-lumitestar-s@2x.png";
                strButtonText = Common.GetResource("WD_BTN_29", null);
                lumitestarID = mCommunicateController.SerialNo();
            }
            else
            {
                imageUrl = "/Assets/ic_unconnected@2x.png";
                strButtonText = Common.GetResource("WD_NM_39", null);
            }

            this.imageIsConnectDevice.Source = Common.GetBitmapImage(imageUrl);
            this.buttonReadData.Content = strButtonText;

            // The serial label is shown only for a non-empty serial. It is collapsed when
            // disconnected or when SerialNo gives null or an empty string.
            if (string.IsNullOrEmpty(lumitestarID) == false)
            {
                string strLumitestarID = Common.GetResource("WD_NM_46", null) + "： " + lumitestarID;
                labelLumitestarID.Visibility = Visibility.Visible;
                labelLumitestarID.Content = strLumitestarID;
            }
            else
            {
                labelLumitestarID.Visibility = Visibility.Collapsed;
            }
        }

        public void UpdatePasswordLock()
        {
            // Non-admins get their menu locks refreshed and the list highlight moved to Setting,
            // while admins keep the current selection. The lock flag is cleared in both cases.
            if(!this.IsMeasurerAuthority())
            {
                this.UpdateDisplayMenu();
                this.listViewMain.SelectedIndex = (int)mainMenu.Setting;
            }

            mIsUpdatePasswordLock = false;
        }
        //--------------------------------------------
        // Private method
        //--------------------------------------------

        /// <summary>
        /// adminデータ更新を受け取り、MeasurerList と comboBox を更新する
        /// </summary>
        public void UpdateAdminInfo(UserInformation userInfo)
        {
            // Same refresh as UpdateMeasurerList: the combo items are rebuilt from stored data and
            // the saved measurer is reselected.
            this.UpdateDisplayMeasurer();
            var selectIndex = GetSavedMeasurerIndex();
            comboBoxMeasurer.SelectedIndex = selectIndex;
        }

        /// <summary>
        /// 権限更新を受け取り、メニュー一覧を更新する
        /// </summary>
        public void UpdateMeasurementMenu() {
            this.UpdateDisplayMenu();
        }

        public string GetMeasurementTopSelectedSetName() {
            return mSelectedSetName;
        }

        public void SetMeasurementTopSelectedSetName(string setName) {
            this.mSelectedSetName = setName;
        }

        public void SaveAnalysisSearchCondition(AnalysisSearchCondition condition) {
            this.mAnalysisSearchCondition = condition;
        }

        public AnalysisSearchCondition GetAnalysisSearchCondition() {
            return this.mAnalysisSearchCondition;
        }

        /// <summary>
        /// 測定者管理ページから遷移してきたときに
        /// Detegateを設定するためのメソッド
        /// </summary>
        public void SetMainPageDelegate()
        {
            // Re-registers this page as the device controller's delegate, so the connection and
            // disconnect callbacks come here again.
            mCommunicateController.communicateControllerDelegate = this;
        }

        private void DisplayMenuList() {
            // The entries must exist before the list is bound, and before UpdateDisplayMenu, which
            // edits them by index.
            CreateMenuList();

            listViewMain.DataContext = mViewModel;
            // Menu.Measurement is 0, the same slot as mainMenu.Measurement, so the Measurement
            // entry is selected and its page loaded.
            listViewMain.SelectedIndex = (int)Menu.Measurement;

            NavigateToPage((int)Menu.Measurement);
        }

        private void DisplayMeasurerList(int selectedIndex) {
            CreateMeasurerList(selectedIndex);
        }

        private void CreateMeasurerList(int selectedIndex) {
            // Rebuilds the combo from scratch. Items come from the measurer controller in its
            // order, and each item gets the login user's department.
            mMeasurerList.Clear();

            System.Collections.Generic.List<Measurer> measurers = mMeasurerController.GetMeasurer();
            UserInformation userInfo = mUserInformationController.GetLoginUserInformation();

            SavedMeasurerController samvedMesController = new SavedMeasurerController();
            SavedMeasurer samvedMes = samvedMesController.GetSavedMeasurer(userInfo.UserSeq);

            for (int i = 0; i < measurers.Count; i++)
            {
                var measurer = new ViewMainMeasurer();
                measurer.MeasurerName = measurers[i].MeasurerName;
                measurer.Department = userInfo.Department;

                // Entry 0 takes its icon from the login user's AdminIcon and the other entries
                // from their own MeasurerIcon. An empty value falls back to the default
                // selected-measurer icon.
                if (i == 0)
                {
                    if (string.IsNullOrEmpty(userInfo.AdminIcon))
                    {
                        measurer.MeasurerImageSource =
                            Icons.GetInitSelectedMeasurerIcon();
                    }
                    else
                    {
                        measurer.MeasurerImageSource = Icons.GetUserPhoto(userInfo.AdminIcon);
                    }
                }
                else if (string.IsNullOrEmpty(measurers[i].MeasurerIcon))
                {
                    measurer.MeasurerImageSource =
                      Icons.GetInitSelectedMeasurerIcon();
                }
                else
                {
                    measurer.MeasurerImageSource = Icons.GetUserPhoto(measurers[i].MeasurerIcon);
                }
                mMeasurerList.Add(measurer);
            }

            // SelectedIndex is assigned before ItemsSource. The index comes from the caller, which
            // gets it from GetSavedMeasurerIndex.
            this.comboBoxMeasurer.SelectedIndex = selectedIndex;
            this.comboBoxMeasurer.ItemsSource = mMeasurerList;
        }

        /// <summary>
        /// 測定者メニューの表示の更新　comboBoxMeasurer 
        /// </summary>
        private void UpdateDisplayMeasurer() 
        {
            // Unlike CreateMeasurerList, this keeps the existing item objects in mMeasurerList and
            // overwrites their fields. It adds or removes only as many items as the count has
            // changed.
            System.Collections.Generic.List<Measurer> measurers = mMeasurerController.GetMeasurer();
            UserInformation userInfo = mUserInformationController.GetLoginUserInformation();

            SavedMeasurerController samvedMesController = new SavedMeasurerController();
            SavedMeasurer samvedMes = samvedMesController.GetSavedMeasurer(userInfo.UserSeq);

            //表示なしデータを先に作っておく
            foreach (ViewMainMeasurer viewMainMeasurer in this.mMeasurerList)
            {
                viewMainMeasurer.MeasurerImageSource = null;
                viewMainMeasurer.MeasurerName = null;
                viewMainMeasurer.Department = null;
            }
            
            //　データベースの測定者リスト　と　現在の表示しているリストをさし引いた数だけ表示なしデータを増やすか　減らす
            if (measurers.Count > this.mMeasurerList.Count)
            {
                // Example: with 3 shown and 5 stored, blankResistCount is 2, so two empty items
                // are appended and filled in the loop below.
                int blankResistCount = measurers.Count - this.mMeasurerList.Count;

                for (int count = 0; count < blankResistCount; count++)
                {
                    this.mMeasurerList.Add(new ViewMainMeasurer());
                }
            } 
            else if(measurers.Count < this.mMeasurerList.Count)
            {
                // Example: with 5 shown and 3 stored, blankRemoveCount is 2 and lastKeepIndex is
                // 5-2-1 = 2. The loop removes indices 4 and 3 from the end, keeping 0 to 2.
                int blankRemoveCount = this.mMeasurerList.Count - measurers.Count;
                int lastKeepIndex = this.mMeasurerList.Count - blankRemoveCount - 1;

                for (int count = (this.mMeasurerList.Count - 1); count > lastKeepIndex; count--)
                {
                    this.mMeasurerList.RemoveAt(count);
                }
            }
        
            //データベースの測定者をビューに表示する
            for (int count = 0; count < this.mMeasurerList.Count; count++)
            {
                // The counts now match, so count is a valid index into both lists. Entry 0 follows
                // the same AdminIcon rule as in CreateMeasurerList.
                this.mMeasurerList[count].MeasurerName = measurers[count].MeasurerName;
                this.mMeasurerList[count].Department = userInfo.Department;

                if (count == 0)
                {
                    if (string.IsNullOrEmpty(userInfo.AdminIcon))
                    {
                        this.mMeasurerList[count].MeasurerImageSource =
                            Icons.GetInitSelectedMeasurerIcon();
                    }
                    else
                    {
                        this.mMeasurerList[count].MeasurerImageSource = 
                            Icons.GetUserPhoto(userInfo.AdminIcon);
                    }
                }
                else if (string.IsNullOrEmpty(measurers[count].MeasurerIcon))
                {
                    this.mMeasurerList[count].MeasurerImageSource =
                      Icons.GetInitSelectedMeasurerIcon();
                }
                else
                {
                    this.mMeasurerList[count].MeasurerImageSource = 
                        Icons.GetUserPhoto(measurers[count].MeasurerIcon);
                }
            }
        }

        /// <summary>
        /// SavedMeasurerのIndexを取得
        /// </summary>
        /// <returns></returns>
        private int GetSavedMeasurerIndex()
        {
            // Returns 0 when there is no login user, no saved measurer or no name match. Every
            // measurer is compared, so with duplicate names the last match wins: names [A, B, A]
            // with saved A give 2.
            int index = 0;
            UserInformation loginUserInformation = this.mUserInformationController.GetLoginUserInformation();
            if(loginUserInformation != null) {
                SavedMeasurer savedMeasurer = GetSavedMeasurer(loginUserInformation.UserSeq);
                System.Collections.Generic.List<Measurer> measurers = mMeasurerController.GetMeasurer();
                for(int i = 0; i < measurers.Count; i++) {
                    if(savedMeasurer != null &&
                        savedMeasurer.MeasurerName.Equals(measurers[i].MeasurerName)) {
                        index = i;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Update the manu list.
        /// </summary>
        private void UpdateMenuList() {
            // Delegates to UpdateDisplayMenu, which edits the existing entries rather than
            // rebuilding them.
            this.UpdateDisplayMenu();
        }

        
        /// <summary>
        /// メニュー一覧の作成
        /// </summary>
        private void CreateMenuList() {
            // Rebuilds every entry for each position in Common.MainMenuList: caption, normal and
            // pressed icons, lock icons, divider, notice badge and lock state.
            // Common.MainMenuPressedList must be at least as long as MainMenuList.
            mViewModel.MenuDataSource.Clear();

            NoticeController noticeController = new NoticeController();
            int newNoticeCount = noticeController.GetNewNoticeCount();

            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            for (int i = 0; i < Common.MainMenuList.Count; i++) {
                var menu = new ViewMenu();
                menu.MenuName = this.mMenuName[i];
                menu.MenuImageSource = Common.MainMenuList[i];
                menu.MenuImageSourcePressed = Common.MainMenuPressedList[i];
                menu.MenuIndex = i;
                menu.LockImageSource = "/Assets/ic_lock@2x.png";
                menu.LockImageSourcePressed = "/Assets/ic_lock_pressed@2x.png";
                menu.VisiblityBorder = Visibility.Collapsed;

                //A border line is drawn at the data list menu
                if (i == ((int)mainMenu.DataList))
                {
                    menu.VisiblityBorder = Visibility.Visible;
                }

                //Display the number at the at "info" menu.
                if(i == (int)mainMenu.Notice){
                    // The badge appears only on Notice and only for a non-zero count. For example,
                    // 3 new notices show "3", while 0 hides the badge.
                    if (newNoticeCount != 0)
                    {
                        menu.NewArraivals = newNoticeCount;
                        menu.NewArraivalsString = newNoticeCount.ToString();
                        menu.VisibleNewArraivals = Visibility.Visible;
                    }
                    else
                    {
                        menu.VisibleNewArraivals = Visibility.Collapsed;
                    }
                }
                else
                {
                    menu.VisibleNewArraivals = Visibility.Collapsed;
                }

                //if the measurer user is the administrator, all of the features are unlocked
                if(this.IsMeasurerAuthority())  {
                    // Admins see no lock on any entry. For others, the per-menu checks decide.
                    // Measurement and Help are set unlocked, and the other cases show the lock
                    // when their check returns true.
                    menu.VisibleLock = Visibility.Collapsed;
                } else {
                    // Each check returns true when the matching bit of MeasurerKbn is set. For a
                    // non-admin, a set bit therefore means the entry is drawn locked.
                    switch (i) {
                        case ((int)mainMenu.Measurement): {
                            //measurementpage is always unlocked
                            menu.VisibleLock = Visibility.Collapsed;
                            break;
                        }
                        case ((int)mainMenu.Notice): {
                            if (this.IsMeasurerAuthorityNotice() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                        }
                            break;
                        case ((int)mainMenu.Analysis): {
                            if (this.IsMeasurerAuthorityAnalysis() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }

                        case ((int)mainMenu.Measurer): {
                            if (this.IsMeasurerAuthorityMeasurer() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }

                        case ((int)mainMenu.Group): {
                            if (this.IsMeasurerAuthorityGroup() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }
                        case ((int)mainMenu.Setting):
                            {
                            if (this.IsMeasurerAuthoritySetting() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }
                        case ((int)mainMenu.Help): {
                            //Help menu is always unlocked
                            menu.VisibleLock = Visibility.Collapsed;
                            break;
                        }
                        case ((int)mainMenu.PlanSetting): {
                            if (this.IsMeasurerAuthorityPlanSetting() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }
                        case ((int)mainMenu.DataList): {
                            if (this.IsMeasurerAuthorityDataList() == true)
                            {
                                menu.VisibleLock = Visibility.Visible;
                            }
                            else
                            {
                                menu.VisibleLock = Visibility.Collapsed;
                            }
                            break;
                        }
                    }

                }
                // Entries are appended in MainMenuList order, so position i in MenuDataSource
                // matches index i in the mainMenu numbering.
                mViewModel.MenuDataSource.Add(menu);
            }
        }

        /// <summary>
        /// In-place counterpart of CreateMenuList: updates the badge and lock visibility of the
        /// existing entries by index. MenuDataSource must already hold at least
        /// Common.MainMenuList.Count entries, or indexing throws.
        /// </summary>
        private void UpdateDisplayMenu() 
        {
            //Refresh the new noticeitems count.
            NoticeController noticeController = new NoticeController();
            int newNoticeCount = noticeController.GetNewNoticeCount();

            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();


            for (int i = 0; i < Common.MainMenuList.Count; i++)
            {
                //Display the new Notice number
                if (i == (int)mainMenu.Notice)
                {
                    if (newNoticeCount != 0)
                    {
                        mViewModel.MenuDataSource[i].NewArraivalsString = newNoticeCount.ToString();
                        this.mViewModel.MenuDataSource[i].VisibleNewArraivals = Visibility.Visible;
                    }
                    else
                    {
                        mViewModel.MenuDataSource[i].VisibleNewArraivals = Visibility.Collapsed;
                    }

                }
                else
                {
                    mViewModel.MenuDataSource[i].VisibleNewArraivals = Visibility.Collapsed;
                }
                       
                //Update the locked item
                if (this.IsMeasurerAuthority() == true)
                {
                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                }
                else
                {
                    switch (i)
                    {
                        case ((int)mainMenu.Measurement):
                            {
                                mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                break;
                            }
                        case ((int)mainMenu.Notice):
                            {
                                if (this.IsMeasurerAuthorityNotice() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }
                        case ((int)mainMenu.Analysis):
                            {
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthorityAnalysis() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }

                        case ((int)mainMenu.Measurer):
                            {   
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthorityMeasurer() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }

                        case ((int)mainMenu.Group):
                            {
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthorityGroup() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }
                        case ((int)mainMenu.Setting):
                            {
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthoritySetting() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }
                        case ((int)mainMenu.Help):
                            {
                                //Help menu is unlocked for all users.
                                mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                break;
                            }
                        case ((int)mainMenu.PlanSetting):
                            {
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthorityPlanSetting() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }
                        case ((int)mainMenu.DataList):
                            {
                                //Override the measurer authority if meaurer user is admin  user
                                if (this.IsMeasurerAuthorityDataList() == true)
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Visible;
                                }
                                else
                                {
                                    mViewModel.MenuDataSource[i].VisibleLock = Visibility.Collapsed;
                                }
                                break;
                            }
                    }
                }
            }
            
        }

        /// <summary>
        /// ページの操作を有効にする
        /// </summary>
        public void ControlEnable()
        {
            // Re-enables input on the whole page through Common.SetPageEnable.
            Common.SetPageEnable(this, true);
        }

        /// <summary>
        /// 指定したメニューを選択し、 Settingへ遷移する
        /// </summary>
        private void SelectMenu(int index) {
            // The index only moves the list highlight; navigation goes to Setting whatever index
            // is passed. OnConnectSeqFinished passes mainMenu.Setting, so highlight and page
            // agree.
            this.listViewMain.SelectedIndex = index;
            this.NavigateToPage((int)mainMenu.Setting);
        }

        /// <summary>
        /// 明示的に指定したメニューへ遷移
        /// </summary>
        /// <param name="index"></param>
        public void NavigateMenu(int index) {
            // Moves the highlight and navigates the frame to the same index, which also records it
            // in mMenuListSelectedIndex. Outside callers can pass MENU_ID values.
            this.listViewMain.SelectedIndex = index;
            this.NavigateToPage(index);
        }



        //---------------------------------------------
        // Check about the measurer authority.
        //---------------------------------------------
        private bool IsMeasurerAuthority()
        {
            // True only when the measurer controller reports the current measurer as
            // administrator.
            MeasurerController measurerController = new MeasurerController();

            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An admin gets true straight away; otherwise bit 0x04 of the login user's MeasurerKbn
        /// decides. The sibling checks differ only in the bit: Analysis 0x02, Setting 0x08,
        /// Measurer 0x10, Group 0x20, PlanSetting 0x40, DataList 0x80. Example: MeasurerKbn 0x06
        /// makes Notice and Analysis true and the rest false for a non-admin.
        /// </summary>
        private bool IsMeasurerAuthorityNotice()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            // GetLoginUserInformation must not return null here, since MeasurerKbn is read without
            // a check.
            if ((loginUserInformation.MeasurerKbn & 0x04) == 0x04)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Drives the Analysis entry's lock icon and the password prompt when the measurer changes
        /// while Analysis is on display.
        /// </summary>
        private bool IsMeasurerAuthorityAnalysis()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();
 
            if ((loginUserInformation.MeasurerKbn & 0x02) == 0x02)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drives the Setting entry's lock icon and the password prompt when the measurer changes
        /// while Setting is on display.
        /// </summary>
        private bool IsMeasurerAuthoritySetting()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            if ((loginUserInformation.MeasurerKbn & 0x08) == 0x08)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drives the Measurer entry's lock icon and the password prompt when the measurer changes
        /// while the measurer page is on display.
        /// </summary>
        private bool IsMeasurerAuthorityMeasurer()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            if ((loginUserInformation.MeasurerKbn & 0x10) == 0x10)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drives the Group entry's lock icon and the password prompt when the measurer changes
        /// while Group is on display.
        /// </summary>
        private bool IsMeasurerAuthorityGroup()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            if ((loginUserInformation.MeasurerKbn & 0x20) == 0x20)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drives the PlanSetting entry's lock icon and the password prompt when the measurer
        /// changes while the plan setting page is on display.
        /// </summary>
        private bool IsMeasurerAuthorityPlanSetting()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            if ((loginUserInformation.MeasurerKbn & 0x40) == 0x40)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drives the DataList entry's lock icon and the password prompt when the measurer changes
        /// while the data list is on display.
        /// </summary>
        private bool IsMeasurerAuthorityDataList()
        {
            MeasurerController measurerController = new MeasurerController();

            //If the measurer is admin user, it returns the true
            if (measurerController.IsNowAdministrator() == true)
            {
                return true;
            }

            //If meaturer is not an admin user.
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();

            if ((loginUserInformation.MeasurerKbn & 0x80) == 0x80)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 指定した測定者SEQ に対する、SavedMeasurerデータを取得する
        /// </summary>
        /// <param name="userSeq">データの取得対象測定者SEQ</param>
        /// <returns>取得に成功したらSavedMeasurer、失敗ならnull</returns>
        private SavedMeasurer GetSavedMeasurer(int userSeq)
        {
            // Looks up the saved measurer for userSeq through a new controller.
            // GetSavedMeasurerIndex treats a null result as "no saved choice".
            SavedMeasurerController controller = new SavedMeasurerController();
            return controller.GetSavedMeasurer(userSeq);
        }

        public void StartUsbConnectTimer()
        {
            // Stopping first invalidates any earlier timer before the new one replaces it. The
            // countdown restarts at SEQ_TIMEOUT_TIME on each call.
            StopUsbConnetTimer();
            this.mConnectTime = SEQ_TIMEOUT_TIME;
            this.mConnectTimer = NSTimer.scheduledTimerWithTimeInterval(
                1.0, this, 
                delegate(NSTimer timer) {
                    this.OnConnectTimeout(timer);
                },
                null, true);

            this.mConnectTimer.start();
        }

        public void StopUsbConnetTimer ()
        {
            // Does nothing when no timer exists. Otherwise it invalidates the timer and clears the
            // field, so a later start creates a new one.
            if (this.mConnectTimer != null)
            {
                this.mConnectTimer.invalidate();
                this.mConnectTimer = null;
            }
        }

        public void CloseInformation()
        {
            // Re-enables the page and closes the processing window if OnConnectSeqFinished opened
            // one. The field keeps its reference.
            Common.SetPageEnable(this, true);
            if (this.mProcessingWindow != null)
            {
                this.mProcessingWindow.CloseWindow();
            }
        }
        /// <summary>
        /// Called on each tick. With SEQ_TIMEOUT_TIME 5, the ticks take the count 5 to 4, 3, 2, 1,
        /// 0. At 0 with no request pending, a connection is requested, mConnecting stores the
        /// return value and the count goes back to 5. If mConnecting is still true at 0, the next
        /// tick makes the count -1 and counting stops until StartUsbConnectTimer.
        /// </summary>
        private void OnConnectTimeout(NSTimer timer)
        {
            if (this.mConnectTime != TIMER_STOP)
            {
                this.mConnectTime--;
                if (this.mConnectTime == 0)
                {
                    if (mConnecting == false)
                    {
                        Common.Log("Find connectable USB.");

                        //Scan USB port for USB devices.
                        this.mConnecting = mCommunicateController.ConnectDeviceRequest(null);

                        this.mConnectTime = SEQ_TIMEOUT_TIME;
                        // Registering the delegate routes the result to OnConnectSeqFinished,
                        // which stops this timer.
                        this.mCommunicateController.communicateControllerDelegate = this;
                    }
                }
            }
        } 

        /**
         * @fn  public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
         *
         * @brief Callback when the connection sequence is completed
         *
         * @param result            Processing result  Communication small category result result code
         * @param fwVersion         Main sotfware version  
         * @param bleVersion        BLE software version  
         * @param parameterVersion  Parameter set version 
         *
         */
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
        {
            // The pending flag and the polling are cleared before anything else. The UI work then
            // runs on the page's dispatcher thread through Dispatcher.Invoke, which waits for it
            // to finish.
            this.mConnecting = false;
            StopUsbConnetTimer();

            this.Dispatcher.Invoke(new Action(()=> {
            if (result == 0)//Successful software version information acquisition
            {
                // Success (result 0): the page is disabled, and a processing window opens with a
                // visible button and the WD_INFO_10 message. GetMainInstance links the window to
                // this page.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.GetMainInstance(this);
                mProcessingWindow.ButtonContent = Common.GetResource("WD_SEL_03", null);
                mProcessingWindow.Button.Visibility = Visibility.Visible;
                mProcessingWindow.ShowConnect(Common.GetResource("WD_INFO_10", null));
                Common.SetPageEnable(this, false);

                // Firmware versions are read before CheckFwVersion. The WD_CHK_19 confirmation
                // appears only when the check is true, because && stops at a false check.
                // Accepting it sets mIsDeviceUpdate and navigates to Setting, where NavigateToPage
                // opens the firmware update view.
                mSettingController.GetMcuFwVersion();
                mSettingController.GetBleFwVersion();
                if (mSettingController.CheckFwVersion() && Common.ShowInformationWithOption(Common.GetResource("WD_CHK_19", null)))
                {
                    this.mIsDeviceUpdate = true;
                    this.SelectMenu((int)mainMenu.Setting);
                }

                // Searches this page's ancestors for a MeasurementPage and, if one is found, asks
                // it to re-enable itself.
                MeasurementPage measurementPage = Common.FindAncestor<MeasurementPage>(this);
                if (measurementPage != null)
                {
                    measurementPage.SetPageEnable();
                }

                // The final enabled state follows whether any ProcessingWindow is still open in
                // the application: if one is open the page stays disabled, otherwise it is
                // enabled.
                bool isProcessingWindowOpen = Application.Current.Windows.OfType<ProcessingWindow>().Any();
                if (isProcessingWindowOpen)
                {
                    Common.SetPageEnable(this, false);
                }
                else
                {
                    Common.SetPageEnable(this, true);
                }
            }
            else
            {
                // Failure: the user may open the instruction view. Polling then restarts from
                // SEQ_TIMEOUT_TIME and the page is enabled.
                if (Common.ShowInformationWithOption(Common.GetResource("WD_COMM_STATE_04", null)))
                {
                    var instPage = new Instruction();
                        instPage.showInstruction();
                }
                
                StartUsbConnectTimer();
                Common.SetPageEnable(this, true);
            }

            // Runs in both branches, so the icon, caption and serial label reflect the new
            // connection state.
            this.DisplayDeviceImage();
             }));
        }

        //--------------------------------
        // Unscripted
        //--------------------------------
        /**
         * @fn  public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
         *
         * @brief A 自己診断の開始回の処理が完了したときに呼ばれる Callback function when the process of the 
         *      start of discrete self-diagnostic is completed.
         *
         * @param result    Result of processing
         * @param countdown Self-diagnosis end required time unit s　
         *
         */
        public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
        {
        }

        /**
         * @fn  public void OnSettingSelfTestResult(bool isSelfTestOK)
         *
         * @brief Callback function at the end of the self-diagnosis
         *
         * @param isSelfTestOK A value indicating whether the self-diagnosis result is OK.
         *                     [true]OK
         *                     [false]NG
         *
         */
        public void OnSettingSelfTestResult(bool isSelfTestOk)
        {
        }

        /**
         * @fn  public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
         *
         * @brief Callback function at the end of the cleaning processing at self-diagnosis
         *
         * @param result Result of processing
         * @param countdown The remainimg time [sec]
         *
         */
        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
        {
        }

        /**
         * @fn  public void OnNotificationCoverStatusChanged(bool isCoverOpen)
         *
         * @brief A カバー開閉状態変化時に呼ばれる Colvers function when the open/closed status of the cover is changed
         *
         * @param isCoverOpen The flag for the cover status.
         *                    [true]Cover open
         *                    [false]Cover closed
         */
        public void OnNotificationCoverStatusChanged(bool isCoverOpen)
        {
        }

        /**
         * @fn  public void OnNotificationDeviceDetectChanged(bool isDeviceDetect)
         *
         * @brief A 測定対象有無変化時に呼ばれる Callback function when the detection of a measurement target is changed
         *
         * @param isDeviceDetect Device detection status
         *                       [true] Detected
         *                       [false] No detection
         */
        public void OnNotificationDeviceDetectChanged(bool isDeviceDetect)
        {
        }

        /**
         * @fn  public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
         *
         * @brief  Callback function at the end of the temperature compensation process
         *
         * @param result                  Result of processing
         * @param isTemperatureCompensation @"true":Temperature compensation interval
         *                                @"false":Non-temperture compensation
         *
         */
        public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
        {
        }

        /**
         * @fn  public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, 
         *          int contrastParameter, int capacitanceSensitiveLevel)
         *
         * @brief  A 省エネモード設定処理の完了時に呼ばれる Callback function at the end of the ECO mode setting process
         *
         * @param result                   Result of processing
         * @param isEcoMode                Eco mode setting value
         *                                 [true] Eco mode ON
         *                                 [false] Eco mode OFF
         * @param contrastParameter        Contrast parameter
         * @param capacitanceSensitiveLevel Touch key judgement sensitivity
         *
         */
        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {
        }

        /**
         * @fn  public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
         *
         * @brief Callback function at the end of the date and time setting processing　
         *
         * @param result        Result of processing
         * @param isDateDisplay Date display setting value
         *                      [true]DISP
         *                      [false]NO-DISP
         * @param displayFormat Date display format
         *                      0：YY.MM.DD hh:mm
         *                      1：MM.DD.YY hh:mm
         *                      2：DD.MM.YY hh:mm
         *
         */
        public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
        {
        }

        /**
         * @fn  public void OnMeasurementDataEraseSeqFinished(int result)
         *
         * @brief A 本体保存測定結果のクリア完了時に呼ばれる
         *
         * @param result Result of processing
         *
         */
        public void OnMeasurementDataEraseSeqFinished(int result)
        {
        }

        /**
         * @fn  public void OnMeasureStartSeqFinished(int result, int measureCountdown)
         *
         * @brief Callback function at the end of the main unit measurement start process
         *
         * @param result           Result of processing
         * @param measureCountdown Remaining measurement time [sec]
         *
         */
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {   
            
        }

        /**
         * @fn  public void OnMeasureActionFinished(MeasurementData measurementData)
         *
         * @brief Callback function at the end of the main unit measurement action processing
         *
         * @param measurementData Measurement Data　
         *
         */
        public void OnMeasureActionFinished(MeasurementData measurementData)
        {
        }

        /**
         * @fn  public void OnMcuFwUpdateInProgress(int result)
         *
         * @brief Callback function at the end of the microcomputer update processing
         *
         * @param result    Result of processing
         *
         */
        public void OnMcuFwUpdateInProgress(int result)
        {
        }

        /**
         * @fn  public void OnMcuFwUpdatePreparationResult(int result, Boolean isPreparationOk)
         *
         * @brief Microcomputer FW Update processing in progress　Callback function at the end
         *
         * @param result   Result of processing
         * @param isPreparationOk(Boolean) The result of the deparation is OK or NG.
         *                              [true] OK
         *                              [false] NG
         */
        public void OnMcuFwUpdatePreparationResult(int result, Boolean isPreparationOk)
        {
        }

        /**
         * @fn  public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
         *
         * @brief A データ同期開始処理完了時に呼ばれる Callback function at the end of the data synchronization start processing
         *
         * @param result       Result of processing
         * @param pastDataCount Number of data to be synchronized
         *
         */
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
        }

        /**
         * @fn  public void OnDataSynchronizationDataReceived(MeasurementData pastData)
         *
         * @brief Callback function at the end of the data synchronization data reception process
         *
         * @param pastData Measurement data to be synchronized
         *
         */
        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
        }

        /**
         * @fn  public void OnDataSynchronizationErrorFinished()
         *
         * @brief Callback function at the end of the data synchronization error processing　
         */
        public void OnDataSynchronizationErrorFinished()
        {
        }

        /*
         * @fn  public void OnNotificationErrorOccurred(int error)
         *
         * @brief A 障害発生通知受信時に呼ばれる Callback function when an error notification is received
         * @param error Error code
         * */
        public void OnNotificationErrorOccurred(int error)
        {
        }

        /**
         * @fn  public void OnDisconnected()
         *
         * @brief A デバイスとの接続が切れたときに呼ばれる Callback function when the USB connection is lost
         *
         */
        public void OnDisconnected()
        {
            // On the UI thread, shows the WD_COMM_STATE_05 error and switches the icon and button
            // back to the unconnected state through DisplayDeviceImage.
            this.Dispatcher.Invoke(new Action(()=> {
            Common.ShowError(Common.GetResource("WD_COMM_STATE_05", null), null);
            this.DisplayDeviceImage();
            }));
        }

        /**
         * @fn  public void OnNotificationCoverWatchEnded()
         *
         * @brief A カバー開閉通知終了受信時に呼ばれる Callback function when the cover open/close notification end is received.
         *
         */
        public void OnNotificationCoverWatchEnded()
        {
        }

        /**
         * @fn  public void OnNotificationDeviceWatchEnded()
         *
         * @brief An device detect notice end receipt callback function
         *          Callback function when the Detect notification end receipt is received.
         */
        public void OnNotificationDeviceWatchEnded()
        {
        }

        /**
         * @fn  public void OnNotificationMeasureCanceled()
         *
         * @brief Callback function for the reception of the measurement cancellatio notification
         *
         */
        public void OnNotificationMeasureCanceled()
        {
        }

        /// <summary>
        /// Like the other empty callbacks of the delegate interface, this one makes the page take
        /// no action.
        /// </summary>
        public void OnTestCourseSetResult(int result)
        {
        }
        /*
         * @fn  public void OnPastDataCountSeqFinished(int result, int pastDataCount)
         *
         * @brief Callback function at the end of the past measurement data number reading processing
         * 
         *
         * @param result       Result of processing
         * @param pastDataCount Number of past data
         *
         */
        public void OnPastDataCountSeqFinished(int result, int pastDataCount)
        {
        }
    }
}
