/*
 * One row of the all-data analysis list: a measurement's descriptive fields, its judgment as text
 * and as an icon, two reference values, its database row id, tags and the re-measure check's
 * visibility. Every setter stores the value and raises PropertyChanged under that property's name,
 * so a row can be changed in place and bound views follow. Most values are held as display
 * strings; only the reference values, row id, tags, icon and visibility are typed.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace LumitesterSC
{
    public class ViewAnalysisAllData : ViewModelBase
    {
        private string mMeasureDate;            // 測定日
        private string mSet;                    // セット
        private string mPoint;                  // POINT
        /// <summary>
        /// The measured value is stored as text, so number formatting is done by whoever fills the
        /// row.
        /// </summary>
        private string mValue;                  // 測定値
        private string mResult;                 // 判定
        /// <summary>
        /// Image shown for the judgment next to, or instead of, the Result text.
        /// </summary>
        private BitmapImage mResultIcon;             // 判定（アイコンにしたバージョン)
        /// <summary>
        /// The reference values are floats and stay 0 until set.
        /// </summary>
        private float mRefValue1;               // 規格値①
        private float mRefValue2;               // 規格値②
        private string mMeasurer;               // 測定者名
        private string mDepartment;             // 測定者部署
        private string mBiko;                   // 備考
        /// <summary>
        /// Database row id of the measurement, used to identify the row. It is 0 until set.
        /// </summary>
        private int mRowId;                     // データ・ベース・ロウID
        private string mPlan;                 // 測定プラン名
        private string mSerialNo;               // シリアル番号
        /// <summary>
        /// No list is created here, so Tag is null until a list is assigned.
        /// </summary>
        private List<string> mTag;              // タグ
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, until set.
        /// </summary>
        private Visibility mVisibilityReMeasure;   // 再測定（チェックボタン）

        /// <summary>
        ///  測定日
        /// </summary>
        public string MeasureDate
        {
            set
            {
                mMeasureDate = value;
                NotifyPropertyChanged("MeasureDate");
            }
            get { return mMeasureDate; }
        }

        /// <summary>
        ///  セット
        /// </summary>
        public string Set
        {
            set
            {
                mSet = value;
                NotifyPropertyChanged("Set");
            }
            get { return mSet; }
        }

        /// <summary>
        ///  POINT
        /// </summary>
        public string Point
        {
            set
            {
                mPoint = value;
                NotifyPropertyChanged("Point");
            }
            get { return mPoint; }
        }

        /// <summary>
        ///  測定値
        /// </summary>
        public string Value
        {
            set
            {
                mValue = value;
                NotifyPropertyChanged("Value");
            }
            get { return mValue; }
        }

        /// <summary>
        ///  判定
        /// </summary>
        public string Result
        {
            set
            {
                mResult = value;
                NotifyPropertyChanged("Result");
            }
            get { return mResult; }
        }

        /// <summary>
        ///  判定（アイコン）
        /// </summary>
        public BitmapImage ResultIcon
        {
            set
            {
                mResultIcon = value;
                NotifyPropertyChanged("ResultIcon");
            }
            get { return mResultIcon; }
        }


        /// <summary>
        ///  規格値①
        /// </summary>
        public float RefValue1
        {
            set
            {
                mRefValue1 = value;
                NotifyPropertyChanged("RefValue1");
            }
            get { return mRefValue1; }
        }

        /// <summary>
        ///  規格値②
        /// </summary>
        public float RefValue2
        {
            set
            {
                mRefValue2 = value;
                NotifyPropertyChanged("RefValue2");
            }
            get { return mRefValue2; }
        }

        /// <summary>
        ///  測定者（アカウント名）
        /// </summary>
        public string Measurer
        {
            set
            {
                mMeasurer = value;
                NotifyPropertyChanged("Measurer");
            }
            get { return mMeasurer; }
        }

        /// <summary>
        ///  部署
        /// </summary>
        public string Department
        {
            set
            {
                mDepartment = value;
                NotifyPropertyChanged("Department");
            }
            get { return mDepartment; }
        }

        /// <summary>
        ///  備考
        /// </summary>
        public string Biko
        {
            set
            {
                mBiko = value;
                NotifyPropertyChanged("Biko");
            }
            get { return mBiko; }
        }

        /// <summary>
        ///  RowID
        /// </summary>
        public int RowId
        {
            set
            {
                mRowId = value;
                NotifyPropertyChanged("RowId");
            }
            get { return mRowId; }
        }

        /// <summary>
        ///  測定プラン名
        /// </summary>
        public string Plan
        {
            set
            {
                mPlan = value;
                NotifyPropertyChanged("Plan");
            }
            get { return mPlan; }
        }

        /// <summary>
        ///  シリアル番号
        /// </summary>
        public string SerialNo
        {
            set
            {
                mSerialNo = value;
                NotifyPropertyChanged("SerialNo");
            }
            get { return mSerialNo; }
        }

        /// <summary>
        ///  タグ
        /// </summary>
        public List<string> Tag
        {
            // Replacing the list raises a notification, but adding to or removing from the current
            // list does not, because List<string> has no change events.
            set
            {
                mTag = value; 
                NotifyPropertyChanged("Tag");
            }
            get { return mTag; }
        }

        /// <summary>
        ///  再測定（チェックボタン）
        /// </summary>
        public Visibility VisibilityReMeasure
        {
            set
            {
                mVisibilityReMeasure = value;
                NotifyPropertyChanged("VisibilityReMeasure");
            }
            get
            {
                return mVisibilityReMeasure;
            }
        }

    }
}
