using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static partial class CalcHelpers
    {
        /// <summary>Every cell of the result holds the error (the text functions' answer to a bad argument).</summary>
        public static void FillWithError(ref CellGrid3 grid, CalcError error)
        {
            for (int row = 0; row < grid.Rows; row++)
            {
                for (int column = 0; column < grid.Columns; column++)
                {
                    grid[row, column] = new CalcValue { Error = error };
                }
            }
        }

        /// <summary>
        /// A value as a plain object that serializes as a JSON primitive (the AI functions' data): a
        /// number, text or logical as it is, an error as its text (#DIV/0! ...), a user object's
        /// text, nothing for an empty value.
        /// </summary>
        public static object ToPlainValue(FormatContext culture, IIndexedValues values, CalcValue value)
        {
            switch (value.Kind)
            {
                case CellValueType2.Error:
                    return CalcErrors.GetErrorText(value.Error);
                case CellValueType2.UserDefined:
                    object user = value.GetObject(values);
                    return user == null ? null : System.Convert.ToString(user, culture);
                default:
                    return value.ToObject(values);
            }
        }

        /// <summary>The value as text in the culture (numbers formatted, TRUE/FALSE), or its conversion error.</summary>
        public static string ToText(ref CalcError error, IIndexedValues scope, CalcValue value, FormatContext culture)
        {
            return ValueConverter.ToText(value, ref error, scope, culture);
        }

        /// <summary>
        /// A value as VALUETOTEXT and ARRAYTOTEXT show it: an error as its text (#DIV/0! ...), any
        /// other value as text in the call's culture (a value with no text form gives "").
        /// </summary>
        public static string ValueToText(IEvaluationContext context, CalcValue value)
        {
            if (value.Kind == CellValueType2.Error)
            {
                return CalcErrors.GetErrorText(value.Error);
            }
            CalcError error = CalcError.None;
            string text = ValueConverter.ToText(value, ref error, context.Scope, context.Culture);
            return error == CalcError.None ? (text ?? string.Empty) : string.Empty;
        }

        /// <summary>Whether an argument is a reference of more than one area, which the text functions refuse.</summary>
        public static bool HasMultipleAreas(List<RangeReference> arguments)
        {
            foreach (RangeReference argument in arguments)
            {
                if (argument != null && argument.AreaCount > 1)
                {
                    return true;
                }
            }
            return false;
        }

        private static readonly string[] ThaiDigits = { "ศูนย์", "หนึ่ง", "สอง", "สาม", "สี่", "ห้า", "หก", "เจ็ด", "แปด", "เก้า" };

        private static readonly string[] ThaiPlaces = { "", "สิบ", "ร้อย", "พัน", "หมื่น", "แสน" };

        /// <summary>
        /// A whole number in Thai words (BAHTTEXT): six-digit groups joined by ล้าน (million); ten
        /// is สิบ, twenty ยี่สิบ, and a last 1 after higher digits is เอ็ด (11 สิบเอ็ด, 101
        /// หนึ่งร้อยเอ็ด); 0 is ศูนย์. The sign is the caller's.
        /// </summary>
        public static string ToThaiText(long number)
        {
            if (number < 0)
            {
                number = -number;
            }
            if (number == 0)
            {
                return ThaiDigits[0];
            }
            StringBuilder text = new StringBuilder();
            long millions = number / 1000000;
            int rest = (int)(number % 1000000);
            if (millions > 0)
            {
                text.Append(ToThaiText(millions)).Append("ล้าน");
            }
            for (int place = 5; place >= 0; place--)
            {
                int digit = rest / (int)System.Math.Pow(10, place) % 10;
                if (digit == 0)
                {
                    continue;
                }
                if (place == 1)
                {
                    text.Append(digit == 1 ? string.Empty : digit == 2 ? "ยี่" : ThaiDigits[digit]).Append(ThaiPlaces[1]);
                }
                else if (place == 0)
                {
                    text.Append(digit == 1 && number > 9 ? "เอ็ด" : ThaiDigits[digit]);
                }
                else
                {
                    text.Append(ThaiDigits[digit]).Append(ThaiPlaces[place]);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// SUBSTITUTE with an instance: only the instance-th occurrence of oldText (counted from the
        /// left, case-sensitive, occurrences not overlapping) is replaced; text without it, or an
        /// empty oldText, comes back as it is; an instance below 1 is #VALUE!.
        /// </summary>
        public static string SubstituteInstance(ref CalcError error, string text, string oldText, string newText, double instance)
        {
            if (instance < 1d)
            {
                error = CalcError.Value;
                return string.Empty;
            }
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldText))
            {
                return text ?? string.Empty;
            }
            long wanted = (long)System.Math.Truncate(instance);
            int position = -1;
            for (long found = 0; found < wanted; found++)
            {
                position = text.IndexOf(oldText, position < 0 ? 0 : position + oldText.Length, System.StringComparison.Ordinal);
                if (position < 0)
                {
                    return text;
                }
            }
            return text.Substring(0, position) + (newText ?? string.Empty) + text.Substring(position + oldText.Length);
        }

        /// <summary>
        /// PROPER: the first letter of each word upper case and the others lower case, a word
        /// beginning after any character that is no letter (so "2-way" becomes "2-Way"), in the
        /// culture the formula is calculated in.
        /// </summary>
        public static string ToProperCase(IEvaluationOptions options, string text)
        {
            System.Globalization.CultureInfo culture = options?.Culture != null ? (System.Globalization.CultureInfo)options.Culture : System.Globalization.CultureInfo.InvariantCulture;
            StringBuilder result = new StringBuilder(text.Length);
            bool afterLetter = false;
            foreach (char c in text)
            {
                result.Append(afterLetter ? char.ToLower(c, culture) : char.ToUpper(c, culture));
                afterLetter = char.IsLetter(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// A search text with wildcards as a regular expression: * any run of characters, ? any one
        /// character, ~ before *, ? or ~ that character itself; everything else literal.
        /// </summary>
        public static string WildcardToPattern(string text)
        {
            StringBuilder pattern = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '~' && i + 1 < text.Length && (text[i + 1] == '*' || text[i + 1] == '?' || text[i + 1] == '~'))
                {
                    pattern.Append(System.Text.RegularExpressions.Regex.Escape(text[++i].ToString()));
                }
                else if (c == '*')
                {
                    pattern.Append(".*");
                }
                else if (c == '?')
                {
                    pattern.Append('.');
                }
                else
                {
                    pattern.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
                }
            }
            return pattern.ToString();
        }

        /// <summary>
        /// TEXTSPLIT's pieces of a line: the text cut at every occurrence of any of the delimiters
        /// (tried in their order at each position), empty pieces kept when keepEmpty is set (the
        /// caller drops them itself when asked to ignore them).
        /// </summary>
        public static string[] SplitAtDelimiters(string text, string[] delimiters, bool keepEmpty)
        {
            return text.Split(delimiters, keepEmpty ? System.StringSplitOptions.None : System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The argument's cell for result position (row, column) as a logical value: a logical as it
        /// is, a number true unless 0, text TRUE or FALSE (in any case), an empty or omitted argument
        /// false, an error cell its error and other text #VALUE!.
        /// </summary>
        public static bool GetBoolean(ICalcState context, RangeReference argument, ref CalcError error, int row, int column)
        {
            CalcValue value = GetArgumentCell(argument, row, column);
            switch (value.Kind)
            {
                case CellValueType2.Logical:
                    return value.Logical;
                case CellValueType2.Number:
                    return value.Number != 0d;
                case CellValueType2.Text:
                    if (string.Equals(value.Text, "TRUE", System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (!string.Equals(value.Text, "FALSE", System.StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Value;
                    }
                    return false;
                case CellValueType2.Error:
                    error = value.Error;
                    return false;
                default:
                    return false;
            }
        }
    }
}
