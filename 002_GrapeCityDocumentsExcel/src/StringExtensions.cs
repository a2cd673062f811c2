/*
 * Matches a cell's text against candidate strings from a given offset, using exact char
 * comparison.
 */
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal static class StringExtensions
    {
        #region extend method

        /// <summary>
        /// True when str occurs in cellText starting at index i, and false if it would run past the
        /// end; "ab".MatchesAt("xab", 1) is true.
        /// </summary>
        internal static bool MatchesAt(this string str, string cellText, int i)
        {
            int len = str.Length;
            int ctlen = cellText.Length;
            int end = i + len;
            if (ctlen < end)
            {
                return false;
            }

            for (int j = i; j < end; j++)
            {
                if (cellText[j] != str[j - i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Drops candidates char by char against the text from i on. A candidate that mismatches
        /// leaves count, while one that runs out early stays counted. With {"Jan", "June", "July"},
        /// "Ju" leaves two and gives false, and "Jun" leaves only "June" and gives true. A
        /// surviving candidate listed twice is never unique.
        /// </summary>
        internal static bool HasUniqueMatch(this IReadOnlyList<string> target0, string cellText, int i)
        {
            var list = new List<string>();
            list.AddRange(target0);
            int len = cellText.Length;
            int count = list.Count;
            for (int charIndex = 0; charIndex < len - i; charIndex++)
            {
                if (list.Count == 0)
                {
                    break;
                }

                char target = cellText[charIndex + i];
                for (int itemIndex = list.Count - 1; itemIndex >= 0; itemIndex--)
                {
                    string item = list[itemIndex];
                    if (charIndex < item.Length)
                    {
                        if (target != item[charIndex])
                        {
                            list.RemoveAt(itemIndex);
                            count--;
                        }
                    }
                    else
                    {
                        // that means it matches the cell text
                        list.RemoveAt(itemIndex);
                    }
                }
            }

            return count == 1;
        }

        /// <summary>
        /// Same filtering, but it returns the winner: the candidate still in the list when the text
        /// ends, or else the last one that ran out early. With {"Jan", "January"} and "Janx",
        /// "January" fails on 'x' and "Jan" is returned.
        /// </summary>
        internal static string FindUniqueMatch(this IReadOnlyList<string> target0, string cellText, int i)
        {
            var list = new List<string>();
            list.AddRange(target0);
            int len = cellText.Length;
            int count = list.Count;
            string partialMatch = null;
            for (int charIndex = 0; charIndex < len - i; charIndex++)
            {
                if (list.Count == 0)
                {
                    break;
                }

                char target = cellText[charIndex + i];
                for (int itemIndex = list.Count - 1; itemIndex >= 0; itemIndex--)
                {
                    string item = list[itemIndex];
                    if (charIndex < item.Length)
                    {
                        if (target != item[charIndex])
                        {
                            list.RemoveAt(itemIndex);
                            count--;
                        }
                    }
                    else
                    {
                        partialMatch = list[itemIndex];
                        list.RemoveAt(itemIndex);
                    }
                }
            }

            // If i is at or past the end of the text, the loop is skipped, so a single candidate
            // is returned as is.
            if (count == 1)
            {
                if (list.Count == 1)
                {
                    return list[0];
                }
                return partialMatch;
            }

            return null;
        }

        #endregion
    }
}
