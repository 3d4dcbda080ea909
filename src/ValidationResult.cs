/*
 * Holds the outcome of one cell check: a validity flag and a list, never null, that rules append
 * their messages to.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    public class ValidationResult
    {
        // プロパティ
        public bool IsValid { get; set; }
        public List<ValidationErrorMessage> ErrorMessages { get; } = [];
    }
}
