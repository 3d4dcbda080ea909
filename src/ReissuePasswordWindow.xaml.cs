/*
 * Lets the user enter a mail address to have a password reissued. The send button, or Enter in the
 * mail field, asks for confirmation, checks the network, shows a ProcessingWindow and calls
 * ReissuePassword. ReissuePassword sends the request on a thread-pool thread and handles the
 * result in a one-shot handler run through the dispatcher. mIsLoginPage decides what happens after
 * success: when the window was opened from the login page it just closes, otherwise the app logs
 * out and returns to the login page. Pasted text is refused unless it consists only of ASCII
 * letters and digits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// パスワード再発行
    /// </summary>
    public partial class ReissuePasswordWindow : Window
    {
        /// <summary>Settingコントローラ</summary>
        private SettingController mController;

        /// <summary>ユーザー情報</summary>
        private UserInformation mUserInfo;

        /// <summary>処理中ウィンドウ</summary>
        private ProcessingWindow mProcessingWindow;

        /// <summary>パスワード再発行の遷移元がログインページか</summary>
        private bool mIsLoginPage;

        /// <summary>ログインページから表示するかどうか</summary>
        public bool IsReissue
        {
            // IsReissue gives read and write access to the same flag that the constructor sets.
            get { return mIsLoginPage; }
            set { mIsLoginPage = value; }
        }

        /// <summary>
        /// The pattern is anchored at both ends and uses *, so it matches only strings made
        /// entirely of ASCII letters and digits, including the empty string.
        /// </summary>
        private System.Text.RegularExpressions.Regex mHalfWidthAlphanumericNumbers = new System.Text.RegularExpressions.Regex("^[0-9a-zA-Z]*$");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isLoginPage">ログインページから表示するかどうか</param>
        public ReissuePasswordWindow(bool isLoginPage)
        {
            InitializeComponent();
            //Windowを表示する位置をデスクトップの中央へ
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mController = new SettingController();
            mUserInfo = new UserInformation();
            // This flag is read only in the success handler, where it chooses between simply
            // closing and logging out.
            mIsLoginPage = isLoginPage;
        }

        /// <summary>
        /// 閉じるボタンが押下されたときに実行する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 送付ボタンが押下されたときに実行する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            //メールアドレスが入力されているかを判定
            if (textBoxMailAddress.Text.Length == 0)
            {
                // Only emptiness is checked here; the address is sent exactly as typed.
                Common.ShowError(Common.GetResource("WD_ERR_06"));
                return;
            }

            // The reissue proceeds only when the confirmation dialog returns true.
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_01")))
            {
                //ネットワークポートの接続チェック
                bool isConnect = UtilNetwork.IsNetworkConnected();
                if (!isConnect)
                {
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //処理中表示
                this.Dispatcher.Invoke(() =>
                {
                    Common.SetPageEnable(this, false);
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_02"));
                });
                // The window itself is disabled as well, and it is re-enabled in both branches of
                // the response handler.
                this.IsEnabled = false;

                ReissuePassword();
            }
        }

        private void ReissuePassword()
        {
            // The text is read on the UI thread before Task.Run, because the background lambda
            // must not access the TextBox.
            var mailAddress = textBoxMailAddress.Text;

            Action<bool, string> handler = null;
            // The handler removes itself on its first call, so repeated sends do not pile up
            // handlers on OnResponseReceived.
            handler = (result, errorMessage) =>
            {
                mController.OnResponseReceived -= handler;
                //処理中非表示
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }
                    if (result)
                    {
                        // The window is re-enabled before the message boxes. After this branch the
                        // window closes.
                        this.IsEnabled = true;
                        //遷移元がログインページの場合はそのまま閉じる
                        if (mIsLoginPage)
                        {
                            Common.ShowInformation(Common.GetResource("WD_INFO_01"));
                            Common.Log("Success:ReissuePassword");
                        }
                        //設定画面の場合
                        else
                        {
                            Common.ShowInformation(Common.GetResource("WD_INFO_11"));
                            Common.Log("Success:ReissuePassword");

                            //メインウィンドウを参照して切り替え
                            foreach (Window item in Application.Current.Windows)
                            {
                                string name = item.GetType().Name;
                                if (name.Equals("MainWindow"))
                                {
                                    MainWindow window = item as MainWindow;

                                    if (window != null)
                                    {
                                        // On the shared MainPage instance, the USB timer is
                                        // stopped and the page is disposed before logging out.
                                        MainPage mainPage = MainPage.SharedManager();
                                        //ダイアログを非表示にする
                                        mainPage.StopUsbConnetTimer();
                                        //モニタ取得Disposeする
                                        mainPage.Dispose();

                                        //ログアウト処理
                                        SettingController mController = new SettingController();
                                        mController.Logout();

                                        //履歴のクリア
                                        Common.RemoveAllBackStack(window.MainFrame.NavigationService);

                                        //ログインページに画面遷移
                                        LoginPage loginPage = new LoginPage();
                                        // The back stack is cleared first, so navigating back
                                        // cannot return to the pages used while logged in.
                                        window.MainFrame.Navigate(loginPage);
                                    }
                                }
                            }
                        }
                        //画面を閉じる
                        Close();
                    }
                    else
                    {
                        Common.Log("Failed:ReissuePassword");
                        Common.ShowError(errorMessage);
                        // After a failure the window stays open and enabled, so the address can be
                        // corrected and sent again.
                        this.IsEnabled = true;
                    }
                }));
            };
            mController.OnResponseReceived += handler;
            Task.Run(() =>
            {
                mController.ReissuePassword(mailAddress);
            });
        }

        /// <summary>ペーストの制御 半角英数字のみ</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxMailAddress_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text is checked, with autoConvert set to true. Data in other formats is
            // left to the default paste handling.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                //ペーストされたテキストを取得
                string text = (string)e.SourceDataObject.GetData(DataFormats.UnicodeText);

                //半角英数字のみか判定
                if (!this.mHalfWidthAlphanumericNumbers.Match(text).Success)
                {
                    // Cancelling the command discards the whole paste if any character in it is
                    // not an ASCII letter or digit.
                    e.CancelCommand();
                }
            }
        }

        /// <summary>パスワード再発行ウィンドウでキーが押されたときに実行する処理</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxMailAddress_KeyDown(object sender, KeyEventArgs e)
        {

            // Enter is ignored while the field is empty, which matches the empty check on the send
            // button.
            if (!string.IsNullOrEmpty(textBoxMailAddress.Text))
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_01")))
                    {

                        //ネットワークポートの接続チェック
                        bool isConnect = UtilNetwork.IsNetworkConnected();
                        if (!isConnect)
                        {
                            Common.ShowError(Common.GetResource("WD_ERR_05"));
                            return;
                        }

                        //処理中表示
                        this.Dispatcher.Invoke(() =>
                        {
                            Common.SetPageEnable(this, false);
                            mProcessingWindow = null;
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_02"));
                        });
                        this.IsEnabled = false;

                        // This path then follows the same steps as buttonSend_Click, including the
                        // confirmation, network check and processing window.
                        ReissuePassword();
                    }
                }
            }
        }
    }
}
