using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// The tables of one sheet (Worksheet2.Tables): the list, and the way the tables follow the
    /// sheet's edits. Whole rows or columns inserted before a table move it, inside it widen it (new
    /// columns get generated names); deleted ones move it back or narrow it, and a table whose cells
    /// are all deleted goes. Cells inserted or deleted with a shift move or stretch the tables that
    /// lie wholly across the shifted band; a shift that would cut a table apart is refused by the
    /// checks the sheet makes first. Copies of a block carry the tables that lie wholly inside it.
    /// The header cells name the columns: a header cell that is written or cleared renames its column.
    /// </summary>
    internal partial class TableContainer : DocumentBase, TableCollection2
    {
        private const int MaxRows = 1048576;
        private const int MaxColumns = 16384;

        private readonly TableCollection tables;
        private readonly INamedStyles namedStyles;
        private readonly Dictionary<int, int> columnIdMap = new Dictionary<int, int>();

        public TableContainer(Worksheet2 worksheet, INamedStyles namedStyles)
        {
            this.Worksheet = worksheet;
            this.namedStyles = namedStyles;
            this.tables = new TableCollection(this);
        }

        /// <summary>The sheet the tables stand on.</summary>
        public Worksheet2 Worksheet { get; set; }

        /// <summary>The cell styles of the workbook, which the tables' parts name.</summary>
        public INamedStyles NamedStyles
        {
            get { return this.namedStyles; }
        }

        public TableCollection Tables
        {
            get { return this.tables; }
        }

        public Dictionary<int, int> ColumnIdMap
        {
            get { return this.columnIdMap; }
        }

        public CellRange5 UsedRange
        {
            get { return this.GetUsedRange(new CellRange5(0, 0, MaxRows, MaxColumns)); }
        }

        /// <summary>The smallest block holding the parts of the tables inside range; Empty without any.</summary>
        public CellRange5 GetUsedRange(CellRange5 range)
        {
            bool found = false;
            int top = int.MaxValue;
            int left = int.MaxValue;
            int bottom = int.MinValue;
            int right = int.MinValue;
            foreach (TableDefinition table in this.tables)
            {
                CellRange5 part = table.Range;
                part.Intersect(range);
                if (part.IsEmpty)
                {
                    continue;
                }
                found = true;
                top = Math.Min(top, part.StartRow);
                left = Math.Min(left, part.StartColumn);
                bottom = Math.Max(bottom, part.EndRow);
                right = Math.Max(right, part.EndColumn);
            }
            return found ? new CellRange5(top, left, bottom - top, right - left) : CellRange5.Empty;
        }

        /// <summary>Makes a table over a range with a free name and one column a column of the range.</summary>
        public TableDefinition AddTable(CellRange5 range)
        {
            TableDefinition table = new TableDefinition();
            table.Range = range;
            table.ID = this.NextTableId();
            table.ShowRowStripes = true;
            table.ShowAutoFilter = true;
            this.tables.Add(table);
            table.FinishInitTableColumns();
            return table;
        }

        public IList<TableDefinition> GetIntersectedTables(List<CellRange5> ranges)
        {
            List<TableDefinition> result = new List<TableDefinition>();
            foreach (TableDefinition table in this.tables)
            {
                foreach (CellRange5 range in ranges)
                {
                    if (table.Range.Intersects(range))
                    {
                        result.Add(table);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>Whether count rows can be inserted at row: no table is pushed past the last row.</summary>
        public bool IsColumnFree(int row, int count)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (table.Range.EndRow > row && table.Range.EndRow + count > MaxRows)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether count columns can be inserted at column: no table is pushed past the last column.</summary>
        public bool IsRowFree(int column, int count)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (table.Range.EndColumn > column && table.Range.EndColumn + count > MaxColumns)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether count rows can be deleted at row: a table keeps its header row unless the deletion
        /// takes the whole table.
        /// </summary>
        public bool IsColumnSpanFree(int row, int count)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (DeletesHeaderOnly(table.HeaderRange, table.Range.StartRow, table.Range.EndRow, row, count))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether count columns can be deleted at column (the tables narrow or go).</summary>
        public bool IsRowSpanFree(int column, int count)
        {
            return true;
        }

        /// <summary>
        /// Whether cells can be inserted at a block, shifting the cells beside it right (shiftRight)
        /// or down: every table the shift reaches must lie wholly across the shifted band.
        /// </summary>
        public bool CanInsertOrDeleteArea(CellRange5 range, bool shiftRight)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (!MovesWhole(table.Range, range, shiftRight))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the cells of a block can be deleted, pulling the cells beside it left (shiftRight)
        /// or up: a table inside the block goes; any other table the shift reaches must lie wholly
        /// across the band.
        /// </summary>
        public bool CanInsertOrDeleteCells(CellRange5 range, bool shiftRight)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (range.ContainsRange(table.Range))
                {
                    continue;
                }
                if (!MovesWhole(table.Range, range, shiftRight))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The block an insert or delete of cells works on: a block that starts inside a table's
        /// rows (columns when shifting right) and lies within its columns (rows) takes the table's
        /// whole width (height), so table rows (columns) are inserted or deleted as a whole.
        /// </summary>
        public CellRange5 GetShiftBlock(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (TableDefinition table in this.tables)
            {
                CellRange5 area = table.Range;
                if (!shiftRight)
                {
                    if (row > area.StartRow && row < area.EndRow && column >= area.StartColumn && column + columnCount <= area.EndColumn)
                    {
                        return new CellRange5(row, area.Column, rowCount, area.ColumnCount);
                    }
                }
                else if (column > area.StartColumn && column < area.EndColumn && row >= area.StartRow && row + rowCount <= area.EndRow)
                {
                    return new CellRange5(area.Row, column, area.RowCount, columnCount);
                }
            }
            return block;
        }

        public void InsertRows(int index, int count)
        {
            foreach (TableDefinition table in this.tables)
            {
                CellRange5 area = table.Range;
                area.InsertRows(index, count);
                table.Range = area;
            }
        }

        /// <summary>Inserts whole columns: the tables after them move, the tables across them widen.</summary>
        public void InsertColumns(int index, int count)
        {
            foreach (TableDefinition table in this.tables)
            {
                CellRange5 area = table.Range;
                if (index > area.StartColumn && index < area.EndColumn)
                {
                    table.InsertColumns(index - area.StartColumn, count);
                }
                area.InsertColumns(index, count);
                table.Range = area;
            }
        }

        /// <summary>Deletes whole rows: the tables after them move back, the tables across them shrink or go.</summary>
        public void DeleteRows(int index, int count)
        {
            for (int n = this.tables.Count - 1; n >= 0; n--)
            {
                TableDefinition table = this.tables[n];
                CellRange5 area = table.Range;
                int start = Cut(area.StartRow, index, count);
                int end = Cut(area.EndRow, index, count);
                if (end <= start)
                {
                    this.tables.RemoveAt(n);
                    continue;
                }
                table.Range = new CellRange5(start, area.Column, end - start, area.ColumnCount);
            }
        }

        /// <summary>Deletes whole columns: the tables after them move back, the tables across them narrow or go.</summary>
        public void DeleteColumns(int index, int count)
        {
            for (int n = this.tables.Count - 1; n >= 0; n--)
            {
                TableDefinition table = this.tables[n];
                CellRange5 area = table.Range;
                int start = Cut(area.StartColumn, index, count);
                int end = Cut(area.EndColumn, index, count);
                if (end <= start)
                {
                    this.tables.RemoveAt(n);
                    continue;
                }
                int first = Math.Max(index, area.StartColumn);
                int last = Math.Min(index + count, area.EndColumn);
                if (last > first)
                {
                    table.RemoveColumns(first - area.StartColumn, last - first);
                }
                table.Range = new CellRange5(area.Row, start, area.RowCount, end - start);
            }
        }

        /// <summary>
        /// Inserts a block of cells: the tables wholly across the band below it (right of it when
        /// shiftRight) move on, or widen when the block starts inside them.
        /// </summary>
        public void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (TableDefinition table in this.tables)
            {
                CellRange5 area = table.Range;
                if (shiftRight)
                {
                    if (block.StartRow > area.StartRow || block.EndRow < area.EndRow)
                    {
                        continue;
                    }
                    if (column > area.StartColumn && column < area.EndColumn)
                    {
                        table.InsertColumns(column - area.StartColumn, columnCount);
                    }
                }
                else if (block.StartColumn > area.StartColumn || block.EndColumn < area.EndColumn)
                {
                    continue;
                }
                area.ApplyInsert(block, shiftRight);
                table.Range = area;
            }
        }

        /// <summary>
        /// Deletes a block of cells: the tables inside it go; the tables wholly across the band
        /// below it (right of it when shiftRight) move back or shrink.
        /// </summary>
        public void DeleteCells(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            for (int n = this.tables.Count - 1; n >= 0; n--)
            {
                TableDefinition table = this.tables[n];
                CellRange5 area = table.Range;
                if (block.ContainsRange(area))
                {
                    this.tables.RemoveAt(n);
                    continue;
                }
                if (shiftRight)
                {
                    if (block.StartRow > area.StartRow || block.EndRow < area.EndRow)
                    {
                        continue;
                    }
                    int start = Cut(area.StartColumn, column, columnCount);
                    int end = Cut(area.EndColumn, column, columnCount);
                    int first = Math.Max(column, area.StartColumn);
                    int last = Math.Min(column + columnCount, area.EndColumn);
                    if (last > first)
                    {
                        table.RemoveColumns(first - area.StartColumn, last - first);
                    }
                    table.Range = new CellRange5(area.Row, start, area.RowCount, end - start);
                }
                else
                {
                    if (block.StartColumn > area.StartColumn || block.EndColumn < area.EndColumn)
                    {
                        continue;
                    }
                    int start = Cut(area.StartRow, row, rowCount);
                    int end = Cut(area.EndRow, row, rowCount);
                    table.Range = new CellRange5(start, area.Column, end - start, area.ColumnCount);
                }
            }
        }

        /// <summary>Fills destination block after block with copies of the tables inside source.</summary>
        public void CopyTo(CellRange5 source, CellRange5 destination, TableCollection2 target)
        {
            if (source.RowCount <= 0 || source.ColumnCount <= 0)
            {
                return;
            }
            for (int r = 0; r < destination.RowCount / source.RowCount; r++)
            {
                for (int c = 0; c < destination.ColumnCount / source.ColumnCount; c++)
                {
                    this.CopyTo(source, destination.Row + r * source.RowCount, destination.Column + c * source.ColumnCount, target);
                }
            }
        }

        /// <summary>
        /// Copies the tables that lie wholly inside source to the block at (row, column) of target;
        /// a copy gets a free name of the target's workbook when its own name is taken.
        /// </summary>
        public void CopyTo(CellRange5 source, int row, int column, TableCollection2 target)
        {
            TableContainer destination = target as TableContainer;
            if (destination == null)
            {
                return;
            }
            List<TableDefinition> copies = new List<TableDefinition>();
            foreach (TableDefinition table in this.tables)
            {
                if (!source.ContainsRange(table.Range))
                {
                    continue;
                }
                CellRange5 area = table.Range;
                area.Offset(column - source.Column, row - source.Row);
                copies.Add(table.CloneFor(area));
            }
            foreach (TableDefinition copy in copies)
            {
                destination.Adopt(copy);
            }
        }

        /// <summary>Copies all tables to a copy of the sheet.</summary>
        public void CopyTo(Worksheet2 target)
        {
            TableContainer destination = target.Tables as TableContainer;
            if (destination == null)
            {
                return;
            }
            foreach (TableDefinition table in this.tables)
            {
                destination.Adopt(table.CloneFor(table.Range));
            }
        }

        /// <summary>Header cells were written: their columns take the cells' texts as names.</summary>
        public void UpdateHeaderNames(int row, int column, int rowCount, int columnCount)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (TableDefinition table in this.tables)
            {
                if (!table.ShowHeaderRow)
                {
                    continue;
                }
                CellRange5 header = table.HeaderRange;
                header.Intersect(block);
                if (header.IsEmpty)
                {
                    continue;
                }
                for (int c = header.StartColumn; c < header.EndColumn; c++)
                {
                    this.RenameColumn(table, c - table.Range.StartColumn);
                }
            }
        }

        /// <summary>The contents of ranges were cleared: header cells cleared there rename their columns.</summary>
        public void OnContentsCleared(IEnumerable<CellRange5> ranges, bool clearArrays, bool notify)
        {
            foreach (CellRange5 range in ranges)
            {
                this.UpdateHeaderNames(range.Row, range.Column, range.RowCount, range.ColumnCount);
            }
        }

        /// <summary>
        /// Parses the formulas of the tables' columns once the workbook is loaded; a formula that
        /// does not parse is kept as its text (it is tried again at the next parse).
        /// </summary>
        public void ParseColumnFormulas()
        {
            foreach (TableDefinition table in this.tables)
            {
                foreach (TableColumn column in table.Columns)
                {
                    try
                    {
                        column.ParseFormulas();
                    }
                    catch (InvalidFormulaException)
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>The name of the column a header cell stands over, or null outside the header rows.</summary>
        public string GetHeaderColumnName(int row, int column)
        {
            foreach (TableDefinition table in this.tables)
            {
                if (table.ShowHeaderRow && table.HeaderRange.ContainsCell(column, row))
                {
                    TableColumn item = table.Columns[column - table.Range.StartColumn];
                    return item?.Name;
                }
            }
            return null;
        }

        /// <summary>The cells of all tables.</summary>
        public CalcOperand GetCells()
        {
            CalcOperand cells = new CalcOperand();
            foreach (TableDefinition table in this.tables)
            {
                cells.o(table.Range);
            }
            return cells;
        }

        /// <summary>Adds a table made elsewhere (a copy), with a free name and a new id.</summary>
        private void Adopt(TableDefinition table)
        {
            string name = table.Name;
            if (name != null && !this.tables.ContainsName(name) && !this.NameTakenInWorkbook(name))
            {
                table.Name = name;
            }
            else
            {
                table.Name = null;
            }
            table.ID = this.NextTableId();
            this.tables.Add(table);
        }

        private bool NameTakenInWorkbook(string name)
        {
            Worksheet2 sheet = this.Worksheet;
            if (sheet?.Book == null)
            {
                return false;
            }
            foreach (Worksheet2 other in sheet.Book.Worksheets2)
            {
                TableContainer list = other.Tables as TableContainer;
                if (list != null && list != this && list.tables.ContainsName(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>One more than the largest table id of the workbook (of this sheet without one).</summary>
        private int NextTableId()
        {
            int max = 0;
            foreach (TableDefinition table in this.tables)
            {
                max = Math.Max(max, table.ID);
            }
            Worksheet2 sheet = this.Worksheet;
            if (sheet?.Book != null)
            {
                foreach (Worksheet2 other in sheet.Book.Worksheets2)
                {
                    TableContainer list = other.Tables as TableContainer;
                    if (list == null || list == this)
                    {
                        continue;
                    }
                    foreach (TableDefinition table in list.tables)
                    {
                        max = Math.Max(max, table.ID);
                    }
                }
            }
            return max + 1;
        }

        /// <summary>A column takes the text of its header cell as its name (a generated one when the cell is empty).</summary>
        private void RenameColumn(TableDefinition table, int position)
        {
            TableColumn column = table.Columns[position];
            if (column == null)
            {
                return;
            }
            object value = this.Worksheet?.GetCellValue(table.Range.Row, table.Range.Column + position);
            string text = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
            {
                if (string.IsNullOrEmpty(column.Name))
                {
                    column.Name = table.Columns.GenerateName(position, null, false);
                }
                return;
            }
            if (text != column.Name)
            {
                column.Name = table.Columns.GenerateName(position, text, false);
            }
        }

        /// <summary>Where a row or column index lands when count of them are deleted at index.</summary>
        private static int Cut(int value, int index, int count)
        {
            if (value <= index)
            {
                return value;
            }
            return value >= index + count ? value - count : index;
        }

        /// <summary>
        /// Whether a row deletion takes the header rows of a table but leaves some of its other rows.
        /// </summary>
        private static bool DeletesHeaderOnly(CellRange5 header, int start, int end, int row, int count)
        {
            if (header.IsEmpty)
            {
                return false;
            }
            bool takesHeader = row < header.EndRow && row + count > header.StartRow;
            bool takesAll = row <= start && row + count >= end;
            return takesHeader && !takesAll;
        }

        /// <summary>
        /// Whether a table moves (or stretches) as a whole when the cells of a block shift: it lies
        /// clear of the band the shift moves, or wholly across it.
        /// </summary>
        private static bool MovesWhole(CellRange5 area, CellRange5 block, bool shiftRight)
        {
            if (shiftRight)
            {
                bool inBand = area.StartRow < block.EndRow && area.EndRow > block.StartRow;
                if (!inBand || area.EndColumn <= block.StartColumn)
                {
                    return true;
                }
                return block.StartRow <= area.StartRow && block.EndRow >= area.EndRow;
            }
            bool inColumns = area.StartColumn < block.EndColumn && area.EndColumn > block.StartColumn;
            if (!inColumns || area.EndRow <= block.StartRow)
            {
                return true;
            }
            return block.StartColumn <= area.StartColumn && block.EndColumn >= area.EndColumn;
        }
    }
}
