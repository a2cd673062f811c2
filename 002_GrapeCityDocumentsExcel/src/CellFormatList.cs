using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Values laid over the cells of a sheet by region, kept as a table of values (d) and a map of
    /// each cell to its value's position in that table (e): the resolved formats of a range, its
    /// border lines, its fills, the pivot formats. A value set twice (or an equal one) keeps one
    /// position, so the positions name the distinct values (the HTML export makes one style class
    /// per position). Positions are never taken back: a value whose cells are all cleared stays in
    /// the table, and p() names only the values that hold cells.
    /// The callers' letters: g a range / i a region set to a value (null clears), k keep a region,
    /// l keep a range, m clear a region, n() all cells holding a value, p()/q() each value with its
    /// cells, r() a copy, a(rows, columns) moves every cell, b/Get the value of a cell, c whether
    /// no cell holds a value; d(other) lays another list over this one and e(other, merge) merges
    /// another list into this one (CellFormatListLayers: the fields d and e share those letters).
    /// </summary>
    internal sealed class CellFormatList<T> : IEnumerable<T>
    {
        /// <summary>The distinct values, by position.</summary>
        public List<T> d = new List<T>();

        /// <summary>The position in d of each cell's value.</summary>
        public RangeMap<int> e = new RangeMap<int>();

        /// <summary>Whether no cell holds a value.</summary>
        public bool c
        {
            get { return this.e.l; }
        }

        /// <summary>The position of the value in the table, added at the end when new.</summary>
        private int IndexOf(T value)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int index = 0; index < this.d.Count; index++)
            {
                if (comparer.Equals(this.d[index], value))
                {
                    return index;
                }
            }
            this.d.Add(value);
            return this.d.Count - 1;
        }

        /// <summary>Gives every cell of the range the value (null clears them).</summary>
        public void g(CellRange5 range, T value)
        {
            CalcOperand region = new CalcOperand();
            region.o(range);
            this.i(region, value);
        }

        /// <summary>Gives every cell of the region the value (null clears them).</summary>
        public void i(CalcOperand region, T value)
        {
            if (region == null)
            {
                return;
            }
            if (value == null)
            {
                this.e.am(region);
                return;
            }
            this.e.ad(region, this.IndexOf(value));
        }

        /// <summary>Keeps only the values of the cells in the region.</summary>
        public void k(CalcOperand region)
        {
            this.e.ag(region);
        }

        /// <summary>Keeps only the values of the cells in the range.</summary>
        public void l(CellRange5 range)
        {
            this.e.ah(range);
        }

        /// <summary>Clears the cells of the region.</summary>
        public void m(CalcOperand region)
        {
            this.e.am(region);
        }

        /// <summary>All cells that hold a value.</summary>
        public CalcOperand n()
        {
            return this.e.av();
        }

        /// <summary>Each value that holds cells, with the region of its cells.</summary>
        public IEnumerable<KeyValuePair<T, CalcOperand>> p()
        {
            return this.q();
        }

        public KeyValuePair<T, CalcOperand>[] q()
        {
            return this.e.ay().Select(entry => new KeyValuePair<T, CalcOperand>(this.d[entry.Key], entry.Value)).ToArray();
        }

        /// <summary>A copy: its own table and map, the same value objects.</summary>
        public CellFormatList<T> r()
        {
            CellFormatList<T> copy = new CellFormatList<T>();
            copy.d.AddRange(this.d);
            copy.e = this.e.au();
            return copy;
        }

        /// <summary>Moves every cell by the given numbers of rows and columns.</summary>
        public void a(int rowOffset, int columnOffset)
        {
            RangeMap<int> moved = new RangeMap<int>();
            foreach (KeyValuePair<int, CalcOperand> entry in this.e.ay())
            {
                CalcOperand cells = entry.Value.aa();
                cells.w(rowOffset, columnOffset);
                moved.ad(cells, entry.Key);
            }
            this.e = moved;
        }

        /// <summary>The value of a cell, or the default value when the cell holds none.</summary>
        public T b(int row, int column)
        {
            bool found;
            int index = this.e.b(row, column, out found);
            return found ? this.d[index] : default(T);
        }

        public T Get(int row, int column)
        {
            return this.b(row, column);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.d.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The two layer operations of CellFormatList. The callers name them d and e, the letters of
    /// the list's value table and cell map; a method cannot share a field's name, so they stand
    /// here, where a call that the field cannot take finds them.
    /// </summary>
    internal static class CellFormatListLayers
    {
        /// <summary>Lays the other list over this one: its cells take the other list's values.</summary>
        public static void d<T>(this CellFormatList<T> list, CellFormatList<T> other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<T, CalcOperand> entry in other.p())
            {
                list.i(entry.Value.aa(), entry.Key);
            }
        }

        /// <summary>
        /// Merges the other list into this one: each of its cells takes merge(this list's value,
        /// the other's value), where this list's value is the default for a cell it leaves empty.
        /// </summary>
        public static void e<T>(this CellFormatList<T> list, CellFormatList<T> other, Func<T, T, T> merge)
        {
            if (other == null)
            {
                return;
            }
            KeyValuePair<T, CalcOperand>[] own = list.q();
            CalcOperand held = list.n();
            foreach (KeyValuePair<T, CalcOperand> entry in other.p())
            {
                foreach (KeyValuePair<T, CalcOperand> mine in own)
                {
                    CalcOperand both = entry.Value.aa();
                    both.p(mine.Value);
                    if (!both.j)
                    {
                        list.i(both, merge(mine.Key, entry.Key));
                    }
                }
                CalcOperand alone = entry.Value.aa();
                alone.v(held);
                if (!alone.j)
                {
                    list.i(alone, merge(default(T), entry.Key));
                }
            }
        }
    }
}
