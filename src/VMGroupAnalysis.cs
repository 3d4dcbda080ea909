/*
 * Backs a LiveCharts stacked row chart. VMGroupAnalysis holds one ViewStackRowChart, which owns
 * the series collection, the row labels and a From/To pair of doubles. Both collections are
 * created in the constructor, so bindings see non-null objects before any data is loaded.
 */
using System.Collections.ObjectModel;
using LiveCharts;
using LiveCharts.Wpf;

namespace LumitesterSC
{
    /// <summary>
    /// グラフ表示用ビューモデル
    /// </summary>
    internal class VMGroupAnalysis : ViewModelBase
    {
        private ViewStackRowChart mStackRowChart;
        /// <summary>
        /// 積み上げ横棒グラフ
        /// </summary>
        public ViewStackRowChart StackRowChart
        {
            get
            {
                return mStackRowChart;
            }

            set
            {
                mStackRowChart = value;
                NotifyPropertyChanged("StackRowChart");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMGroupAnalysis()
        {
            // Assigning a new StackRowChart later swaps the whole chart state at once and raises
            // one notification for it.
            mStackRowChart = new ViewStackRowChart();
        }
    }

    /// <summary>
    /// LiveChartsグラフ用リストビュー
    /// </summary>
    internal class ViewStackRowChart: ViewModelBase
    {
        private SeriesCollection mStackRowCollection;
        private ObservableCollection<string> mStackRowLabel;
        /// <summary>
        /// From and To start at 0.0 and are stored without any check that From is below To.
        /// </summary>
        private double mFrom;
        private double mTo;

        /// <summary>
        /// グラフ表示用オブジェクト
        /// </summary>
        public SeriesCollection StackRowCollection
        {
            get
            {
                return mStackRowCollection;
            }

            set
            {
                mStackRowCollection = value;
                NotifyPropertyChanged("StackRowCollection");
            }
        }
        /// <summary>
        /// ラベル用オブジェクト
        /// </summary>
        public ObservableCollection<string> StackRowLabel
        {
            get
            {
                return mStackRowLabel;
            }

            set
            {
                mStackRowLabel = value;
                NotifyPropertyChanged("StackRowLabel");
            }
        }

        public double From
        {
            get
            {
                return mFrom;
            }

            set
            {
                mFrom = value;
                NotifyPropertyChanged("From");
            }
        }

        public double To
        {
            get
            {
                return mTo;
            }

            set
            {
                mTo = value;
                NotifyPropertyChanged("To");
            }
        }

        public ViewStackRowChart()
        {
            // Series and labels are separate collections, and nothing here keeps their counts or
            // order in step; callers fill both.
            mStackRowCollection = new SeriesCollection();
            mStackRowLabel = new ObservableCollection<string>();
        }
    }
}
