// Plain stand-in for the charting library LiveCharts 0.9 (not served by the package registry):
// the data types that the program fills. They take no WPF base type and draw nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LiveCharts
{
    /// <summary>The values of one series.</summary>
    public interface IChartValues : System.Collections.IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    /// <summary>One point of a series as a label or click handler sees it.</summary>
    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public int Key { get; set; }
    }

    public interface ISeriesView
    {
        IChartValues Values { get; set; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    namespace Helpers
    {
        public static class Extensions
        {
            public static ChartValues<T> AsChartValues<T>(this IEnumerable<T> values)
            {
                return new ChartValues<T>(values ?? Enumerable.Empty<T>());
            }
        }
    }
}
