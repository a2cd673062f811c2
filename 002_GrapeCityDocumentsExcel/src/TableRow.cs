/*
 * Represents one table row by its index, computing the sheet range from the table's current
 * TableRange on each access.
 */
using System;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class TableRow: ITableRow
    {
        readonly TableItem _table;
        readonly int _index;
        readonly WorkbookContext _workbookContext;

        public TableRow(WorkbookContext workbookContext, TableItem table, int index)
        {
            _table = table;
            _index = index;
            _workbookContext = workbookContext;
        }

        public int Index => _index;

        public IRange Range
        {
            get
            {
                // The index counts from the first row of TableRange, so Top 4 with index 2 gives
                // row 6; the index is not range-checked here.
                var range = _table.TableRange;
                range.Rows = 1;
                range.Top += _index;
                return RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell);
            }
        }

        public void Delete()
        {
            this.Range.Delete(DeleteShiftDirection.Up);
        }
    }
}
