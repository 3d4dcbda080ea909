/*
 * Code-behind for a WPF user control that loads its XAML-declared layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// PrintMeasurementListControl.xaml 的交互逻辑
    /// </summary>
    public partial class PrintMeasurementListControl : UserControl
    {
        public PrintMeasurementListControl()
        {
            // Must run first in the constructor so XAML-defined elements exist.
            InitializeComponent();
        }
    }
}
