/*
 * Dialog that asks for a user ID, checks it with UtilAppTextField.CheckUserID and keeps it for the
 * caller, who reads it through GetUserID after the window closes. The OK button and Enter in the
 * text box both close the window only when the text passes the check.
 */
using System.Windows;
using System.Windows.Input;

namespace LumitesterSC
{
    public partial class RegistUserIDWindow : Window
    {

        #region 初期化メソッド
        public RegistUserIDWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        #endregion

        #region 内部変数
        /// <summary>
        /// Stays null unless a valid ID was accepted, so a null from GetUserID means the window
        /// closed without one.
        /// </summary>
        private string mUserID;
        #endregion

        #region GETメソッド
        public string GetUserID()
        {
            return mUserID;
        }
        #endregion

        #region 各種イベントメソッド
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Invalid input leaves the window open and mUserID unchanged.
            if (!UtilAppTextField.CheckUserID(textBoxUserID.Text))
            {
                return;
            }
            mUserID = textBoxUserID.Text;
            CloseWindow();
        }

        private void OnPressKeyTextBox(object sender, KeyEventArgs e)
        {
            // Keys are ignored while the box is empty.
            if (!string.IsNullOrEmpty(textBoxUserID.Text))
            {
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    if (!UtilAppTextField.CheckUserID(textBoxUserID.Text))
                    {
                        return;
                    }

                    mUserID = textBoxUserID.Text;
                    CloseWindow();
                }
            }
        }
        #endregion


        /// <summary>
        /// ウィンドウ閉じる
        /// </summary>
        private void CloseWindow()
        {
            Close();
        }
    }
}
