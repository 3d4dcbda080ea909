/*
 * Formats a packed firmware version number as dotted text.
 */
using Microsoft.Win32;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// 文字列へ変換に関するユーティリティ
    /// </summary>
    class UtilToString
    {
        /// <summary>
        /// ファームバージョンの数値を文字列に変換する
        /// </summary>
        /// <param name="version">変換する数値</param>
        /// <returns></returns>
        public static string versionIntToString(int version)
        {
            // Bits 8 and up give the first part, bits 4 to 7 the second and bits 0 to 3 the third;
            // 0x123 (291) becomes "1.2.3".
            int num = version >> 8;
            int num2 = (version & 240) >> 4;
            int num3 = version & 15;
            return num.ToString() + "." + num2.ToString() + "." + num3.ToString();
        }
    }
}
