/*
 * Shows a centered window whose lower text block displays the message passed in through Text.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// CoverCloseWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CoverCloseWindow : Window
    {

        private string mText;
        public string Text
        {
            get
            {
                return mText;
            }
            set
            {
                mText = value;

            }
        }
        public CoverCloseWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Text must be set before the window loads, because later changes to Text are not
            // copied into UnderText.
            UnderText.Text = mText;
        }
    }
}
