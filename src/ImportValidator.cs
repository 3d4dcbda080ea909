/*
 * Single-value checks for imported CSV fields. Each returns true when the value is acceptable,
 * except HasInvalidChars, which returns true when there is a problem.
 */
using System;

namespace LumitesterSC
{
    public static class ImportValidator
    {
        /// <summary>
        /// TryParse without a culture argument uses the current culture.
        /// </summary>
        public static bool IsNumeric(string value) => float.TryParse(value, out _);

        /// <summary>
        /// A null value gives a null comparison result, which counts as false.
        /// </summary>
        public static bool IsWithinMaxLength(string value, int maxLen) => value?.Length <= maxLen;

        public static bool HasInvalidChars(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            char[] invalidChars = { ',', '"', '#', '\'', '\n', '\r', '\t' };
            return value.IndexOfAny(invalidChars) != -1;
        }

        public static bool HasRequiredValue(string value) => !string.IsNullOrEmpty(value);

        public static bool IsInRange(string value, float min, float max)
        {
            if (!float.TryParse(value, out float numeric)) return false;
            return numeric >= min && numeric <= max;
        }
    }
}
