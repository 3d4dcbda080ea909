/*
 * Parse helpers that return 0 or false instead of throwing on bad text. The float, int and uint
 * versions log a failed parse.
 */
namespace LumitesterSC
{
    class UtilParse
    {
        /// <summary>
        /// stringをfloatにパースし、
        /// パース出来ない場合は0を返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float TryParseFloat(string value)
        {
            float rtn = 0;
            // NumberStyles.Any with InvariantCulture accepts thousands separators and a dot
            // decimal, so "1,234.5" gives 1234.5. Null or unparsable text leaves 0 and is logged.
            if (!float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out rtn))
            {
                Common.Log("floatにParseできませんでした");
            }
            return rtn;
        }
        /// <summary>
        /// stringをintにパースし、
        /// パース出来ない場合は0を返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int TryParseInt(string value)
        {
            int rtn = 0;
            // Null or empty returns 0 without logging. int.TryParse uses the current culture, and
            // inputs like "12.0" or "3000000000" fail, giving 0 with a log entry.
            if (string.IsNullOrEmpty(value))
            {
                return rtn;
            }
            if (!int.TryParse(value, out rtn))
            {
                Common.Log("IntにParseできませんでした");
            }
            return rtn;
        }
        /// <summary>
        /// stringをunsigned intにパースし、
        /// パース出来ない場合は0を返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static uint TryParseUInt(string value)
        {
            uint rtn = 0;
            if (string.IsNullOrEmpty(value))
            {
                return rtn;
            }
            // A negative value such as "-1" fails for uint and gives 0.
            if (!uint.TryParse(value, out rtn))
            {
                Common.Log("IntにParseできませんでした");
            }
            return rtn;
        }
        /// <summary>
        /// stringをboolにパースし、
        /// パース出来ない場合はfalseを返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseBool(string value)
        {
            bool rtn = false;
            // Only "true" or "false" in any letter case parse. Anything else, such as "1", gives
            // false without logging.
            bool.TryParse(value, out rtn);
            return rtn;
        }
    }
}
