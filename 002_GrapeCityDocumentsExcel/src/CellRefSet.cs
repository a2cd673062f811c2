using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A set of row (or column) indexes kept as sorted, disjoint spans: the hidden rows of a sheet,
    /// the rows of a column run in a cell region (CellRun.e), the rows a filter leaves. Spans that
    /// overlap or touch are joined, so each index set has one form. Indexes run from 0 to
    /// int.MaxValue - 1.
    /// The names the callers use: SpanCount the number of spans, this[i] the spans, p/Add a span,
    /// ClearRange/Set(false) clears a span, u/Clip keeps only a span, r/Add unites with another set,
    /// aa/ExceptWith/Remove takes another set away, InsertIndexes inserts and DeleteIndexes deletes indexes (those after
    /// move), MoveSpans moves all spans, b/Contains tests an index, GetCoverage tells whether a span is all in
    /// (true), all out (false) or partly in (null), ae/Clone copies, Clear empties, TrimExcess trims.
    /// </summary>
    internal sealed class CellRefSet : IEnumerable<IndexSpan>
    {
        private readonly List<IndexSpan> spans;

        public CellRefSet()
        {
            this.spans = new List<IndexSpan>();
        }

        public CellRefSet(IEnumerable<IndexSpan> items)
            : this()
        {
            foreach (IndexSpan span in items)
            {
                this.AddSpan(span.iux, span.iuy);
            }
        }

        public CellRefSet(IList<IndexSpan> items)
            : this((IEnumerable<IndexSpan>)items)
        {
        }

        /// <summary>The number of spans.</summary>
        public int SpanCount
        {
            get { return this.spans.Count; }
        }

        /// <summary>The span at a position (0 to SpanCount - 1), in order.</summary>
        public IndexSpan this[int index]
        {
            get { return this.spans[index]; }
            set
            {
                this.spans.RemoveAt(index);
                this.AddSpan(value.iux, value.iuy);
            }
        }

        /// <summary>The spans, in order.</summary>
        public IList<IndexSpan> Items
        {
            get { return this.spans.AsReadOnly(); }
        }

        /// <summary>The number of indexes the set holds.</summary>
        public int Count
        {
            get
            {
                long count = 0;
                foreach (IndexSpan span in this.spans)
                {
                    count += span.c;
                }
                return count > int.MaxValue ? int.MaxValue : (int)count;
            }
        }

        public bool IsEmpty
        {
            get { return this.spans.Count == 0; }
        }

        public IEnumerator<IndexSpan> GetEnumerator()
        {
            return this.spans.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerable<IndexSpan> ToList()
        {
            return this.spans.ToArray();
        }

        public CellRefSet ae()
        {
            CellRefSet copy = new CellRefSet();
            copy.spans.AddRange(this.spans);
            return copy;
        }

        public CellRefSet Clone()
        {
            return this.ae();
        }

        /// <summary>Trims the span list to the spans it holds (a loaded sheet's hidden rows stay).</summary>
        public void TrimExcess()
        {
            this.spans.TrimExcess();
        }

        public void Clear()
        {
            this.spans.Clear();
        }

        // ---- adding and clearing spans ----

        /// <summary>Adds the indexes from start, count of them.</summary>
        public void p(int start, int count)
        {
            this.AddSpan(start, End(start, count));
        }

        public void Add(int start, int count)
        {
            this.p(start, count);
        }

        /// <summary>
        /// Adds the indexes from start, count of them. Spans that touch are joined whatever
        /// <paramref name="merge"/> says: the set keeps one form.
        /// </summary>
        public void Add(int start, int count, bool merge)
        {
            this.p(start, count);
        }

        public void Add(IndexSpan span, bool merge)
        {
            this.AddSpan(span.iux, span.iuy);
        }

        public void e(IndexSpan span, bool merge)
        {
            this.AddSpan(span.iux, span.iuy);
        }

        public void Add(CellRefSet other)
        {
            this.r(other);
        }

        /// <summary>Adds (value true) or clears (value false) the indexes from start, count of them.</summary>
        public void f(int start, int count, bool value)
        {
            if (value)
            {
                this.p(start, count);
            }
            else
            {
                this.ClearRange(start, count);
            }
        }

        public void Set(int start, int count, bool value)
        {
            this.f(start, count, value);
        }

        /// <summary>Clears the indexes from start, count of them (the others stay where they are).</summary>
        public void ClearRange(int start, int count)
        {
            this.RemoveSpan(start, End(start, count));
        }

        /// <summary>Keeps only the indexes from start, count of them.</summary>
        public void u(int start, int count)
        {
            int end = End(start, count);
            this.RemoveSpan(0, start);
            this.RemoveSpan(end, int.MaxValue);
        }

        public void Clip(int start, int count)
        {
            this.u(start, count);
        }

        /// <summary>Adds every index of another set.</summary>
        public void r(CellRefSet other)
        {
            if (other == null)
            {
                return;
            }
            foreach (IndexSpan span in other.spans.ToArray())
            {
                this.AddSpan(span.iux, span.iuy);
            }
        }

        /// <summary>Takes away every index of another set.</summary>
        public void aa(CellRefSet other)
        {
            if (other == null)
            {
                return;
            }
            foreach (IndexSpan span in other.spans.ToArray())
            {
                this.RemoveSpan(span.iux, span.iuy);
            }
        }

        public void ExceptWith(CellRefSet other)
        {
            this.aa(other);
        }

        /// <summary>Takes away every index of another set; true when the set changed.</summary>
        public bool Remove(CellRefSet other)
        {
            int before = this.Count;
            this.aa(other);
            return this.Count != before;
        }

        /// <summary>Keeps only the indexes that another set holds too.</summary>
        public void Intersect(CellRefSet other)
        {
            List<IndexSpan> result = new List<IndexSpan>();
            if (other != null)
            {
                int i = 0, k = 0;
                while (i < this.spans.Count && k < other.spans.Count)
                {
                    IndexSpan a = this.spans[i], b = other.spans[k];
                    int start = Math.Max(a.iux, b.iux);
                    int end = Math.Min(a.iuy, b.iuy);
                    if (start < end)
                    {
                        result.Add(new IndexSpan(start, end));
                    }
                    if (a.iuy < b.iuy)
                    {
                        i++;
                    }
                    else
                    {
                        k++;
                    }
                }
            }
            this.spans.Clear();
            this.spans.AddRange(result);
        }

        // ---- moving indexes ----

        /// <summary>
        /// Inserts count indexes at index: the indexes from index on move up by count (a span
        /// across index is cut there and its upper part moves).
        /// </summary>
        public void InsertIndexes(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            List<IndexSpan> result = new List<IndexSpan>(this.spans.Count + 1);
            foreach (IndexSpan span in this.spans)
            {
                if (span.iuy <= index)
                {
                    result.Add(span);
                }
                else if (span.iux >= index)
                {
                    result.Add(new IndexSpan(Sum(span.iux, count), Sum(span.iuy, count)));
                }
                else
                {
                    result.Add(new IndexSpan(span.iux, index));
                    result.Add(new IndexSpan(Sum(index, count), Sum(span.iuy, count)));
                }
            }
            this.Reset(result);
        }

        /// <summary>Deletes count indexes at index: those after them move down by count.</summary>
        public void DeleteIndexes(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            int end = End(index, count);
            List<IndexSpan> result = new List<IndexSpan>(this.spans.Count);
            foreach (IndexSpan span in this.spans)
            {
                int start = span.iux, stop = span.iuy;
                int newStart = start < index ? start : (start < end ? index : start - (end - index));
                int newStop = stop <= index ? stop : (stop < end ? index : stop - (end - index));
                if (newStart < newStop)
                {
                    result.Add(new IndexSpan(newStart, newStop));
                }
            }
            this.Reset(result);
        }

        /// <summary>
        /// Moves every span by offset; the indexes that would fall below minimum are dropped.
        /// </summary>
        public void MoveSpans(int offset, int minimum)
        {
            List<IndexSpan> result = new List<IndexSpan>(this.spans.Count);
            foreach (IndexSpan span in this.spans)
            {
                int start = Math.Max(Sum(span.iux, offset), minimum);
                int end = Sum(span.iuy, offset);
                if (start < end)
                {
                    result.Add(new IndexSpan(start, end));
                }
            }
            this.Reset(result);
        }

        // ---- queries ----

        /// <summary>Whether the set holds the index.</summary>
        public bool b(int index)
        {
            int position = this.FindSpan(index);
            return position >= 0 && this.spans[position].iuy > index;
        }

        public bool Contains(int index)
        {
            return this.b(index);
        }

        /// <summary>
        /// The position of the last span that starts at or before index, or -1 when every span
        /// starts after it.
        /// </summary>
        public int FindSpan(int index)
        {
            int low = 0, high = this.spans.Count - 1, found = -1;
            while (low <= high)
            {
                int middle = (low + high) >> 1;
                if (this.spans[middle].iux <= index)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return found;
        }

        /// <summary>
        /// Whether the indexes from start, count of them, are all in the set (true), none of them
        /// (false), or some (null).
        /// </summary>
        public bool? GetCoverage(int start, int count)
        {
            int end = End(start, count);
            long covered = 0;
            foreach (IndexSpan span in this.spans)
            {
                if (span.iuy <= start)
                {
                    continue;
                }
                if (span.iux >= end)
                {
                    break;
                }
                covered += Math.Min(span.iuy, end) - Math.Max(span.iux, start);
            }
            if (covered == 0)
            {
                return false;
            }
            return covered >= (long)end - start ? true : (bool?)null;
        }

        public override string ToString()
        {
            return string.Join(",", this.spans);
        }

        // ---- the span list ----

        private static int End(int start, int count)
        {
            return Sum(start, count);
        }

        private static int Sum(int value, int offset)
        {
            long sum = (long)value + offset;
            return sum > int.MaxValue ? int.MaxValue : sum < int.MinValue ? int.MinValue : (int)sum;
        }

        private void Reset(List<IndexSpan> items)
        {
            this.spans.Clear();
            foreach (IndexSpan span in items)
            {
                this.AddSpan(span.iux, span.iuy);
            }
        }

        private void AddSpan(int start, int end)
        {
            if (start >= end)
            {
                return;
            }
            // The first span that ends at or after start (it may touch or overlap the new one).
            int i = 0;
            while (i < this.spans.Count && this.spans[i].iuy < start)
            {
                i++;
            }
            int k = i;
            while (k < this.spans.Count && this.spans[k].iux <= end)
            {
                start = Math.Min(start, this.spans[k].iux);
                end = Math.Max(end, this.spans[k].iuy);
                k++;
            }
            this.spans.RemoveRange(i, k - i);
            this.spans.Insert(i, new IndexSpan(start, end));
        }

        private void RemoveSpan(int start, int end)
        {
            if (start >= end)
            {
                return;
            }
            for (int i = this.spans.Count - 1; i >= 0; i--)
            {
                IndexSpan span = this.spans[i];
                if (span.iuy <= start || span.iux >= end)
                {
                    continue;
                }
                this.spans.RemoveAt(i);
                if (span.iuy > end)
                {
                    this.spans.Insert(i, new IndexSpan(end, span.iuy));
                }
                if (span.iux < start)
                {
                    this.spans.Insert(i, new IndexSpan(span.iux, start));
                }
            }
        }
    }
}
