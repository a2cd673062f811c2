using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Common
{
    /// <summary>
    /// The kind of an <see cref="OutputRange"/>.
    /// </summary>
    public enum OutputRangeType
    {
        /// <summary>All pages.</summary>
        All,
        /// <summary>The odd pages (1, 3, 5...).</summary>
        Odd,
        /// <summary>The even pages (2, 4, 6...).</summary>
        Even,
        /// <summary>The pages listed in the range's text, such as "1-3, 7, 10-".</summary>
        Custom,
    }

    /// <summary>
    /// A selection of pages (1-based numbers): all, odd or even ones, or a list of numbers and
    /// ranges such as "1-3, 7, 10-" (a range without an end runs to the last page, "-5" starts at
    /// the first one). Pages are enumerated in the order the list gives them.
    /// </summary>
    public class OutputRange
    {
        readonly List<(int from, int to)> _ranges = new List<(int, int)>();

        /// <summary>All pages.</summary>
        public static OutputRange All => new OutputRange(OutputRangeType.All);

        public OutputRange(OutputRangeType type)
        {
            Type = type;
        }

        /// <summary>The pages from <paramref name="fromPage"/> to <paramref name="toPage"/>, both included.</summary>
        public OutputRange(int fromPage, int toPage)
        {
            Type = OutputRangeType.Custom;
            _ranges.Add((fromPage, toPage));
        }

        /// <summary>
        /// The pages listed in the text: numbers and ranges separated by commas.
        /// </summary>
        public OutputRange(string ranges)
        {
            Type = OutputRangeType.Custom;
            if (string.IsNullOrWhiteSpace(ranges))
                throw new ArgumentException("The page range is empty.", nameof(ranges));
            foreach (var part in ranges.Split(','))
            {
                var s = part.Trim();
                if (s.Length == 0)
                    continue;
                int dash = s.IndexOf('-');
                if (dash < 0)
                {
                    int n = Parse(s);
                    _ranges.Add((n, n));
                }
                else
                {
                    var a = s.Substring(0, dash).Trim();
                    var b = s.Substring(dash + 1).Trim();
                    _ranges.Add((a.Length == 0 ? 1 : Parse(a), b.Length == 0 ? int.MaxValue : Parse(b)));
                }
            }
            if (_ranges.Count == 0)
                throw new ArgumentException("The page range lists no page.", nameof(ranges));
        }

        static int Parse(string s)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 1)
                throw new ArgumentException($"Invalid page number '{s}' in the page range.");
            return n;
        }

        public OutputRangeType Type { get; }

        /// <summary>
        /// Enumerates the selected page numbers that lie between <paramref name="minPage"/> and
        /// <paramref name="maxPage"/> (both included). A descending range ("5-3") is enumerated
        /// backwards.
        /// </summary>
        public IEnumerator<int> GetEnumerator(int minPage, int maxPage)
        {
            switch (Type)
            {
                case OutputRangeType.All:
                    for (int i = minPage; i <= maxPage; i++)
                        yield return i;
                    break;
                case OutputRangeType.Odd:
                    for (int i = minPage; i <= maxPage; i++)
                        if ((i & 1) == 1)
                            yield return i;
                    break;
                case OutputRangeType.Even:
                    for (int i = minPage; i <= maxPage; i++)
                        if ((i & 1) == 0)
                            yield return i;
                    break;
                default:
                    foreach (var (from, to) in _ranges)
                    {
                        if (from <= to)
                        {
                            for (int i = Math.Max(from, minPage), end = Math.Min(to, maxPage); i <= end; i++)
                                yield return i;
                        }
                        else
                        {
                            for (int i = Math.Min(from, maxPage), end = Math.Max(to, minPage); i >= end; i--)
                                yield return i;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The count of page numbers <see cref="GetEnumerator(int, int)"/> gives for these bounds.
        /// </summary>
        public int GetPageCount(int minPage, int maxPage)
        {
            int count = 0;
            var e = GetEnumerator(minPage, maxPage);
            while (e.MoveNext())
                count++;
            return count;
        }
    }
}
