/*
 * On Next, sends its own host to a new ConnectDevicePage, logs that page's title, and then moves
 * the register menu's selection forward by one.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    public partial class SetMeasurementFrequencyPage : Page
    {
        public SetMeasurementFrequencyPage()
        {
            InitializeComponent();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            ConnectDevicePage connectDevicePage = new ConnectDevicePage();
            Common.NavigateLog(connectDevicePage.Title);
            NavigationService.Navigate(connectDevicePage);
            // Runs after the direct navigation, so the selection change adds a second reaction
            // from the host page.
            ChangeParentListViewIndex();
        }

        private void ChangeParentListViewIndex()
        {
            var parent = Common.GetParent(this);
            var page = Common.FindAncestor<Page>(parent);
            // Looks the list up by its XAML name on the ancestor page; only the non-guest list is
            // addressed.
            ListView ListView = (ListView)page.FindName("listViewNewRegister");
            ListView.SelectedIndex = ListView.SelectedIndex + 1;
        }
    }
}
