/*
 * Creates the communication window from its XAML and centers it on the screen when it opens.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// CommunicateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CommunicateWindow : Window
    {
        public CommunicateWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
