using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The direction of a width folding: to half-width (ASC) or to full-width (DBCS).</summary>
    internal enum WidthMode
    {
        Narrow,
        Wide,
    }

    /// <summary>
    /// Folds text between the half-width and full-width forms of double-byte cultures, as ASC and
    /// DBCS do and as typed input is narrowed before it is read as a number: the ASCII letters,
    /// digits and signs (U+0021..U+007E and U+FF01..U+FF5E), the space and the ideographic space,
    /// the full-width currency and other signs (U+FFE0..U+FFE6), and the katakana with their
    /// voiced marks (half-width ｶﾞ is full-width ガ). Other characters stay as they are.
    /// </summary>
    internal static class WidthConverter
    {
        /// <summary>
        /// Full-width forms of the half-width katakana block U+FF61..U+FF9F, in its order.
        /// </summary>
        private const string FullKana =
            "\u3002\u300C\u300D\u3001\u30FB\u30F2\u30A1\u30A3\u30A5\u30A7\u30A9\u30E3\u30E5\u30E7\u30C3" +
            "\u30FC\u30A2\u30A4\u30A6\u30A8\u30AA\u30AB\u30AD\u30AF\u30B1\u30B3\u30B5\u30B7\u30B9\u30BB\u30BD" +
            "\u30BF\u30C1\u30C4\u30C6\u30C8\u30CA\u30CB\u30CC\u30CD\u30CE\u30CF\u30D2\u30D5\u30D8\u30DB" +
            "\u30DE\u30DF\u30E0\u30E1\u30E2\u30E4\u30E6\u30E8\u30E9\u30EA\u30EB\u30EC\u30ED\u30EF\u30F3" +
            "\u309B\u309C";

        private const char HalfKanaFirst = '\uFF61';
        private const char HalfVoicedMark = '\uFF9E';
        private const char HalfSemiVoicedMark = '\uFF9F';
        private const char FullU = '\u30A6';
        private const char FullVu = '\u30F4';

        /// <summary>The signs of U+FFE0..U+FFE6 and their half-width forms, pair by pair.</summary>
        private const string FullSigns = "\uFFE0\uFFE1\uFFE2\uFFE3\uFFE4\uFFE5\uFFE6";
        private const string HalfSigns = "\u00A2\u00A3\u00AC\u00AF\u00A6\u00A5\u20A9";

        public static string i(string text, WidthMode mode, FormatContext culture)
        {
            return ConvertWidth(text, mode, culture);
        }

        public static string ConvertWidth(string text, WidthMode mode, FormatContext culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return mode == WidthMode.Narrow ? ToNarrow(text) : ToWide(text);
        }

        private static string ToWide(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c >= '\u0021' && c <= '\u007E')
                {
                    result.Append((char)(c - 0x0021 + 0xFF01));
                }
                else if (c == ' ')
                {
                    result.Append('\u3000');
                }
                else if (HalfSigns.IndexOf(c) >= 0)
                {
                    result.Append(FullSigns[HalfSigns.IndexOf(c)]);
                }
                else if (c >= HalfKanaFirst && c <= HalfSemiVoicedMark)
                {
                    char full = FullKana[c - HalfKanaFirst];
                    char next = index + 1 < text.Length ? text[index + 1] : '\0';
                    // A voiced mark after a kana that takes it joins it (ｶﾞ is ガ, ｳﾞ is ヴ, ﾊﾟ is パ).
                    if (next == HalfVoicedMark && (TakesVoicedMark(full) || full == FullU))
                    {
                        result.Append(full == FullU ? FullVu : (char)(full + 1));
                        index++;
                    }
                    else if (next == HalfSemiVoicedMark && TakesSemiVoicedMark(full))
                    {
                        result.Append((char)(full + 2));
                        index++;
                    }
                    else
                    {
                        result.Append(full);
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static string ToNarrow(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c >= '\uFF01' && c <= '\uFF5E')
                {
                    result.Append((char)(c - 0xFF01 + 0x0021));
                }
                else if (c == '\u3000')
                {
                    result.Append(' ');
                }
                else if (FullSigns.IndexOf(c) >= 0)
                {
                    result.Append(HalfSigns[FullSigns.IndexOf(c)]);
                }
                else if (FullKana.IndexOf(c) >= 0)
                {
                    result.Append((char)(HalfKanaFirst + FullKana.IndexOf(c)));
                }
                else if (c == FullVu)
                {
                    result.Append(ToHalfKana(FullU)).Append(HalfVoicedMark);
                }
                else if (TakesVoicedMark((char)(c - 1)))
                {
                    // The voiced kana stand one after their plain kana (ガ after カ).
                    result.Append(ToHalfKana((char)(c - 1))).Append(HalfVoicedMark);
                }
                else if (TakesSemiVoicedMark((char)(c - 2)))
                {
                    result.Append(ToHalfKana((char)(c - 2))).Append(HalfSemiVoicedMark);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static char ToHalfKana(char full)
        {
            return (char)(HalfKanaFirst + FullKana.IndexOf(full));
        }

        /// <summary>カ..ト (the k, s and t rows) and ハ..ホ take the voiced mark.</summary>
        private static bool TakesVoicedMark(char full)
        {
            switch (full)
            {
                case '\u30AB': case '\u30AD': case '\u30AF': case '\u30B1': case '\u30B3':
                case '\u30B5': case '\u30B7': case '\u30B9': case '\u30BB': case '\u30BD':
                case '\u30BF': case '\u30C1': case '\u30C4': case '\u30C6': case '\u30C8':
                    return true;
                default:
                    return TakesSemiVoicedMark(full);
            }
        }

        /// <summary>Only ハ, ヒ, フ, ヘ and ホ take the semi-voiced mark.</summary>
        private static bool TakesSemiVoicedMark(char full)
        {
            return full == '\u30CF' || full == '\u30D2' || full == '\u30D5' || full == '\u30D8' || full == '\u30DB';
        }
    }
}
