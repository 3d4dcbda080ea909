/*
 * A modal dialog that asks for the account password and checks it with the cloud-enable password
 * API of UserInformationController. The caller supplies a UserInformation object through UserInfo
 * and may replace the close button's behaviour through CloseAction. After the dialog closes, the
 * caller reads IsCertifySuccess and UserInfo.Password. The send button and the Enter key both
 * check the network and then call PasswordCertify. That method subscribes a one-shot response
 * handler, runs the API in a background task, and closes the window only on success.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// パスワード認証ウィンドウのロジック
    /// </summary>
    public partial class PasswordCertifyCloudEnablementWindow : Window
    {
        /// <summary>
        /// ユーザー情報コントローラー
        /// </summary>
        private UserInformationController mController;

        /// <summary>
        /// 処理中ウィンドウ
        /// </summary>
        private ProcessingWindow mProcessingWindow;

        /// <summary>
        /// 認証成功フラグ
        /// </summary>
        private bool mIsCertifySuccess;
        /// <summary>
        /// 認証成功かどうか
        /// </summary>
        public bool IsCertifySuccess
        {
            get
            {
                // Stays false until a successful response. Failures set it false again, and the
                // close button leaves it unchanged.
                return this.mIsCertifySuccess;
            }
        }

        /// <summary>
        /// ユーザー情報
        /// </summary>
        private UserInformation mUserInfo;
        /// <summary>
        /// ユーザー情報
        /// </summary>
        public UserInformation UserInfo
        {
            get
            {
                return this.mUserInfo;
            }
            set
            {
                // Stores the caller's object by reference, and the dialog writes Password into
                // that same object.
                this.mUserInfo = value;
            }
        }

        /// <summary>
        /// ウインドウを閉じるアクション
        /// </summary>
        private Action mCloseAction;
        /// <summary>
        /// ウインドウを閉じるアクションのプロパティー
        /// </summary>
        public Action CloseAction
        {
            set
            {
                // Write-only, so callers can replace the close behaviour but cannot read it.
                this.mCloseAction = value;
            }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public PasswordCertifyCloudEnablementWindow()
        {
            this.InitializeComponent();
            this.mController = new UserInformationController();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The default close action only closes the window, so without an override the close
            // button behaves like a plain close.
            this.CloseAction = this.Close;
        }

        /// <summary>
        /// ローデッド時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String description1 = Common.GetResource("WD_r2_06");
            String description2 = Common.GetResource("WD_r2_05");
            String message = description1 + Environment.NewLine + description2;
            this.textBlockBrief.Text = message;

            // UserInfo must be assigned before the window loads, because its Password is cleared
            // here. The clear stops a previously held value from reaching the caller if no attempt
            // succeeds.
            this.mUserInfo.Password = "";
        }

        /// <summary>
        /// 送信ボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            // The send button does not check for an empty password, so an empty string is sent to
            // the API.
            String password = this.passwordBox.Password;

            // ネットワーク接続確認
            if (!UtilNetwork.IsNetworkConnected())
            {
                // ネットワークに接続されていない場合はメッセージを表示
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            PasswordCertify(password);
        }

        /// <summary>
        /// 閉じるボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Invokes the current action, which is Close unless the caller assigned another.
            this.mCloseAction?.Invoke();
        }

        /// <summary>
        /// パスワード認証
        /// </summary>
        /// <param name="password">パスワード</param>
        private void PasswordCertify(String password)
        {
            // API送信するユーザー情報にパスワードを設定
            this.mUserInfo.Password = password;

            // 処理中ダイアログ（パスワードチェック）を表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 操作を無効化
                Common.SetPageEnable(this, false);

                // A new processing window is created for each attempt, and the reference is kept
                // in a field so the response handler can close it.
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
            }));

            // Declared null first so the lambda can unsubscribe itself by name.
            Action<Boolean, String> onResponseReceived = null;

            onResponseReceived = (result, errorMessage) =>
            {
                // 通信がタイムアウトしたさいに二重登録しないよう、
                // イベントから削除
                this.mController.OnResponseReceived -= onResponseReceived;

                // The API runs inside Task.Run, so the response can arrive off the UI thread, and
                // the window updates go through the dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        this.mProcessingWindow.CloseWindow();
                    }

                    // 失敗時
                    if (result == false)
                    {
                        // API送信するユーザー情報のパスワードをクリア
                        this.mUserInfo.Password = "";
                        // On failure the password is cleared and the window stays open for another
                        // try.
                        this.mIsCertifySuccess = false;

                        Common.ShowError(errorMessage);
                        return;
                    }

                    // API送信するユーザー情報にパスワードを設定
                    this.mUserInfo.Password = password;

                    // 認証成功フラグをtrue
                    this.mIsCertifySuccess = true;

                    // Closing here ends the caller's ShowDialog with IsCertifySuccess true and the
                    // password kept in UserInfo.
                    Close();
                }));
            };

            // パスワード認証APIからの応答イベントを登録
            this.mController.OnResponseReceived += onResponseReceived;

            // パスワード認証API送信タスクの開始
            Task.Run(() =>
            {
                // The request carries the shared UserInformation object with the password just
                // set.
                this.mController.NewUserPasswordCertifyEnableCloud(this.mUserInfo);
            });
        }

        /// <summary>
        /// キー押下時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // パスワードが入力されていれば認証
            if (!String.IsNullOrEmpty(this.passwordBox.Password))
            {
                // Enter キー
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // Unlike the send button, Enter does nothing while the password box is empty.
                    String password = this.passwordBox.Password;

                    // ネットワーク接続確認
                    if (!UtilNetwork.IsNetworkConnected())
                    {
                        // ネットワークに接続されていない場合はメッセージを表示
                        Common.ShowError(Common.GetResource("WD_ERR_05"));
                        return;
                    }

                    PasswordCertify(password);
                }
            }
        }
    }
}
