namespace LumitesterSC
{
    /// <summary>
    /// Positions of the start and end dates of a search period.
    /// </summary>
    public enum Date
    {
        FORMAT_START,
        FORMAT_END
    }
}
