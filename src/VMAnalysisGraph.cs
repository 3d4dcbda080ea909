/*
 * View model bundling the bar chart, pie chart and histogram settings of the analysis graph. All
 * three are created in the constructor, so bindings find objects before any setter runs. Assigning
 * a new chart object raises a notification under that property's name, and changes inside a chart
 * are announced by the chart object.
 */
namespace LumitesterSC
{
    public class VMAnalysisGraph : ViewModelBase
    {
        private ViewRowChart mRowChart;
        private ViewPieChart mPieChart;
        private ViewHistogram mHistogram;

        // 棒グラフ
        public ViewRowChart RowChart
        {
            set
            {
                mRowChart = value;
                NotifyPropertyChanged("RowChart");
            }
            get { return mRowChart; }
        }

        public ViewPieChart PieChart
        {
            set
            {
                mPieChart = value;
                NotifyPropertyChanged("PieChart");
            }
            get { return mPieChart; }
        }

        public ViewHistogram Histogram
        {
            set
            {
                mHistogram = value;
                NotifyPropertyChanged("Histogram");
            }
            get { return mHistogram; }
        }

        public VMAnalysisGraph()
        {
            mRowChart = new ViewRowChart();
            mPieChart = new ViewPieChart();
            mHistogram = new ViewHistogram();
        }
    }
}
