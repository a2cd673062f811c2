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
    /// levels, styles. The runs (Runs, RunCount of them) are kept in order and do not overlap; an index no
    /// run holds reads as the default value DefaultValue. Callers may work on Runs directly (OpenSlots opens slots, CloseSlots
    /// closes them). SetValue sets the value of indexes (and joins equal
    /// neighbours when asked), ClearRange clears indexes, InsertAfter inserts indexes (with a value, or
    /// empty) and DeleteRange deletes them, the following runs moving; KeepRange keeps only some indexes and MoveRuns
    /// moves all runs; GetValue reads a value, FindRun finds the run at or after an index.
    /// </summary>
    internal sealed class AnchorCollection<T> : IEnumerable<RangeEntry<T>>
    {
        /// <summary>The runs; the first RunCount are in use.</summary>
        public RangeEntry<T>[] Runs = new RangeEntry<T>[4];

        /// <summary>The number of runs.</summary>
        public int RunCount;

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
        public T DefaultValue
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
            get { return this.RunCount; }
        }

        public RangeEntry<T> this[int index]
        {
            get { return this.Runs[index]; }
        }

        public IEnumerator<RangeEntry<T>> GetEnumerator()
        {
            for (int i = 0; i < this.RunCount; i++)
            {
                yield return this.Runs[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public AnchorCollection<T> Copy()
        {
            AnchorCollection<T> copy = new AnchorCollection<T>(this.defaultValue, this.sizeZeroMeansHidden);
            copy.Runs = (RangeEntry<T>[])this.Runs.Clone();
            copy.RunCount = this.RunCount;
            return copy;
        }

        /// <summary>Trims the run array to the runs it holds (the sheet's rows and columns once loaded keep their runs).</summary>
        public void TrimExcess()
        {
            Array.Resize(ref this.Runs, this.RunCount);
        }

        // ---- the run array ----

        /// <summary>Opens count empty slots at position index of Runs.</summary>
        public void OpenSlots(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            this.EnsureCapacity(this.RunCount + count);
            Array.Copy(this.Runs, index, this.Runs, index + count, this.RunCount - index);
            for (int i = index; i < index + count; i++)
            {
                this.Runs[i] = default(RangeEntry<T>);
            }
            this.RunCount += count;
        }

        /// <summary>Closes count slots at position index of Runs.</summary>
        public void CloseSlots(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            Array.Copy(this.Runs, index + count, this.Runs, index, this.RunCount - index - count);
            this.RunCount -= count;
            Array.Clear(this.Runs, this.RunCount, count);
        }

        /// <summary>
        /// The position in Runs of the run that holds index or, when none does, of the first run after
        /// it; -1 when every run ends at or before index.
        /// </summary>
        public int FindRun(int index)
        {
            int low = 0, high = this.RunCount - 1, found = -1;
            while (low <= high)
            {
                int middle = (low + high) >> 1;
                if (this.Runs[middle].iva > index)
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
        public T GetValue(int index)
        {
            bool isDefault;
            return this.GetValue(index, out isDefault);
        }

        /// <summary>The size at index, for a collection of row heights or column widths.</summary>
        public T GetSize(int index)
        {
            return this.GetValue(index);
        }

        /// <summary>The value at index; isDefault tells that no run holds it.</summary>
        public T GetValue(int index, out bool isDefault)
        {
            int position = this.FindRun(index);
            if (position >= 0 && this.Runs[position].iuz <= index)
            {
                isDefault = false;
                return this.Runs[position].ivb;
            }
            isDefault = true;
            return this.defaultValue;
        }

        // ---- setting ----

        /// <summary>Gives the indexes from start, count of them, the value.</summary>
        public void SetValue(int start, int count, T value)
        {
            this.SetValue(start, count, value, true);
        }

        /// <summary>
        /// Gives the indexes from start, count of them, the value; with merge, runs of the same
        /// value that touch it are joined with it.
        /// </summary>
        public void SetValue(int start, int count, T value, bool merge)
        {
            if (count <= 0)
            {
                return;
            }
            int end = Sum(start, count);
            this.Clear(start, end);
            int position = this.InsertionPoint(start);
            this.OpenSlots(position, 1);
            this.Runs[position] = new RangeEntry<T>(start, end) { ivb = value };
            if (merge)
            {
                this.JoinAround(position);
            }
        }

        public void SetRun(RangeEntry<T> entry, bool merge)
        {
            this.SetValue(entry.iuz, entry.d, entry.ivb, merge);
        }

        /// <summary>Gives every span of the set the value.</summary>
        public void SetValues(CellRefSet spans, T value)
        {
            foreach (IndexSpan span in spans.ToList())
            {
                this.SetValue(span.iux, span.c, value);
            }
        }

        /// <summary>Clears the indexes from start, count of them (they read as the default).</summary>
        public void ClearRange(int start, int count)
        {
            if (count > 0)
            {
                this.Clear(start, Sum(start, count));
            }
        }

        /// <summary>Clears every span of the set.</summary>
        public void ClearSpans(CellRefSet spans)
        {
            foreach (IndexSpan span in spans.ToList())
            {
                this.ClearRange(span.iux, span.c);
            }
        }

        /// <summary>Keeps only the indexes from start, count of them.</summary>
        public void KeepRange(int start, int count)
        {
            int end = Sum(start, count);
            this.Clear(int.MinValue, start);
            this.Clear(end, int.MaxValue);
        }

        /// <summary>Moves every run by offset indexes.</summary>
        public void MoveRuns(int offset)
        {
            for (int i = 0; i < this.RunCount; i++)
            {
                this.Runs[i].iuz = Sum(this.Runs[i].iuz, offset);
                this.Runs[i].iva = Sum(this.Runs[i].iva, offset);
            }
        }

        /// <summary>Joins the neighbouring runs that touch and hold the same value.</summary>
        public void JoinEqualRuns()
        {
            for (int i = this.RunCount - 1; i > 0; i--)
            {
                this.JoinWithPrevious(i);
            }
        }

        // ---- inserting and deleting indexes ----

        /// <summary>
        /// Inserts count indexes after index after, holding the value; the indexes from after + 1
        /// on move up by count.
        /// </summary>
        public void InsertAfter(int after, int count, T value)
        {
            if (count <= 0)
            {
                return;
            }
            this.Shift(after + 1, count);
            this.SetValue(after + 1, count, value);
        }

        /// <summary>Inserts count empty indexes after index after; those after them move up.</summary>
        public void InsertAfter(int after, int count)
        {
            if (count > 0)
            {
                this.Shift(after + 1, count);
            }
        }

        /// <summary>Deletes count indexes at index; those after them move down by count.</summary>
        public void DeleteRange(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }
            int end = Sum(index, count);
            this.Clear(index, end);
            for (int i = 0; i < this.RunCount; i++)
            {
                if (this.Runs[i].iuz >= end)
                {
                    this.Runs[i].iuz -= count;
                    this.Runs[i].iva -= count;
                }
            }
            int position = this.FindRun(index);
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
            if (this.Runs.Length < size)
            {
                Array.Resize(ref this.Runs, Math.Max(size, this.Runs.Length * 2));
            }
        }

        // The position where a run starting at start goes (after every run that starts before it).
        private int InsertionPoint(int start)
        {
            int position = 0;
            while (position < this.RunCount && this.Runs[position].iuz < start)
            {
                position++;
            }
            return position;
        }

        // Splits the run across index at index, so that index starts a run or falls in no run.
        private void SplitAt(int index)
        {
            int position = this.FindRun(index);
            if (position < 0)
            {
                return;
            }
            RangeEntry<T> entry = this.Runs[position];
            if (entry.iuz < index && index < entry.iva)
            {
                this.OpenSlots(position + 1, 1);
                this.Runs[position + 1] = new RangeEntry<T>(index, entry.iva) { ivb = entry.ivb };
                this.Runs[position].iva = index;
            }
        }

        // Removes the indexes from start up to end from the runs (no run moves).
        private void Clear(int start, int end)
        {
            if (start >= end || this.RunCount == 0)
            {
                return;
            }
            this.SplitAt(start);
            this.SplitAt(end);
            int first = this.FindRun(start);
            if (first < 0)
            {
                return;
            }
            int last = first;
            while (last < this.RunCount && this.Runs[last].iva <= end)
            {
                last++;
            }
            this.CloseSlots(first, last - first);
        }

        // Moves the indexes from index on up by count (a run across index is cut there).
        private void Shift(int index, int count)
        {
            this.SplitAt(index);
            for (int i = 0; i < this.RunCount; i++)
            {
                if (this.Runs[i].iuz >= index)
                {
                    this.Runs[i].iuz = Sum(this.Runs[i].iuz, count);
                    this.Runs[i].iva = Sum(this.Runs[i].iva, count);
                }
            }
        }

        private void JoinAround(int position)
        {
            if (position + 1 < this.RunCount)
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
            if (position <= 0 || position >= this.RunCount)
            {
                return;
            }
            RangeEntry<T> previous = this.Runs[position - 1];
            RangeEntry<T> current = this.Runs[position];
            if (previous.iva == current.iuz && EqualityComparer<T>.Default.Equals(previous.ivb, current.ivb))
            {
                this.Runs[position - 1].iva = current.iva;
                this.CloseSlots(position, 1);
            }
        }
    }
}
