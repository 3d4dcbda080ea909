/*
 * Checks one cell value against its column's settings and collects every failure rather than
 * stopping at the first. A single result can therefore hold several messages, each tagged with the
 * column index and header name. Subclasses call this first and append their own checks to the
 * returned result.
 */
namespace LumitesterSC
{
	/// <summary>
	/// 入力のバリデーションチェック基底クラス
	/// </summary>
	public class BaseValidationRule : IValidationRule
    {
        /// <summary>
        /// 測定Excel取込時のバリデーションク基底クラス
        /// </summary>
        public BaseValidationRule(
            int columnIndex,
            string headerName,
            bool isRequired = false,
            bool checkInvalidChars = false,
            int? maxLength = null)
        {
            ColumnIndex = columnIndex;
            HeaderName = headerName;
            IsRequired = isRequired;
            CheckInvalidChars = checkInvalidChars;
            MaxLength = maxLength;

        }

        public virtual ValidationResult Validate(string value)
        {
            // The result starts valid; each failed check adds a message and clears IsValid, and
            // nothing sets it back to true.
            ValidationResult ret = new()
            {
                IsValid = true
            };

            // 必須入力チェック
            if (IsRequired && !ImportValidator.HasRequiredValue(value))
            {
                ret.ErrorMessages.Add(new ValidationErrorMessage
                {
                    ColumnIndex = ColumnIndex,
                    HeaderName = HeaderName,
                    Message = Common.GetResource(Common.MsgID.WD_ERR_51)
                });
                ret.IsValid = false;
            }

            // 必須入力ではなく、値がない場合は以降のチェックは行わない
            if (string.IsNullOrEmpty(value) && !IsRequired)
            {
                // An empty optional value passes without the character and length checks. A
                // missing required value is not returned here and still runs through them.
                return ret;
            }

            // 使用不可文字チェック
            if (CheckInvalidChars && ImportValidator.HasInvalidChars(value))
            {
                ret.ErrorMessages.Add(new ValidationErrorMessage
                {
                    ColumnIndex = ColumnIndex,
                    HeaderName = HeaderName,
                    Message = Common.GetResource(Common.MsgID.WD_ERR_50)
                });
                ret.IsValid = false;
            }

            // 文字数チェック
            if (MaxLength.HasValue && !ImportValidator.IsWithinMaxLength(value, MaxLength.Value))
            {
                // The resource text takes MaxLength as its {0}, so with MaxLength 20 the message
                // shows 20.
                ret.ErrorMessages.Add(new ValidationErrorMessage
                {
                    ColumnIndex = ColumnIndex,
                    HeaderName = HeaderName,
                    Message = string.Format(Common.GetResource(Common.MsgID.WD_ERR_47), MaxLength.Value)  //半角{0}文字までです
                });
                ret.IsValid = false;
            }
            return ret;
        }

        // プロパティ
        protected readonly bool IsRequired;
        protected readonly bool CheckInvalidChars;
        protected readonly int? MaxLength;
        /// <summary>
        /// HeaderName and ColumnIndex are set once in the constructor and copied into every error
        /// message, including those added by subclasses, so the row formatter can label and sort
        /// them.
        /// </summary>
        protected readonly string HeaderName;
        protected readonly int ColumnIndex;
    }
}
