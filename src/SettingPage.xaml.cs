/*
 * Drives the system-settings screen, where a list view picks a menu entry and a frame shows the
 * matching page. A selection change runs listViewSetting_SelectionChanged, which skips entries
 * that do not navigate and asks about unsaved edits. It then calls NavigateToPage, which checks
 * device connection, network state, guest status and administrator rights before navigating the
 * frame to a URI chosen by the same index. Page_Loaded and NavigateToFWUpdate put a password
 * dialog in front of the screen for users without rights. The shared _isUpdatingSelection flag
 * lets code change SelectedIndex without the resulting event navigating a second time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace LumitesterSC
{
    /// <summary>
    /// SettingPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingPage : Page
    {
        //システム設定-メニューTOP
        private const int PAGE_DATE_TIME_FORMAT = 1;                 //日時形式設定
        private const int PAGE_TEMPERATURE_COMPENSATION = 2;         //温度補正処理設定
        private const int PAGE_SELF_TEST = 3;                        //セルフテスト
        private const int PAGE_DISPLAY_BUTTON = 4;                   //表示・ボタン設定
        private const int PAGE_MEASUREMENT_DATA_ERASE = 5;           //測定データ消去
        private const int PAGE_FIRMWARE_UPDATE = 6;                  //ファームウェア
        private const int PAGE_CHANGE_USER = 8;               //ユーザー切替
        private const int PAGE_BULK_SETTINGS = 9;             //一括設定
        private const int PAGE_LOGO = 10;                      //ロゴ設定
        private const int PAGE_CHANGE_PASSWARD = 11;          //パスワード変更
        private const int PAGE_PASSWARD_LOCK = 12;            //パスワードロック
        private const int PAGE_LOG_OUT = 13;                 //ログアウト
        /// <summary>
        /// Index of the cloud entry in the list and in the URI lists. It is one past Logout in
        /// mSettingMenu, so NavigateToPage matches it by this constant rather than by an enum
        /// member.
        /// </summary>
        private const int PAGE_CLOUD_ENABLE = 14;             //クラウド設定

        //画面状態
        private const int DELETE_CHECK_OFF = 0;         //チェックオフ

        private const int DELETE_CHECK_ON = 1;          //チェックオン

        /// <summary>
        /// WPF's no-selection index. Setting it raises SelectionChanged, which navigates the frame
        /// to null unless _isUpdatingSelection is set.
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>
        /// Index of the top entry, MainSetting. Selecting it does nothing in
        /// listViewSetting_SelectionChanged.
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;

        //ナビケーションサービス
        NavigationService mNavigationService;

        /// <summary>
        /// Shared instance, used only to ask whether a device is connected before the device-bound
        /// pages open.
        /// </summary>
        CommunicateController mCommunicateController;
        /// <summary>
        /// パスワードロック機能有効：True、無効：False
        /// </summary>
        private bool mIsUpdatePasswordLock;
        private bool mIsDeviceUpdate;
        /// <summary>
        /// Set by NavigateToFWUpdate and not cleared anywhere in this class. Once it is true,
        /// Page_Loaded no longer shows its own password dialog, because NavigateToFWUpdate has
        /// already done that check.
        /// </summary>
        private bool mIsFWUpdate = false;

        //選択状態の変更中に SelectionChanged イベントが再発火しないように制御するフラグ
        private bool _isUpdatingSelection = false;

        public bool IsUpdatePasswordLock
        {
            set
            {
                mIsUpdatePasswordLock = value;
            }
            get { return mIsUpdatePasswordLock; }
        }

        public bool IsDeviceUpdate
        {
            set
            {
                mIsDeviceUpdate = value;
            }
            get { return mIsDeviceUpdate; }
        }


        public SettingPage()
        {
            InitializeComponent();
            // The frame's NavigationService is captured once. All later page changes go through
            // it, and its Content is inspected to find pages that hold unsaved edits.
            mNavigationService = frameSettingView.NavigationService;
            mCommunicateController = CommunicateController.SharedManager();
        }

        /// <summary>
        /// Positions of the entries in listViewSetting. Each value is used both as the list index
        /// and as the index into the URI list, so the list order, this enum and Common's URI lists
        /// must stay aligned. For example, UpdateFirmWare is 6, so selecting the seventh item
        /// navigates to uriList[6].
        /// </summary>
        private enum mSettingMenu
        {
            MainSetting = 0,
            DateTimeFormat,
            TemperatureCompensation,
            SelfTest,
            DisplayValue,
            MeasurementDataErase,
            UpdateFirmWare,
            AppSetting,
            ChangeUser,
            BulkSetting,
            Logo,
            ChangePassword,
            PasswordLock,
            Logout
        }
        /// <summary>
        /// Runs each time the page loads. Guests get the cloud entry shown and both password
        /// entries disabled. Users whom IsMeasurerAuthority rejects must pass the password dialog
        /// unless the firmware path already ran. If they fail, the selection is cleared and the app
        /// returns to the measurement screen.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //ゲストユーザーの場合メニューを制限
            if (AppPreferences.IsGuestUser())
            {
                listViewItemCloudEnable.Visibility = Visibility.Visible;
                listViewItemPasswordLock.IsEnabled = false;
                listViewItemSettingPassword.IsEnabled = false;
            }

            //索引権限チェック
            if (!IsMeasurerAuthority())
            {
                if (!mIsFWUpdate)
                {
                    RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
                    try
                    {
                        // An exception from the dialog is shown as an error, and
                        // PasswordRequestResult is still checked afterwards.
                        requestPasswordBox.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        Common.ShowError(ex.ToString());
                    }
                    if (!requestPasswordBox.PasswordRequestResult)
                    {
                        //選択項目をクリアする
                        listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                        Common.NavigateToMeasurement();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the firmware page from outside the list. Setting index 6 raises SelectionChanged,
        /// which runs NavigateToPage, so the device-connection check still applies. The flag is set
        /// first so that Page_Loaded does not prompt a second time.
        /// </summary>
        public void NavigateToFWUpdate()
        {
            this.mIsFWUpdate = true;

            if (!IsMeasurerAuthority())
            {

                RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
                try
                {
                    requestPasswordBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.ShowError(ex.ToString());
                }

                if (requestPasswordBox.PasswordRequestResult)
                {
                    this.listViewSetting.SelectedIndex = (int)mSettingMenu.UpdateFirmWare;
                }
                else
                {
                    // The app leaves for the measurement screen first. Clearing the selection then
                    // raises SelectionChanged with -1, which empties the frame.
                    Common.NavigateToMeasurement();
                    //選択項目をクリアする
                    this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                    return;
                }
            }
            else
            {
                this.listViewSetting.SelectedIndex = (int)mSettingMenu.UpdateFirmWare;
            }
        }

        /// <summary>
        /// Validates and performs navigation for list index idx. Every failed check shows an error,
        /// resets the selection to -1 and returns without navigating. Guests use the offline URI
        /// list and everyone else the normal one, and both are indexed by idx.
        /// </summary>
        private void NavigateToPage(int idx)
        {
            List<Uri> uriList = null;
            if (AppPreferences.IsGuestUser())
            {
                uriList = Common.SettingOfflineUriList;
            }
            else
            {
                uriList = Common.SettingUriList;
            }
            //接続中ではない場合
            if (idx == (int)mSettingMenu.DateTimeFormat || idx == (int)mSettingMenu.TemperatureCompensation ||
                idx == (int)mSettingMenu.SelfTest || idx == (int)mSettingMenu.DisplayValue ||
                idx == (int)mSettingMenu.MeasurementDataErase || idx == (int)mSettingMenu.UpdateFirmWare)
            {
                // Entries 1 to 6, from date format through firmware, work with the device. They
                // are refused with WD_ERR_04 when no device is connected.
                if (!mCommunicateController.IsDeviceConnecting())
                {
                    Common.ShowError(Common.GetResource("WD_ERR_04"));
                    this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                    return;
                }
            }

            //オンラインの場合
            switch (idx)
            {
                case (int)mSettingMenu.ChangeUser:
                    // Guests may switch user offline. Any other user needs the network, or
                    // WD_ERR_05 is shown.
                    if (!AppPreferences.IsGuestUser() && !UtilNetwork.IsNetworkConnected())
                    {
                        Common.ShowError(Common.GetResource("WD_ERR_05"));
                        this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                        return;
                    }
                    break;
                case (int)mSettingMenu.ChangePassword:
                case (int)mSettingMenu.PasswordLock:
                case PAGE_CLOUD_ENABLE:
                    // Password change, password lock and cloud settings need the network for every
                    // user, guest or not.
                    if (!UtilNetwork.IsNetworkConnected())
                    {
                        Common.ShowError(Common.GetResource("WD_ERR_05"));
                        this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                        return;
                    }
                    break;
            }

            switch (idx)
            {
                case (int)mSettingMenu.DateTimeFormat:          //日時形式設定
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.TemperatureCompensation:  //温度補正処理設定
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.SelfTest:                //セルフテスト
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.DisplayValue:            //表示・ボタン表示
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.MeasurementDataErase:    //測定データ消去
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.UpdateFirmWare:          //ファームウェア
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case (int)mSettingMenu.ChangeUser:          //ユーザー切替
                case (int)mSettingMenu.BulkSetting:         //一括設定
                case (int)mSettingMenu.Logo:                //ロゴ設定
                case (int)mSettingMenu.PasswordLock:        //パスワードロック
                    // These four entries open directly for guests. For other users they open
                    // directly when IsLockedSettingMenu returns true or the user is an
                    // administrator; otherwise the password dialog must succeed first.
                    if (AppPreferences.IsGuestUser())
                    {
                        mNavigationService.Navigate(uriList[idx]);
                    }
                    else
                    {
                        //個別ロック画面チェック
                        if (!IsLockedSettingMenu())
                        {
                            //測定者権限チェック
                            if (!IsMeasurerAuthorityChangeUser())
                            {
                                //パスワードポップアップ表示
                                RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
                                try
                                {
                                    requestPasswordBox.ShowDialog();
                                }
                                catch (Exception ex)
                                {
                                    Common.ShowError(ex.ToString());
                                }
                                if (requestPasswordBox.PasswordRequestResult)
                                {
                                    mNavigationService.Navigate(uriList[idx]);
                                }
                                else
                                {
                                    //選択項目をクリアする
                                    this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                                    return;
                                }
                            }
                            else
                            {
                                mNavigationService.Navigate(uriList[idx]);
                            }
                        }
                        else
                        {
                            mNavigationService.Navigate(uriList[idx]);
                        }
                    }
                    break;
                case (int)mSettingMenu.ChangePassword:     //パスワード変更
                    mNavigationService.Navigate(uriList[idx]);
                    break;
                case PAGE_CLOUD_ENABLE:         //クラウド設定
                    // The cloud page opens only after the user accepts the WD_CHK_28 confirmation.
                    // Declining clears the selection.
                    if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_28")))
                    {
                        mNavigationService.Navigate(uriList[idx]);
                    }
                    else
                    {
                        this.listViewSetting.SelectedIndex = LIST_NOT_SELECTED;
                        return;
                    }
                    break;
                case (int)mSettingMenu.Logout:             //ログアウト
                    mNavigationService.Navigate(uriList[idx]);
                    break;
            }

        }

        /// <summary>
        /// Handles every selection change, including those made in code. The index 0 and AppSetting
        /// checks come before the re-entrance flag, so those indexes return in every case. The flag
        /// is checked before the unsaved-edit prompts, so selections set in code do not prompt
        /// again.
        /// </summary>
        private void listViewSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var selectIdx = listView.SelectedIndex;
            //ブラウザー（FRameにセットした）に戻るボタンの無効化
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
            if (selectIdx == LIST_FIRST_SELECTED)
            {
                return;
            }
            //アプリ設定
            if (selectIdx == (int)mSettingMenu.AppSetting)
            {
                return;
            }
            if (_isUpdatingSelection) return;
            //一括設定（変更通知無し）
            if (mNavigationService.Content is BulkSettingsPage bulksetting && selectIdx != (int)mSettingMenu.BulkSetting && !bulksetting.ConfirmDiscardChanges())
            {
                // The frame shows BulkSettingsPage and the user declined to discard edits, so the
                // selection is put back on BulkSetting. The flag makes the SelectionChanged raised
                // by that assignment return at once.
                _isUpdatingSelection = true;
                listView.SelectedIndex = (int)mSettingMenu.BulkSetting;
                _isUpdatingSelection = false;
                return;
            }
            //個別ロゴ設定(変更通知）
            if (mNavigationService.Content is LogoSettingPage logoSettingPage && selectIdx != (int)mSettingMenu.Logo && !logoSettingPage.ConfirmDiscardChanges())
            {
                // Same guard for LogoSettingPage. The selection returns to Logo without triggering
                // navigation.
                _isUpdatingSelection = true;
                listView.SelectedIndex = (int)mSettingMenu.Logo;
                _isUpdatingSelection = false;
                return;
            }
            //画面遷移
            if (selectIdx != -1)
            {
                // NavigateToPage runs with the flag set. If it resets the selection to -1 after a
                // failed check, the nested event returns early and the frame keeps its current
                // page instead of being cleared.
                UpdateSelectionWithoutEvent(() => { NavigateToPage(selectIdx); });
            }
            else
            {
                // A selection cleared outside those guarded paths empties the frame.
                this.frameSettingView.Navigate(null);
            }
        }

        /// <summary>
        /// Returns true only for an administrator. NavigateToPage uses it before opening the
        /// user-related entries.
        /// </summary>
        private bool IsMeasurerAuthorityChangeUser()
        {
            MeasurerController measurerController = new MeasurerController();
            //管理者
            if (measurerController.IsNowAdministrator())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for administrators. For other users it returns true when bit value 8 is not
        /// set in the login user's MeasurerKbn. For example, MeasurerKbn 5 gives 5 &amp; 8 = 0 and
        /// returns true, while 12 gives 8 and returns false.
        /// </summary>
        private bool IsMeasurerAuthority()
        {
            MeasurerController measurerController = new MeasurerController();

            //管理者
            if (measurerController.IsNowAdministrator())
            {
                return true;
            }

            //ユーザーマスタより、測定者区分を取得 
            UserInformationController userInformationController = new UserInformationController();
            UserInformation user = userInformationController.GetLoginUserInformation();

            //アクセス権がない項目があるかチェック
            if ((user.MeasurerKbn & 8) != 8)
            {
                return true;
            }
            return false;
        }

        private bool IsLockedSettingMenu()
        {
            // Reads entry 6 of the MainPage menu list. Returns true only when a MainPage is found
            // above this page and that entry's VisibleLock is 0, and returns false when there is
            // no MainPage ancestor.
            int menuIndex = 6;//設定メニュー
            //PageMainからメニュー一覧を取得し、アクセス解除の有無を取得する

            MainPage mainPage = Common.FindAncestor<MainPage>(this);
            if (mainPage != null)
            {
                if (mainPage.mViewModel.MenuDataSource[menuIndex].VisibleLock == 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// イベントを一時ロックして選択変更を行う
        /// </summary>
        private void UpdateSelectionWithoutEvent(Action action)
        {
            // The finally block resets the flag even when the action throws, so a failed
            // navigation cannot leave SelectionChanged ignored from then on.
            _isUpdatingSelection = true;
            try
            {
                action();
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }
    }
}
