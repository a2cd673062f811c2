/*
 * Capitalises the first letter of a string value and leaves all other characters unchanged. Input
 * that is not a string, or is empty, gives null; a string with no letters is returned as it is.
 */
using System;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class FirstCapFormatter
    {
        public static object Format(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var s = value as string;

            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            for (int i = 0; i != s.Length; i++)
            {
                // Leading digits, spaces and punctuation are skipped, so " 3rd item" becomes " 3Rd
                // item".
                if (char.IsLetter(s[i]))
                {
                    return ToUpperAt(s, i);
                }
            }

            return value;
        }

        private static string ToUpperAt(string text, int pos)
        {
            var sb = new StringBuilder(text.Length);
            sb.Append(text);
            sb[pos] = char.ToUpper(text[pos]);
            return sb.ToString();
        }
    }
}
