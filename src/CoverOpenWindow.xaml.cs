/*
 * Shows a screen-centred message window whose lower text comes from Text. Set Text before the
 * window loads, because Window_Loaded copies it into UnderText only once and later changes are not
 * shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// CoverOpenWindow.xaml の相互作用ロジック
    public partial class CoverOpenWindow : Window
    {
        private string mText;

        public string Text
        {
            get { return this.mText; }
            set { this.mText = value; }
        }
        public CoverOpenWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }


        //Windowのロード時に呼ばれる
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once per load, so this copies the value Text held at that moment.
            UnderText.Text = this.mText;
        }
    }
}
