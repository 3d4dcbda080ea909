/*
 * Lets the logged-in user change their password on a page with three password boxes. Typing,
 * pasting and the space key are filtered to printable ASCII without spaces, quotes, backslash or
 * pipe, and the execute button is enabled only while all three boxes hold text. On click, the page
 * checks the network, compares the typed current password with the one held for the login user,
 * and checks that the two new entries match. It then disables the page, shows a processing window
 * and asks SettingController to change the password. A one-shot response handler closes the window
 * and reports the result.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// ChangePasswordPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ChangePasswordPage : Page
    {
        /// <summary>
        /// Created in the constructor and used by both the click handler and UpdatePassword; its
        /// OnResponseReceived event delivers the outcome of ChangePassword.
        /// </summary>
        private SettingController mController;
        private ProcessingWindow mProcessingWindow;

        private Regex mHalfWidthAlphanumericNumbers = new Regex(@"^[0-9a-zA-Z]*$");
        /// <summary>
        /// Matches a double quote, single quote, backslash or pipe anywhere in the text; any hit
        /// rejects the typed or pasted input.
        /// </summary>
        private Regex mSpecialSymbol = new Regex(@"[\""\'\\|\|]");
        /// <summary>
        /// Requires one or more characters in 0x21-0x7E, which is printable ASCII without space.
        /// "abc1" passes, while "ab c" and an empty string fail.
        /// </summary>
        private Regex mAcceptInputString = new Regex(@"^[\x21-\x7E]+$");

        public ChangePasswordPage()
        {
            InitializeComponent();
            mController = new SettingController();
            buttonExecute.IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            if (UtilNetwork.IsNetworkConnected() == false)
            {
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            UserInformation userInfo = new UserInformation();
            userInfo = mController.GetLoginUserInformation();

            var currentPassword = passwordBoxCurrentPassword.Password;
            var newPassword = passwordBoxNewPassword.Password;
            var newPasswordRe = passwordBoxNewPasswordRe.Password;

            // The current password is checked locally against the stored login user information,
            // and nothing is sent on a mismatch.
            if (currentPassword != userInfo.Password)
            {
                Common.ShowError(Common.GetResource("WD_ERR_01"));
                return;
            }

            if (newPassword != newPasswordRe)
            {
                Common.ShowError(Common.GetResource("WD_ERR_07"));
                return;
            }

            // プログレスバーを停止させられるのは InvokeでUIスレッドに実行させる方法しかないようだ
            Dispatcher.Invoke((Action)(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_08"));
            }));

            UpdatePassword(userInfo, newPassword);
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any empty box disables the button, so it is enabled only when each of the three
            // boxes holds at least one character.
            if (string.IsNullOrEmpty(passwordBoxCurrentPassword.Password))
            {
                buttonExecute.IsEnabled = false;
                return;
            }

            if (string.IsNullOrEmpty(passwordBoxNewPassword.Password))
            {
                buttonExecute.IsEnabled = false;
                return;
            }

            if (string.IsNullOrEmpty(passwordBoxNewPasswordRe.Password))
            {
                buttonExecute.IsEnabled = false;
                return;
            }

            buttonExecute.IsEnabled = true;
        }

        private void UpdatePassword(UserInformation userInfo, string newPassword)
        {
            Action<bool, string> handler = null;
            handler = (result, errorMessage) =>
            {
                // The handler removes itself on the first response, so a later change does not run
                // it twice or report an old result.
                mController.OnResponseReceived -= handler;
                // Runs on the page's UI thread through the dispatcher before touching the page,
                // the window or the dialogs.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }

                    if (result)
                    {
                        Common.ShowInformation(Common.GetResource("WD_INFO_04"), "");  //パスワードを変更しました。
                    }
                    else
                    {
                        Common.ShowError(errorMessage);
                    }
                }));
            };

            // パスワード変更に対する応答
            mController.OnResponseReceived += handler;

            // This is called only after the handler is subscribed, so a response raised during the
            // call is still caught.
            mController.ChangePassword(userInfo, newPassword);
        }

        /// <summary>
        /// ペーストイベントのコールバック関数
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void OnPasting(Object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text may be pasted, and any other clipboard content cancels the paste.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

                bool isWrongPaste = false;
                // The whole pasted text must pass both rules, or the paste is cancelled. For
                // example, "ab'c" is within 0x21-0x7E but contains a quote, so it is rejected.
                if (!mAcceptInputString.Match(text).Success)
                {
                    isWrongPaste = true;
                }

                if (mSpecialSymbol.IsMatch(text))
                {
                    isWrongPaste = true;
                }

                if (isWrongPaste == true)
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// プレビューテキスト入力イベントのコールバック関数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            bool isWrongInput = false;

            // The same two rules as for paste are applied to each piece of typed text; setting
            // Handled drops the text before it reaches the box.
            if (!mAcceptInputString.Match(e.Text).Success)
            {
                isWrongInput = true;
            }

            if (mSpecialSymbol.IsMatch(e.Text))
            {
                isWrongInput = true;
            }

            if (isWrongInput == true)
            {
                e.Handled = true;
            }
        }

        private void PasswordBoxCurrentPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Space is also blocked at key-down, in line with the text rules that exclude it.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void PasswordBoxNewPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void PasswordBoxNewPasswordRe_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
