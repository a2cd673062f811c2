/*
 * Shared search routines for TEXTBEFORE and TEXTAFTER: sizing the broadcast result, ordering the
 * delimiter texts, and finding the n-th delimiter occurrence. Callers build the delimiter lists
 * once with GetSortedCellTexts and then call FindDelimiterMatch for each cell. FindDelimiterMatch
 * returns the (start, end) pair of the match, or a negative sentinel pair; TEXTBEFORE reads the
 * start and TEXTAFTER the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static class TextSearchHelper
    {
        /// <summary>
        /// Scans forward for positive instances and backward for negative ones, moving the instance
        /// one step toward zero per match and trying the delimiters in list order at each position.
        /// After a match, the scan resumes past it, so matches never overlap: "aaa" with the single
        /// delimiter "aa" has only one forward match.
        /// </summary>
        internal static (int, int) FindDelimiterMatch(string text, string[] forwardDelimiters, string[] backwardDelimiters,
            int instance, int matchMode, int matchEnd, CalcValue ifNotFound, IIndexedValues scope)
        {
            int position;
            if (instance > 0)
            {
                // An empty delimiter matches at once, whatever the instance: at the start of the
                // text for forward searches and at its end for backward ones.
                foreach (string delimiter in forwardDelimiters)
                {
                    if (delimiter.Length == 0)
                    {
                        return (0, 0);
                    }
                }
            }
            else
            {
                foreach (string delimiter in backwardDelimiters)
                {
                    if (delimiter.Length == 0)
                    {
                        return (text.Length, text.Length);
                    }
                }
            }

            // An instance whose size exceeds the text length gives (-2, -2); for example, instance
            // 3 on "ab" is rejected. Instance 1 is exempt, so on an empty text it still reaches
            // the match-end handling below.
            if (Math.Abs(instance) > text.Length && instance != 1)
            {
                return (-2, -2);
            }

            if (instance > 0)
            {
                for (position = 0; position < text.Length; position++)
                {
                    for (var k = 0; k < forwardDelimiters.Length; k++)
                    {
                        var end = position;
                        if (text.Length >= forwardDelimiters[k].Length)
                        {
                            for (var n = 0; n < forwardDelimiters[k].Length; n++)
                            {
                                if (end >= text.Length || !CharsEqual(text[end], forwardDelimiters[k][n], matchMode == 1))
                                {
                                    break;
                                }

                                end++;
                                if (end - position == forwardDelimiters[k].Length)
                                {
                                    instance--;
                                    if (instance == 0)
                                    {
                                        return (position, end);
                                    }

                                    // Setting position to the last matched character lets the loop
                                    // increment move it just past the match.
                                    position = end - 1;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (position = text.Length - 1; position >= 0; position--)
                {
                    for (var k = 0; k < backwardDelimiters.Length; k++)
                    {
                        var start = position;
                        if (text.Length >= backwardDelimiters[k].Length)
                        {
                            for (var n = backwardDelimiters[k].Length - 1; n >= 0; n--)
                            {
                                if (start < 0 || !CharsEqual(text[start], backwardDelimiters[k][n], matchMode == 1))
                                {
                                    break;
                                }

                                start--;
                                if (position - start == backwardDelimiters[k].Length)
                                {
                                    instance++;
                                    if (instance == 0)
                                    {
                                        return (start + 1, position + 1);
                                    }

                                    // This mirrors the forward case: position lands on the first
                                    // matched character, so the loop decrement moves the scan to
                                    // the character just before the match.
                                    position = start + 1;
                                }
                            }
                        }
                    }
                }
            }

            // Match end applies when the scan finishes with exactly one occurrence still missing.
            // With match end 1, the text boundary counts as that occurrence, giving (length,
            // length) forward or (0, 0) backward. Example: "a-b" with delimiter "-" and instance 2
            // finds one match, leaves the instance at 1 and returns (3, 3).
            if (instance == 1 && position == text.Length || instance == -1 && position == -1)
            {
                if (matchEnd == 0)
                {
                    return (-1, -1);
                }

                if (instance == 1 && position == text.Length)
                {
                    return (text.Length, text.Length);
                }

                return (0, 0);
            }

            // Otherwise the fallback decides: a non-error fallback gives (-1, -1) so the caller
            // can use it, and an error fallback gives (-3, -3).
            if (ifNotFound.Kind != CellValueType2.Error)
            {
                return (-1, -1);
            }

            return (-3, -3);
        }

        /// <summary>
        /// Omitted arguments count as zero rows and columns, so the size comes from the largest
        /// present argument.
        /// </summary>
        internal static (int, int) GetMaxDimensions(ICalcState context, List<RangeReference> arguments)
        {
            var rows = 0;
            var columns = 0;
            foreach (var argument in arguments)
            {
                rows = Math.Max(rows, argument == null ? 0 : argument.RowCount);
                columns = Math.Max(columns, argument == null ? 0 : argument.ColumnCount);
            }

            return (rows, columns);
        }

        /// <summary>
        /// With ignoreCase set, unequal characters are compared again after invariant lower-casing.
        /// </summary>
        internal static bool CharsEqual(char first, char second, bool ignoreCase)
        {
            if (first == second)
            {
                return true;
            }

            return ignoreCase && char.ToLowerInvariant(first) == char.ToLowerInvariant(second);
        }

        /// <summary>
        /// A null range yields one empty string. For a direction above zero, the texts are sorted
        /// ascending and then reversed, so a longer delimiter comes before any prefix of it, such
        /// as "ab" before "a", and is tried first. For a direction of zero or below, they are
        /// ordered by their reversed text and not reversed afterwards.
        /// </summary>
        internal static string[] GetSortedCellTexts(RangeReference range, int direction)
        {
            List<string> texts = new List<string>();
            if (range == null)
            {
                texts.Add(string.Empty);
            }
            else
            {
                for (var row = 0; row < range.RowCount; row++)
                {
                    for (var column = 0; column < range.ColumnCount; column++)
                    {
                        CalcError error = CalcError.None;
                        texts.Add(CalcHelpers.ToText(ref error, range.SheetInfo, range.GetCell(row, column), range.Owner.hq));
                    }
                }
            }

            texts.Sort((first, second) => direction <= 0
                ? string.Compare(new string(first.Reverse().ToArray()), new string(second.Reverse().ToArray()))
                : string.Compare(first, second));
            if (direction > 0)
            {
                texts.Reverse();
            }

            return texts.ToArray();
        }
    }
}
