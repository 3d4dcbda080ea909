/*
 * Holds one column's error; Format joins the header and message with a colon, as in
 * "Header:Message".
 */
namespace LumitesterSC
{
    /// <summary>
    /// バリデーションチェックエラー情報
    /// </summary>
    public class ValidationErrorMessage
    {
        // プロパティ
        public int ColumnIndex { get; set; }
        public string HeaderName { get; set; }
        public string Message { get; set; }

        public string Format()
        {
            return HeaderName + ":" + Message;
        }
    }
}
