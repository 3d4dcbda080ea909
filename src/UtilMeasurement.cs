/*
 * Static helpers for showing measurements. They judge a value against two reference values into a
 * code "0", "1" or "2", then map that code to an icon, localized text and a list filter. Other
 * helpers decode state-flag bits into notes, turn measurement lists into chart values and date
 * labels, format display strings, and pick axis bounds from the reference values and chart data.
 * The Reverse chart helpers must be used as a pair so that values and labels stay aligned.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// 測定に関するユーティリティ
    /// </summary>
    class UtilMeasurement
    {

        //補正値向上検知
        private const byte BIT_FLAG_COMPENSATION = 0x06;                                    //状態フラグ補正ＢＩＴフラグ
        private const byte BIT_FLAG_HIGH_COMPENSATION = 0x04;                               //上昇
        private const byte BIT_FLAG_LOW_COMPENSATION = 0x06;                                //下降
        private const byte BIT_FLAG_COMPENSATION_ERROR = 0x40;                              //補正ＢＩＴフラグ
        private const byte BIT_FLAG_RANGE_OVER = 0x80;                                      //測定値オーバーＢＩＴフラグ

        /// <summary>
        /// 判定を行う
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="ref1">基準値１</param>
        /// <param name="ref2">基準値２</param>
        /// <returns>判定結果</returns>
        public static String JudgeResult(float value, float ref1, float ref2)
        {
            // ref1 is checked first. With ref1 100 and ref2 500, a value of 100 gives "0", 300
            // gives "2" and 501 gives "1".
            if (value <= ref1)
            {
                return "0";
            }
            else if (value > ref2)
            {
                return "1";
            }
            else
            {
                return "2";
            }
        }

        /// <summary>
        /// 判定結果の写真を取得
        /// </summary>
        /// <param name="result">判定結果</param>
        /// <returns></returns>
        public static BitmapImage GetResultPhoto(String result)
        {
            String path = "/Assets/";
            String value = String.Empty;

            // result must not be null, because Equals is called on it; any code other than the
            // three gives null.
            if (result.Equals("0"))
            {
                value += path;
                value += "ic_ok_l@2x.png";
            }
            else if (result.Equals("1"))
            {
                value += path;
                value += "ic_ng_l@2x.png";
            }
            else if (result.Equals("2"))
            {
                value += path;
                value += "ic_caution_l@2x.png";
            }
            if (value != String.Empty)
            {
                return Common.GetBitmapImage(value);
            }
            return null;

        }

        /// <summary>
        /// 判定結果テキストの取得
        /// </summary>
        /// <param name="result">判定結果</param>
        /// <returns></returns>
        public static String GetResultText(String result)
        {
            // Any code other than the three gives an empty string.
            if (result.Equals("0"))
            {
                return Common.GetResource("WD_NM_18");
            }
            else if (result.Equals("1"))
            {
                return Common.GetResource("WD_NM_19");
            }
            else if (result.Equals("2"))
            {
                return Common.GetResource("WD_NM_20");
            }
            return "";

        }

        /// <summary>
        /// 判定結果の取得
        /// </summary>
        /// <param name="resultText">判定結果テキスト</param>
        /// <returns></returns>
        public static String GetResultFromText(string resultText)
        {
            // A valid code passes through unchanged, and anything else becomes an empty string.
            if (resultText.Equals("0"))
            {
                return "0";
            }
            else if (resultText.Equals("1"))
            {
                return "1";
            }
            else if (resultText.Equals("2"))
            {
                return "2";
            }
            return "";

        }

        /// <summary>
        /// 判定結果の取得
        /// </summary>
        /// <param name="index">ListBoxIndex</param>
        /// <returns></returns>
        public static String GetResultFromIndex(int index)
        {
            String result = "";

            // The list order is all, "0", "2", "1". Index 0 and any unknown index give an empty
            // string, which means no filter by result.
            switch (index)
            {
                case 0:
                    //すべて
                    break;
                case 1:
                    result = "0";
                    break;
                case 2:
                    result = "2";
                    break;
                case 3:
                    result = "1";
                    break;
                default:
                    break;

            }
            return result;
        }

        /// <summary>
        /// 補正種目を返す関数
        /// 引数：測定時の状態フラグ
        /// 戻り値："":通常、"WD_NM_30":補正（標準変更）、"WD_NM_31":補正（低RLU変更）
        /// </summary>
        public static String GetCompensationTextFromStateFlag(int stateFlag)
        {
            String stateFlagText = "";                  //測定結果の状態フラグを補正テキストに変換する
            // Only bits 1 and 2 are kept: a flag of 0x45 masks to 0x04 and gives the WD_NM_30
            // text. The return value is the looked-up text, not the key.
            if ((stateFlag & BIT_FLAG_COMPENSATION) == BIT_FLAG_HIGH_COMPENSATION)
            {
                stateFlagText = Common.GetResource("WD_NM_30");
            }
            else if ((stateFlag & BIT_FLAG_COMPENSATION) == BIT_FLAG_LOW_COMPENSATION)
            {
                stateFlagText = Common.GetResource("WD_NM_31");
            }
            else
            {
                stateFlagText = "";
            }
            return stateFlagText;
        }

        /// <summary>
        /// 引数：測定時の状態フラグ
        /// 戻り値："":通常、"WD_NM_32":補正エラー
        /// </summary>
        public static String GetCompensationErrorTextFromStateFlag(int stateFlag)
        {
            String stateFlagText = "";
            // Any flag with bit 6 set, e.g. 0xC0, gives the WD_NM_32 text.
            if ((stateFlag & BIT_FLAG_COMPENSATION_ERROR) == BIT_FLAG_COMPENSATION_ERROR)
            {
                stateFlagText = Common.GetResource("WD_NM_32");       //補正エラー
            }
            else
            {
                stateFlagText = "";
            }
            return stateFlagText;
        }

        /// <summary>
        /// 引数：測定時の状態フラグ
        /// 戻り値："":通常、"WD_NM_33":測定値オーバー
        /// </summary>
        public static String GetRangeOverTextFromStateFlag(int stateFlag)
        {
            String stateFlagText = "";
            // Bit 7 is tested alone, so it can be set together with the compensation bits.
            if ((stateFlag & BIT_FLAG_RANGE_OVER) == BIT_FLAG_RANGE_OVER)
            {
                stateFlagText = Common.GetResource("WD_NM_33");       //測定値オーバー
            }
            else
            {
                stateFlagText = "";
            }
            return stateFlagText;
        }

        //逆順
        public static double[] GetChartSourceWithReverse(List<MeasurementData> dataList)
        {
            // Each value is converted through its text form into a double, and negative values
            // become NaN before the array is reversed.
            double[] array = new Double[dataList.Count];
            for (int i = 0; i < array.Length; i++)
            {
                double value = double.Parse(dataList[i].Value.ToString());
                if (value < 0)
                {
                    value = Double.NaN;
                }

                array[i] = value;
            }
            // Reversing puts the last list item first, which matches GetChartLabelWithReverse.
            Array.Reverse(array);
            return array;
        }

        public static double[] GetChartSource(List<MeasurementData> dataList)
        {
            // This uses the same conversion as GetChartSourceWithReverse but keeps list order.
            double[] array = new Double[dataList.Count];
            for (int i = 0; i < array.Length; i++)
            {
                double value = double.Parse(dataList[i].Value.ToString());
                if (value < 0)
                {
                    value = Double.NaN;
                }

                array[i] = value;
            }
            return array;
        }

        public static List<string> GetChartLabelWithReverse(List<MeasurementData> dataList)
        {
            List<string> list = new List<string>();
            foreach (MeasurementData data in dataList)
            {
                // Dates use UtilDate's month-day format and are reversed afterwards, so label i
                // matches value i of GetChartSourceWithReverse.
                list.Add(UtilDate.GetDateTimeString(data.MeasureDate, UtilDate.FORMAT_M_D));
            }
            list.Reverse();
            return list;
        }

        public static String GetViewPointName(String value)
        {
            return value;
        }

        public static String GetViewMeasureDate(String value)
        {
            return Common.GetResource("WD_NM_17") + " : " + value;
        }

        public static String GetViewMeasurer(String value)
        {
            return Common.GetResource("WD_NM_43") + " : " + value;
        }

        public static String GetViewRefValue1(float value)
        {
            String format = "#,0";
            // The "#,0" format groups thousands and rounds to a whole number, so 1234.6 shows as
            // "1,235".
            return "ー" + Common.GetResource("WD_NM_12") + "(" + Common.GetResource("WD_NM_18") + ") : " + value.ToString(format);
        }

        public static String GetViewRefValue2(float value)
        {
            String format = "#,0";
            // This uses the same whole-number format as GetViewRefValue1, but with a dashed prefix
            // and the WD_NM_13 and WD_NM_20 texts.
            return "---" + Common.GetResource("WD_NM_13") + "(" + Common.GetResource("WD_NM_20") + ") : " + value.ToString(format);
        }


        public static String GetViewRLU(float value)
        {
            // At most one decimal place is kept: 1234.56 gives "1,234.6" and 1000 gives "1,000".
            return string.Format("{0:#,0.#}", value);
        }

        public static String GetViewBiko(String value)
        {
            return value;
        }



        /// <summary>
        /// X軸の最小値を取得する
        /// </summary>
        /// <param name="refValue1">基準値1</param>
        /// <param name="refValue2">基準値2</param>
        /// <param name="valueList">グラフ値</param>
        /// <returns></returns>
        public static Double GetAxisXMinValue(double refValue1, double refValue2, double[] valueList)
        {
            Double minValue = 0;

            // If either reference value is zero or negative, the axis starts at 0.
            Double minRefValue = Math.Min(refValue1, refValue2);

            if (minRefValue <= 0)
            {
                minValue = 0;
            }
            else
            {
                // Otherwise the smaller of the lower reference and the smallest plotted value
                // wins. References 100 and 500 with data [80, 200] give 80, and with data [150]
                // they give 100.
                Double displayMinRLUValue = GetDisplayMinRLUValue(valueList);
                if (displayMinRLUValue > minRefValue)
                {
                    // A data minimum above the lower reference means the reference line is lowest,
                    // so it sets the bound.
                    minValue = minRefValue;
                }
                else
                {
                    minValue = displayMinRLUValue;
                }
            }

            return minValue;
        }

        public static Double GetAxisYMaxValue(double refValue1, double refValue2, double[] valueList)
        {

            Double maxValue = 0;

            // The bound is the larger of the displayed data maximum and a reference: maxRefValue
            // when it is positive, otherwise refValue2. References 100 and 500 give 700 with data
            // [700] and 500 with data [300].
            Double maxRefValue = Math.Max(refValue1, refValue2);

            //最大値が0以下の時、RLU、基準値2高い方に表示
            if (maxRefValue == 0)
            {
                Double displayMaxRLUValue = GetDisplayMaxRLUValue(valueList);
                //RLUの方が高い時
                if (displayMaxRLUValue > refValue2)
                {
                    maxValue = displayMaxRLUValue;
                }
                else
                {
                    maxValue = refValue2;
                }
            }
            else if (maxRefValue > 0)
            {
                Double displayMaxRLUValue = GetDisplayMaxRLUValue(valueList);
                // The data maximum is compared against the higher reference so that both the
                // highest point and the reference lines fall within the axis.
                if (displayMaxRLUValue > maxRefValue)
                {
                    maxValue = displayMaxRLUValue;
                }
                else
                {
                    maxValue = maxRefValue;
                }
            }
            else
            {
                Double displayMaxRLUValue = GetDisplayMaxRLUValue(valueList);
                if (displayMaxRLUValue > refValue2)
                {
                    maxValue = displayMaxRLUValue;
                }
                else
                {
                    maxValue = refValue2;
                }
            }

            return maxValue;
        }


        /// <summary>
        /// Unlike the chart helpers, this reads the raw Values, so negative values are included.
        /// </summary>
        public static double GetMaxRLUValue(List<MeasurementData> dataList)
        {
            return dataList.Max(x => x.Value);
        }

        private static Double GetDisplayMaxRLUValue(Double[] valueList)
        {
            // Empty data gives 1, and a maximum below 1 is raised to 1, so a non-NaN result is
            // never below 1.
            Double maxValue = 1;
            if (valueList.Length != 0)
            {
                maxValue = valueList.Max();
                if (maxValue < 1)
                {
                    maxValue = 1;
                }
            }
            return maxValue;
        }

        private static Double GetDisplayMinRLUValue(Double[] valueList)
        {
            // Empty data gives 0, and negative minimums are raised to 0. NaN also becomes 0;
            // Enumerable.Min returns NaN when any element is NaN, which the chart sources produce
            // for negative values.
            Double minValue = 0;
            if (valueList.Length != 0)
            {
                minValue = valueList.Min();

                if (minValue < 0)
                {
                    minValue = 0;
                }
                else if (Double.IsNaN(minValue))
                {
                    minValue = 0;
                }
            }

            return minValue;
        }
    }
}
