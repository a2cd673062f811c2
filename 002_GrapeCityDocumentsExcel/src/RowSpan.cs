using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A band of rows of a value-by-region map (RangeMap&lt;T&gt;) in which every row holds the same
    /// values in the same columns: the rows ivn (first) to ivo (exclusive end; int.MaxValue for
    /// a band open to the sheet's end), and e, the column runs with their values (RangeEntry&lt;T&gt;:
    /// iuz first column, iva exclusive end, ivb the value), in column order.
    /// The names the callers use: ivn/Start/Begin/StartRow/Index the first row, ivo/End/EndRow the
    /// end, d/Length the number of rows, e/Items/Entries/Columns the runs, Count and this[i] the
    /// runs by position, RemoveAt a run taken out (its cells cleared in the map it came from).
    /// </summary>
    internal sealed class RowSpan<T> : IEnumerable<RangeEntry<T>>
    {
        /// <summary>The first row.</summary>
        public int ivn;

        /// <summary>The exclusive end row.</summary>
        public int ivo;

        /// <summary>The column runs of the band.</summary>
        public AnchorCollection<T> e;

        /// <summary>The map the band was read from (its cells are cleared by RemoveAt), or null.</summary>
        private RangeMap<T> owner;

        /// <summary>An empty band; empty columns of it read as defaultValue.</summary>
        public RowSpan(T defaultValue, bool isSizeZeroMeansHidden)
        {
            this.e = new AnchorCollection<T>(defaultValue, isSizeZeroMeansHidden);
        }

        public RowSpan(int start, int end, AnchorCollection<T> entries)
        {
            this.ivn = start;
            this.ivo = end;
            this.e = entries ?? new AnchorCollection<T>();
        }

        internal RangeMap<T> Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        /// <summary>The number of rows; setting it moves the end.</summary>
        public int d
        {
            get { return (int)Math.Min(int.MaxValue, (long)this.ivo - this.ivn); }
            set { this.ivo = (int)Math.Min(int.MaxValue, (long)this.ivn + value); }
        }

        public int Length
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public int Start
        {
            get { return this.ivn; }
            set { this.ivn = value; }
        }

        public int Begin
        {
            get { return this.ivn; }
        }

        public int StartRow
        {
            get { return this.ivn; }
        }

        public int Index
        {
            get { return this.ivn; }
        }

        public int End
        {
            get { return this.ivo; }
            set { this.ivo = value; }
        }

        public int EndRow
        {
            get { return this.ivo; }
        }

        public AnchorCollection<T> Items
        {
            get { return this.e; }
        }

        public AnchorCollection<T> Entries
        {
            get { return this.e; }
        }

        public AnchorCollection<T> Columns
        {
            get { return this.e; }
        }

        /// <summary>The number of column runs.</summary>
        public int Count
        {
            get { return this.e.RunCount; }
        }

        public RangeEntry<T> this[int index]
        {
            get { return this.e[index]; }
        }

        /// <summary>Whether the band holds the row.</summary>
        public bool Contains(int row)
        {
            return row >= this.ivn && row < this.ivo;
        }

        /// <summary>The value of a column of the band, or the default value.</summary>
        public T GetValue(int column)
        {
            return this.e.GetValue(column);
        }

        /// <summary>Takes the run at the position out; the map the band came from loses those cells.</summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= this.e.RunCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            RangeEntry<T> entry = this.e.Runs[index];
            this.e.CloseSlots(index, 1);
            if (this.owner != null)
            {
                this.owner.ClearCells(this.ivn, this.ivo, entry.iuz, entry.iva);
            }
        }

        /// <summary>Whether another band has the same runs with the same values.</summary>
        internal bool SameEntries(RowSpan<T> other)
        {
            if (other == null || other.e.RunCount != this.e.RunCount)
            {
                return false;
            }
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < this.e.RunCount; i++)
            {
                RangeEntry<T> a = this.e.Runs[i];
                RangeEntry<T> b = other.e.Runs[i];
                if (a.iuz != b.iuz || a.iva != b.iva || !comparer.Equals(a.ivb, b.ivb))
                {
                    return false;
                }
            }
            return true;
        }

        public IEnumerator<RangeEntry<T>> GetEnumerator()
        {
            for (int i = 0; i < this.e.RunCount; i++)
            {
                yield return this.e.Runs[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override string ToString()
        {
            return "rows [" + this.ivn + ", " + this.ivo + "): " + this.e.RunCount + " runs";
        }
    }
}
