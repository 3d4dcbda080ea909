/*
 * A configurable self-test dialog. The caller fills the header, two text areas, three button
 * captions and their visibilities through properties, then shows the window; Window_Loaded copies
 * the values into the controls. While the window is open, SetWindow applies new values through the
 * dispatcher. Left and right button clicks decide what to do by comparing the button's current
 * caption with resource strings, and forward self-test requests to selfTestWindowDelegate.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// SelfTestWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelfTestWindow : Window
    {
        /// <summary>
        /// These values only take effect when Window_Loaded or SetWindow copies them into the
        /// controls.
        /// </summary>
        private string mHeader;
        private string mTextCenter;
        private string mTextUnder;
        private string mButtonLeftText;
        private string mButtonCenterText;
        private string mButtonRightText;
        /// <summary>
        /// An unset Visibility has the default value Visibility.Visible, so a button left
        /// unconfigured is shown with empty content.
        /// </summary>
        private Visibility mButtonLeftVisible;
        private Visibility mButtonCenterVisible;
        private Visibility mButtonRightVisible;

        /// <summary>
        /// Must be set before a click on a caption that calls the delegate, or that click fails
        /// with a null reference.
        /// </summary>
        public SelfTestWindowDelegate selfTestWindowDelegate;

        public string Header
        {
            get { return mHeader; }
            set { mHeader = value; }
        }
        public string TextCenter
        {
            get { return mTextCenter; }
            set { mTextCenter = value; }
        }

        public string TextUnder
        {
            get { return mTextUnder; }
            set { mTextUnder = value; }
        }

        public string ButtonLeftText
        {
            get { return mButtonLeftText; }
            set { mButtonLeftText = value; }
        }
        public string ButtonCenterText
        {
            get { return mButtonCenterText; }
            set { mButtonCenterText = value; }
        }
        public string ButtonRightText
        {
            get { return mButtonRightText; }
            set { mButtonRightText = value; }
        }
        public Visibility ButtonLeftVisible
        {
            get { return mButtonLeftVisible; }
            set { mButtonLeftVisible = value; }
        }

        public Visibility ButtonCenterVisible
        {
            get { return mButtonCenterVisible; }
            set { mButtonCenterVisible = value; }
        }

        public Visibility ButtonRightVisible
        {
            get { return mButtonRightVisible; }
            set { mButtonRightVisible = value; }
        }

        public SelfTestWindow()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Properties changed after loading are not shown until SetWindow is called.
            labelTitle.Content = mHeader;
            CenterText.Text = mTextCenter;
            UnderText.Text = mTextUnder;

            Center_Button.Visibility = mButtonCenterVisible;
            Right_Button.Visibility = mButtonRightVisible;
            Left_Button.Visibility = mButtonLeftVisible;

            Center_Button.Content = mButtonCenterText;
            Right_Button.Content = mButtonRightText;
            Left_Button.Content = mButtonLeftText;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // Content is compared as an object with the resource text. WD_h6_2_15 closes the
            // window, WD_h6_2_07 asks for cleaning and leaves the window open, and any other
            // caption does nothing.
            if (Right_Button.Content.Equals(Common.GetResource("WD_h6_2_15")))
            {
                this.Close();
            }
            else if (Right_Button.Content.Equals(Common.GetResource("WD_h6_2_07")))
            {
                selfTestWindowDelegate.ReqSelfTestCleaning();
            }
        }

        /// <summary>
        /// 「OK/完了」ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CenterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // WD_h6_2_06 closes the window. WD_h6_2_14 requests the self test, then the countdown
            // display, and then closes, in that order.
            if (Left_Button.Content.Equals(Common.GetResource("WD_h6_2_06")))
            {
                this.Close();
            }
            else if(Left_Button.Content.Equals(Common.GetResource("WD_h6_2_14")))
            {
                selfTestWindowDelegate.ReqSelfTest();
                selfTestWindowDelegate.DisplaySelfTestCountdown();

                this.Close();
            }
        }

        public void SetWindow()
        {
            // Runs on the window's dispatcher so callers on other threads can update the open
            // dialog.
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                labelTitle.Content = mHeader;
                CenterText.Text = mTextCenter;
                UnderText.Text = mTextUnder;

                Center_Button.Visibility = mButtonCenterVisible;
                Right_Button.Visibility = mButtonRightVisible;
                Left_Button.Visibility = mButtonLeftVisible;

                Center_Button.Content = mButtonCenterText;
                Right_Button.Content = mButtonRightText;
                Left_Button.Content = mButtonLeftText;
            }));
        }

        /// <summary>
        /// Implemented by the owner of the dialog to receive the cleaning, self-test and countdown
        /// requests.
        /// </summary>
        public interface SelfTestWindowDelegate
        {
            void ReqSelfTestCleaning();
            void ReqSelfTest();
            void DisplaySelfTestCountdown();
        }
    }
}
