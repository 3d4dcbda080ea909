/*
 * Moves a chart's visible X range by a fixed step of 5. Moving down clamps at 0 and moving up
 * clamps at the data count, and each clamp resets the window to exactly 5 wide.
 */
namespace LumitesterSC
{
    /// <summary>
    /// グラフの描画に関するメソッドを定義するためのクラス
    /// </summary>
    class UtilGraph
    {
        private const int SCROLL_INTERVAL = 5;

        /// <summary>
        /// 右側矢印を押したときのグラフのX軸を移動する処理
        /// </summary>
        public static double[] DownRowChartDisplayArea(double from, double to)
        {
            // Example: 10..15 becomes 5..10, while 3..8 drops below 0 and is clamped to 0..5. Any
            // start at or below 0 also gives 0..5.
            double[] listDispArea = { from, to };

            if (listDispArea[0] > 0)
            {
                listDispArea[0] = listDispArea[0] - SCROLL_INTERVAL;
                listDispArea[1] = listDispArea[1] - SCROLL_INTERVAL;
                if (listDispArea[0] < 0)
                {
                    listDispArea[0] = 0;
                    listDispArea[1] = SCROLL_INTERVAL;
                }
            }
            else
            {
                listDispArea[0] = 0;
                listDispArea[1] = SCROLL_INTERVAL;
            }

            return listDispArea;
        }

        /// <summary>
        /// 左側矢印を押したときのグラフのX軸を移動する処理
        /// </summary>
        public static double[] UpRowChartDisplayArea(double from, double to, int dataNum)
        {
            // Example with dataNum 12: 5..10 becomes 10..15, which passes 12 and is clamped to
            // 7..12. An end already at or past 12 also gives 7..12.
            double[] listDispArea = { from, to };

            if (listDispArea[1] < dataNum)
            {
                listDispArea[0] = listDispArea[0] + SCROLL_INTERVAL;
                listDispArea[1] = listDispArea[1] + SCROLL_INTERVAL;
                if (listDispArea[1] > dataNum)
                {
                    listDispArea[0] = dataNum - SCROLL_INTERVAL;
                    listDispArea[1] = dataNum;
                }
            }
            else
            {
                listDispArea[0] = dataNum - SCROLL_INTERVAL;
                listDispArea[1] = dataNum;
            }

            return listDispArea;
        }
    }
}
