using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Geometry and search helpers of text layout and the text map.
    /// </summary>
    internal static partial class BitFlags
    {
        /// <summary>
        /// Rotates a point about the origin by the angle whose cosine and sine are given.
        /// </summary>
        internal static PointF Rotate(float x, float y, float cos, float sin)
        {
            return new PointF(x * cos - y * sin, x * sin + y * cos);
        }

        /// <summary>
        /// How much two vertical spans [top1, bottom1] and [top2, bottom2] overlap, as a part of the
        /// shorter one: 1 when one holds the other, 0 or less when they do not meet.
        /// </summary>
        internal static float Overlap(float top1, float bottom1, float top2, float bottom2)
        {
            float common = Math.Min(bottom1, bottom2) - Math.Max(top1, top2);
            float shorter = Math.Min(bottom1 - top1, bottom2 - top2);
            if (shorter <= 0)
                return common >= 0 ? 1 : common;
            return common / shorter;
        }

        /// <summary>
        /// The spans [start1, end1] and [start2, end2] share some length.
        /// </summary>
        internal static bool IsOverlap(float start1, float end1, float start2, float end2)
        {
            return start1 < end2 && start2 < end1;
        }

        /// <summary>
        /// The common part of two rectangles; false when they share no area.
        /// </summary>
        internal static bool TryIntersect(RectangleF a, RectangleF b, out RectangleF common)
        {
            common = RectangleF.Intersect(a, b);
            return common.Width > 0 && common.Height > 0;
        }

        /// <summary>
        /// The part of b's area that lies in a: 1 when a holds b, 0 when they do not meet (or b is empty).
        /// </summary>
        internal static float CoverRatio(RectangleF a, RectangleF b)
        {
            float area = b.Width * b.Height;
            if (area <= 0)
                return 0;
            var common = RectangleF.Intersect(a, b);
            if (common.Width <= 0 || common.Height <= 0)
                return 0;
            return common.Width * common.Height / area;
        }

        /// <summary>
        /// Finds the occurrences of pattern in text[start, start + length), at most maxCount, from
        /// left to right without overlaps (or, with overlapping set, starting at each character).
        /// A whole-word search skips matches with a letter or digit right before or after them.
        /// </summary>
        internal static List<int> FindAll(string pattern, string text, int start, int length, int maxCount, bool overlapping, bool matchCase, bool wholeWord)
        {
            var result = new List<int>();
            if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(text))
                return result;
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int end = Math.Min(text.Length, start + length);
            int pos = start;
            while (result.Count < maxCount && pos <= end - pattern.Length)
            {
                int found = text.IndexOf(pattern, pos, end - pos, comparison);
                if (found < 0)
                    break;
                int after = found + pattern.Length;
                bool ok = !wholeWord ||
                    (found == 0 || !char.IsLetterOrDigit(text[found - 1])) && (after >= text.Length || !char.IsLetterOrDigit(text[after]));
                if (ok)
                    result.Add(found);
                pos = ok && !overlapping ? after : found + 1;
            }
            return result;
        }

        /// <summary>
        /// Gives the line of text around a match (from the line break before it to the one after it)
        /// and the match's position in that line. The line of the previous match is kept when the
        /// match lies in it too.
        /// </summary>
        internal static void GetNearText(string text, int start, int length, ref string nearText, ref int nearPos)
        {
            int lineStart = start;
            while (lineStart > 0 && text[lineStart - 1] != '\n' && text[lineStart - 1] != '\r')
                lineStart--;
            int lineEnd = Math.Min(text.Length, start + length);
            while (lineEnd < text.Length && text[lineEnd] != '\r' && text[lineEnd] != '\n')
                lineEnd++;
            nearText = text.Substring(lineStart, lineEnd - lineStart);
            nearPos = start - lineStart;
        }
    }
}
