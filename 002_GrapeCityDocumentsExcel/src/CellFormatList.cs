using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Values laid over the cells of a sheet by region, kept as a table of values (Values) and a map of
    /// each cell to its value's position in that table (Positions): the resolved formats of a range, its
    /// border lines, its fills, the pivot formats. A value set twice (or an equal one) keeps one
    /// position, so the positions name the distinct values (the HTML export makes one style class
    /// per position). Positions are never taken back: a value whose cells are all cleared stays in
    /// the table, and GetValueRegions() names only the values that hold cells.
    /// SetValue a range or a region set to a value (null clears), KeepRegion, KeepRange,
    /// ClearRegion, GetCells() all cells holding a value, GetValueRegions()/q() each value with its
    /// cells, Copy() a copy, Offset(rows, columns) moves every cell, b/Get the value of a cell, IsEmpty whether
    /// no cell holds a value; LayOver(other) lays another list over this one and MergeFrom(other, merge) merges
    /// another list into this one (CellFormatListLayers).
    /// </summary>
    internal sealed class CellFormatList<T> : IEnumerable<T>
    {
        /// <summary>The distinct values, by position.</summary>
        public List<T> Values = new List<T>();

        /// <summary>The position in Values of each cell's value.</summary>
        public RangeMap<int> Positions = new RangeMap<int>();

        /// <summary>Whether no cell holds a value.</summary>
        public bool IsEmpty
        {
            get { return this.Positions.l; }
        }

        /// <summary>The position of the value in the table, added at the end when new.</summary>
        private int IndexOf(T value)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int index = 0; index < this.Values.Count; index++)
            {
                if (comparer.Equals(this.Values[index], value))
                {
                    return index;
                }
            }
            this.Values.Add(value);
            return this.Values.Count - 1;
        }

        /// <summary>Gives every cell of the range the value (null clears them).</summary>
        public void SetValue(CellRange5 range, T value)
        {
            CalcOperand region = new CalcOperand();
            region.o(range);
            this.SetValue(region, value);
        }

        /// <summary>Gives every cell of the region the value (null clears them).</summary>
        public void SetValue(CalcOperand region, T value)
        {
            if (region == null)
            {
                return;
            }
            if (value == null)
            {
                this.Positions.am(region);
                return;
            }
            this.Positions.ad(region, this.IndexOf(value));
        }

        /// <summary>Keeps only the values of the cells in the region.</summary>
        public void KeepRegion(CalcOperand region)
        {
            this.Positions.ag(region);
        }

        /// <summary>Keeps only the values of the cells in the range.</summary>
        public void KeepRange(CellRange5 range)
        {
            this.Positions.ah(range);
        }

        /// <summary>Clears the cells of the region.</summary>
        public void ClearRegion(CalcOperand region)
        {
            this.Positions.am(region);
        }

        /// <summary>All cells that hold a value.</summary>
        public CalcOperand GetCells()
        {
            return this.Positions.av();
        }

        /// <summary>Each value that holds cells, with the region of its cells.</summary>
        public IEnumerable<KeyValuePair<T, CalcOperand>> GetValueRegions()
        {
            return this.q();
        }

        public KeyValuePair<T, CalcOperand>[] q()
        {
            return this.Positions.ay().Select(entry => new KeyValuePair<T, CalcOperand>(this.Values[entry.Key], entry.Value)).ToArray();
        }

        /// <summary>A copy: its own table and map, the same value objects.</summary>
        public CellFormatList<T> Copy()
        {
            CellFormatList<T> copy = new CellFormatList<T>();
            copy.Values.AddRange(this.Values);
            copy.Positions = this.Positions.au();
            return copy;
        }

        /// <summary>Moves every cell by the given numbers of rows and columns.</summary>
        public void Offset(int rowOffset, int columnOffset)
        {
            RangeMap<int> moved = new RangeMap<int>();
            foreach (KeyValuePair<int, CalcOperand> entry in this.Positions.ay())
            {
                CalcOperand cells = entry.Value.aa();
                cells.w(rowOffset, columnOffset);
                moved.ad(cells, entry.Key);
            }
            this.Positions = moved;
        }

        /// <summary>The value of a cell, or the default value when the cell holds none.</summary>
        public T b(int row, int column)
        {
            bool found;
            int index = this.Positions.b(row, column, out found);
            return found ? this.Values[index] : default(T);
        }

        public T Get(int row, int column)
        {
            return this.b(row, column);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.Values.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The two layer operations of CellFormatList.
    /// </summary>
    internal static class CellFormatListLayers
    {
        /// <summary>Lays the other list over this one: its cells take the other list's values.</summary>
        public static void LayOver<T>(this CellFormatList<T> list, CellFormatList<T> other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<T, CalcOperand> entry in other.GetValueRegions())
            {
                list.SetValue(entry.Value.aa(), entry.Key);
            }
        }

        /// <summary>
        /// Merges the other list into this one: each of its cells takes merge(this list's value,
        /// the other's value), where this list's value is the default for a cell it leaves empty.
        /// </summary>
        public static void MergeFrom<T>(this CellFormatList<T> list, CellFormatList<T> other, Func<T, T, T> merge)
        {
            if (other == null)
            {
                return;
            }
            KeyValuePair<T, CalcOperand>[] own = list.q();
            CalcOperand held = list.GetCells();
            foreach (KeyValuePair<T, CalcOperand> entry in other.GetValueRegions())
            {
                foreach (KeyValuePair<T, CalcOperand> mine in own)
                {
                    CalcOperand both = entry.Value.aa();
                    both.p(mine.Value);
                    if (!both.j)
                    {
                        list.SetValue(both, merge(mine.Key, entry.Key));
                    }
                }
                CalcOperand alone = entry.Value.aa();
                alone.v(held);
                if (!alone.j)
                {
                    list.SetValue(alone, merge(default(T), entry.Key));
                }
            }
        }
    }
}
