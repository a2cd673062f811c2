using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's cell state styles (Worksheet2.Comments4, IMergeIndex): by state, then by pane, the
    /// list of styles with the range each covers (as CellStateJson writes and SheetJsonReaders.cs reads them).
    /// The ranges follow the sheet's row and column inserts and deletes (Worksheet2 runs them under
    /// ExtendRight/ExtendDown for rows, ExtendLeft/ExtendUp for columns); a style whose range is
    /// deleted whole is dropped.
    /// </summary>
    internal class CellStateIndex : IMergeIndex
    {
        private readonly Dictionary<int, Dictionary<int, List<ResolvedStyle>>> cellIndex = new Dictionary<int, Dictionary<int, List<ResolvedStyle>>>();

        /// <summary>The store of a sheet (made empty; the sheet's JSON reader fills it).</summary>
        public CellStateIndex(Worksheet2 sheet)
        {
        }

        public Dictionary<int, Dictionary<int, List<ResolvedStyle>>> CellIndex => this.cellIndex;

        /// <summary>Rows inserted at row.</summary>
        public void ExtendRight(int row, int count)
        {
            this.Update(range => { if (range.Row >= 0) range.InsertRows(row, count); return range; });
        }

        /// <summary>Rows deleted at row.</summary>
        public void ExtendDown(int row, int count)
        {
            this.Update(range => { if (range.Row >= 0) range.RemoveRows(row, count); return range; });
        }

        /// <summary>Columns inserted at column.</summary>
        public void ExtendLeft(int column, int count)
        {
            this.Update(range => { if (range.Column >= 0) range.InsertColumns(column, count); return range; });
        }

        /// <summary>Columns deleted at column.</summary>
        public void ExtendUp(int column, int count)
        {
            this.Update(range => { if (range.Column >= 0) range.RemoveColumns(column, count); return range; });
        }

        private void Update(Func<CellRange5, CellRange5> change)
        {
            foreach (Dictionary<int, List<ResolvedStyle>> panes in this.cellIndex.Values)
            {
                foreach (List<ResolvedStyle> styles in panes.Values)
                {
                    for (int i = styles.Count - 1; i >= 0; i--)
                    {
                        CellRange5 range = change(styles[i].Owner);
                        if (range.RowCount <= 0 || range.ColumnCount <= 0)
                        {
                            styles.RemoveAt(i);
                        }
                        else
                        {
                            styles[i].Owner = range;
                        }
                    }
                }
            }
        }
    }
}
