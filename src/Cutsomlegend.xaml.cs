/*
 * WPF user control that serves as a LiveCharts legend through IChartLegend. The chart assigns the
 * Series list, and the setter raises PropertyChanged so the bindings in the XAML refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LiveCharts.Wpf;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for CustomLegend.xaml
    /// </summary>
    public partial class CutsomLegend : UserControl, IChartLegend
    {
        public CutsomLegend()
        {
            InitializeComponent();
        }

        List<SeriesViewModel> mSeries;
        public List<SeriesViewModel> Series
        {
            get { return mSeries; }
            // The event is raised on every assignment, even when the same list is assigned again.
            set
            {
                mSeries = value;
                OnPropertyChanged("Series");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
