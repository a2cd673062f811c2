using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's hyperlinks when the contents of ranges are cleared (Worksheet2.SetRangesValue,
    /// beside the tables' ayi): the links of the cleared cells go with their contents.
    /// </summary>
    internal partial interface IHyperlinks2
    {
        void ht(IEnumerable<CellRange5> ranges) => this.Remove(ranges);
    }

    /// <summary>The sheet's pivot tables when the contents of ranges are cleared (Worksheet2.SetRangesValue).</summary>
    internal static class PivotContentClear
    {
        /// <summary>
        /// The tables wholly inside the ranges were removed before the cells were cleared
        /// (RemoveTablesIn); a table the ranges cut through is laid out again, so that its cells
        /// stand as the table gives them.
        /// </summary>
        public static void ht(this IPivotEngine pivots, IEnumerable<CellRange5> ranges)
        {
            foreach (PivotTableModel table in pivots.Tables)
            {
                foreach (CellRange5 range in ranges)
                {
                    if (range.Intersects(table.DataRange))
                    {
                        table.Refresh();
                        break;
                    }
                }
            }
        }
    }
}
