/*
 * Holds validation rules keyed by column index and turns one row of cell values into a single
 * error string. A subclass fills ValidationRules in ConfigureValidationRules. ValidateRow uses
 * only rules already present, so ConfigureValidationRules must run first.
 */
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    /// <summary>
    /// バリデーションチェック基底クラス
    /// </summary>
    public abstract class ValidationBase
    {
        // プロパティ
        protected readonly Dictionary<int, IValidationRule> ValidationRules = [];

        /// <summary>
        /// バリデーションチェック設定
        /// </summary>
        protected abstract void ConfigureValidationRules();

        /// <summary>
        /// バリデーションチェック
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected string ValidateRow(string[] values)
        {
            // 判定結果の列情報を保持するリスト
            List<ValidationErrorMessage> errors = [];

            // 取り込んだ値を1列ずつバリデーションチェックにかける
            for (var i = 0; i < values.Length; i++)
            {
                // Columns without a rule are skipped, and rules keyed beyond the row's length
                // never run.
                if (ValidationRules.TryGetValue(i, out IValidationRule validationRule))
                {
                    // 列番に応じて定義したバリデーションを実施し、
                    // その結果をエラーリストに追加
                    ValidationResult result = validationRule.Validate(values[i]);
                    if (!result.IsValid)
                    {
                        errors.AddRange(result.ErrorMessages);
                    }
                }
            }

            // 詳細情報のリストを置換文字列に変換して返却
            IEnumerable<string> errorDetails = errors
                .OrderBy(e => e.ColumnIndex)
                .Select(e => e.Format());

            // Errors are ordered by column and joined with "|", for example
            // "NameA:msgA|NameB:msgB". A row with no errors gives an empty string.
            return string.Join("|", errorDetails);
        }
    }
}
