/*
 * WPF window for a progress ring that opens centred on the screen.
 */
using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// プログレスリングウィンドウ
    /// </summary>
    public partial class ProgressRingWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressRingWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it wins over any start location given in the XAML.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

    }
}
