/*
 * Builds text fragments of SQL WHERE clauses from a column name and a value, for callers to join
 * and pass on as search conditions. String values go through
 * SafeSqlString.GetSearchConditionString and are then put in single quotes. Int values are
 * formatted straight into quotes, and column names are inserted exactly as given. The Join methods
 * combine fragments and wrap the result in parentheses.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    public class SearchCondition
    {
        /// <summary>
        /// 条件列をdbの検索条件で使う文字列にして返す。
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static string JoinWithAndCondition(List<string> conditions)
        {
            // Example: ["a = 1", "b = 2"] gives "(a = 1 AND b = 2)"; an empty list gives "()", and
            // a null list makes string.Join throw.
            string queryConditionString = string.Join(" AND ", conditions);

            queryConditionString = "(" + queryConditionString + ")";

            return queryConditionString;
        }

        public static string JoinWitOrCondition(List<string> conditions)
        {
            string queryConditionString = string.Join(" OR ", conditions);

            queryConditionString = "(" + queryConditionString + ")";

            return queryConditionString;
        }



        public static string NotNullOrEmpty(string columnName)
        {
            return string.Format("({0} IS NOT \"\") AND ({0} IS NOT NULL)", columnName);
        }

        public static string NullOrEmpty(string columnName)
        {
            return string.Format("({0} IS NULL OR {0} = '{1}')", columnName, string.Empty);
        }

        public static string Equal(string columnName, string stringValue)
        {
            stringValue = SafeSqlString.GetSearchConditionString(stringValue);
            return string.Format("({0} = '{1}')", columnName, stringValue);
        }

        public static string Equal(string columnName, int intValue)
        {
            // The int is quoted too, e.g. Equal("user_seq", 5) gives "(user_seq = '5')".
            return string.Format("({0} = '{1}')", columnName, intValue);
        }

        public static string NotEqual(string columnName, int intValue)
        {
            return string.Format("({0} != '{1}')", columnName, intValue);
        }

        public static string GreaterThan(string columnName, string value)
        {
            value = SafeSqlString.GetSearchConditionString(value);
            // Unlike Equal and GreaterThanDate, the comparison methods from here to
            // LessThanOrEqual add no parentheses of their own.
            return string.Format("{0} > '{1}'", columnName, value);
        }

        public static string GreaterThanInt(string columnName, int intValue)
        {
            return string.Format("{0} > '{1}'", columnName, intValue);
        }


        public static string GreaterThanOrEqual(string columnName, string value)
        {
            value = SafeSqlString.GetSearchConditionString(value);
            return string.Format("{0} >= '{1}'", columnName, value);
        }

        public static string LessThan(string columnName, string value)
        {
            value = SafeSqlString.GetSearchConditionString(value);
            return string.Format("{0} < '{1}'", columnName, value);
        }

        public static string LessThanOrEqual(string columnName, string value)
        {
            value = SafeSqlString.GetSearchConditionString(value);
            return string.Format("{0} <= '{1}'", columnName, value);
        }

        public static string Between(string columnName, string minValue, string maxValue)
        {
            minValue = SafeSqlString.GetSearchConditionString(minValue);
            maxValue = SafeSqlString.GetSearchConditionString(maxValue);
            // Half-open range: the minimum is included and the maximum excluded, e.g. Between("x",
            // "a", "c") gives "(x >= 'a') AND (x < 'c')".
            return string.Format("({0} >= '{1}') AND ({0} < '{2}')", columnName, minValue, maxValue);
        }
        public static string GreaterThanDate(string columnName, string value)
        {
            value = SafeSqlString.GetSearchConditionString(value);
            return string.Format("({0} > '{1}')", columnName, value);
        }
        public static string HasRemeasureFlag(string columnName)
        {
            // Tests the bit of value 8: a column value of 9 gives 9 & 8 = 8, so the flag is set; 7
            // gives 0, which HasNotRemeasureFlag matches instead.
            return string.Format("({0} & 8) <> 0", columnName);
        }
        public static string HasNotRemeasureFlag(string columnName)
        {
            return string.Format("({0} & 8) = 0", columnName);
        }
    }
}
