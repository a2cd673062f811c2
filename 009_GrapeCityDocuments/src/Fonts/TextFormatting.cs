using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.ColorSpaces;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Puts the pieces of a text line, gathered left to right as they stand on the page, into
    /// reading order before their text is written to the page text: runs of right-to-left
    /// characters (Hebrew, Arabic...) are read from right to left.
    /// </summary>
    internal static class TextFormatting
    {
        /// <summary>
        /// One piece of a line: its character in the text map, its text and its place in the line
        /// (left to right).
        /// </summary>
        internal class FormattedText
        {
            public TextChar Segment;
            public string Text;
            public int Index;
        }

        /// <summary>
        /// Reverses each run of pieces that reads right to left. A run starts and ends with a
        /// piece holding a right-to-left letter; pieces without strong direction (spaces, digits
        /// between such letters, punctuation) inside it go with it. Lines without right-to-left
        /// letters are left as they are.
        /// </summary>
        public static void Reorder(List<FormattedText> items)
        {
            int i = 0;
            while (i < items.Count)
            {
                if (GetDirection(items[i].Text) != 1)
                {
                    i++;
                    continue;
                }
                int start = i;
                int end = i;
                int j = i + 1;
                while (j < items.Count)
                {
                    int dir = GetDirection(items[j].Text);
                    if (dir == -1)
                        break;
                    if (dir == 1)
                        end = j;
                    j++;
                }
                items.Reverse(start, end - start + 1);
                i = end + 1;
            }
        }

        /// <summary>
        /// 1 for text with a right-to-left letter, -1 for text with a left-to-right letter, 0 for
        /// text without letters.
        /// </summary>
        private static int GetDirection(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            foreach (char c in text)
            {
                if (IsRightToLeft(c))
                    return 1;
                if (char.IsLetter(c))
                    return -1;
            }
            return 0;
        }

        private static bool IsRightToLeft(char c)
        {
            // Hebrew, Arabic, Syriac, Thaana, NKo, Samaritan, Mandaic and their presentation forms.
            return c >= '\u0590' && c <= '\u08FF' || c >= '\uFB1D' && c <= '\uFDFF' || c >= '\uFE70' && c <= '\uFEFF';
        }
    }
}
