/*
 * Runs the login screen. On load it either auto-logs in the stored user, goes straight on for the
 * guest user, or clears a stored user whose record is gone. The Login button and the Enter key
 * validate the form and feed the same LoginProcess path. LoginProcess shows a processing window,
 * attaches a one-shot handler to the controller's login-finished event and starts the login; a
 * success then either synchronizes (finishing in OnDatabaseSynchronizeFinished and an app version
 * check) or, offline, opens the main page. The offline-start button first resolves any interrupted
 * cloud enablement through a server user check, then falls through to guest start, which can run
 * first-launch setup. Each controller event handler removes itself on its first call, and
 * mProcessingWindow is shared by all flows and replaced whenever a new processing window opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace LumitesterSC
{
    /// <summary>
    /// LoginPage.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginPage : Page, UserInformationController.UserInformationControllerDelegate
    {
        /// <summary>
        /// Controller for the login, sync, version-check, user-exists and account-delete requests.
        /// Its Delegate is this page, so the public On...Finished methods receive its callbacks.
        /// </summary>
        private UserInformationController mController;
        /// <summary>
        /// Processing window currently on screen. Each flow replaces it with a new instance, and
        /// the completion paths close it only when it is non-null.
        /// </summary>
        private ProcessingWindow mProcessingWindow;
        /// <summary>
        /// Loads, updates and deletes the cloud-enablement phase data. A non-null load means an
        /// enablement was interrupted.
        /// </summary>
        private CloudEnablementPhaseController mCloudEnableController;

        private const int LOGIN = 0;
        private const int SYNCHRONIZE = 1;
        /// <summary>
        /// The login-finished handler is kept in a field, not a local, so that OnLocalLoginFinished
        /// can also detach it.
        /// </summary>
        private Action<bool, string, bool> mHandler = null;

        private Regex mHalfWidthAlphanumericNumbers = new Regex("^[0-9a-zA-Z]*$");
        /// <summary>
        /// Lock taken around Login by both the button and the Enter-key handlers.
        /// </summary>
        private object mLock = new object();

        public LoginPage()
        {
            InitializeComponent();
            mController = new UserInformationController();
            // Makes this page the receiver of the controller's delegate callbacks before any
            // request is started.
            mController.Delegate = this;

            mCloudEnableController = new CloudEnablementPhaseController();
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {                        
            // Removes every back-stack entry of this page's navigation service.
            Common.RemoveAllBackStack(NavigationService);

            // A stored sequence above zero means a user was logged in before. Zero or less skips
            // auto-login and leaves the form empty.
            int userSeq = AppPreferences.GetLoginUserSeq();

            // 自動ログイン
            if (0 < userSeq)
            {
                // The database is switched to that user before the lookup, so the lookup runs
                // against the stored user.
                Database.ChangeUser(userSeq);
                UserInformation userInformation = mController.GetLoginUserInformation();

                //DB削除後にログイン情報が何故か残るケース対策
                if (userInformation == null)
                {
                    // If no record is found, the database user and the stored login sequence are
                    // both reset, so the next load does not try again.
                    Database.ResetUser();
                    AppPreferences.SaveLoginUserSeq(Common.NO_USER);
                }
                else
                {                  
                    //ゲストユーザー用のログイン処理分岐
                    if(AppPreferences.IsGuestUser())
                    {
                        // Guest users skip the server login and go straight to the main page.
                        Database.ChangeUser(AppPreferences.GetLoginUserSeq());
                        NavigateToNextPage();
                        return;
                    }

                    // The form is filled with the stored credentials, and after a 100 ms delay
                    // LoginProcess is called directly. This bypasses the field checks in Login.
                    textBoxMailAddress.Text = userInformation.MailAddress;
                    passwordBox.Password = userInformation.Password;
                    await System.Threading.Tasks.Task.Delay(100);
                    LoginProcess(userInformation.MailAddress, userInformation.Password);                    
                }
            }
        }

        #region ログイン
        /// <summary>
        /// ログイン
        /// </summary>
        private void Login()
        {
            // Here result becomes true when either field fails its check, so true means invalid
            // input, not success. Example: a valid address with a rejected password sets result to
            // true, shows the error and never calls LoginProcess.
            bool result = false;
            string mailAddress = textBoxMailAddress.Text;
            string password = passwordBox.Password;

            if(!UtilAppTextField.CheckMailAddress(textBoxMailAddress.Text))
            {
                result = true;
            }
            if(!UtilAppTextField.CheckPassword(passwordBox.Password))
            {
                result = true;
            }

            if (result == true)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06"));
                return;
            }

            LoginProcess(mailAddress, password);
        }

        /// <summary>
        /// DBサーバーと同期完了通知 他スレッドから呼ばれる
        /// </summary>
        /// <param name="result">成否</param>
        /// <param name="errorMessage">失敗した場合のエラーメッセージ</param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // BeginInvoke only queues the work on the UI thread, so this method returns before the
            // window closes or the version check starts.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                // Re-enables the page disabled in Synchronize, whatever the sync result was.
                this.IsEnabled = true;

                // 処理中ウィンドウを閉じる
                if (mProcessingWindow != null)
                {
                    mProcessingWindow.CloseWindow();
                }
                // 失敗時
                if (!result)
                {
                    Common.SetPageEnable(this, true);

                    Common.ShowError(errorMessage);
                    return;
                }
                //アプリ更新・インストール時にグループデータのみ消してないバグがあったので対処療法
                GroupSettingController groupController = new GroupSettingController();
                // After a successful sync, group user data is deleted before the version check
                // runs.
                groupController.DeleteGroupUserData();

                UserInformation user = mController.GetLoginUserInformation();

                // アプリバージョンチェック
                Action<bool, string> handler = null;
                // Version-check result: on false, the message is offered to the user and, if
                // accepted, the resource value is passed to Process.Start. Navigation to the main
                // page follows in both cases.
                handler = (handlerResult, handlerMessage) =>
                {
                    // Detaches first, so a later sync cannot call this handler a second time.
                    mController.OnCheckAppVersion -= handler;
                    if (!handlerResult)
                    {
                        // ダウンロードページへ
                        if (Common.ShowInformationWithOption(handlerMessage))
                        {
                            System.Diagnostics.Process.Start(Common.GetResource("WD_r1_01"));
                        }
                    }

                    Common.SetPageEnable(this, true);
                    NavigateToNextPage();
                };
                mController.OnCheckAppVersion += handler;
                mController.CheckAppVersion(user.UserSeq, user.Password);
            }));
        }

        /*
         * 次画面へ遷移
         */
        private void NavigateToNextPage()
        {
            // Shared end point of the login, sync, local-login and guest-mode paths.
            MainPage page = MainPage.SharedManager();
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// 利用規約への同意可否をチェック
        /// 先のバージョンのアプリから互換性はなくなるのでチェックは利用規約同意可否チェックで代用
        /// 未同意の場合はアプリケーションを終了させる
        /// </summary>
        /// <returns>利用規約同意可否：真偽値</returns>
        private bool IsAgreedUserPolicy()
        {
            // Shows the policy dialog modally. An exception from ShowDialog is only logged, and
            // the answer is still read from the window's IsChecked.
            UserPolicyWindow wnd = new UserPolicyWindow();
            try
            {
                wnd.ShowDialog();
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
            return wnd.IsChecked;
        }

        /// <summary>
        /// 初回起動時にユーザーIDを登録
        /// </summary>
        private void RegistUserID()
        {
            // The dialog reopens after each rejected ID, so this method returns only once an
            // accepted ID has been passed to CreateUserInformation.
            string userID = "";
            bool result = false;
            // 正常なユーザーIDの入力があるまでウィンドウを繰り返して開く
            while(result == false)
            {
                RegistUserIDWindow wnd = new RegistUserIDWindow();
                wnd.ShowDialog();
                userID = wnd.GetUserID();
                result = UtilAppTextField.CheckUserID(userID);
                // 不正なユーザーIDを入力していた場合は、エラー表示
                if (result == false)
                {
                    Common.ShowError(Common.GetResource("WD_ERR_18"), "");
                }
            }
            CreateUserInformation(userID);
        }

        /// <summary>
        /// ユーザー登録
        /// </summary>
        /// <param name="userID">登録するユーザーID </param>
        private void CreateUserInformation(string userID)
        {
            // 新規ユーザーを作成
            UserInformationController controller = new UserInformationController();
            // Builds a local user with sequence 0, an empty mail address, the current UTC time as
            // update date, not deleted, and the default admin icon.
            UserInformation userInformation = new UserInformation();
            userInformation.UserSeq = 0;
            userInformation.MailAddress = "";
            userInformation.UserID = userID;
            userInformation.UpdateDate = UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF);
            userInformation.DeleteFlag = 0;
            userInformation.AdminIcon = @"ic_not_selected_measurer.png";

            // 処理中ウィンドウを表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Dispatcher.Invoke blocks until this runs, so the processing window is visible
                // before the synchronous local registration below starts.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_07"));
            }));

            // LocalRegisterUser reports failure as a non-empty message; null or empty is treated
            // as success.
            string errorMessage = controller.LocalRegisterUser(userInformation);

            // 処理中ウィンドウ閉じる
            if (mProcessingWindow != null)
            {
                // Closing mirrors opening: the page is re-enabled only if a processing window
                // exists.
                Common.SetPageEnable(this, true);
                mProcessingWindow.CloseWindow();
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // ダイアログ
                Common.ShowError(errorMessage);
                return;
            }
        }

        /// <summary>
        /// 新規登録画面へ遷移
        /// </summary>
        private void NavigateToNewRegisterForGuest()
        {
            // Passes true, where the new-registration button passes false, to open the
            // registration page from the guest flow.
            NewRegisterPage page = new NewRegisterPage(true);
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// クラウド設定途中で終了した場合の処理
        /// </summary>
        /// <param name="userSeq">ユーザーシーケンス</param>
        private void IncompleteCloudEnablement(int userSeq)
        {
            // OK finishes the new cloud account; Cancel deletes it and goes on as the guest user.
            bool isGuest = Common.ShowInformationWithOption(Common.GetResource("WD_CHK_29") + Common.GetResource("WD_INFO_15"));
            // RestoreFromTmp runs for userSeq before either choice. DeleteTmpFolder removes that
            // data only after a successful cancel.
            mController.RestoreFromTmp(userSeq);

            //ゲストユーザーのDBにすぐ保存するために必要（SwitchToGuestMode()ではダメ）
            Database.ChangeUser(Common.GUEST_USER);

            // OK: the cloud set-up is finished
            if (isGuest)
            {
                //再開処理を実行させない為、フェーズファイル削除とログインユーザーの変更を通す事
                AppPreferences.SaveLoginUserSeq(Common.GUEST_USER);

                // Completion shows its own password dialog and reports its result itself, so this
                // method returns right after starting it.
                CompleteCloudEnablement(userSeq);
                return;
            }

            // Cancel: the new account is deleted (the move to the guest user waits for the server's answer)
            CloudEnablementPhaseData phaseData = mCloudEnableController.LoadCloudEnablementPhase();

            //パスワード未認証の場合はゲストモードへ移行
            if (string.IsNullOrEmpty(phaseData.Password))
            {
                // With no saved password, the server delete is skipped: the phase file is removed
                // and guest mode starts at once.
                mCloudEnableController.DeleteCloudEnablementPhaseFile();
                SwitchToGuestMode();
                return;
            }

            //処理再開用にユーザー情報を作成
            UserInformation userInfo = mController.GetGuestUserInformation();
            // The delete request reuses the guest user's information, with the sequence and
            // password from the phase file and DeleteFlag set to 1.
            userInfo.UserSeq = phaseData.UserSeq;
            userInfo.Password = phaseData.Password;
            userInfo.DeleteFlag = 1;          
            userInfo.AdminIcon = @"ic_not_selected_measurer.png";

            // On success, the temporary data and the phase file are removed and guest mode starts.
            // On failure, only the error is shown, so the phase file is still found on the next
            // offline start.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Action<bool, string> handler = null;
                handler = (handlerResult, handlerMessage) =>
                {
                    // Detaches on first call, so repeated cancels do not stack handlers.
                    mController.OnResponseReceived -= handler;

                    // 成功時はゲストモードへ移行
                    if (handlerResult)
                    {
                        mController.DeleteTmpFolder(userSeq);

                        mCloudEnableController.DeleteCloudEnablementPhaseFile();
                        SwitchToGuestMode();
                    }
                    else
                    {
                        Common.ShowError(handlerMessage);
                    }
                };

                mController.OnResponseReceived += handler;
                mController.DeleteAccountCloudEnable(userInfo);
            }));
        }
        #endregion

        #region クラウド機能を有効にする(【ローカル」→【ユーザー】)

        /// <summary>
        /// クラウド機能有効化を完了する
        /// </summary>
        /// <param name="userSeq">引き継ぐ前のローカルユーザーのシーケンス</param>
        private void CompleteCloudEnablement(int userSeq)
        {
            // 引き継ぐ情報候補を作る
            CloudEnablementPhaseData phaseData = mCloudEnableController.LoadCloudEnablementPhase();
            // Only the sequence (taken from the phase file) and CloudEnabledFlg = 1 differ from
            // the guest user's information.
            UserInformation userInfo = mController.GetGuestUserInformation();
            userInfo.UserSeq = phaseData.UserSeq;
            userInfo.CloudEnabledFlg = 1;

            // パスワード認証（処理中は特に何も表示しない）
            if (PasswordCertify(userInfo) == true)
            {
                // 処理中ダイアログ
                ShowProcessingDialog();

                // ローカルで出来る準備
                UpdateUserDataAndPhase(userInfo);

                // 再認証済みのユーザー情報を更新
                userInfo.CloudStatus = 0; // アプリ側でクラウドステータスは無視している

                // By this point the phase data is already at the certified stage. On success the
                // callback moves it to completed and shows a notice. On error the page is
                // re-enabled and the message shown, and the phase stays certified.
                mCloudEnableController.ExecuteUserInfoUpdate(
                    userInfo,
                    mProcessingWindow,
                    () =>
                    {
                        Common.SetPageEnable(this, true);
                        mCloudEnableController.UpdateToCompletedPhase(userInfo.MailAddress, userInfo.UserSeq, userInfo.Password);

                        Common.ShowInformation(Common.GetResource("WD_h6_9_05"), "");
                    },
                    (errorMessage) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Common.SetPageEnable(this, true);
                            Common.ShowError(errorMessage);
                        }));
                    });
            }
            else
            {
                // If certification does not succeed, no processing window was opened, so only the
                // page is re-enabled.
                this.IsEnabled = true;
            }            
        }

        /// <summary>
        /// 処理中ダイアログを表示する
        /// </summary>
        private void ShowProcessingDialog()
        {
            // Same pattern as LoginProcess, Synchronize and CreateUserInformation; only the status
            // text resource differs. Invoke blocks until the window is shown.
            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_08"));
            }); 
        }

        /// <summary>
        /// 処理中ダイアログを閉じる
        /// </summary>
        private void HideProcessingDialog()
        {
            // Re-enables the page only when a processing window exists, matching how the other
            // paths close it.
            if (mProcessingWindow != null)
            {
                Common.SetPageEnable(this, true);
                mProcessingWindow.CloseWindow();
            }
        }

        /// <summary>
        /// ログインユーザー情報を更新、クラウド機能有効化フェーズファイルを更新
        /// </summary>
        /// <param name="userInformation">ゲストユーザー情報(ユーザーシーケンスのみユーザー情報に変更している)</param>
        private void UpdateUserDataAndPhase(UserInformation userInformation)
        {
            // Writes the certified stage with the mail address, sequence and password, then passes
            // the same user object to UpdateUserSeq.
            mCloudEnableController.UpdateToCertifiedPhase(userInformation.MailAddress, userInformation.UserSeq, userInformation.Password);
            mCloudEnableController.UpdateUserSeq(userInformation);
        }
        #endregion

        #region ゲストページ起動

        /// <summary>
        /// ゲストユーザーモードへ移行
        /// </summary>
        private void SwitchToGuestMode()
        {
            // Stores the guest user as the login user before switching the database and opening
            // the main page.
            AppPreferences.SaveLoginUserSeq(Common.GUEST_USER);
            Database.ChangeUser(Common.GUEST_USER);

            NavigateToNextPage();
        }

        /// <summary>
        /// ゲスト起動（フェーズ1初回起動）
        /// </summary>
        private void GuestStart()
        {
            //ゲストユーザーが存在しない場合は、初回起動の処理を通す
            if (!Database.ExistDBFolder(Common.GUEST_USER))
            {
                // A missing guest database folder is treated as a first launch.
                FirstTimeStart();
                return;
            }

            SwitchToGuestMode();
        }

        /// <summary>
        /// 初回起動
        /// </summary>
        private void FirstTimeStart()
        {
            // If the policy is declined, nothing is stored and the login page stays. If accepted,
            // the user ID is registered, the guest user is stored and the registration page opens
            // in guest mode.
            if (IsAgreedUserPolicy())
            {
                //アプリ初回起動時にユーザーIDを必ず入力させるもの
                RegistUserID();

                AppPreferences.SaveLoginUserSeq(Common.GUEST_USER);
                Database.ChangeUser(Common.GUEST_USER);

                NavigateToNewRegisterForGuest();
            }
        }
        #endregion

        #region EnterKey Click Action
        private void OnClickEnterKey(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys are ignored until both fields contain text. After that, Return runs Login under
            // the same lock as the button.
            if (string.IsNullOrEmpty(passwordBox.Password) || string.IsNullOrEmpty(textBoxMailAddress.Text))
            {
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                lock (mLock)
                {
                    Login();
                }                
            }
        }
        #endregion  
        
        #region パスワード認証

        /// <summary>
        /// パスワード認証
        /// </summary>
        /// <returns>認証結果</returns>
        private bool PasswordCertify(UserInformation userInformation)
        {
            // Like the policy dialog: an exception from ShowDialog is only logged, and the result
            // comes from IsCertifySuccess.
            PasswordCertifyCloudEnablementWindow wnd = new PasswordCertifyCloudEnablementWindow();

            wnd.UserInfo = userInformation;
            
            try
            {
                wnd.ShowDialog();
            }
            catch(Exception e)
            {
                Common.Log(e.ToString());
            }            

            return wnd.IsCertifySuccess;
        }
        #endregion


        private void LoginProcess(string mailAddress, string password)
        {
            // Invoke is synchronous, so the processing window is on screen before the login
            // request is sent.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_06"));
            }));

            mHandler = null;
            // The handler detaches itself, then does its work through Dispatcher.Invoke. Online
            // success calls Synchronize; offline success opens the main page. A failure with
            // isLocalLogin true shows the error and tries LocalLogin. Any other failure resets the
            // database user and shows the error.
            mHandler = (result, errorMessage, isLocalLogin) =>
            {
                mController.OnLoginFinished -= mHandler;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // 処理中ウィンドウを閉じる
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }

                    // 成功時
                    if (result)
                    {
                        Common.Log("ログイン成功");
                        if (UtilNetwork.IsNetworkConnected())
                        {
                            // データ同期開始
                            Synchronize();
                        }
                        else
                        {
                            // 次画面へ
                            NavigateToNextPage();
                        }
                        return;
                    }
                    else
                    {
                        if (isLocalLogin)
                        {
                            Common.ShowError(errorMessage, "");
                            // LocalLogin's result arrives through OnLocalLoginFinished, not
                            // through this handler, which has already detached.
                            mController.LocalLogin(mailAddress, password);
                        }
                        else
                        {
                            Database.ResetUser();
                            Common.ShowError(errorMessage);
                        }
                        
                    }                    
                }));
            };

            // Subscribing before calling Login means a result raised during the call is not
            // missed.
            mController.OnLoginFinished += mHandler;
            mController.Login(mailAddress, password);
        }

        private void Synchronize()
        {
            // The page is disabled both through SetPageEnable and through IsEnabled.
            // OnDatabaseSynchronizeFinished restores both.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
                this.IsEnabled = false;
            }));

            // Completion of SynchronizeLogin is delivered through OnDatabaseSynchronizeFinished.
            mController.SynchronizeLogin();
        }

        /// <summary>
        /// ログイン完了通知
        /// </summary>
        /// <param name="result">成否</param>
        /// <param name="errorMessage">失敗した場合のエラーメッセージ</param>
        public void OnLocalLoginFinished(bool result, string errorMessage)
        {
            // On success it closes the window and navigates. On failure it shows the error and
            // also removes mHandler from OnLoginFinished.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 処理中ウィンドウを閉じる
                if (mProcessingWindow != null)
                {
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }

                // 成功時
                if (result)
                {
                    NavigateToNextPage();
                    return;
                }
                else
                {
                    Common.ShowError(errorMessage);
                }

                mController.OnLoginFinished -= mHandler;
            }));
        }

        #region ボタンクリック

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same lock as the Enter-key path.
            lock (mLock)
            {
                Login();
            }
        }

        private void buttonNewRegistration_Click(object sender, RoutedEventArgs e)
        {
            // New registration needs a network connection. Offline, an error is shown and no
            // navigation happens.
            if (!UtilNetwork.IsNetworkConnected())
            {
                Common.ShowError(Common.GetResource("WD_ERR_05"), "");
                return;
            }
            NewRegisterPage nextPage = new NewRegisterPage(false);
            NavigationService.Navigate(nextPage);
        }

        private void buttonReissuePassword_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions from the modal dialog are only logged.
            ReissuePasswordWindow wnd = new ReissuePasswordWindow(true);
            try
            {
                wnd.ShowDialog();
            }
            catch (Exception exception)
            {
                Common.Log(exception.ToString());
            }
        }

        private void buttonStartOffline_Click(object sender, RoutedEventArgs e)
        {
            // Leftover phase data from an interrupted cloud enablement takes priority over a plain
            // guest start, and resolving it needs the network.
            CloudEnablementPhaseData phaseData = mCloudEnableController.LoadCloudEnablementPhase();

            //クラウド機能有効化が途中で終了している場合
            if (phaseData != null)
            {
                if (!UtilNetwork.IsNetworkConnected())
                {
                    Common.ShowError(Common.GetResource("WD_ERR_05"), "");
                    return;
                }

                // The page stays disabled until the queued callback runs. It is re-enabled there,
                // before the user-exists request, and again in its handler.
                this.IsEnabled = false;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.IsEnabled = true;

                    Action<bool, string> handler = null;
                    handler = (handlerResult, handlerMessage) =>
                    {
                        this.IsEnabled = true;

                        mController.OnCheckUserExists -= handler;

                        // ユーザー存在時
                        if (handlerResult)
                        {
                            // The user exists on the server: offer to finish or cancel the
                            // enablement.
                            IncompleteCloudEnablement(phaseData.UserSeq);
                        }
                        //ユーザー未登録は、下記の理由（再認証有りで、メールから登録ページを開いていない）
                        //　その前の画面で、ゲストページで開始ボタンを押している為
                        else
                        {
                            // The user was not found: the phase data is discarded and a normal
                            // guest start follows.
                            mCloudEnableController.DeleteCloudEnablementPhaseFile();

                            GuestStart();
                        }
                    };

                    mController.OnCheckUserExists += handler;
                    mController.CheckUserExists(phaseData.UserSeq);

                }));

                // Returning here keeps GuestStart from running while the user check is still
                // pending.
                return;
            }           

            // With no phase data, offline start goes straight to the guest path.
            GuestStart();
        }
        #endregion
    }
}
