namespace LumitesterSC
{
    /// <summary>
    /// Builds the text after ORDER BY.
    /// </summary>
    public static class SortDescriptor
    {
        public static string JoinWithOrderCondition(string column, bool ascending)
        {
            return column + (ascending ? " ASC" : " DESC");
        }

        /// <summary>
        /// The test-course transaction keeps its index as TEXT: it is ordered as a number, so that
        /// point 10 comes after point 2.
        /// </summary>
        public static string JoinWithOrderConditionTestCourseTransaction(string column, bool ascending)
        {
            return JoinWithOrderCondition("CAST(" + column + " AS INTEGER)", ascending);
        }
    }
}
