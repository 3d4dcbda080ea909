using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LiveCharts;
using LiveCharts.Wpf;

namespace LumitesterSC
{
	/// <summary>
	/// Builds the stacked row chart of the group analysis: one row per group member, split into
	/// the member's pass, caution and fail rates.
	/// </summary>
	internal class StackRowChartMaker
	{
		/// <summary>
		/// Number of rates in a member's list, in the order of GroupAnalysisController.GetResultRate:
		/// pass, caution, fail. UtilColor.resultColorList has the same order.
		/// </summary>
		private const int RESULT_NUM = 3;

		/// <summary>
		/// Rates are fractions that GroupAnalysisController has already rounded up by 0.005; labels
		/// show the whole percent below, so 0.456 + 0.005 becomes "46%".
		/// </summary>
		private const string LABEL_FORMAT = "{0}%";

		/// <summary>
		/// Series titles, in the order of the rates.
		/// </summary>
		private static List<string> mResultStr = new List<string>
		{
			Common.GetResource("WD_NM_18"),
			Common.GetResource("WD_NM_20"),
			Common.GetResource("WD_NM_19")
		};

		/// <summary>
		/// 判定結果の比率の積み上げ横棒グラフを生成する
		/// </summary>
		/// <param name="groupListDict">グループメンバーごとの判定結果の比率</param>
		/// <returns>One series per result; value i of each series belongs to member i.</returns>
		public static SeriesCollection CreateSeriesCollection(Dictionary<GroupUser, List<double>> groupListDict)
		{
			SeriesCollection collection = new SeriesCollection();

			for (int index = 0; index < RESULT_NUM; index++)
			{
				StackedRowSeries rowSeries = new StackedRowSeries();
				rowSeries.Title = mResultStr[index];
				// A member without measurements has an empty list and gets a row of zeros.
				rowSeries.Values = new ChartValues<double>(groupListDict.Values.Select(rates => index < rates.Count ? rates[index] : 0d));
				rowSeries.Fill = UtilColor.resultColorList[index];
				rowSeries.DataLabels = true;
				rowSeries.FontSize = 12.0;
				rowSeries.Foreground = UtilColor.GetRowChartValueColor();
				rowSeries.FontFamily = new System.Windows.Media.FontFamily("MeiryoUI");
				// A rate of 0 has no visible segment, so it gets no label.
				rowSeries.LabelPoint = point => point.X > 0 ? string.Format(LABEL_FORMAT, Math.Floor(point.X * 100)) : "";

				collection.Add(rowSeries);
			}

			return collection;
		}

		/// <summary>
		/// グループメンバー名のラベルを取得する
		/// </summary>
		/// <param name="groupListDict">グループメンバーごとの判定結果の比率</param>
		/// <returns>Member names in the order of the chart rows.</returns>
		public static ObservableCollection<string> CreateStackLabelList(Dictionary<GroupUser, List<double>> groupListDict)
		{
			return new ObservableCollection<string>(groupListDict.Keys.Select(user => user.UserName));
		}

		/// <summary>
		/// 表示領域を取得する
		/// </summary>
		/// <param name="groupListDict">グループメンバーごとの判定結果の比率</param>
		/// <returns>[0] from and [1] to (exclusive) of the visible rows: all members.</returns>
		public static double[] GetScrollArea(Dictionary<GroupUser, List<double>> groupListDict)
		{
			double fromVal = 0;
			double toVal = groupListDict.Count;
			return new double[] { fromVal, toVal };
		}
	}
}
