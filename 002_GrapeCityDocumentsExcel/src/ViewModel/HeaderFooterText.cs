using System;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>The text of a header or footer section with its codes replaced, and the style its codes set.</summary>
    internal sealed class HeaderFooterText
    {
        public string Text { get; private set; } = string.Empty;

        public string FontName { get; private set; }

        public double FontSize { get; private set; } = 11d;

        public bool Bold { get; private set; }

        public bool Italic { get; private set; }

        public bool Underline { get; private set; }

        /// <summary>
        /// Replaces the codes of a header or footer text: page number (&amp;P, &amp;P+n, &amp;P-n),
        /// number of pages (&amp;N), date (&amp;D), time (&amp;T), sheet name (&amp;A), the picture
        /// (&amp;G, reported in hasPicture), an ampersand (&amp;&amp;); style codes (&amp;B, &amp;I,
        /// &amp;U, &amp;E, &amp;S, &amp;X, &amp;Y, &amp;"font,style", &amp;nn, &amp;K colour) and section
        /// codes (&amp;L, &amp;C, &amp;R) are taken out of the text.
        /// </summary>
        public static HeaderFooterText Parse(string code, int pageNumber, int pageCount, string sheetName, DateTime now, out bool hasPicture)
        {
            HeaderFooterText result = new HeaderFooterText();
            StringBuilder text = new StringBuilder();
            hasPicture = false;
            int i = 0;
            while (i < code.Length)
            {
                char c = code[i];
                if (c != '&' || i + 1 >= code.Length)
                {
                    text.Append(c);
                    i++;
                    continue;
                }
                char next = code[i + 1];
                i += 2;
                switch (char.ToUpperInvariant(next))
                {
                    case '&':
                        text.Append('&');
                        break;
                    case 'P':
                        int offset = ReadOffset(code, ref i);
                        text.Append((pageNumber + offset).ToString(CultureInfo.InvariantCulture));
                        break;
                    case 'N':
                        text.Append(pageCount.ToString(CultureInfo.InvariantCulture));
                        break;
                    case 'D':
                        text.Append(now.ToString("d", CultureInfo.CurrentCulture));
                        break;
                    case 'T':
                        text.Append(now.ToString("t", CultureInfo.CurrentCulture));
                        break;
                    case 'A':
                        text.Append(sheetName ?? string.Empty);
                        break;
                    case 'G':
                        hasPicture = true;
                        break;
                    case 'B':
                        result.Bold = !result.Bold;
                        break;
                    case 'I':
                        result.Italic = !result.Italic;
                        break;
                    case 'U':
                    case 'E':
                        result.Underline = !result.Underline;
                        break;
                    case 'K':
                        // A colour: six hex digits, or a theme colour and tint (xxSnnn / xxTnnn).
                        int length = Math.Min(6, code.Length - i);
                        i += length;
                        break;
                    case '"':
                        int end = code.IndexOf('"', i);
                        if (end < 0)
                        {
                            end = code.Length;
                        }
                        string[] font = code.Substring(i, end - i).Split(',');
                        if (font[0].Length > 0 && font[0] != "-")
                        {
                            result.FontName = font[0];
                        }
                        if (font.Length > 1)
                        {
                            string style = font[1].ToLowerInvariant();
                            result.Bold = style.Contains("bold");
                            result.Italic = style.Contains("italic");
                        }
                        i = Math.Min(code.Length, end + 1);
                        break;
                    default:
                        if (char.IsDigit(next))
                        {
                            int start = i - 1;
                            while (i < code.Length && char.IsDigit(code[i]))
                            {
                                i++;
                            }
                            result.FontSize = int.Parse(code.Substring(start, i - start), CultureInfo.InvariantCulture);
                        }
                        // &L, &C, &R, &S, &X, &Y, &F, &Z and unknown codes write no text.
                        break;
                }
            }
            result.Text = text.ToString();
            return result;
        }

        /// <summary>
        /// The left, center and right sections of a header or footer text (&amp;L, &amp;C and &amp;R start
        /// them; text before any of them is centred; &amp;&amp; is an ampersand and starts nothing).
        /// A section the text does not have is null.
        /// </summary>
        internal static string[] SplitSections(string text)
        {
            string[] sections = new string[3];
            if (string.IsNullOrEmpty(text))
            {
                return sections;
            }
            System.Text.StringBuilder[] parts = new System.Text.StringBuilder[3];
            int current = 1;
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c == '&' && index + 1 < text.Length)
                {
                    char code = char.ToUpperInvariant(text[index + 1]);
                    int section = code == 'L' ? 0 : code == 'C' ? 1 : code == 'R' ? 2 : -1;
                    if (section >= 0)
                    {
                        current = section;
                        parts[current] = parts[current] ?? new System.Text.StringBuilder();
                        index++;
                        continue;
                    }
                    // Any other code (an ampersand included) stays in the section with its character.
                    parts[current] = parts[current] ?? new System.Text.StringBuilder();
                    parts[current].Append(c).Append(text[index + 1]);
                    index++;
                    continue;
                }
                parts[current] = parts[current] ?? new System.Text.StringBuilder();
                parts[current].Append(c);
            }
            for (int i = 0; i < 3; i++)
            {
                sections[i] = parts[i]?.ToString();
            }
            return sections;
        }

        /// <summary>The +n or -n after &amp;P (0 when there is none).</summary>
        private static int ReadOffset(string code, ref int i)
        {
            if (i + 1 < code.Length && (code[i] == '+' || code[i] == '-') && char.IsDigit(code[i + 1]))
            {
                int sign = code[i] == '-' ? -1 : 1;
                int start = ++i;
                while (i < code.Length && char.IsDigit(code[i]))
                {
                    i++;
                }
                return sign * int.Parse(code.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
            return 0;
        }
    }
}
