/*
 * Validates a numeric cell. Character and length checks are turned off, so the base class runs
 * only the required check. A non-empty value must then be numeric and, when both bounds were
 * given, within range. Each failure adds a message to the same result.
 */
namespace LumitesterSC
{
    /// <summary>
    /// 数値系の文字入力相当の判定 ※数値系 単位ごとのチェックに使用する ※マイナスの数値対応のため全角数字はNGとする
    /// </summary>
    public class NumericValidationRule : BaseValidationRule
    {
        public NumericValidationRule(
            int columnIndex,
            string headerName,
            bool isRequired = false,
            float? minValue = null,
            float? maxValue = null)
            : base(columnIndex, headerName, isRequired, checkInvalidChars: false, maxLength: null)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public override ValidationResult Validate(string value)
        {
            ValidationResult ret = base.Validate(value);

            // 空白ではなければ数値チェック
            if (!string.IsNullOrEmpty(value))
            {
                // 数値判定
                if (!ImportValidator.IsNumeric(value))
                {
                    ret.ErrorMessages.Add(new ValidationErrorMessage
                    {
                        ColumnIndex = ColumnIndex,
                        HeaderName = HeaderName,
                        Message = Common.GetResource(Common.MsgID.WD_ERR_49)  //数値のみ入力する項目に数値以外の文字列が入力されています
                    });
                    ret.IsValid = false;
                }
                // 指定範囲内か
                else if (_minValue != null && _maxValue != null && !ImportValidator.IsInRange(value, _minValue.Value, _maxValue.Value))
                {
                    ret.ErrorMessages.Add(new ValidationErrorMessage
                    {
                        ColumnIndex = ColumnIndex,
                        HeaderName = HeaderName,
                        Message = string.Format(Common.GetResource(Common.MsgID.WD_ERR_48), 999999) //0～999999の設定値
                    });
                    ret.IsValid = false;
                }
            }
            return ret;
        }

        // プロパティ
        private readonly float? _minValue;
        /// <summary>
        /// The bounds are fixed at construction, and null means that bound was not given.
        /// </summary>
        private readonly float? _maxValue;
    }
}
