/*
 * Chart view models bound to LiveCharts: a bar chart with series, labels and a threshold range; a
 * pie chart with pass-rate text and series; and a histogram with series, labels, a threshold range
 * and an over flag. Nearly every setter stores the value and raises PropertyChanged with the
 * property's own name, so a bound chart redraws when a whole collection or value is replaced.
 * Constructors create empty series and label collections, while the numeric thresholds start at 0
 * and the pass rate at null.
 */
using LiveCharts;
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    #region ・棒グラフ
    /// <summary>
    /// 棒グラフの見栄え設定
    /// </summary>
    public class ViewRowChart : ViewModelBase
    {
        private SeriesCollection mRowCollection;            // 描画オブジェクト
        private ObservableCollection<string> mRowLabel; // 個々人の名前    
        /// <summary>
        /// Both bounds default to 0 until their setters are used, giving an empty range.
        /// </summary>
        private double mBarChartFrom;                       // ↑の閾値下限
        private double mBarChartTo;                         // ↑の閾値上限

        // 個々の値
        public SeriesCollection RowCollection
        {
            set
            {
                mRowCollection = value;
                NotifyPropertyChanged("RowCollection");
            }
            get { return mRowCollection; }
        }

        /// <summary>
        /// Label list for the bar chart, created empty. Replacing it notifies, and its items notify
        /// through ObservableCollection.
        /// </summary>
        public ObservableCollection<string> RowLabel
        {
            set
            {
                mRowLabel = value;
                NotifyPropertyChanged("RowLabel");
            }
            get { return mRowLabel; }
        }

        // 閾値下限
        public double BarChartFrom
        {
            set
            {
                mBarChartFrom = value;
                NotifyPropertyChanged("BarChartFrom");
            }
            get { return mBarChartFrom; }
        }

        // 閾値上限
        public double BarChartTo
        {
            set
            {
                mBarChartTo = value;
                NotifyPropertyChanged("BarChartTo");
            }
            get { return mBarChartTo; }
        }

        public ViewRowChart()
        {
            mRowCollection = new SeriesCollection();
            mRowLabel = new ObservableCollection<string>();
        }
    }
    #endregion

    #region ・円グラフ
    /// <summary>
    /// 円グラフの見栄え設定
    /// </summary>
    public class ViewPieChart : ViewModelBase
    {
        /// <summary>
        /// The pass rate is held as display text, not a number, so whoever sets it does the
        /// formatting.
        /// </summary>
        private string mPassRate;                // PASS割合
        private SeriesCollection mPieCollection;        // 描画オブジェクト

        // PASS割合
        public string PassRate
        {
            set
            {
                mPassRate = value;
                NotifyPropertyChanged("PassRate");
            }
            get { return mPassRate; }
        }
        public SeriesCollection PieCollection
        {
            set
            {
                mPieCollection = value;
                NotifyPropertyChanged("PieCollection");
            }
            get { return mPieCollection; }
        }

        public ViewPieChart()
        {
            mPieCollection = new SeriesCollection();
        }
    }
    #endregion

    #region ・ヒストグラム
    /// <summary>
    /// ヒストグラムの見栄え設定
    /// </summary>
    public class ViewHistogram : ViewModelBase
    {
        private SeriesCollection mHistoCollection;          // 描画オブジェクト
        private ObservableCollection<string> mHistLabel;    // 個々人の名前    
        /// <summary>
        /// Like the bar chart's bounds, both histogram bounds default to 0.
        /// </summary>
        private double mHistoFrom;                          // ↑の閾値下限
        private double mHistoTo;                            // ↑の閾値上限
        private bool mIsOver;

        // 個々の値
        public SeriesCollection HistoCollection
        {
            set
            {
                mHistoCollection = value;
                NotifyPropertyChanged("HistoCollection");
            }
            get { return mHistoCollection; }
        }

        /// <summary>
        /// The field is mHistLabel, but the notification uses the property name HistoLabel, which
        /// is the name bindings listen for.
        /// </summary>
        public ObservableCollection<string> HistoLabel
        {
            set
            {
                mHistLabel = value;
                NotifyPropertyChanged("HistoLabel");
            }
            get { return mHistLabel; }
        }

        // 閾値下限
        public double HistoFrom
        {
            set
            {
                mHistoFrom = value;
                NotifyPropertyChanged("HistoFrom");
            }
            get { return mHistoFrom; }
        }

        // 閾値上限
        public double HistoTo
        {
            set
            {
                mHistoTo = value;
                NotifyPropertyChanged("HistoTo");

            }
            get { return mHistoTo; }
        }

        /// <summary>
        /// Unlike the other properties, setting IsOver raises no PropertyChanged, so a bound view
        /// only sees a new value when it reads the property again.
        /// </summary>
        public bool IsOver
        {
            set
            {
                mIsOver = value;
            }

            get
            {
                return mIsOver;
            }
        }

        public ViewHistogram()
        {
            // Both collections start empty, so items can be added without a null check.
            mHistoCollection = new SeriesCollection();
            mHistLabel = new ObservableCollection<string>();
        }
    }
    #endregion
}
