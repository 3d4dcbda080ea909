namespace LumitesterSC
{
    /// <summary>
    /// How far a guest has come in turning into a cloud user. Stored by name.
    /// </summary>
    public enum CloudEnablementPhase
    {
        None,
        Registered,
        Certified,
        Completed
    }
}
