using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The values of the cells of a sheet's ranges (Worksheet2.GetValues): range by range, over the
    /// part of each range that holds cells, row by row, the cells that hold a value; with Reverse
    /// (the caller's convertTime) a number shown as a date or a time comes as a DateTime or a
    /// TimeSpan, as GetValuesArray converts them. Made in the state -2 a fresh enumerable has; each
    /// enumeration walks the ranges anew.
    /// </summary>
    internal sealed class CellValueEnumerator : IEnumerable<object>
    {
        private readonly int state;

        public CellValueEnumerator(int state)
        {
            this.state = state;
        }

        /// <summary>The sheet the values are read from.</summary>
        public Worksheet2 Sheet { get; set; }

        /// <summary>The ranges whose cells are read.</summary>
        public IEnumerable<CellRange5> Source { get; set; }

        /// <summary>Whether date and time numbers come converted (DateTime, TimeSpan).</summary>
        public bool Reverse { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            if (this.Sheet == null || this.Source == null)
            {
                yield break;
            }
            foreach (CellRange5 range in this.Source)
            {
                CellRange5 used = this.Sheet.ChartObjects.GetUsedRange(range);
                if (used.IsEmpty)
                {
                    continue;
                }
                object[,] values = this.Sheet.GetValuesArray(used.Row, used.Column, used.RowCount, used.ColumnCount, this.Reverse);
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    for (int j = 0; j < values.GetLength(1); j++)
                    {
                        if (values[i, j] != null)
                        {
                            yield return values[i, j];
                        }
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
