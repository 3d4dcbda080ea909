/*
 * Dialog that checks a password for the user given in UserInfo. The caller sets UserInfo, shows
 * the window, and after it closes reads IsCertifySuccess. The button or the Enter key first checks
 * network connectivity, then PasswordCertify disables the page, shows a progress window and runs
 * the controller's certification on a background task. A one-shot handler on the controller's
 * OnResponseReceived event closes the progress window on the UI thread. On success it closes this
 * window; on failure it clears the password and shows the error, leaving the dialog open for
 * another attempt.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LumitesterSC
{
    /// PasswordCertifyWindow.xaml の相互作用ロジック
    public partial class PasswordCertifyWindow : Window
    {
        private UserInformationController mController;
        private ProcessingWindow mProcessingWindow;
        /// <summary>
        /// Stays false unless a response reports success, so closing with the close button leaves
        /// it false.
        /// </summary>
        private bool mIsCertifySuccess = false;
        /// <summary>
        /// Must be set before the window loads: Window_Loaded writes to its Password without a null
        /// check.
        /// </summary>
        private UserInformation mUserInfo = null;

        public bool IsCertifySuccess
        {
            get
            {
                return mIsCertifySuccess;
            }
        }

        public UserInformation UserInfo
        {
            get
            {
                return mUserInfo;
            }
            set
            {
                mUserInfo = value;
            }
        }

        public PasswordCertifyWindow()
        {
            InitializeComponent();
            mController = new UserInformationController();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 画面ロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any stored password, so a failed or abandoned attempt never leaves an earlier
            // value on the shared UserInformation object.
            this.textBlockBrief.Text = Common.GetResource("WD_r2_04");
            //パスワードリカバリー処理のため、パスワードは空で初期化
            mUserInfo.Password = "";
        }

        /// <summary>
        /// 確認ボタンクリックイベント 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSend_Click( object sender, RoutedEventArgs e)
        {
            String password = this.passwordBox.Password;
            // Checked before any UI changes, so without a connection no progress window opens and
            // only an error is shown.
            if (UtilNetwork.IsNetworkConnected() == false)
            {
                // ネットワーク未接続エラー
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }
            PasswordCertify(password);
        }

        /// <summary>
        /// 閉じるボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the password into mUserInfo before the request, because the controller receives
        /// the whole UserInformation object rather than the string.
        /// </summary>
        private void PasswordCertify(String password)
        {
            //ユーザID(email)登録時のパスワード認証
            mUserInfo.Password = password;

            // Disables the page and opens the progress window before the request starts, so the
            // user cannot send a second request while one is running.
            Dispatcher.Invoke(new Action(
                          () =>
                          {
                              //--プログレス--
                              Common.SetPageEnable(this, false);
                              mProcessingWindow = null;
                              mProcessingWindow = new ProcessingWindow();
                              mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                              //-------------
                          }));

            // Declared as null first so the lambda can refer to its own variable and unsubscribe
            // itself.
            Action<bool,string> handlerComplete = null;
            handlerComplete = (result, errorMessage)=> 
            {
                // Removes itself on the first response, so each call to PasswordCertify reacts to
                // exactly one result. Without this, handlers from earlier failed attempts would
                // run again on later responses.
                mController.OnResponseReceived -= handlerComplete;

                // All UI work is sent through the Dispatcher, because the event may be raised on
                // the background task's thread.
                Dispatcher.Invoke(new Action(
                          () =>
                          {
                              if (mProcessingWindow != null)
                              {
                                  //--プログレス終了--
                                  Common.SetPageEnable(this, true);
                                  mProcessingWindow.CloseWindow();
                                  ////--------------
                              }

                              // Success closes the dialog with IsCertifySuccess true. Failure
                              // resets the password to empty and shows the controller's message,
                              // keeping the window open.
                              if (result == true)
                              {
                                  //認証成功
                                  mUserInfo.Password = password;
                                  mIsCertifySuccess = true;
                                  Close();
                              }
                              else
                              {
                                  //認証失敗
                                  mUserInfo.Password = "";
                                  mIsCertifySuccess = false;
                                  Common.ShowError(errorMessage);
                              }
                          }));
            };
            // Subscribed before the task starts, so a response that arrives quickly is not missed.
            mController.OnResponseReceived += handlerComplete;
            // Runs the blocking request off the UI thread; the result comes back only through
            // OnResponseReceived.
            Task.Run(() =>
            {
                // バックグラウンドで実行したい処理
                mController.NewUserPasswordCertify(mUserInfo);
            });
        }

        /// <summary>
        /// Enter triggers the same network check and certification as the button, but only when the
        /// box is not empty; the button has no such check.
        /// </summary>
        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(passwordBox.Password != string.Empty)
            { 
                if(e.Key == Key.Return || e.Key == Key.Return)
                {
                    // エンターキー押下時
                    String password = this.passwordBox.Password;
                    if (UtilNetwork.IsNetworkConnected() == false)
                    {
                        // ネットワーク未接続エラー
                        Common.ShowError(Common.GetResource("WD_ERR_05"));
                        return;
                    }
                    PasswordCertify(password);
                }
            }
        }
    }
}
