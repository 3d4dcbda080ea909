/*
 * Returns true when the given version number is 336 or higher, and false below that.
 */
using System.Data.SQLite;
using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// バージョンチェックのユーティリティクラスです。
    /// </summary>
    class UtilCheckVersion
    {
        /// <summary>
        /// 測定者管理導入バージョン判定
        /// </summary>
        public static bool JudgeMeasureNoVersion(int currentVersion)
        {

            if (336 <= currentVersion)
            {
                return true;
            }

            return false;
        }
    }
}
