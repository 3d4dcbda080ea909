/*
 * A WPF user control for one measurement point. Its setters only store values (point, photo,
 * result, measured value and date, two reference values, maximum range, chart values) in private
 * fields for callers to read back. Clicks on the measure button go to one handler set through a
 * property, with this control as the sender.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for CardMeasurementPointControl.xaml
    /// </summary>
    public partial class CardMeasurementPointControl : UserControl
    {
        private IChartValues mChartDataSource;
        private float mRefValue1;
        private float mRefValue2;
        private double mMaxRange;
        private string mPoint;
        private string mPhoto;
        private string mResult;
        private float mValue;
        private string mMeasureDate;
        /// <summary>
        /// The MeasureButtonClicked property sets this delegate directly, so a new handler replaces
        /// the previous one rather than adding to it.
        /// </summary>
        private event RoutedEventHandler mMeasureButtonClicked;

        public CardMeasurementPointControl()
        {
            InitializeComponent();
        }

        public string Point { get => mPoint; set => mPoint = value; }
        public string Photo { get => mPhoto; set => mPhoto = value; }
        public string Result { get => mResult; set => mResult = value; }
        public float Value { get => mValue; set => mValue = value; }
        public string MeasureDate { get => mMeasureDate; set => mMeasureDate = value; }



        public IChartValues ChartDataSource
        {
            get => mChartDataSource;
            set
            {
                mChartDataSource = value;
            }
        }

        public float RefValue1
        {
            set
            {
                mRefValue1 = value;
            }
            get { return mRefValue1; }

        }

        public float RefValue2
        {
            set
            {
                mRefValue2 = value;
            }
            get { return mRefValue2; }
        }

        /// <summary>
        /// Stored in mMaxRange, not under a field named after the property.
        /// </summary>
        public double MaxValue
        {
            set
            {
                mMaxRange = value;
            }
            get { return mMaxRange; }

        }


        public RoutedEventHandler MeasureButtonClicked
        {
            get => mMeasureButtonClicked;
            set => mMeasureButtonClicked = value;
        }

        private void buttonMeasure_Click(object sender, RoutedEventArgs e)
        {
            // If no handler is set, the click is ignored; invoking a null delegate would throw
            // NullReferenceException.
            if (mMeasureButtonClicked != null)
                mMeasureButtonClicked(this, e);

        }
    }
}
