/*
 * Builds a LiveCharts pie data set with one slice per count, where the count's position picks the
 * slice title and its color from UtilColor.resultColorList.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LumitesterSC
{
    class PieChartMaker
    {
        /// <summary>
        /// The index gives the slice title: 0 is WD_NM_18, 1 is WD_NM_20, 2 is WD_NM_19, and 3 has
        /// no title. As a static initializer, it reads these resources once, before first use.
        /// </summary>
        private static List<string> mResultStr = new List<string>
        {
                 Common.GetResource("WD_NM_18")
                ,Common.GetResource("WD_NM_20")
                ,Common.GetResource("WD_NM_19")
                ,string.Empty
        };

        private static Func<ChartPoint, string> mPointLabel;

        public static SeriesCollection CreateSeriesCollection(List<double> countList)
        {
            List<PieSeries> pieSeriesList = new List<PieSeries>();

            // countList may hold at most four values, the size of mResultStr. A fifth index would
            // throw.
            for (int index = 0; index < countList.Count; index++)
            {
                PieSeries pieSeries = CreatePieSeries(mResultStr[index], countList[index], UtilColor.resultColorList[index]);
                pieSeriesList.Add(pieSeries);
            }

            // データを設定したpieSeriesCollectionを作成する準備
            SeriesCollection pieSeriesCollection = new SeriesCollection();
            foreach (PieSeries pieSeries in pieSeriesList)
            {
                pieSeriesCollection.Add(pieSeries);
            }

            return pieSeriesCollection;
        }

        private static PieSeries CreatePieSeries(string title, double value, SolidColorBrush brush)
        {
            PieSeries pieSeries = new PieSeries()
            {
                Title = title,
                Values = new ChartValues<double> { value },
                DataLabels = false,
                LabelPoint = mPointLabel = chartPoint => string.Format("{0}", title),
                Fill = brush,
                FontFamily = new FontFamily("MeiryoUI"),
                FontSize = 9.0,
                Foreground = new SolidColorBrush(Colors.Gray),
            };
            return pieSeries;
        }
    }
}
