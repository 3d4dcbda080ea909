/*
 * Static input checks for the user, account and test-course forms. Each check returns a bool and
 * does not change its input. Most of them reject only an empty string. The mail, password and
 * display-name checks also apply regular expressions, and ExistsSpecialString reports quote,
 * backslash or pipe characters. Any null argument throws, since every check reads Length or passes
 * the value to Regex.
 */
using System.Text.RegularExpressions;

namespace LumitesterSC
{
    class UtilAppTextField
    {
        public static bool ExistsSpecialString(string value)
        {
            // The character class matches a single quote, pipe, double quote or backslash anywhere
            // in the value, so "a|b" returns true and "abc" false.
            System.Text.RegularExpressions.Regex regex = new Regex("['|\\\"\\\\]");
            return regex.IsMatch(value);
        }

        public static bool CheckMailAddress(string mailAddress)
        {
            bool result = false;

            if (mailAddress.Length == 0)
            {
                return false;
            }
            else
            {
                // The pattern is not anchored, so it only needs a matching substring: "x a@bc y"
                // passes. After the @ it needs at least two characters, so "a@bc" passes even
                // without a dot, while "a@b" fails.
                System.Text.RegularExpressions.Regex regex = new Regex("[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+[.a-zA-Z0-9-]+");
                if (regex.IsMatch(mailAddress))
                {
                    result = true;
                }
            }
            return result;
        }

        public static bool CheckPassword(string password)
        {
            // Forbidden characters: double quote, single quote, backslash and pipe.
            var regEx = new Regex("[\\\"'\\\\|\\|]");
            // Requires every character to be printable ASCII from 0x21 to 0x7E, so spaces and
            // non-ASCII letters fail. For example, "pass word" is rejected.
            var regEx2 = new Regex(@"^[\x21-\x7E]+$");

            bool result = false;

            //未入力の場合はfalse
            if (password.Length == 0)
            {
                return false;
            }
            else
            {
                //半角英数字記号がマッチし,特殊文字が含まれていない場合はtrue
                if (regEx2.Match(password).Success && !regEx.IsMatch(password))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts ASCII letters and digits only, so "User01" passes while "user_01" and "ユーザ"
        /// fail.
        /// </summary>
        public static bool CheckDisplayName(string displayName)
        {
            bool result = false;
            //未入力の場合はfalse
            if (displayName.Length == 0)
            {
                return false;
            }
            else
            {
                //半角英数字のみ表示名で許可
                System.Text.RegularExpressions.Regex regex = new Regex("^[0-9a-zA-Z]+$");
                if (regex.IsMatch(displayName))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Only rejects an empty string; any non-empty text, even whitespace, is valid.
        /// </summary>
        public static bool CheckCompany(string company)
        {
            //未入力の場合はfalse
            if (company.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool CheckDepartment(string department)
        {
            //未入力の場合はfalse
            if (department.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool CheckUserID(string userID)
        {
            //未入力の場合はfalse
            if (userID.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private static int GetTextSize(string text)
        {
            return text.Length;
        }

        //テストコース名のverification
        public static bool CheckTestCourseName(string testCourseName)
        {
            //未入力の場合はfalse
            if (testCourseName.Length == 0)
            {
                // Any non-empty name passes, including one made only of spaces.
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
