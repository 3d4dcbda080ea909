/*
 * Validates a text cell as a display name. The shared required, character and length checks run
 * first. A non-empty value is then tested against the display-name character rule, and any failure
 * is added to the same result.
 */
namespace LumitesterSC
{
    /// <summary>
    /// 半角英数、かな漢字半角カナ、アンダーバー_の入力（サイト名、装置名）
    /// </summary>
    public class AlphanumericValidationRule : BaseValidationRule
    {
        public AlphanumericValidationRule(
            int columnIndex,
            string headerName,
            bool isRequired = false,
            bool checkInvalidChars = false,
            int? maxLength = null)
            : base(columnIndex, headerName, isRequired, checkInvalidChars, maxLength)
        {
        }

        public override ValidationResult Validate(string value)
        {
            // Base errors are kept, so one value can carry both a base error and the display-name
            // error below.
            ValidationResult ret = base.Validate(value);

            // 半角英数、かな漢字半角カナ、アンダーバー_の入力（サイト名、装置名）
            if (!string.IsNullOrEmpty(value) && !UtilAppTextField.CheckDisplayName(value))
            {
                ret.ErrorMessages.Add(new ValidationErrorMessage
                {
                    ColumnIndex = ColumnIndex,
                    HeaderName = HeaderName,
                    Message = Common.GetResource(Common.MsgID.WD_ERR_55)
                });
                ret.IsValid = false;
            }

            return ret;
        }
    }
}
