/*
 * Exposes one column of a core table as ITableColumn. Every range it returns is derived on demand
 * from the table's current range, narrowed to the column's offset. That column range is then
 * trimmed to the totals row or to the body between header and totals.
 */
using System;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class TableColumn2: ITableColumn, INamedFlagSetter
    {
        readonly WorkbookContext _workbookContext;
        readonly TableColumn _tableColumn;

        public int Index => _tableColumn.Index;

        public string Name
        {
            get => _tableColumn.Name;
            set => _tableColumn.SetName(value, false, false);
        }

        public IRange? Total
        {
            get
            {
                // Null when the table has no totals rows; otherwise the column's last row, so a
                // span starting at row 2 with 10 rows gives row 11.
                if(_tableColumn.Table.TotalsRangeSize <= 0)
                    return null;
                var range = GetColumnRangeInTable();
                range.Top += range.Rows - 1;
                range.Rows = 1;
                return RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell);
            }
        }

        public TotalsCalculation TotalsCalculation
        {
            get
            {
                // The two calculation enums are converted by underlying numeric value in both
                // directions, so their members must stay aligned.
                return (TotalsCalculation)_tableColumn.TotalsFunction;
            }
            set => _tableColumn.TotalsFunction = (TotalsCalculationModel)value;
        }

        private CellRange GetColumnRangeInTable()
        {
            // Index is the column's offset from the table's left edge: a table starting at column
            // 3 with Index 2 gives column 5, one column wide.
            var range = _tableColumn.Table.Range;
            range.Left += _tableColumn.Index;
            range.Columns = 1;
            return range;
        }

        public IRange? DataBodyRange
        {
            get
            {
                var range = GetColumnRangeInTable();

                // With both header and totals shown, a 10-row span starting at row 2 becomes 8
                // rows starting at row 3. A table with only header and totals leaves zero rows.
                if (_tableColumn.Table.ShowHeaders)
                {
                    range.Top++;
                    range.Rows--;
                }
                if (_tableColumn.Table.ShowTotals)
                {
                    range.Rows--;
                }

                return new TableBodyRange(_workbookContext, range, SelectionScope.Cell)
                {
                    _tableColumn = this
                };
            }
        }

        public IRange Range => RangeFactory.FromItem(_workbookContext, GetColumnRangeInTable(), SelectionScope.Cell);

        public string DataField
        {
            get => _tableColumn.ColumnFormula;
            set => _tableColumn.ColumnFormula = value;
        }

        public TableColumn2(WorkbookContext workbookContext, TableColumn tableColumn)
        {
            _workbookContext = workbookContext;
            _tableColumn = tableColumn;
        }

        public void Delete()
        {
            _tableColumn.Table.DeleteColumn(_tableColumn.Index, 1);
        }

        public void SetFlag(string function, bool showTotal)
        {
            _tableColumn.SetFormula(function, showTotal);
        }

    }
}
