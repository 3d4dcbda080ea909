// Plain stand-in for the charting library LiveCharts 0.9 (not served by the package registry):
// the chart controls and series that the program's XAML and code set. They draw nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);

    public class Chart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; }
        public object DataTooltip { get; set; }
        public object ChartLegend { get; set; }
        /// <summary>
        /// Nothing in this stub raises DataClick, unlike LiveCharts, which raises it when a data
        /// point is clicked, so click handlers never run here.
        /// </summary>
        public event DataClickHandler DataClick;

        public Chart()
        {
            Series = new SeriesCollection();
        }
    }

    public class CartesianChart : Chart
    {
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
    }

    public class PieChart : Chart
    {
    }

    public class AxesCollection : List<Axis>
    {
    }

    public class SectionsCollection : List<AxisSection>
    {
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public SectionsCollection Sections { get; set; } = new SectionsCollection();
        public Separator Separator { get; set; } = new Separator();
    }

    public class AxisSection : FrameworkElement
    {
        public double Value { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
    }

    public class Separator : FrameworkElement
    {
        public double Step { get; set; } = double.NaN;
    }

    public class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series));

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title { get; set; }
        public Brush Fill { get; set; }
        public bool DataLabels { get; set; }
        /// <summary>
        /// This stub never calls LabelPoint or shows DataLabels, unlike LiveCharts, which uses
        /// LabelPoint to format each point's data label.
        /// </summary>
        public Func<ChartPoint, string> LabelPoint { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
    }

    public class LineSeries : Series
    {
        public double LineSmoothness { get; set; }
    }

    public class RowSeries : Series
    {
        public double MaxRowHeigth { get; set; }
    }

    public class StackedRowSeries : Series
    {
    }

    public class PieSeries : Series
    {
    }

    /// <summary>A series as a legend lists it.</summary>
    public class SeriesViewModel
    {
    }

    public interface IChartLegend : INotifyPropertyChanged
    {
        List<SeriesViewModel> Series { get; set; }
    }

    /// <summary>
    /// Setting Series here raises no PropertyChanged and the control shows nothing, unlike the
    /// LiveCharts default legend, which lists each series.
    /// </summary>
    public class DefaultLegend : UserControl, IChartLegend
    {
        public List<SeriesViewModel> Series { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
