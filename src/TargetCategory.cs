namespace LumitesterSC
{
    /// <summary>
    /// What a bulk-setting import or export works on.
    /// </summary>
    public enum TargetCategory
    {
        Point,
        Tester,
        Plan,
        Tag
    }
}
