using System.Text;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the values of a part's JSON the way its elements hold them: flags written as "1"/"0"
    /// or true/false (ToBoolean, k), text (ReadString), an element's text content (b: a string, or
    /// the text items of its "c_" list joined), and values kept whole for writing back
    /// (ReadObject, d).
    /// </summary>
    internal static class ExtValueReader
    {
        public static bool ToBoolean(object value) => JsonHelper.IsTrue(value);

        public static bool k(object value) => JsonHelper.IsTrue(value);

        /// <summary>
        /// Moves to the next value and reads it as text; null for JSON null.
        /// </summary>
        public static string ReadString(JsonReader reader) => JsonValues.ToText(JsonValues.ReadScalar(reader, true));

        /// <summary>
        /// Moves to the next value and reads it whole: an object as an element, an array as a list.
        /// </summary>
        public static object ReadObject(JsonReader reader) => JsonValues.ReadScalar(reader, true);

        public static object d(JsonReader reader) => ReadObject(reader);

        /// <summary>
        /// Moves to an element's content and reads its text: the string itself, or the text items
        /// of a list joined in order (null when there is none).
        /// </summary>
        public static string b(JsonReader reader)
        {
            object content = JsonValues.ReadScalar(reader, true);
            ReaderList items = content as ReaderList;
            if (items == null)
            {
                return JsonValues.ToText(content);
            }
            StringBuilder text = null;
            foreach (object item in items)
            {
                string part = item as string;
                if (part != null)
                {
                    (text ?? (text = new StringBuilder())).Append(part);
                }
            }
            return text?.ToString();
        }
    }
}
