/*
 * Creates IRange objects, each a TableBodyRange bound to the given WorkbookContext, from a
 * row/column block, a set of cell ranges, a single cell range or a name.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RangeFactory
    {
        /// <summary>
        /// The private constructor stops instances from being created outside the class, so it is
        /// used only through its static methods.
        /// </summary>
        private RangeFactory()
        {
        }
        public static IRange CreateBlock(WorkbookContext context, int row, int column, int rowCount, int columnCount, bool flag = false)
        {
            return new TableBodyRange(context, row, column, rowCount, columnCount, flag);
        }
        public static IRange FromItems(WorkbookContext context, IEnumerable<CellRange> items, SelectionScope kind = SelectionScope.Cell)
        {
            return new TableBodyRange(context, items, kind);
        }
        public static IRange FromItem(WorkbookContext context, CellRange item, SelectionScope kind = SelectionScope.Cell)
        {
            // Wraps the single item in a one-element list so it goes through the same path as
            // FromItems.
            return RangeFactory.FromItems(context, new List<CellRange>(){item}, kind);
        }
        public static IRange FromName(WorkbookContext context, string name)
        {
            return new TableBodyRange(context, name);
        }
    }
}
