/*
 * Turns a list of measurement values into a LiveCharts horizontal bar histogram and its view
 * model. CreateHistogramDictionary clamps negatives to zero and groups the values into bins of
 * 100, 500 or 2000. It counts every bin from the lowest to the highest occupied one, giving empty
 * bins 0, keeps at most 100 bins, and then builds the scroll window, a single RowSeries and the
 * axis labels. Values and labels are both reversed so they stay paired. The largest kept count
 * goes into a static field, so GetHistogramMax reflects only the latest call, and UpdateDisplayRLU
 * later replaces the label rule for a new scroll window.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    /// <summary>
    /// ヒストグラム作成クラス
    /// </summary>
    class HistogramMaker
    {
		// 表示範囲外スクロール値
		const int SCROLL_INTERVAL = 5;
		// ラベル出力フォーマット
		const string LABEL_FORMAT = "{0:#,0}";
		// 区間幅
		private static int HISTOGRAM_INTERVAL_100 = 100;
		private static int HISTOGRAM_INTERVAL_500 = 500;
		private static int HISTOGRAM_INTERVAL_2000 = 2000;
		// 表示区間数
		private static int HISTOGRAM_MAX_NUM = 100;
		// ヒストグラム作成に使用する値
		private static double mMaxNum;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public HistogramMaker()
		{
		}

		/// <summary>
		/// ヒストグラム作成
		/// <para>－戻り値：ヒストグラムViewModel(ViewHistogram)</para>
		/// <param name="source">測定データリスト</param>
		/// <param name="intervalType">ヒストグラム_区間幅</param>
		/// </summary>
		public static ViewHistogram CreateHistogramDictionary(List<MeasurementData> source, int intervalType)
		{
			// ヒストグラムViewModel
			ViewHistogram viewModel = new ViewHistogram();
			// 測定データリスト
			List<double> dataList = new List<double>();
			// 区間の間隔
			int intervalValue = 0;
			// 最小値
			long minValue = 0;
			// 最大値
			long maxValue = 0;

			// データリストの負の値を0に変換
			foreach (MeasurementData data in source)
			{
				// Any value below zero is counted in the first bin; for example, -3.2 becomes 0
				// and falls in bin 0.
				double value = data.Value;
				if (value < 0)
				{
					value = 0;
				}
				dataList.Add(value);
			}

			// 区間幅より区間間隔と最大値を決める
			switch (intervalType)
			{
				// The chosen width is the divisor for the grouping below: with type 1, a value of
				// 1234.7 is truncated to 1234 and divided by 500 to give bin 2, which is labelled
				// "1000", the bin's lower bound.
				case 0:
					intervalValue = HISTOGRAM_INTERVAL_100;
					break;
				case 1:
					intervalValue = HISTOGRAM_INTERVAL_500;
					break;
				case 2:
					intervalValue = HISTOGRAM_INTERVAL_2000;
					break;
			}

			// 指定した区間間隔で区切ったデータリスト
			ILookup<int, double> lookup = dataList.ToLookup(x => ((int)x) / intervalValue);
			// 最小となった区間
			minValue = lookup.Min(x => x.Key);
			// 最大となった区間
			maxValue = lookup.Max(x => x.Key);
			// ヒストグラムに表示する区間の最大値が表示設定最大値より大きかったら
			if (maxValue > HISTOGRAM_MAX_NUM * 100)
			{
				// 表示設定最大値とする
				maxValue = minValue + HISTOGRAM_MAX_NUM;
			}

			// ヒストグラム範囲内のデータ
			var dic = Enumerable.Range((int)minValue, (int)(maxValue - minValue + 1)).
				Select(x => new { Range = $"{x * intervalValue}", Count = lookup[x].Count() }).
				ToDictionary(x => x.Range, x => (double)x.Count);
			// 表示の最大値以上の場合、表示最大数にして、表示モードフラグを再表示モードにする
			Dictionary<string, double> rangeDisplayDictionary;
			// ヒストグラムサマリの件数の最大数がHISTOGRAM_MAX_NUMより大きいか
			if (dic.Count > HISTOGRAM_MAX_NUM)
			{
				// 最大数に制限されるレンジ件数辞書
				rangeDisplayDictionary = dic.Skip(0).Take(100).ToDictionary(x => x.Key, x => x.Value);
				// 最大数を超えていることをフラグに入れる
				viewModel.IsOver = true;
			}
			else
			{
				// 最大数に制限なしのレンジ件数辞書
				rangeDisplayDictionary = dic;
				// 最大数を超えていないことをフラグに入れる
				viewModel.IsOver = false;
			}
			// ヒストグラム作成に使用する最大値
			mMaxNum = new List<double>(rangeDisplayDictionary.Values).Max();
			// 区間データのリストを作成する
			List<double> tempValueList = new List<double>(rangeDisplayDictionary.Values);
			// At this point rangeDisplayDictionary holds at most 100 bins. If the top bin index
			// exceeds 10000, the range is cut to min plus 100, and any range still over 100 bins
			// keeps its first 100 and sets IsOver. Reversing puts the lowest bin last.
			tempValueList.Reverse();
			// Labels stay in ascending order here because GetDisplayLabelCollection reverses them
			// itself; GetScrollArea only needs their count.
			List<string> tempLabelList = new List<string>(rangeDisplayDictionary.Keys);
			// 横スクロールの左右の値
			double[] scrollArea = GetScrollArea(tempLabelList, intervalType);
			// 左の値
			viewModel.HistoFrom = scrollArea[0];
			// 右の値
			viewModel.HistoTo = scrollArea[1];
			// ヒストグラムに表示する測定値のビュー
			viewModel.HistoCollection = CreateSeriesCollection(tempValueList, scrollArea[0], scrollArea[1]);
			// ヒストグラムの値ラベル
			viewModel.HistoLabel = GetDisplayLabelCollection(tempLabelList);

			// HistoFrom and HistoTo are positions in the reversed list, not measurement values.
			return viewModel;
		}

		/// <summary>
		/// ヒストグラムの横軸の左右の表示値を作成する
		/// 表示領域は、ラベル数が少ない場合は、ラベルデータのすべて
		/// 多い場合は左に寄るように表示する
		/// </summary>
		/// <param name="labelList">単位ごとの区間</param>
		/// <param name="intervalType">区間の幅がどれかを判断する用</param>
		/// <returns>double配列</returns>
		private static double[] GetScrollArea(List<string> labelList, int intervalType)
		{
			// ラベル数を取得
			int labelCount = labelList.Count;
			// 右の値
			double toValue = 0;
			// 左の値
			double fromValue = 0;

			// The window ends at the label count and spans five positions when there are more than
			// five labels: 12 labels give 7 to 12, which after the reversal are the five lowest
			// bins, while 3 labels give 0 to 3.
			toValue = labelCount;

			// レンジ数が多い場合
			if (labelCount > SCROLL_INTERVAL)
			{
				fromValue = toValue - (double)SCROLL_INTERVAL;
			}
			else
			{
				fromValue = 0d;
				toValue = labelCount;
			}

			return new double[] { fromValue, toValue };
		}

		/// <summary>
		/// ヒストグラムに表示する最大値を返す
		/// </summary>
		/// <returns></returns>
		public static double GetHistogramMax()
		{
			// Returns 0 until CreateHistogramDictionary has run, and afterwards the largest bin
			// count from its latest call, shared by every caller.
			return mMaxNum;
		}

		/// <summary>
		/// ラベル表示変更
		/// </summary>
		public static void UpdateDisplayRLU(SeriesCollection collection, double fromVal, double toVal)
		{
			// Only the first series is changed, and only if it is a RowSeries; otherwise the
			// collection is left as it is.
			if (collection[0] is RowSeries series)
			{
				series.LabelPoint = (point) =>
				{
					// point.Key is the point's index in the series, so labels show only inside the
					// half-open window [fromVal, toVal); with 7 and 12, indexes 7 to 11 get text.
					if (point.Key >= fromVal && point.Key < toVal)
					{
						// For a row series, point.X holds the count; the format adds thousands
						// separators and drops decimals, so 1234 shows as "1,234".
						return string.Format(LABEL_FORMAT, point.X);
					}
					else
					{
						return "";
					}
				};
			}
		}

		/// <summary>
		/// 測定結果グラフ生成(内部関数)
		/// </summary>
		/// <param name="valueList">グラフの値</param>
		/// <param name="fromVal">横軸表示開始位置</param>
		/// <param name="toVal">横軸表示終了位置</param>
		/// <returns>ヒストグラムを作成したSeriesCollection</returns>
		private static SeriesCollection CreateSeriesCollection(List<double> valueList, double fromVal, double toVal)
		{
			// 値の表示
			SeriesCollection collection = new SeriesCollection();
			RowSeries s1 = new RowSeries();
			s1.Values = new ChartValues<double>(valueList);
			s1.MaxRowHeigth = 10;
			s1.Fill = UtilColor.GetRowChartColor();
			s1.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			s1.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			// Data labels must be on for LabelPoint to be used; the rule below then blanks every
			// label outside the initial scroll window.
			s1.DataLabels = true;
			s1.FontSize = 12;
			s1.Foreground = UtilColor.GetRowChartValueColor();
			s1.FontFamily = new System.Windows.Media.FontFamily("MeiryoUI");
			// This is the same label rule as in UpdateDisplayRLU; the two must stay alike so that
			// rescrolling keeps the same format.
			s1.LabelPoint = (point) =>
			{
				if (point.Key >= fromVal && point.Key < toVal)
				{
					return string.Format(LABEL_FORMAT, point.X);
				}
				else
				{
					return "";
				}
			};
			collection.Add(s1);

			return collection;
		}

		/// <summary>
		/// グラフラベル情報作成
		/// </summary>
		/// <param name="labelList">グラフラベル情報</param>
		/// <returns>ObservableCollection</returns>
		private static ObservableCollection<string> GetDisplayLabelCollection(List<string> labelList)
		{
			ObservableCollection<string> displayLabelCollection = new ObservableCollection<string>();

			for (int index = 0; index < labelList.Count; index++)
			{
				displayLabelCollection.Add(labelList[index]);
			}

			// Reversed to match the value order set in CreateHistogramDictionary, so label i names
			// the bar at index i.
			displayLabelCollection = new ObservableCollection<string>(displayLabelCollection.Reverse());

			return displayLabelCollection;
		}
	}
}
