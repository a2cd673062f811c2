using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A set of row (or column) indexes kept as sorted, non-overlapping, non-touching half-open
    /// spans [Start, End): the rows a filter or a format covers. g is the number of spans, Count
    /// the number of indexes covered, this[i] the i-th span. f and e add a span (p, any span;
    /// f with merge, a span after the last one or anywhere), r adds every span of another set,
    /// aa removes them, Restrict keeps what lies in a window, ae copies.
    /// </summary>
    internal sealed class FilterRangeCollection : IEnumerable<IndexRange>, IEquatable<FilterRangeCollection>
    {
        private readonly List<IndexRange> spans = new List<IndexRange>();

        public FilterRangeCollection()
        {
        }

        public FilterRangeCollection(IList<IndexRange> ranges)
        {
            if (ranges != null)
            {
                foreach (IndexRange range in ranges)
                    Add(range.Start, range.End);
            }
        }

        /// <summary>The number of spans.</summary>
        public int g => spans.Count;

        /// <summary>The number of indexes the spans cover.</summary>
        public int Count
        {
            get
            {
                long total = 0;
                foreach (IndexRange span in spans)
                    total += span.End - span.Start;
                return (int)Math.Min(total, int.MaxValue);
            }
        }

        public IndexRange this[int index] => spans[index];

        /// <summary>Adds [start, end), joining the spans it overlaps or touches.</summary>
        private void Add(int start, int end)
        {
            if (end <= start)
                return;
            int i = 0;
            while (i < spans.Count && spans[i].End < start)
                i++;
            int j = i;
            while (j < spans.Count && spans[j].Start <= end)
            {
                start = Math.Min(start, spans[j].Start);
                end = Math.Max(end, spans[j].End);
                j++;
            }
            spans.RemoveRange(i, j - i);
            spans.Insert(i, new IndexRange { Start = start, End = end });
        }

        /// <summary>Removes [start, end) from the spans.</summary>
        private void Remove(int start, int end)
        {
            if (end <= start)
                return;
            for (int i = spans.Count - 1; i >= 0; i--)
            {
                IndexRange span = spans[i];
                if (span.End <= start || span.Start >= end)
                    continue;
                spans.RemoveAt(i);
                if (span.End > end)
                    spans.Insert(i, new IndexRange { Start = end, End = span.End });
                if (span.Start < start)
                    spans.Insert(i, new IndexRange { Start = span.Start, End = start });
            }
        }

        /// <summary>Adds count indexes from start.</summary>
        public void p(int start, int count)
        {
            Add(start, start + count);
        }

        /// <summary>
        /// Adds count indexes from start; a span that starts after the last one is appended as
        /// it is (joined to it when they touch and merge is set).
        /// </summary>
        public void f(int start, int count, bool merge)
        {
            int end = start + count;
            if (spans.Count > 0 && spans[spans.Count - 1].End < start || spans.Count == 0)
            {
                spans.Add(new IndexRange { Start = start, End = end });
                return;
            }
            if (!merge && spans[spans.Count - 1].End == start)
            {
                spans.Add(new IndexRange { Start = start, End = end });
                return;
            }
            Add(start, end);
        }

        public void e(IndexRange range, bool merge)
        {
            f(range.Start, range.End - range.Start, merge);
        }

        /// <summary>Adds every span of other.</summary>
        public void r(FilterRangeCollection other)
        {
            if (other == null)
                return;
            foreach (IndexRange span in other.spans)
                Add(span.Start, span.End);
        }

        /// <summary>Removes every span of other.</summary>
        public void aa(FilterRangeCollection other)
        {
            if (other == null)
                return;
            foreach (IndexRange span in other.spans)
                Remove(span.Start, span.End);
        }

        /// <summary>Keeps only the indexes in [start, start + count).</summary>
        public void Restrict(int start, int count)
        {
            long end = (long)start + count;
            Remove(int.MinValue, start);
            if (end < int.MaxValue)
                Remove((int)end, int.MaxValue);
        }

        /// <summary>A copy.</summary>
        public FilterRangeCollection ae()
        {
            var copy = new FilterRangeCollection();
            copy.spans.AddRange(spans);
            return copy;
        }

        public bool Equals(FilterRangeCollection other)
        {
            if (other == null || other.spans.Count != spans.Count)
                return false;
            for (int i = 0; i < spans.Count; i++)
            {
                if (!spans[i].Equals(other.spans[i]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as FilterRangeCollection);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (IndexRange span in spans)
            {
                hash.Add(span.Start);
                hash.Add(span.End);
            }
            return hash.ToHashCode();
        }

        public IEnumerator<IndexRange> GetEnumerator() => spans.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
