/*
 * Popup with a date picker whose text is kept in the public mSendDate field for the caller to read
 * after the popup closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC.View.PopupWindow
{
    /// <summary>
    /// ResendWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ResendWindow : Window
    {
        public string mSendDate;

        public ResendWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.datePicker.Text = UtilDate.DateCultureTimeNow().ToString();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Null tells the caller the popup was closed without OK; OK keeps the last text stored
            // when the selection changed.
            mSendDate = null;
            Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            this.mSendDate = datePicker.Text;
        }
    }
}
