using System;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One shared instance of a value converter per converter type (b), for the writers that turn
    /// model values into file values through it (GenericParser&lt;TIn, TOut, TConverter&gt;.b.azq).
    /// </summary>
    internal static class GenericParser<TIn, TOut, TConverter>
    {
        public static readonly TConverter b = Activator.CreateInstance<TConverter>();
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The escaping of text for the workbook files (the _xHHHH_ form of ST_Xstring): a character
    /// an XML file cannot hold (a control character other than tab, line feed and carriage return,
    /// or half of a broken surrogate pair) is written as _xHHHH_ with its code in hex, and an
    /// underscore that would read as the start of such an escape is itself escaped (_x005F_).
    /// Decode turns the escapes back into characters.
    /// </summary>
    internal sealed class ColorConverter
    {
        /// <summary>The text escaped.</summary>
        public string azq(string value)
        {
            return b(value);
        }

        public static string b(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder result = null;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                bool escape;
                if (c == '_')
                    escape = IsEscape(value, i);
                else if (char.IsHighSurrogate(c))
                    escape = i + 1 >= value.Length || !char.IsLowSurrogate(value[i + 1]);
                else if (char.IsLowSurrogate(c))
                    escape = i == 0 || !char.IsHighSurrogate(value[i - 1]);
                else
                    escape = c < 0x20 && c != '\t' && c != '\n' && c != '\r' || c == '\uFFFE' || c == '\uFFFF';
                if (escape)
                {
                    result ??= new StringBuilder(value, 0, i, value.Length + 8);
                    result.Append("_x").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture)).Append('_');
                }
                else
                {
                    result?.Append(c);
                }
            }
            return result?.ToString() ?? value;
        }

        /// <summary>The text with its _xHHHH_ escapes turned back into characters.</summary>
        public static string Decode(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf("_x", StringComparison.Ordinal) < 0)
                return value;
            var result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '_' && IsEscape(value, i))
                {
                    result.Append((char)int.Parse(value.Substring(i + 2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 6;
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }

        /// <summary>Whether an _xHHHH_ escape starts at index i.</summary>
        private static bool IsEscape(string value, int i)
        {
            if (i + 6 >= value.Length || value[i] != '_' || value[i + 1] != 'x' || value[i + 6] != '_')
                return false;
            for (int k = i + 2; k < i + 6; k++)
            {
                if (!Uri.IsHexDigit(value[k]))
                    return false;
            }
            return true;
        }
    }
}
