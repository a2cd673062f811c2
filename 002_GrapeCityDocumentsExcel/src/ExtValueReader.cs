using System.Globalization;
using System.Text;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the values of a part's JSON the way its elements hold them: flags written as "1"/"0"
    /// or true/false (ToBoolean, k), text (ReadString), an element's text content (b: a string, or
    /// the text items of its "c_" list joined), and values kept whole for writing back
    /// (ReadObject, d), a conditional format threshold's value (l) and an element's colour (t).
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
        public static string ReadText(JsonReader reader)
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

        /// <summary>
        /// A conditional format threshold's value (a cfvo's val) by the threshold's kind: a number
        /// for the number kinds when the text is one; otherwise a formula, kept with its leading
        /// "=" (as ThresholdValue.IsFormula tells it). A value read as a number stays a number.
        /// </summary>
        public static object ToThresholdValue(CfvoType kind, object value)
        {
            if (value == null)
            {
                return null;
            }
            string text = value as string;
            if (text == null)
            {
                return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            double number;
            if (kind != CfvoType.Formula && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            return text.StartsWith("=", System.StringComparison.Ordinal) ? text : "=" + text;
        }

        /// <summary>
        /// The colour a colour element gives (a CT_Color: auto, rgb, theme or indexed, with its
        /// tint), as FontReader reads a font's colour.
        /// </summary>
        public static ThemeColor2 ReadColor(ReaderElement element)
        {
            ReaderList attributes = element.e;
            return FontReader.Color(name => JsonValues.ToText(attributes[name]));
        }

        /// <summary>
        /// A rule's formula as the rule keeps it: with its leading "=" (the parts write it
        /// without).
        /// </summary>
        public static string ToRuleFormula(string formula)
        {
            if (formula == null)
            {
                return null;
            }
            return formula.StartsWith("=", System.StringComparison.Ordinal) ? formula : "=" + formula;
        }
    }
}
