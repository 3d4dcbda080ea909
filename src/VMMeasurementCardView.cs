/*
 * Two view models back a card-style screen of measurement results. VMMeasurementCardView owns an
 * ObservableCollection of ViewMeasurementCard items, and each item describes one card. Each card
 * keeps the raw MeasurementData and, in separate fields, the strings, images, brush, chart values,
 * reference values and visibility flags that are shown for it. Every display property setter
 * stores its value and then passes the property's own name to NotifyPropertyChanged from
 * ViewModelBase. The Data setter is the one exception and does not call it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using LiveCharts;

namespace LumitesterSC
{
    /// <summary>
    /// 測定結果画面(カード形式)表示用ビューモデル(周りこみカード毎に(n+1個の枠(データ削除枠、カード数が一つの時はデータ削除不可とするため+1としてる))生成される)
    /// </summary>
    internal class VMMeasurementCardView
    {
        /// <summary>
        /// The constructor fills this with an empty collection, so it is non-null until something
        /// assigns null through the DataSource setter.
        /// </summary>
        private ObservableCollection<ViewMeasurementCard> mDataSource;

        /// <summary>
        /// DataSource
        /// </summary>
        public ObservableCollection<ViewMeasurementCard> DataSource
        {
            get
            {
                return mDataSource;
            }

            set
            {
                // Assigning a new collection swaps the reference silently. This class does not
                // derive from ViewModelBase and sends no change notice, so anything still holding
                // the old collection keeps using it.
                mDataSource = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMMeasurementCardView()
        {
            // The collection starts empty, and cards are added to it afterwards.
            mDataSource = new ObservableCollection<ViewMeasurementCard>();

        }
    }
    /// <summary>
    /// 測定結果画面(カード形式)表示用リストビュー(実データの表示のためのビューモデル)
    /// </summary>
    internal class ViewMeasurementCard: ViewModelBase
    {
        /// <summary>
        /// This field holds the source measurement. The display fields below are separate values,
        /// so changing this object does not update them.
        /// </summary>
        private MeasurementData mData;

        /// <summary>
        /// Point, Value, MeasureDate and ResultString are kept as strings, so any number or date
        /// formatting happens before they are assigned.
        /// </summary>
        private string mPoint;
        private string mValue;
        private BitmapImage mPhoto;
        private BitmapImage mResult;
        private string mResultString;
        private SolidColorBrush mResultForeground;
        private string mMeasureDate;
        /// <summary>
        /// ChartSource is typed as the LiveCharts IChartValues interface, so any chart value
        /// collection that implements it can be assigned.
        /// </summary>
        private IChartValues mChartSource;
        /// <summary>
        /// Both reference values default to 0f until they are assigned.
        /// </summary>
        private float mRefValue1;
        private float mRefValue2;
        /// <summary>
        /// MaxValue and MinValue are doubles, while the reference values are floats. All of them
        /// start at 0.
        /// </summary>
        private double mMaxValue;
        private double mMinValue;
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so both visibility flags start as Visible
        /// until a setter changes them.
        /// </summary>
        private Visibility mVisibilityRefValue;
        private Visibility mVisibilityReMeasure;

        /// <summary>
        /// 測定値情報
        /// </summary>
        public MeasurementData Data
        {
            set
            {
                // This setter makes no NotifyPropertyChanged call, unlike every other setter in
                // this class. Replacing Data leaves the card's displayed properties as they were.
                mData = value;
            }
            get
            {
                return mData;
            }

        }


        /// <summary>
        /// 測定点
        /// </summary>
        public string Point
        {
            get
            {
                return mPoint;
            }

            set
            {
                mPoint = value;
                // The name is passed as a string literal rather than through nameof. Renaming the
                // property therefore means editing this literal too, and the same holds for every
                // setter below.
                NotifyPropertyChanged("Point");
            }
        }
        /// <summary>
        /// 測定値
        /// </summary>
        public string Value
        {
            get
            {
                return mValue;
            }

            set
            {
                mValue = value;
                NotifyPropertyChanged("Value");
            }
        }
        /// <summary>
        /// 測定写真
        /// </summary>
        public BitmapImage Photo
        {
            get
            {
                return mPhoto;
            }

            set
            {
                mPhoto = value;
                NotifyPropertyChanged("Photo");
            }
        }
        /// <summary>
        /// 判定
        /// </summary>
        public BitmapImage Result
        {
            get
            {
                return mResult;
            }

            set
            {
                mResult = value;
                NotifyPropertyChanged("Result");
            }
        }
        /// <summary>
        /// 判定を文字列で
        /// </summary>
        public string ResultString
        {
            get
            {
                return mResultString;
            }

            set
            {
                mResultString = value;
                NotifyPropertyChanged("ResultString");
            }
        }
        /// <summary>
        /// 判定文字色
        /// </summary>
        public SolidColorBrush ResultForeground
        {
            get
            {
                return mResultForeground;
            }

            set
            {
                mResultForeground = value;
                NotifyPropertyChanged("ResultForeground");
            }
        }
        /// <summary>
        /// 測定日時
        /// </summary>
        public string MeasureDate
        {
            get
            {
                return mMeasureDate;
            }

            set
            {
                mMeasureDate = value;
                NotifyPropertyChanged("MeasureDate");
            }
        }
        /// <summary>
        /// グラフの値
        /// </summary>
        public IChartValues ChartSource
        {
            get
            {
                return mChartSource;
            }

            set
            {
                mChartSource = value;
                NotifyPropertyChanged("ChartSource");
            }
        }

        /// <summary>
        /// 目安値１
        /// </summary>
        public float RefValue1
        {
            get
            {
                return mRefValue1;
            }

            set
            {
                mRefValue1 = value;
                // The setter stores the value and notifies without comparing it to the old one.
                // Assigning the same value again still calls NotifyPropertyChanged.
                NotifyPropertyChanged("RefValue1");
            }
        }

        /// <summary>
        /// 目安値２
        /// </summary>
        public float RefValue2
        {
            get
            {
                return mRefValue2;
            }

            set
            {
                mRefValue2 = value;
                NotifyPropertyChanged("RefValue2");
            }
        }

        /// <summary>
        /// 目安値の最大値
        /// </summary>
        public double MaxValue
        {
            get
            {
                return mMaxValue;
            }

            set
            {
                mMaxValue = value;
                // Nothing here checks that MaxValue is at least MinValue or lies within the
                // reference values. Callers have to set them consistently.
                NotifyPropertyChanged("MaxValue");
            }
        }

        /// <summary>
        /// 目安値の最小値
        /// </summary>
        public double MinValue
        {
            get
            {
                return mMinValue;
            }

            set
            {
                mMinValue = value;
                NotifyPropertyChanged("MinValue");
            }
        }

        /// <summary>
        /// 目安値グラフの表示状態
        /// </summary>
        public Visibility VisibilityRefValue
        {
            get
            {
                return mVisibilityRefValue;
            }

            set
            {
                mVisibilityRefValue = value;
                NotifyPropertyChanged("VisibilityRefValue");
            }
        }

        /// <summary>
        /// 写真とデータの入力枠の表示状態
        /// </summary>
        public Visibility VisibilityReMeasure
        {
            get
            {
                return mVisibilityReMeasure;
            }

            set
            {
                mVisibilityReMeasure = value;
                // The two visibility properties are independent. Setting one does not change the
                // other.
                NotifyPropertyChanged("VisibilityReMeasure");
            }
        }
    }



}
