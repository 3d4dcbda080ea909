/*
 * WPF user control code-behind whose constructor builds the control's content from its XAML
 * markup.
 */
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// PrintMeasurementCardControl.xaml 的交互逻辑
    /// </summary>
    public partial class PrintMeasurementCardControl : UserControl
    {
        public PrintMeasurementCardControl()
        {
            // Generated from the XAML, so named elements are unavailable until this call.
            InitializeComponent();
        }
    }
}
