using System.Windows;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// ログインユーザーのパスワード確認ウィンドウ
    /// </summary>
    public partial class RequestPasswordBox : Window
    {
        /// <summary>
        /// Stays false unless the entered password equals the login user's; callers read
        /// PasswordRequestResult after the window closes.
        /// </summary>
        private bool mPasswordRequestResult = false;

        public bool PasswordRequestResult
        {
            get
            {
                return mPasswordRequestResult;
            }
        }

        public RequestPasswordBox()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 確認ボタンクリックイベント
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            CheckPassword();
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckPassword();
            }
        }

        /// <summary>
        /// 閉じるボタンクリックイベント
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Compares with the password stored in the local user table for the login user, the same
        /// one ChangePasswordPage checks. A match closes the window; a mismatch shows an error and
        /// lets the user try again.
        /// </summary>
        private void CheckPassword()
        {
            UserInformationController controller = new UserInformationController();
            UserInformation loginUser = controller.GetLoginUserInformation();
            if (passwordBox.Password == loginUser.Password)
            {
                mPasswordRequestResult = true;
                Close();
            }
            else
            {
                // パスワードに誤りがあります。
                Common.ShowError(Common.GetResource("WD_ERR_02"));
                passwordBox.Password = "";
            }
        }
    }
}
