/*
 * View models for the list-style measurement result screen. VMMeasurementListView holds an
 * observable list of ViewMeasurementList rows. Each row carries one measurement's display fields
 * and the source MeasurementData. It also has three string lists, each with a selected index, for
 * a point set, a point and a measurer, plus edit-enable and checkbox flags. FormattedValue is the
 * only computed property: it is derived from Value on read, which is why the Value setter
 * announces both names. Data and MeasureType store without notifying, and every other setter
 * stores its value and notifies unconditionally.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// 測定結果画面(リスト形式)表示用ビューモデル
    /// </summary>
    internal class VMMeasurementListView : ViewModelBase
    {
        private ObservableCollection<ViewMeasurementList> mDataSource;

        /// <summary>
        /// DataSource
        /// </summary>
        public ObservableCollection<ViewMeasurementList> DataSource
        {
            get
            {
                return mDataSource;
            }

            set
            {
                mDataSource = value;
                // A null collection is stored but not announced, so a bound view keeps the old
                // list while the getter already returns null. A non-null collection is announced
                // even when it is the same instance.
                if (mDataSource != null)
                {
                    NotifyPropertyChanged("DataSource");
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMMeasurementListView()
        {
            // Starts as an empty collection so rows can be added straight away.
            mDataSource = new ObservableCollection<ViewMeasurementList>();
        }
    }

    /// <summary>
    /// 測定結果画面(リスト形式)表示用リストビュー
    /// </summary>
    public class ViewMeasurementList : ViewModelBase
    {
        /// <summary>
        /// Data is the source record and raises no notification. The display fields are separate
        /// values that changing Data does not refresh.
        /// </summary>
        private MeasurementData mData;
        private string mSet;
        private string mPoint;
        private string mValue;
        private BitmapImage mPhoto;
        private BitmapImage mResult;
        private System.Windows.Media.ImageSource mQRSource;
        private string mMeasureDate;
        private string mMeasurer;
        /// <summary>
        /// RefVal1 and RefVal2 are floats and BaseLine is a double; all three are stored
        /// independently with no ordering or range check.
        /// </summary>
        private float mRefVal2;
        private float mRefVal1;
        /// <summary>
        /// ChartSource is a plain array, and the setter announces only a newly assigned array, so
        /// changing elements of the same array is not reported.
        /// </summary>
        private double[] mChartSource;
        private double mBaseLine;
        private string mBiko;
        private string mDeviceName;
        private string mMeasureNo;
        private string mPlanName;
        private string mStepNo;

        /// <summary>
        /// The three choice lists are plain List&lt;string&gt;, which does not report Add or
        /// Remove. A bound view updates only when a whole new list is assigned through its setter.
        /// </summary>
        private List<string> _pointSetList;
        private List<string> mPointList;
        private List<string> mMeasurerList;

        /// <summary>
        /// -1 is the WPF selector value for no selection, so a new row shows nothing chosen in any
        /// of the three lists until an index is set.
        /// </summary>
        private int mSelectedPointSetIndex = -1;
        private int mSelectedPointIndex = -1;
        private int mSelectedMeasurerIndex = -1;

        /// <summary>
        /// mIsPointEnabled and mCanEditPointSet start true, so a new row is editable until a caller
        /// turns these off.
        /// </summary>
        private bool mIsPointEnabled = true;

        public ViewMeasurementList()
        {
            // The lists are assigned through the properties rather than the fields, so
            // notifications fire during construction, when nothing is subscribed yet. The only
            // effect is that the lists start non-null and empty.
            PointSetList = new List<string>();
            PointList = new List<string>();
            MeasurerList = new List<string>();
        }
        /// <summary>
        /// 測定値情報
        /// </summary>
        public MeasurementData Data
        {
            set
            {
                mData = value;
            }
            get
            {
                return mData;
            }
        }

        /// <summary>
        /// 項目
        /// </summary>
        public string Set
        {
            get
            {
                return mSet;
            }

            set
            {
                mSet = value;
                NotifyPropertyChanged("Set");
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
                NotifyPropertyChanged("Point");
            }
        }

        /// <summary>
        /// 値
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
                // FormattedValue has no setter or field of its own, so it is announced here
                // whenever Value changes. Without this second call, a bound formatted display
                // would keep the old number.
                NotifyPropertyChanged("FormattedValue");
            }
        }

        /// <summary>
        /// 桁区切り表示用の値
        /// </summary>
        public string FormattedValue
        {
            get
            {
                // Null or empty input is returned unchanged, so null stays null rather than
                // becoming an empty string.
                if (string.IsNullOrEmpty(mValue))
                {
                    return mValue;
                }

                long value;
                // Only whole numbers that fit in a long are reformatted. Under a culture whose
                // group separator is a comma, "1234567" becomes "1,234,567". "12.5", "abc" or a
                // number beyond the long range fails TryParse and is returned as stored. Both the
                // parsing and the N0 grouping follow the current culture.
                if (long.TryParse(mValue, out value))
                {
                    return value.ToString("N0");
                }

                return mValue;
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
        /// QR貼付け画像
        /// </summary>
        public System.Windows.Media.ImageSource QRSource
        {
            get
            {
                return mQRSource;
            }

            set
            {
                mQRSource = value;
                NotifyPropertyChanged("QRSource");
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
        /// 測定者
        /// </summary>
        public string Measurer
        {
            get
            {
                return mMeasurer;
            }

            set
            {
                mMeasurer = value;
                NotifyPropertyChanged("Measurer");
            }
        }

        /// <summary>
        /// 目安値２
        /// </summary>
        public float RefVal2
        {
            get
            {
                return mRefVal2;
            }

            set
            {
                mRefVal2 = value;
                NotifyPropertyChanged("RefVal2");
            }
        }

        /// <summary>
        /// 目安値１
        /// </summary>
        public float RefVal1
        {
            get
            {
                return mRefVal1;
            }

            set
            {
                mRefVal1 = value;
                NotifyPropertyChanged("RefVal1");
            }
        }

        /// <summary>
        /// グラフの値
        /// </summary>
        public double[] ChartSource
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
        /// 基準値
        /// </summary>
        public double BaseLine
        {
            get
            {
                return mBaseLine;
            }

            set
            {
                mBaseLine = value;
                NotifyPropertyChanged("BaseLine");
            }
        }
        /// <summary>
        /// 備考
        /// </summary>
        public string Biko
        {
            get
            {
                return mBiko;
            }

            set
            {
                mBiko = value;
                NotifyPropertyChanged("Biko");
            }
        }

        /// <summary>
        /// 端末名
        /// </summary>
        public string DeviceName
        {
            get
            {
                return mDeviceName;
            }

            set
            {
                mDeviceName = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// 管理No
        /// </summary>
        public string MeasureNo
        {
            get
            {
                return mMeasureNo;
            }

            set
            {
                mMeasureNo = value;
                NotifyPropertyChanged("MeasureNo");
            }
        }

        /// <summary>
        /// 計画書NO
        /// </summary>
        public string PlanName
        {
            get
            {
                return mPlanName;
            }

            set
            {
                mPlanName = value;
                NotifyPropertyChanged("PlanName");
            }
        }

        /// <summary>
        /// ステップNo
        /// </summary>
        public string StepNo
        {
            get
            {
                return mStepNo;
            }

            set
            {
                mStepNo = value;
                NotifyPropertyChanged("StepNo");
            }
        }

        public List<string> PointSetList
        {
            get
            {
                return _pointSetList;
            }
            set
            {
                _pointSetList = value;
                NotifyPropertyChanged("PointSetList");
            }
        }

        public List<string> PointList
        {
            get
            {
                return mPointList;
            }

            set
            {
                mPointList = value;
                NotifyPropertyChanged("PointList");
            }
        }

        public List<string> MeasurerList
        {
            get
            {
                return mMeasurerList;
            }

            set
            {
                mMeasurerList = value;
                NotifyPropertyChanged("MeasurerList");
            }
        }

        /// <summary>
        /// The index is not checked against PointSetList's length, and assigning a new list does
        /// not reset it. A caller that assigns a new list must set the index again to keep it in
        /// range.
        /// </summary>
        public int SelectedPointSetIndex
        {
            get
            {
                return mSelectedPointSetIndex;
            }

            set
            {
                mSelectedPointSetIndex = value;
                NotifyPropertyChanged("SelectedPointSetIndex");
            }
        }

        public int SelectedPointIndex
        {
            get
            {
                return mSelectedPointIndex;
            }

            set
            {
                mSelectedPointIndex = value;
                NotifyPropertyChanged("SelectedPointIndex");
            }
        }

        public int SelectedMeasurerIndex
        {
            get
            {
                return mSelectedMeasurerIndex;
            }

            set
            {
                mSelectedMeasurerIndex = value;
                NotifyPropertyChanged("SelectedMeasurerIndex");
            }
        }

        /// <summary>
        /// Independent of CanEditPointSet: either can be false while the other stays true.
        /// </summary>
        public bool IsPointEnabled
        {
            get
            {
                return mIsPointEnabled;
            }
            set
            {
                mIsPointEnabled = value;
                NotifyPropertyChanged("IsPointEnabled");
            }
        }

        private bool mCanEditPointSet = true;

        public bool CanEditPointSet
        {
            get
            {
                return mCanEditPointSet;
            }
            set
            {
                mCanEditPointSet = value;
                NotifyPropertyChanged("CanEditPointSet");
            }
        }

        /// <summary>
        /// チェックボックスの入力を受け取る（表示）
        /// </summary>
        private bool mIsSelected;
        /// <summary>
        /// IsSelected and IsDeleteChecked are separate flags; setting one never changes the other.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                mIsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private int mMeasureType;
        /// <summary>
        /// MeasureType starts at 0 and stores without notification, so a bound view does not see
        /// later changes.
        /// </summary>
        public int MeasureType
        {
            get
            {
                return mMeasureType;
            }
            set
            {
                mMeasureType = value;
            }
        }

        private string mTag;
        /// <summary>
        /// Tag is a free string that this class only stores and announces; nothing here reads it.
        /// </summary>
        public string Tag
        {
            get
            {
                return mTag;
            }
            set
            {
                mTag = value;
                NotifyPropertyChanged("Tag");
            }
        }

        /// <summary>
        /// Starts as Visibility.Visible, the enum default, so the part bound to it shows until a
        /// caller hides it.
        /// </summary>
        private Visibility mVisibleReMeasure;
        /// <summary>
        /// 再測定の表示、非表示
        /// </summary>
        public Visibility VisibleReMeasure
        {
            set
            {
                mVisibleReMeasure = value;
                NotifyPropertyChanged("VisibleReMeasure");
            }
            get { return mVisibleReMeasure; }
        }

        /// <summary>
        /// チェックボックスに入力されているかどうか
        /// </summary>
        private bool mIsDeleteChecked;
        /// <summary>
        /// Like the other flags, this notifies on each assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsDeleteChecked
        {
            get
            {
                return mIsDeleteChecked;
            }
            set
            {
                mIsDeleteChecked = value;
                NotifyPropertyChanged("IsDeleteChecked");
            }
        }
    }
}
