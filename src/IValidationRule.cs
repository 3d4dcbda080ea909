namespace LumitesterSC
{
    /// <summary>
    /// A check of one CSV column's value.
    /// </summary>
    public interface IValidationRule
    {
        ValidationResult Validate(string value);
    }
}
