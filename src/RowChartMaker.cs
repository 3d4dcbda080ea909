/*
 * Builds the single-series horizontal RLU bar chart: one bar per distinct measurement point, using
 * the first value seen for each point, negatives clamped to zero, in reversed order.
 * GetDisplayLabelCollection deduplicates and reverses the points the same way, so label i names
 * bar i. Value labels appear only on bars whose index lies in a half-open range, which starts as
 * all bars and is narrowed later through UpdateDisplayRLU.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LiveCharts;
using LiveCharts.Wpf;

namespace LumitesterSC
{
	internal class RowChartMaker
	{
		private const int SCROLL_INTERVAL = 5;

		/// <summary>
		/// Thousands separator and no decimals; 12345.6 prints as 12,346.
		/// </summary>
		private const string LABEL_FORMAT = "{0:#,0}";

		/// <summary>
		/// RLUの横棒グラフを生成する
		/// </summary>
		/// <param name="valueList">測定データのリスト</param>
		/// <returns></returns>
		public static SeriesCollection CreateSeriesCollection(List<MeasurementData> valueList)
		{
			SeriesCollection collection = new SeriesCollection();

			RowSeries rowSeries = new RowSeries();

			/*
			 * 同一の測定点が複数ある場合に横棒も複数表示してしまうのを避ける
			 * リスト化された値から先に同一の測定点があるかチェックし、
			 * ある場合は次の測定点を確認するようにする
			 */
			List<double> valueSource = GetDisplayDataList(valueList);

			rowSeries.Values = new ChartValues<double>(valueSource);
			rowSeries.MaxRowHeigth = 10;
			rowSeries.Fill = UtilColor.GetRowChartColor();
			rowSeries.DataLabels = true;
			rowSeries.FontSize = 12.0;
			rowSeries.Foreground = UtilColor.GetRowChartValueColor();
			rowSeries.FontFamily = new System.Windows.Media.FontFamily("MeiryoUI");

			// The range [0, bar count) covers every bar, so all value labels start visible.
			double[] displayArea = GetScrollArea(valueList);
			var fromVal = displayArea[0];
			var toVal = displayArea[1];
			// Key is the bar index and X the bar length; bars outside [fromVal, toVal) get an
			// empty label.
			rowSeries.LabelPoint = point => point.Key >= fromVal && point.Key < toVal ? string.Format(LABEL_FORMAT, point.X) : "";

			collection.Add(rowSeries);

			return collection;
		}

		/// <summary>
		/// RLUの表示領域を取得する
		/// </summary>
		/// <param name="valueList">測定データのリスト</param>
		/// <returns></returns>
		public static double[] GetScrollArea(List<MeasurementData> valueList)
		{
			// Counts the deduplicated bars, not the raw list, so repeated entries for a point do
			// not widen the range.
			double listCount = GetDisplayDataList(valueList).Count;
			double fromVal = 0;
			double toVal = listCount;
			return new double[] { fromVal, toVal };
		}

		/// <summary>
		/// 測定データのリストから測定点ごとに最初の値を取り出し（負の値は0とする）、逆順にしたリストを取得する
		/// </summary>
		/// <param name="source">値を取り出す測定データのリスト</param>
		/// <returns></returns>
		private static List<double> GetDisplayDataList(List<MeasurementData> source)
		{
			List<double> values = new List<double>();
			List<string> points = new List<string>();

			foreach (MeasurementData item in source)
			{
				// Only the first entry for each point counts. Example: (A,5),(B,-3),(A,9),(C,7)
				// gives 5,0,7, which is reversed to 7,0,5.
				if (!points.Contains(item.Point))
				{
					double val = item.Value;
					if (val < 0d)
					{
						val = 0d;
					}
					values.Add(val);
					points.Add(item.Point);
				}
			}

			// 逆順にする
			values = values.Reverse<double>().ToList<double>();
			return values;
		}

		/// <summary>
		/// 測定データのリストから重複を除いた測定点名のリストを取得する
		/// </summary>
		/// <param name="source">重複を除いた測定点名のリストを取得する測定データのリスト</param>
		/// <returns></returns>
		public static ObservableCollection<string> GetDisplayLabelCollection(List<MeasurementData> source)
		{
			ObservableCollection<string> points = new ObservableCollection<string>();

			foreach (MeasurementData item in source)
			{
				// Keeps the same first-seen order as GetDisplayDataList, so after both reversals
				// the labels and bars line up by index.
				if (!points.Contains(item.Point))
				{
					points.Add(item.Point);
				}
			}

			// 逆順にする
			points = new ObservableCollection<string>(points.Reverse<string>().ToList());

			return points;
		}

		/// <summary>
		/// RLUの横棒グラフのラベル表示範囲のみを更新する
		/// </summary>
		/// <param name="collection">値を更新する横棒グラフ</param>
		/// <param name="fromVal">ラベルを表示する範囲の開始位置</param>
		/// <param name="toVal">ラベルを表示する範囲の終了位置（この位置は含まない）</param>
		public static void UpdateDisplayRLU(SeriesCollection collection, double fromVal, double toVal)
		{
			// Only the first series is touched; if it is not a RowSeries, as yields null and the
			// labels stay unchanged.
			var series = collection[0] as RowSeries;

			if (series is RowSeries)
			{
				// Replaces the label callback with a new closure over fromVal and toVal, so only
				// that index range shows values.
				series.LabelPoint = point => point.Key >= fromVal && point.Key < toVal ? string.Format(LABEL_FORMAT, point.X) : "";
			}
		}
	}
}
