/*
 * Replaces the seven characters that ImportValidator.HasInvalidChars rejects with percent codes,
 * and ReverseConvert restores them; null or empty input comes back unchanged. For example, Convert
 * turns a,b into a%2Cb, and ReverseConvert turns that back into a,b.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    public static class CsvSpecialCharacterConverter
    {
        private static readonly Dictionary<string, string> _replacements = new Dictionary<string, string>
        {
            { ",",  "%2C" },
            { "\"", "%22" },
            { "\n", "%0A" },
            { "\r", "%0D" },
            { "#",  "%23" },
            { "'",  "%27" },
            { "\t", "%09" }
        };

        public static string Convert(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            string result = input;
            foreach (var kvp in _replacements)
            {
                // Each pass works on the previous result, handling one character at a time.
                result = result.Replace(kvp.Key, kvp.Value);
            }
            return result;
        }

        public static string ReverseConvert(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            string result = input;
            foreach (var kvp in _replacements)
            {
                result = result.Replace(kvp.Value, kvp.Key); // 逆置換
            }
            return result;
        }
    }
}
