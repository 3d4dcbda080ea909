using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    /// <summary>
    /// The countries and regions, and Japan's prefectures, that a user chooses from. A user's
    /// CountryKbn and AreaKbn are the position in these lists plus one.
    /// </summary>
    public static class RegionArea
    {
        private const int REGION_COUNT = 104;
        private const int AREA_COUNT = 48;
        /// <summary>The first country of the list is Japan.</summary>
        private const string JAPAN_KEY = "WD_RJN_00";

        public static bool IsJapan(string country)
        {
            return country != null && country == Common.GetResource(JAPAN_KEY);
        }

        public static List<string> GetRegionList()
        {
            return Enumerable.Range(0, REGION_COUNT).Select(i => Common.GetResource(string.Format("WD_RJN_{0:00}", i))).ToList();
        }

        public static List<string> GetAreaList()
        {
            return Enumerable.Range(0, AREA_COUNT).Select(i => Common.GetResource(string.Format("WD_AREA_{0:00}", i))).ToList();
        }
    }
}
