/*
 * Plain data holder pairing an integer industry category code with its name; both setters store
 * any value, including null for the name, without checks.
 */
namespace LumitesterSC
{
    /// <summary>
    /// 業種クラス
    /// </summary>
    class Industry
    {
        // 業種区分
        private int mIndustryKbn;
        // 業種
        private string mIndustryType;

        /// <summary>
        /// 取得：業種区分
        /// </summary>
        public int IndustryKbn
        {
            get
            {
                return mIndustryKbn;
            }
            set
            {
                mIndustryKbn = value;
            }
        }

        /// <summary>
        /// 取得：業種
        /// </summary>
        public string IndustryType
        {
            get
            {
                return mIndustryType;
            }
            set
            {
                mIndustryType = value;
            }
        }
    }
}
