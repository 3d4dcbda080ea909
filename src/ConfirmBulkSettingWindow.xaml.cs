/*
 * Confirmation dialog whose IsChecked exposes the checkbox state, and that state is recorded only
 * when OK closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// ConfirmBulkSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfirmBulkSettingWindow : Window
    {
        private bool mIsChecked;

        public bool IsChecked => mIsChecked;

        public ConfirmBulkSettingWindow()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Only the OK path copies the checkbox value, so closing by buttonClose or the title
            // bar leaves IsChecked false.
            mIsChecked = checkBoxIsShowGuidance.IsChecked.Value;

            this.Close();
        }
    }
}
