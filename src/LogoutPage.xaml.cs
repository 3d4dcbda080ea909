/*
 * Code-behind for the logout page. On the button click it asks the user to confirm, shuts down the
 * shared main page, logs out through a SettingController, then switches the host window's
 * MainFrame to a fresh LoginPage.
 */
using System.Windows;
using System.Windows.Controls;


namespace LumitesterSC
{
    /// <summary>
    /// LogoutPage.xaml の相互作用ロジック
    /// </summary>
    public partial class LogoutPage : Page
    {
        /// <summary>
        /// 設定画面(ログアウト) 操作クラス
        /// </summary>
        private SettingController mController;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogoutPage()
        {
            InitializeComponent();

            mController = new SettingController();

        }

        private void buttonLogout_Click(object sender, RoutedEventArgs e)
        {
            // The dialog text comes from resource key WD_CHK_08, and the logout steps run only
            // when this call returns true.
            bool isCancel = Common.ShowInformationWithOption(Common.GetResource("WD_CHK_08", null));
            if (isCancel)
            {
                MainPage mainpage = MainPage.SharedManager();
                // Teardown runs in this order: timer stop, Dispose, then the controller's Logout.
                mainpage.StopUsbConnetTimer();
                mainpage.Dispose();

                mController.Logout();

                // If the window or its MainFrame is not found, the logout has already happened but
                // the page stays on screen.
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    Frame parentFrame = (Frame)window.FindName("MainFrame");
                    if (parentFrame != null)
                    {
                        Common.RemoveAllBackStack(parentFrame.NavigationService);

                        LoginPage page = new LoginPage();
                        parentFrame.Navigate(page);
                    }
                }
            }

        }
    } // public partial class LogoutPage 
} // namespace LumitesterSC
