/*
 * A topmost, centered message window that starts disabled, so its button and Return key do nothing
 * until ShowConnect enables it and shows it modally. Callers may register a MainPage or a
 * ConnectDevicePage. Dismissing the window by button or Return closes it and then calls back each
 * registered page once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// ProcessingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProcessingWindow : Window
    {
        private String mButtonContent;
        private MainPage mMainPage;
        private ConnectDevicePage mConnectDevicePage;

        /// <summary>
        /// This is write-only and is copied to the button in OnLoaded, so it must be set before the
        /// window is shown.
        /// </summary>
        public String ButtonContent {
            set
            {
                mButtonContent = value;
            }
        }
        public ProcessingWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            this.IsEnabled = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Button.Content = mButtonContent;
        }

        /// <summary>
        /// ウインドウ表示
        /// </summary>
        public void ShowWindow(String message)
        {
            this.Title = message;
            textBox.Text = message;
            this.Show();
        }
        //親ウインドウの配下にするため
        public void ShowDialog(String message)
        {
            this.Title = message;
            textBox.Text = message;
            // base.ShowDialog blocks the caller until the window closes, unlike the Show call in
            // ShowWindow.
            base.ShowDialog();
        }

        /// <summary>
        /// The only show method that enables the window; it hides the progress text and writes the
        /// message into textConnet instead of textBox.
        /// </summary>
        public void ShowConnect(String message)
        {
            this.IsEnabled = true;
            this.Title = message;
            textConnet.Text = message;
            textBlockProgress.Visibility = Visibility.Hidden;
            base.ShowDialog();
        }

        /// <summary>
        /// ウインドウクローズ
        /// </summary>
        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// Stores the page whose ControlEnable runs when the window is dismissed.
        /// </summary>
        public void GetMainInstance(MainPage mainpage)
        {
            mMainPage = mainpage;
        }

        /// <summary>
        /// Stores the page whose NavigateMain runs when the window is dismissed.
        /// </summary>
        public void GetConDevInstance(ConnectDevicePage connectDevicePage)
        {
            mConnectDevicePage = connectDevicePage;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (mMainPage != null)
            {
                this.mMainPage.ControlEnable();
                // The reference is cleared so the callback cannot run a second time for the same
                // registration.
                mMainPage = null;
            }

            if (mConnectDevicePage != null)
            {
                this.mConnectDevicePage.NavigateMain();
                mConnectDevicePage = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return repeats Button_Click's close-and-callback sequence so that the keyboard can
            // also dismiss the window.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                this.Close();
                if (mMainPage != null)
                {
                    this.mMainPage.ControlEnable();
                    mMainPage = null;
                }

                if (mConnectDevicePage != null)
                {
                    this.mConnectDevicePage.NavigateMain();
                    mConnectDevicePage = null;
                }
            }
        }
    }
}
