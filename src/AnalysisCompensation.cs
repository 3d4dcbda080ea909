namespace LumitesterSC
{
    /// <summary>
    /// The state icons of a result: temperature compensated up or down, error, out of range.
    /// </summary>
    public enum AnalysisCompensation
    {
        PLUS,
        MINUS,
        ERROR,
        OVER
    }
}
