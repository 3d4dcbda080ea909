/*
 * Bindable row for one measurement point in a test course. It holds the point name, photo, display
 * name, two reference values and step number as text, the checkbox state, and the model point.
 * Every setter except Point raises PropertyChanged with its property name on each set.
 */
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    public class ViewTestCourseContent : ViewModelBase
    {
        private MeasurementPoint mPoint;                    //測定ポイント
        private string mPointName;                          //測定ポイント名
        private BitmapImage mPhoto;                         //テストコース内の測定ポイント写真一覧   
        private string mSmartDisplayPointName;              //SmartLux表示基板テストコース内の測定ポイント名
        /// <summary>
        /// The reference values and step are kept as strings, so whoever fills them decides the
        /// formatting.
        /// </summary>
        private string mRefValue1;                          //ET軸許容範囲基準値
        private string mRefValue2;                          //FX軸許容範囲基準値
        private string mStepNumber;                         //ステップ
        private bool mIsCheckMeasurementPoint;              //チェックボックス選択状態

        public MeasurementPoint Point
        {
            get
            {
                return this.mPoint;
            }
            set
            {
                // Point is stored without notification, so bindings to it are not refreshed when
                // it changes.
                this.mPoint = value;
            }
        }

        public string PointName
        {
            get
            {
                return this.mPointName;
            }
            set
            {
                this.mPointName = value;
                NotifyPropertyChanged("PointName");
            }
        }

        public BitmapImage Photo
        {
            get
            {
                return this.mPhoto;
            }
            set
            {
                this.mPhoto = value;
                // Replacing the image notifies, so a bound image element shows the new photo.
                NotifyPropertyChanged("Photo");
            }
        }

        public string SmartDisplayPointName
        {
            get
            {
                return this.mSmartDisplayPointName;
            }
            set
            {
                this.mSmartDisplayPointName = value;
                NotifyPropertyChanged("SmartDisplayPointName");
            }
        }

        public string RefValue1
        {
            get
            {
                return this.mRefValue1;
            }
            set
            {
                this.mRefValue1 = value;
                NotifyPropertyChanged("RefValue1");
            }
        }

        public string RefValue2
        {
            get
            {
                return this.mRefValue2;
            }
            set
            {
                this.mRefValue2 = value;
                NotifyPropertyChanged("RefValue2");
            }
        }

        public string StepNumber
        {
            get
            {
                return this.mStepNumber;
            }
            set
            {
                this.mStepNumber = value;
                NotifyPropertyChanged("StepNumber");
            }
        }

        public bool IsCheckMeasurementPoint
        {
            get
            {
                return this.mIsCheckMeasurementPoint;
            }
            set
            {
                // Raised even when the value is the same, so each assignment refreshes any bound
                // checkbox.
                this.mIsCheckMeasurementPoint = value;
                NotifyPropertyChanged("IsCheckMeasurementPoint");
            }
        }
    }
}
