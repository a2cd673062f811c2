using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One run of a row or column property: the indexes from iuz up to iva (not included), d of
    /// them, all holding the value ivb (Start, End, Count, Value under their plain names).
    /// </summary>
    internal struct RangeEntry<T>
    {
        public int iuz;
        public int iva;
        public T ivb;

        public RangeEntry(int start, int end)
        {
            this.iuz = start;
            this.iva = end;
            this.ivb = default(T);
        }

        /// <summary>The number of indexes; setting it moves the end.</summary>
        public int d
        {
            get { return this.iva - this.iuz; }
            set { this.iva = this.iuz + value; }
        }

        public int Start
        {
            get { return this.iuz; }
            set { this.iuz = value; }
        }

        public int Begin
        {
            get { return this.iuz; }
        }

        public int End
        {
            get { return this.iva; }
            set { this.iva = value; }
        }

        public int Count
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public int Length
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public T Value
        {
            get { return this.ivb; }
            set { this.ivb = value; }
        }

        /// <summary>Moves the run by offset indexes.</summary>
        public void Offset(int offset)
        {
            this.iuz += offset;
            this.iva += offset;
        }

        public void SetBounds(int start, int end)
        {
            this.iuz = start;
            this.iva = end;
        }

        public override string ToString()
        {
            return "[" + this.iuz + ", " + this.iva + ") = " + this.ivb;
        }
    }

    /// <summary>
    /// A property of the rows or columns of a sheet by runs (the parts of the code that name it
    /// PairRange or SizeLookup are pointed here): row heights, column widths, outline
    /// levels, styles. The runs (g, h of them) are kept in order and do not overlap; an index no
    /// run holds reads as the default value j. Callers may work on g directly (m opens slots, p
    /// closes them). w sets the value of indexes, k does so after the last run (and joins equal
    /// neighbours when asked), ak clears indexes, n and o insert indexes (with a value, or
    /// empty) and q deletes them, the following runs moving; ae keeps only some indexes and ar
    /// moves all runs; b and c read a value, a finds the run at or after an index.
    /// </summary>
    internal sealed class AnchorCollection<T> : IEnumerable<RangeEntry<T>>
    {
        /// <summary>The runs; the first h are in use.</summary>
        public RangeEntry<T>[] g = new RangeEntry<T>[4];

        /// <summary>The number of runs.</summary>
        public int h;

        private T defaultValue;
        private readonly bool sizeZeroMeansHidden;

        public AnchorCollection()
            : this(default(T), false)
        {
        }

        /// <summary>
        /// Runs over a default value; isSizeZeroMeansHidden marks a collection of sizes, where a
        /// size of 0 hides the row or column.
        /// </summary>
        public AnchorCollection(T defaultValue, bool isSizeZeroMeansHidden)
        {
            this.defaultValue = defaultValue;
            this.sizeZeroMeansHidden = isSizeZeroMeansHidden;
        }

        /// <summary>The value of the indexes no run holds.</summary>
        public T j
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        public bool IsSizeZeroMeansHidden
        {
            get { return this.sizeZeroMeansHidden; }
        }

        public int Count
        {
            get { return this.h; }
        }

        public RangeEntry<T> this[int index]
        {
            get { return this.g[index]; }
        }

        public IEnumerator<RangeEntry<T>> GetEnumerator()
        {
            for (int i = 0; i < this.h; i++)
            {
                yield return this.g[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public AnchorCollection<T> au()
        {
            AnchorCollection<T> copy = new AnchorCollection<T>(this.defaultValue, this.sizeZeroMeansHidden);
            copy.g = (RangeEntry<T>[])this.g.Clone();
            copy.h = this.h;
            return copy;
        }

        /// <summary>Trims the run array to the runs it holds (the sheet's rows and columns once loaded keep their runs).</summary>
        public void av()
        {
            Array.Resize(ref this.g, this.h);
        }

        // ---- the run array ----

        /// <summary>Opens count empty slots at position index of g.</summary>
        public void m(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            this.EnsureCapacity(this.h + count);
            Array.Copy(this.g, index, this.g, index + count, this.h - index);
            for (int i = index; i < index + count; i++)
            {
                this.g[i] = default(RangeEntry<T>);
            }
            this.h += count;
        }

        /// <summary>Closes count slots at position index of g.</summary>
        public void p(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            Array.Copy(this.g, index + count, this.g, index, this.h - index - count);
            this.h -= count;
            Array.Clear(this.g, this.h, count);
        }

        /// <summary>
        /// The position in g of the run that holds index or, when none does, of the first run after
        /// it; -1 when every run ends at or before index.
        /// </summary>
        public int a(int index)
        {
            int low = 0, high = this.h - 1, found = -1;
            while (low <= high)
            {
                int middle = (low + high) >> 1;
                if (this.g[middle].iva > index)
                {
                    found = middle;
                    high = middle - 1;
                }
                else
                {
                    low = middle + 1;
                }
            }
            return found;
        }

        // ---- reading ----

        /// <summary>The value at index (the default value where no run holds it).</summary>
        public T b(int index)
        {
            bool isDefault;
            return this.c(index, out isDefault);
        }

        /// <summary>The size at index, for a collection of row heights or column widths.</summary>
        public T GetSize(int index)
        {
            return this.b(index);
        }

        /// <summary>The value at index; isDefault tells that no run holds it.</summary>
        public T c(int index, out bool isDefault)
        {
            int position = this.a(index);
            if (position >= 0 && this.g[position].iuz <= index)
            {
                isDefault = false;
                return this.g[position].ivb;
            }
            isDefault = true;
            return this.defaultValue;
        }

        // ---- setting ----

        /// <summary>Gives the indexes from start, count of them, the value.</summary>
        public void w(int start, int count, T value)
        {
            this.k(start, count, value, true);
        }

        /// <summary>
        /// Gives the indexes from start, count of them, the value; with merge, runs of the same
        /// value that touch it are joined with it.
        /// </summary>
        public void k(int start, int count, T value, bool merge)
        {
            if (count <= 0)
            {
                return;
            }
            int end = Sum(start, count);
            this.Clear(start, end);
            int position = this.InsertionPoint(start);
            this.m(position, 1);
            this.g[position] = new RangeEntry<T>(start, end) { ivb = value };
            if (merge)
            {
                this.JoinAround(position);
            }
        }

        public void i(RangeEntry<T> entry, bool merge)
        {
            this.k(entry.iuz, entry.d, entry.ivb, merge);
        }

        /// <summary>Gives every span of the set the value.</summary>
        public void ac(CellRefSet spans, T value)
        {
            foreach (IndexSpan span in spans.ToList())
            {
                this.w(span.iux, span.c, value);
            }
        }

        /// <summary>Clears the indexes from start, count of them (they read as the default).</summary>
        public void ak(int start, int count)
        {
            if (count > 0)
            {
                this.Clear(start, Sum(start, count));
            }
        }

        /// <summary>Clears every span of the set.</summary>
        public void an(CellRefSet spans)
        {
            foreach (IndexSpan span in spans.ToList())
            {
                this.ak(span.iux, span.c);
            }
        }

        /// <summary>Keeps only the indexes from start, count of them.</summary>
        public void ae(int start, int count)
        {
            int end = Sum(start, count);
            this.Clear(int.MinValue, start);
            this.Clear(end, int.MaxValue);
        }

        /// <summary>Moves every run by offset indexes.</summary>
        public void ar(int offset)
        {
            for (int i = 0; i < this.h; i++)
            {
                this.g[i].iuz = Sum(this.g[i].iuz, offset);
                this.g[i].iva = Sum(this.g[i].iva, offset);
            }
        }

        /// <summary>Joins the neighbouring runs that touch and hold the same value.</summary>
        public void s()
        {
            for (int i = this.h - 1; i > 0; i--)
            {
                this.JoinWithPrevious(i);
            }
        }

        // ---- inserting and deleting indexes ----

        /// <summary>
        /// Inserts count indexes after index after, holding the value; the indexes from after + 1
        /// on move up by count.
        /// </summary>
        public void n(int after, int count, T value)
        {
            if (count <= 0)
            {
                return;
            }
            this.Shift(after + 1, count);
            this.w(after + 1, count, value);
        }

        /// <summary>Inserts count empty indexes after index after; those after them move up.</summary>
        public void o(int after, int count)
        {
            if (count > 0)
            {
                this.Shift(after + 1, count);
            }
        }

        /// <summary>Deletes count indexes at index; those after them move down by count.</summary>
        public void q(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            int end = Sum(index, count);
            this.Clear(index, end);
            for (int i = 0; i < this.h; i++)
            {
                if (this.g[i].iuz >= end)
                {
                    this.g[i].iuz -= count;
                    this.g[i].iva -= count;
                }
            }
            int position = this.a(index);
            if (position > 0)
            {
                this.JoinWithPrevious(position);
            }
        }

        public override string ToString()
        {
            List<string> runs = new List<string>();
            foreach (RangeEntry<T> entry in this)
            {
                runs.Add(entry.ToString());
            }
            return string.Join(" ", runs);
        }

        // ---- helpers ----

        private static int Sum(int value, int offset)
        {
            long sum = (long)value + offset;
            return sum > int.MaxValue ? int.MaxValue : sum < int.MinValue ? int.MinValue : (int)sum;
        }

        private void EnsureCapacity(int size)
        {
            if (this.g.Length < size)
            {
                Array.Resize(ref this.g, Math.Max(size, this.g.Length * 2));
            }
        }

        // The position where a run starting at start goes (after every run that starts before it).
        private int InsertionPoint(int start)
        {
            int position = 0;
            while (position < this.h && this.g[position].iuz < start)
            {
                position++;
            }
            return position;
        }

        // Splits the run across index at index, so that index starts a run or falls in no run.
        private void SplitAt(int index)
        {
            int position = this.a(index);
            if (position < 0)
            {
                return;
            }
            RangeEntry<T> entry = this.g[position];
            if (entry.iuz < index && index < entry.iva)
            {
                this.m(position + 1, 1);
                this.g[position + 1] = new RangeEntry<T>(index, entry.iva) { ivb = entry.ivb };
                this.g[position].iva = index;
            }
        }

        // Removes the indexes from start up to end from the runs (no run moves).
        private void Clear(int start, int end)
        {
            if (start >= end || this.h == 0)
            {
                return;
            }
            this.SplitAt(start);
            this.SplitAt(end);
            int first = this.a(start);
            if (first < 0)
            {
                return;
            }
            int last = first;
            while (last < this.h && this.g[last].iva <= end)
            {
                last++;
            }
            this.p(first, last - first);
        }

        // Moves the indexes from index on up by count (a run across index is cut there).
        private void Shift(int index, int count)
        {
            this.SplitAt(index);
            for (int i = 0; i < this.h; i++)
            {
                if (this.g[i].iuz >= index)
                {
                    this.g[i].iuz = Sum(this.g[i].iuz, count);
                    this.g[i].iva = Sum(this.g[i].iva, count);
                }
            }
        }

        private void JoinAround(int position)
        {
            if (position + 1 < this.h)
            {
                this.JoinWithPrevious(position + 1);
            }
            if (position > 0)
            {
                this.JoinWithPrevious(position);
            }
        }

        private void JoinWithPrevious(int position)
        {
            if (position <= 0 || position >= this.h)
            {
                return;
            }
            RangeEntry<T> previous = this.g[position - 1];
            RangeEntry<T> current = this.g[position];
            if (previous.iva == current.iuz && EqualityComparer<T>.Default.Equals(previous.ivb, current.ivb))
            {
                this.g[position - 1].iva = current.iva;
                this.p(position, 1);
            }
        }
    }
}
