/*
 * Doubles each single quote, so it's becomes it''s, ready to sit inside a quoted SQL literal.
 */
namespace LumitesterSC
{
    public class SafeSqlString
    {
        public static string GetSearchConditionString(string value)
        {
            string replacedStr = value;
            if (value.Contains("'"))
            {
                replacedStr = value.Replace("'", "''");
            }

            return replacedStr;
        }
    }
}
