/*
 * Maps judgement result codes to display brushes and supplies fixed colours for row charts. The
 * result colours live in one shared static list, indexed pass, caution, fail and grey, and
 * GetResultStrForeground picks an entry from it by code. The chart methods create a new brush on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LumitesterSC
{
    class UtilColor
    {
        //判定結果の表示色リスト
        public static List<SolidColorBrush> resultColorList = new List<SolidColorBrush>{ new SolidColorBrush(Color.FromRgb(119, 196, 168)),   //合格色
                                                                                         new SolidColorBrush(Color.FromRgb(253, 242, 119)),   //注意色
                                                                                         new SolidColorBrush(Color.FromRgb(246, 56 , 84 )),   //不合格色
                                                                                         new SolidColorBrush(Color.FromRgb(162, 178, 189))    //グレー色
                                                                                    };

        /// <summary>
        /// Returns the shared brush from resultColorList rather than a copy, so every caller shows
        /// the same instance. For example, "1" gives index 2 (fail) and "2" gives index 1
        /// (caution). Null, "", "3" or any other string gives grey.
        /// </summary>
        public static SolidColorBrush GetResultStrForeground(String value)
        {
            // This initial brush is always replaced by one of the branches below.
            SolidColorBrush result = new SolidColorBrush();
            //"0は合格色
            if (value == "0")
            {
                result = resultColorList[0];
            }
            //"1"は不合格色
            else if(value == "1")
            {
                result = resultColorList[2];
            }
            //"2"は注意色
            else if (value == "2")
            {
                result = resultColorList[1];
            }
            //それ以外はグレー色
            else
            {
                result = resultColorList[3];
            }
            return result;
        }

        /// <summary>
        /// Each call builds a new, unfrozen brush, so callers can change it without affecting
        /// others.
        /// </summary>
        public static SolidColorBrush GetRowChartColor()
        {
            return new SolidColorBrush(Color.FromRgb(176, 227, 255));
        }

        public static SolidColorBrush GetRowChartValueColor()
        {
            return new SolidColorBrush(Color.FromRgb(99, 97, 111));
        }
    }
}
