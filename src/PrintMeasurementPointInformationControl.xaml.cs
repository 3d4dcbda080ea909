/*
 * Shows one measurement point for printing: its photo, QR image and name, then, when a latest
 * measurement exists, the measurer, result, RLU value, a line chart with reference lines, the
 * local measure date and remarks. Callers set Point, LineChartSource and LineChartLabels before
 * the control loads, because the Loaded handler reads them once to fill every element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using LiveCharts.Helpers;

namespace LumitesterSC
{
	public partial class PrintMeasurementPointInformationControl : UserControl
	{
		private MeasurementDataController mDataController;
		private MeasurementPointController mPointController;

		/// <summary>
		/// When null, the display stays as defined in XAML, since DisplayMeasurementData returns at
		/// once.
		/// </summary>
		private MeasurementPoint mPoint;
		private double[] mLineChartSource;
		private List<string> mLineChartLabels;

		public MeasurementPoint Point
		{
			get { return mPoint; }
			set { mPoint = value; }
		}
		public double[] LineChartSource
		{
			get { return mLineChartSource; }
			set { mLineChartSource = value; }
		}
		public List<string> LineChartLabels
		{
			get { return mLineChartLabels; }
			set { mLineChartLabels = value; }
		}

		/// <summary>
		/// Initializes a new instance of the PrintMeasurementPointInformationControl class.
		/// </summary>
		public PrintMeasurementPointInformationControl()
		{
			InitializeComponent();
			mDataController = new MeasurementDataController();
			mPointController = new MeasurementPointController();
		}


		/// <summary>
		/// Occurs when the UserControl is finished loading.
		/// </summary>
		/// <param name="sender">sendObject.</param>
		/// <param name="e">eventArgs.</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The display is filled only from here, so the three properties must be in place
			// before the control loads.
			DisplayMeasurementData();
		}

		/// <summary>
		/// 選択した測定点の測定、画面に表示する
		/// </summary>
		private void DisplayMeasurementData()
		{
			if (mPoint == null)
			{
				return;
			}

			BitmapImage pointImage = Icons.GetDisplayPointImage(mPoint.Photo);
			// The is-check fails for null, so a point without a usable image keeps the image
			// element's existing source.
			if (pointImage is BitmapImage)
			{
				imageMeasurementPoint.Source = pointImage;
			}


			// 測定点の表示
			QRMarker qRMarker = new QRMarker();
			imageQR.Source = qRMarker.CreateQRSource(mPoint.Set, mPoint.Point);
			textBlockMeasurementPoint.Text = UtilMeasurement.GetViewPointName(mPoint.Point);

			// 日付が初期値の場合は、最新の測定がないためにスキップする
			if (UtilDate.IsInitialDateTime(mPoint.LatestMeasurementData.MeasureDate))
			{
				// A point that was never measured hides the measurement border and remarks and
				// stops here, leaving the chart, axes and date unset.
				ChangeVisibility(Visibility.Collapsed);
				return;
			}
			ChangeVisibility(Visibility.Visible);

			// 測定者
			textBlockMeasurer.Text = UtilMeasurement.GetViewMeasurer(mPoint.LatestMeasurementData.Measurer);

			// 最新の判定、判定画像、判定表示色
			if (!string.IsNullOrEmpty(mPoint.LatestMeasurementData.Result))
			{
				// An empty or null result leaves the text, colour and status image at their XAML
				// values, since all three come from the same result string.
				textBlockResult.Text = UtilMeasurement.GetResultText(mPoint.LatestMeasurementData.Result);
				textBlockResult.Foreground = UtilColor.GetResultStrForeground(mPoint.LatestMeasurementData.Result);
				imageStatus.Source = UtilMeasurement.GetResultPhoto(mPoint.LatestMeasurementData.Result);
			}

			// 最新のRLU
			textBlockValue.Text = UtilMeasurement.GetViewRLU(mPoint.LatestMeasurementData.Value);

			// グラフの値とラベル
			double[] chartList = mLineChartSource;
			// Labels are matched to values by position, so LineChartLabels should hold one label
			// per entry of LineChartSource.
			lineChart.Values = chartList.AsChartValues();

			List<string> labelList = mLineChartLabels;
			AxisX.Labels = labelList;

			// Axisの上下限値
			AxisY.MinValue = UtilMeasurement.GetAxisXMinValue(mPoint.RefValue1, mPoint.RefValue2, mLineChartSource);
			// Both bounds are computed from the two reference values and the chart data together.
			AxisY.MaxValue = UtilMeasurement.GetAxisYMaxValue(mPoint.RefValue1, mPoint.RefValue2, mLineChartSource);

			// 基準値
			textBlockRefVal1.Text = UtilMeasurement.GetViewRefValue1(mPoint.RefValue1);
			// The reference line uses the raw value, while the text beside it goes through the
			// display formatter.
			axisRef1.Value = mPoint.RefValue1;

			textBlockRefVal2.Text = UtilMeasurement.GetViewRefValue2(mPoint.RefValue2);
			axisRef2.Value = mPoint.RefValue2;

			// UTCから該当の地域に変換（UIと紐づく時刻文字列）
			string measureDate = UtilDate.ConvertToLocalTimeFromUtcTime(mPoint.LatestMeasurementData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
			// The stored date is treated as UTC, converted to local time and cut to seconds before
			// the view formatter gets it.
			textBlockDate.Text = UtilMeasurement.GetViewMeasureDate(measureDate);

			// 備考
			textBlockBiko.Text = UtilMeasurement.GetViewBiko(mPoint.LatestMeasurementData.Biko);
		}

		private void ChangeVisibility(Visibility isVisible)
		{
			// The measurement details and remarks always change visibility together.
			borderMeasureData.Visibility = isVisible;
			textBlockBiko.Visibility = isVisible;
		}
	}
}
