/*
 * Exposes a sheet's tables through the public table interfaces as thin views over the core table
 * model. TablesImpl hands out TableWrapper objects, and each wrapper hands out filter, column and
 * row views over the same TableDefinition. None of these views keeps its own copy of the table's
 * shape: every range, count and flag is read from the model when it is asked for, so a view stays
 * current after the table changes. Operations that move cells go through RangeImpl insert or
 * delete on the sheet first, and widen or narrow the table's Range only when the sheet did not
 * already do so. TablesImpl.ToJson nests each TableWrapper.ToJson object in an array, and
 * TablesImpl.FromJson rebuilds tables from such an array with Newtonsoft.Json.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
    using CoreTableColumn = GrapeCity.Documents.Excel.Core.Table.TableColumn;

    /// <summary>
    /// The tables of a sheet (ITables) over the sheet's table list (Worksheet2.Tables, a
    /// TableContainer): each table seen as a TableWrapper.
    /// </summary>
    internal sealed class TablesImpl : ITables
    {
        private readonly WorksheetImpl sheet;

        /// <summary>
        /// Add and FromJson cast this collection to TableContainer to create tables, so the object
        /// passed in must be a TableContainer.
        /// </summary>
        private readonly TableCollection2 tables;

        public TablesImpl(WorksheetImpl sheet, TableCollection2 tables)
        {
            this.sheet = sheet;
            this.tables = tables;
        }

        public int Count => this.tables.Tables.Count;

        /// <summary>
        /// Looks a table up by name and returns null when no table has that name. Each call wraps
        /// the same TableDefinition in a new TableWrapper.
        /// </summary>
        public ITable this[string name]
        {
            get
            {
                TableDefinition table = this.tables.Tables[name];
                return table == null ? null : new TableWrapper(this.sheet, table);
            }
        }

        /// <summary>
        /// Does no bounds check of its own; an index out of range fails in the underlying list. A
        /// new wrapper is made on every call, so a Sort cached on one wrapper is not seen by the
        /// next.
        /// </summary>
        public ITable this[int index] => new TableWrapper(this.sheet, this.tables.Tables[index]);

        /// <summary>
        /// Makes a table over the range. Without a header row (or when the range is only one row)
        /// a row is inserted for the header above the data (below the one header row), so the
        /// table grows by one row: A1:C5 without a header becomes A1:C6.
        /// </summary>
        public ITable Add(IRange range, bool containsHeader = false)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            CellRange5 area = new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount);
            // Any table that the new area touches makes the call fail before any cell is inserted.
            if (this.tables.GetIntersectedTables(new List<CellRange5> { area }).Count > 0)
            {
                throw new InvalidOperationException("A table cannot overlap another table.");
            }
            // A one-row range with a header has no data row, so in both cases one empty row is
            // inserted. With a header it goes below the header (top is Row + 1); without one it
            // goes at the top, which pushes the user's first row down to become the first data
            // row.
            if (!containsHeader || area.RowCount == 1)
            {
                int top = containsHeader ? area.Row + 1 : area.Row;
                new RangeImpl(this.sheet, new CellRange5(top, area.Column, 1, area.ColumnCount), SelectionScope.Cell).Insert(InsertShiftDirection.Down);
                // The inserted row lies inside the area, so the area grows by one row to keep the
                // same data. Example: A1:C1 with a header inserts at row 2 and the table becomes
                // A1:C2.
                area.RowCount += 1;
            }
            // The table is created first and then given a generated name, a header row and the
            // default style. Only after that can WriteHeaderTexts fill in empty header cells or
            // take existing texts as column names.
            TableDefinition table = ((TableContainer)this.tables).AddTable(area);
            table.Name = this.tables.Tables.GenerateName();
            table.ShowHeaderRow = true;
            table.TableStyle = TableStyleSettings.DefaultTableStyle;
            TableWrapper wrapper = new TableWrapper(this.sheet, table);
            wrapper.WriteHeaderTexts();
            return wrapper;
        }

        /// <summary>Replaces the sheet's tables by the tables of a JSON array (as ToJson writes it).</summary>
        public void FromJson(string data)
        {
            // Every existing table is turned back into a plain range, and its cells keep their
            // values. The loop walks down from the last index because each ConvertToRange removes
            // an entry and shifts the later indexes.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                new TableWrapper(this.sheet, this.tables.Tables[i]).ConvertToRange();
            }
            Newtonsoft.Json.Linq.JArray items = Newtonsoft.Json.Linq.JArray.Parse(data);
            foreach (Newtonsoft.Json.Linq.JObject item in items)
            {
                // Each item's range address is resolved on this sheet. A missing "range" key makes
                // Value return null, which is then passed to the sheet's Range indexer.
                IRange range = this.sheet.Range[item.Value<string>("range")];
                TableDefinition table = ((TableContainer)this.tables).AddTable(new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount));
                // A generated name is set first so that the table has a valid name even if the
                // item carries none. TableWrapper.FromJson then applies the item's own name,
                // range, flags and columns.
                table.Name = this.tables.Tables.GenerateName();
                new TableWrapper(this.sheet, table).FromJson(item.ToString());
            }
        }

        /// <summary>The sheet's tables as a JSON array.</summary>
        public string ToJson()
        {
            Newtonsoft.Json.Linq.JArray items = new Newtonsoft.Json.Linq.JArray();
            for (int i = 0; i < this.Count; i++)
            {
                // Each table's JSON string is parsed back into a JObject so that it nests as an
                // object in the array rather than as a quoted string.
                items.Add(Newtonsoft.Json.Linq.JObject.Parse(new TableWrapper(this.sheet, this.tables.Tables[i]).ToJson()));
            }
            return items.ToString(Newtonsoft.Json.Formatting.None);
        }

        public IEnumerator GetEnumerator()
        {
            // Count is read on every pass, so the enumeration reflects tables added or removed
            // while it runs.
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }
    }

    /// <summary>
    /// One table of a sheet (ITable) over the sheet model's table (TableDefinition): its name,
    /// ranges, the parts its style shows, its columns and rows, its filter and sort. The files
    /// read the table as f / Table and its sheet as g.
    /// </summary>
    internal sealed class TableWrapper : ITable
    {
        private readonly WorksheetImpl sheet;

        private readonly TableDefinition table;

        /// <summary>
        /// Created on first access and then reused, but only for this wrapper instance.
        /// </summary>
        private ISort sort;

        public TableWrapper(WorksheetImpl sheet, TableDefinition table)
        {
            this.sheet = sheet;
            this.table = table;
        }

        public TableDefinition Table => this.table;

        public TableDefinition f => this.table;

        public WorksheetImpl g => this.sheet;

        /// <summary>
        /// The container is reached through the sheet's data access each time rather than held in a
        /// field. It is cast to TableContainer, so the sheet's table list must be one.
        /// </summary>
        private TableContainer Container => (TableContainer)this.sheet.SheetDataAccess.Tables;

        private IRange RangeOf(CellRange5 area)
        {
            // Returns null instead of an empty range when the area has no rows or no columns, for
            // example DataRange of a table with only a header row.
            return area.RowCount <= 0 || area.ColumnCount <= 0 ? null : new RangeImpl(this.sheet, area, SelectionScope.Cell);
        }

        /// <summary>Writes the column names into the header row's cells.</summary>
        internal void WriteHeaderTexts()
        {
            // When the header row is hidden the header cells do not belong to the table, so
            // nothing is written.
            if (!this.table.ShowHeaderRow)
            {
                return;
            }
            CellRange5 header = this.table.HeaderRange;
            // Stops at whichever is smaller, the number of columns or the header's width, so a
            // mismatch during a resize never writes outside the header.
            for (int i = 0; i < this.table.Columns.Count && i < header.ColumnCount; i++)
            {
                object value = this.sheet.SheetDataAccess.GetCellValue(header.Row, header.Column + i, false, false);
                // The cell value is turned into text with the invariant culture, so a number such
                // as 1.5 becomes "1.5" whatever the current culture is.
                string text = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                // An empty header cell gets the column's current name. A header cell that has text
                // keeps it, and the column is renamed to match, so the cells and the model agree
                // afterwards.
                if (string.IsNullOrEmpty(text))
                {
                    this.sheet.SheetDataAccess.SetCellValue(header.Row, header.Column + i, this.table.Columns[i].Name);
                }
                else
                {
                    this.table.Columns[i].Name = text;
                }
            }
        }

        /// <summary>The table's name (formulas name the table by it); a name another table has is refused.</summary>
        public string Name
        {
            get { return this.table.Name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(nameof(value));
                }
                // The lookup by name finds any table on this sheet. Setting a table's name to the
                // name it already has is allowed because the match is the same object.
                TableDefinition other = this.Container.Tables[value];
                if (other != null && !ReferenceEquals(other, this.table))
                {
                    throw new ArgumentException(value);
                }
                this.table.Name = value;
            }
        }

        /// <summary>The sheet model keeps one name for a table: the display name is the same.</summary>
        public string DisplayName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public string Comment
        {
            get { return this.table.Comment; }
            set { this.table.Comment = value; }
        }

        public ISort Sort
        {
            get
            {
                // The sort is created on first use and bound to this wrapper and its table.
                if (this.sort == null)
                {
                    this.sort = new TableSort(this, this.table);
                }
                return this.sort;
            }
        }

        /// <summary>
        /// A new filter view is made on each access. It reads the table's filter model live, so
        /// there is no state to keep in step.
        /// </summary>
        public IAutoFilter AutoFilter => new TableFilterView(this.sheet, this);

        public IRange Range => this.RangeOf(this.table.Range);

        public IRange DataRange => this.RangeOf(this.table.DataRange);

        public IRange HeaderRange => this.RangeOf(this.table.HeaderRange);

        public IRange TotalsRange => this.RangeOf(this.table.TotalsRange);

        /// <summary>
        /// Maps to the filter model's AutoFilterMode, whereas ShowAutoFilterDropDown below maps to
        /// the table's ShowAutoFilter flag. The two public names and the model names cross over.
        /// </summary>
        public bool ShowAutoFilter
        {
            get { return this.table.AutoFilter.AutoFilterMode; }
            set { this.table.AutoFilter.AutoFilterMode = value; }
        }

        public bool ShowAutoFilterDropDown
        {
            get { return this.table.ShowAutoFilter; }
            set { this.table.ShowAutoFilter = value; }
        }

        /// <summary>Whether the table has its header row; turning it on takes the row above the data (inserted when the table starts at the top).</summary>
        public bool ShowHeaders
        {
            get { return this.table.ShowHeaderRow; }
            set
            {
                // Setting the current value again does nothing, so no row is inserted or taken
                // twice.
                if (value == this.table.ShowHeaderRow)
                {
                    return;
                }
                CellRange5 range = this.table.Range;
                if (value)
                {
                    // At row 0 there is no row above the table, so a row is inserted across the
                    // table's columns first and the range is read again after the insert has moved
                    // it.
                    if (range.Row == 0)
                    {
                        new RangeImpl(this.sheet, new CellRange5(0, range.Column, 1, range.ColumnCount), SelectionScope.Cell).Insert(InsertShiftDirection.Down);
                        range = this.table.Range;
                        range.Row += 1;
                    }
                    // The header takes the row just above the data. Example: data B3:D6 with the
                    // header off becomes B2:D6 with the header on, and the cells of row 2 become
                    // the header texts or receive the column names.
                    range.Row -= 1;
                    range.RowCount += 1;
                    this.table.Range = range;
                    this.table.ShowHeaderRow = true;
                    this.WriteHeaderTexts();
                }
                else
                {
                    // Turning the header off makes the table start one row lower and be one row
                    // shorter. The old header cells are not cleared and stay in the sheet as plain
                    // cells.
                    range.Row += 1;
                    range.RowCount -= 1;
                    this.table.Range = range;
                    this.table.ShowHeaderRow = false;
                }
            }
        }

        public bool ShowTableStyleColumnStripes
        {
            get { return this.table.ShowColumnStripes; }
            set { this.table.ShowColumnStripes = value; }
        }

        public bool ShowTableStyleFirstColumn
        {
            get { return this.table.ShowFirstColumn; }
            set { this.table.ShowFirstColumn = value; }
        }

        public bool ShowTableStyleLastColumn
        {
            get { return this.table.ShowLastColumn; }
            set { this.table.ShowLastColumn = value; }
        }

        public bool ShowTableStyleRowStripes
        {
            get { return this.table.ShowRowStripes; }
            set { this.table.ShowRowStripes = value; }
        }

        /// <summary>Whether the table has its totals row; turning it on takes the row below the data.</summary>
        public bool ShowTotals
        {
            get { return this.table.ShowTotals; }
            set
            {
                if (value == this.table.ShowTotals)
                {
                    return;
                }
                CellRange5 range = this.table.Range;
                // No row is inserted, so turning totals on takes over whatever is in the row below
                // the data. Turning totals off leaves that row's cells in place outside the table.
                range.RowCount += value ? 1 : -1;
                this.table.Range = range;
                this.table.ShowTotals = value;
                // Once TotalsRowShown is true it is kept true, even after the totals row is turned
                // off again.
                this.table.TotalsRowShown = this.table.TotalsRowShown || value;
            }
        }

        public ITableColumns Columns => new TableColumnsImpl(this.sheet, this.table);

        public ITableRows Rows => new TableRowsImpl(this.sheet, this.table);

        public ITableStyle TableStyle
        {
            // An empty style name gives null. Otherwise the workbook's style collection is looked
            // up by the stored name. Setting null stores a null name.
            get { return string.IsNullOrEmpty(this.table.TableStyle) ? null : this.sheet.ParentWorkbook.TableStyles[this.table.TableStyle]; }
            set { this.table.TableStyle = value?.Name; }
        }

        /// <summary>
        /// Gives the table another range: its header row must stay where it is and the range must
        /// overlap the table; columns are added or removed at the right.
        /// </summary>
        public void Resize(IRange range)
        {
            CellRange5 area = new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount);
            CellRange5 current = this.table.Range;
            // The new range must start on the same row, so the header row cannot move, and it must
            // share at least one cell with the current range.
            if (area.Row != current.Row || !area.Intersects(current))
            {
                throw new ArgumentException(nameof(range));
            }
            // Another table in the new area refuses the resize. This table itself always appears
            // in the result because the new range overlaps it, so it is skipped.
            foreach (TableDefinition other in this.Container.GetIntersectedTables(new List<CellRange5> { area }))
            {
                if (!ReferenceEquals(other, this.table))
                {
                    throw new ArgumentException(nameof(range));
                }
            }
            this.table.Range = area;
            // The column list is brought in line with the new width first, so that
            // WriteHeaderTexts then pairs each header cell with a column.
            this.table.FinishInitTableColumns();
            this.WriteHeaderTexts();
        }

        /// <summary>Removes the table and clears its cells.</summary>
        public void Delete()
        {
            // The range is read before the table is removed, so the cells cleared are exactly the
            // table's last area.
            CellRange5 area = this.table.Range;
            this.Container.Tables.Remove(this.table);
            // Every part of the cells is cleared, so nothing of the table is left on the sheet.
            this.sheet.ClearRanges(new List<CellRange5> { area }, PartKinds.All);
        }

        /// <summary>Removes the table; its cells keep their values and formats.</summary>
        public void ConvertToRange()
        {
            // Only the table's entry is removed; the sheet's cells are not touched.
            this.Container.Tables.Remove(this.table);
        }

        public string BindingPath
        {
            get { return this.table.BindingPath; }
            set { this.table.BindingPath = value; }
        }

        public bool AutoGenerateColumns
        {
            get { return this.table.AutoColumnGeneration; }
            set { this.table.AutoColumnGeneration = value; }
        }

        public bool ExpandBoundRows
        {
            get { return this.table.IsExpandBoundRows; }
            set { this.table.IsExpandBoundRows = value; }
        }

        /// <summary>Takes the table's settings from JSON as ToJson writes it.</summary>
        public void FromJson(string json)
        {
            Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Parse(json);
            string name = data.Value<string>("name");
            // A missing or empty name keeps the current one, which for TablesImpl.FromJson is the
            // generated name.
            if (!string.IsNullOrEmpty(name))
            {
                this.Name = name;
            }
            string range = data.Value<string>("range");
            if (!string.IsNullOrEmpty(range))
            {
                // Goes through Resize, so the stored range must start on the table's current
                // header row and must not hit another table.
                this.Resize(this.sheet.Range[range]);
            }
            // Keys that are absent set the comment, the style name and, below, the binding path to
            // null. They do not keep the old values.
            this.Comment = data.Value<string>("comment");
            this.table.TableStyle = data.Value<string>("style");
            // Boolean keys that are absent take defaults: header, drop-down and row stripes on;
            // totals, first column, last column and column stripes off. ShowHeaders and ShowTotals
            // can add or take a row, so they run after the resize.
            this.ShowHeaders = data.Value<bool?>("showHeaders") ?? true;
            this.ShowTotals = data.Value<bool?>("showTotals") ?? false;
            this.ShowAutoFilterDropDown = data.Value<bool?>("showAutoFilterDropDown") ?? true;
            this.ShowTableStyleFirstColumn = data.Value<bool?>("showFirstColumn") ?? false;
            this.ShowTableStyleLastColumn = data.Value<bool?>("showLastColumn") ?? false;
            this.ShowTableStyleRowStripes = data.Value<bool?>("showRowStripes") ?? true;
            this.ShowTableStyleColumnStripes = data.Value<bool?>("showColumnStripes") ?? false;
            this.BindingPath = data.Value<string>("bindingPath");
            if (data["columns"] is Newtonsoft.Json.Linq.JArray columns)
            {
                // Only as many columns as both the JSON and the table have are set. Extra entries
                // are ignored, and missing ones keep the table's columns as they are.
                for (int i = 0; i < columns.Count && i < this.table.Columns.Count; i++)
                {
                    // The names are written to the model only; the header cells are not changed
                    // here, unlike TableColumnImpl.Name, which also writes the cell.
                    this.table.Columns[i].Name = columns[i].Value<string>("name");
                    // The totals function is stored as its integer value. An absent value becomes
                    // 0, the enumeration's zero member.
                    this.table.Columns[i].TotalsFunction = (TotalsRowFunction)(columns[i].Value<int?>("totals") ?? 0);
                }
            }
        }

        /// <summary>The table's name, range, style options and columns as JSON.</summary>
        public string ToJson()
        {
            Newtonsoft.Json.Linq.JArray columns = new Newtonsoft.Json.Linq.JArray();
            // Each column is written with its name and its totals function as an integer, in table
            // order, which is the order FromJson reads them back by index.
            foreach (CoreTableColumn column in this.table.Columns)
            {
                columns.Add(new Newtonsoft.Json.Linq.JObject
                {
                    ["name"] = column.Name,
                    ["totals"] = (int)column.TotalsFunction,
                });
            }
            Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject
            {
                ["name"] = this.Name,
                ["range"] = this.Range.Address,
                ["comment"] = this.Comment,
                ["style"] = this.table.TableStyle,
                ["showHeaders"] = this.ShowHeaders,
                ["showTotals"] = this.ShowTotals,
                ["showAutoFilterDropDown"] = this.ShowAutoFilterDropDown,
                ["showFirstColumn"] = this.ShowTableStyleFirstColumn,
                ["showLastColumn"] = this.ShowTableStyleLastColumn,
                ["showRowStripes"] = this.ShowTableStyleRowStripes,
                ["showColumnStripes"] = this.ShowTableStyleColumnStripes,
                ["bindingPath"] = this.BindingPath,
                ["columns"] = columns,
            };
            return data.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    /// <summary>The auto filter of a table: its column filters over the table's filter model.</summary>
    internal sealed class TableFilterView : IAutoFilter
    {
        private readonly WorksheetImpl sheet;

        private readonly TableWrapper owner;

        public TableFilterView(WorksheetImpl sheet, TableWrapper owner)
        {
            this.sheet = sheet;
            this.owner = owner;
        }

        public bool FilterMode => this.owner.Table.AutoFilter.FilterMode;

        public IFilters Filters => new Filters(this.sheet, this.owner.Table.AutoFilter.AutoFilter);

        /// <summary>The table's header and data rows.</summary>
        public IRange Range
        {
            get
            {
                CellRange5 range = this.owner.Table.Range;
                // The totals row is left out so the filter covers the header and data only.
                // Example: A1:C10 with one totals row gives A1:C9.
                range.RowCount -= this.owner.Table.TotalsRowCount;
                return new RangeImpl(this.sheet, range, SelectionScope.Cell);
            }
        }

        public ISort Sort => this.owner.Sort;

        /// <summary>Filters the rows again by the column filters (the sheet works the filters out as it recalculates).</summary>
        public void ApplyFilter()
        {
            this.sheet.SheetDataAccess.Recalculate();
        }

        /// <summary>Shows all the table's rows again.</summary>
        public void ShowAllData()
        {
            // The sheet's data access is cast to Worksheet3 to reach the call that unhides the
            // filtered rows.
            this.owner.Table.AutoFilter.ShowAllRows((Worksheet3)this.sheet.SheetDataAccess);
        }
    }

    /// <summary>The columns of a table.</summary>
    internal sealed class TableColumnsImpl : ITableColumns, IEnumerable
    {
        private readonly WorksheetImpl sheet;

        private readonly TableDefinition table;

        public TableColumnsImpl(WorksheetImpl sheet, TableDefinition table)
        {
            this.sheet = sheet;
            this.table = table;
        }

        public int Count => this.table.Columns.Count;

        /// <summary>
        /// Does no bounds check; an index out of range fails in the model's column list.
        /// </summary>
        public ITableColumn this[int index] => new TableColumnImpl(this.sheet, this.table, this.table.Columns[index]);

        public ITableColumn this[string name]
        {
            get
            {
                // Returns null when no column has that name.
                CoreTableColumn column = this.table.Columns[name];
                return column == null ? null : new TableColumnImpl(this.sheet, this.table, column);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }
    }

    /// <summary>One column of a table: its cells, its name (the header cell's text) and its totals function.</summary>
    internal sealed class TableColumnImpl : ITableColumn
    {
        private readonly WorksheetImpl sheet;

        private readonly TableDefinition table;

        private readonly CoreTableColumn column;

        public TableColumnImpl(WorksheetImpl sheet, TableDefinition table, CoreTableColumn column)
        {
            this.sheet = sheet;
            this.table = table;
            this.column = column;
        }

        /// <summary>
        /// The position is looked up each time, so the view follows the column if columns before it
        /// are removed.
        /// </summary>
        public int Index => this.table.Columns.IndexOf(this.column);

        /// <summary>
        /// The sheet column is the table's first column plus the index. Example: a table starting
        /// at column 3 with this column at index 2 gives column 5.
        /// </summary>
        private int SheetColumn => this.table.Range.Column + this.Index;

        public string Name
        {
            get { return this.column.Name; }
            set
            {
                // The model column is renamed first. The header cell is written only when the
                // header row is shown, because otherwise the table's first row is data.
                this.column.Rename(value);
                if (this.table.ShowHeaderRow)
                {
                    this.sheet.SheetDataAccess.SetCellValue(this.table.Range.Row, this.SheetColumn, value);
                }
            }
        }

        /// <summary>
        /// Covers the column's whole height within the table: header, data and totals rows.
        /// </summary>
        public IRange Range => new RangeImpl(this.sheet, new CellRange5(this.table.Range.Row, this.SheetColumn, this.table.Range.RowCount, 1), SelectionScope.Cell);

        public IRange DataBodyRange
        {
            get
            {
                CellRange5 data = this.table.DataRange;
                // Returns null when the table has no data rows.
                return data.RowCount <= 0 ? null : new RangeImpl(this.sheet, new CellRange5(data.Row, this.SheetColumn, data.RowCount, 1), SelectionScope.Cell);
            }
        }

        public IRange Total
        {
            get
            {
                CellRange5 totals = this.table.TotalsRange;
                // Returns null when the table has no totals row.
                return totals.RowCount <= 0 ? null : new RangeImpl(this.sheet, new CellRange5(totals.Row, this.SheetColumn, 1, 1), SelectionScope.Cell);
            }
        }

        /// <summary>
        /// The function of the column's totals cell (the two enumerations list the functions in
        /// the same order); set: the totals cell gets the SUBTOTAL formula over the column's data.
        /// </summary>
        public TotalsCalculation TotalsCalculation
        {
            // The two enumerations are converted through their integer values, so the same number
            // stands for the same function in both.
            get { return (TotalsCalculation)(int)this.column.TotalsFunction; }
            set
            {
                this.column.TotalsFunction = (TotalsRowFunction)(int)value;
                CellRange5 totals = this.table.TotalsRange;
                // The function is always stored in the model, but with no totals row there is no
                // cell to write.
                if (totals.RowCount <= 0)
                {
                    return;
                }
                int number;
                // Each calculation gets its SUBTOTAL function number. Example: Sum on a column
                // named Amount writes =SUBTOTAL(109,[Amount]) into the totals cell.
                switch (value)
                {
                    case TotalsCalculation.Average:
                        number = 101;
                        break;
                    case TotalsCalculation.Count:
                        number = 103;
                        break;
                    case TotalsCalculation.CountNums:
                        number = 102;
                        break;
                    case TotalsCalculation.Max:
                        number = 104;
                        break;
                    case TotalsCalculation.Min:
                        number = 105;
                        break;
                    case TotalsCalculation.StdDev:
                        number = 107;
                        break;
                    case TotalsCalculation.Var:
                        number = 110;
                        break;
                    case TotalsCalculation.Sum:
                        number = 109;
                        break;
                    default:
                        number = 0;
                        break;
                }
                IRange cell = new RangeImpl(this.sheet, new CellRange5(totals.Row, this.SheetColumn, 1, 1), SelectionScope.Cell);
                // Values with no function number leave the cell as it is, except None, which
                // empties the totals cell.
                if (number == 0)
                {
                    if (value == TotalsCalculation.None)
                    {
                        cell.ClearContents();
                    }
                    return;
                }
                cell.Formula = "=SUBTOTAL(" + number.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",[" + this.column.Name + "])";
            }
        }

        /// <summary>Removes the column's cells from the table (the cells to the right move left).</summary>
        public void Delete()
        {
            // The last column cannot be removed; a table must keep at least one.
            if (this.table.Columns.Count <= 1)
            {
                throw new InvalidOperationException("A table keeps at least one column.");
            }
            int index = this.Index;
            CellRange5 range = this.table.Range;
            // The column's cells are deleted across the table's full height, so the cells to the
            // right of them within that height move left.
            new RangeImpl(this.sheet, new CellRange5(range.Row, range.Column + index, range.RowCount, 1), SelectionScope.Cell).Delete(DeleteShiftDirection.Left);
            // If the sheet's delete has already narrowed the table, nothing more is done.
            // Otherwise the table is shrunk by one column and the model column is removed.
            // Example: A1:D5 losing index 1 becomes A1:C5.
            if (this.table.Range.ColumnCount == range.ColumnCount)
            {
                range.ColumnCount -= 1;
                this.table.Range = range;
                this.table.RemoveColumns(index, 1);
            }
        }
    }

    /// <summary>The data rows of a table.</summary>
    internal sealed class TableRowsImpl : ITableRows
    {
        private readonly WorksheetImpl sheet;

        private readonly TableDefinition table;

        public TableRowsImpl(WorksheetImpl sheet, TableDefinition table)
        {
            this.sheet = sheet;
            this.table = table;
        }

        /// <summary>
        /// A table with no data rows can report a zero or negative data height, so the count is
        /// clamped to 0.
        /// </summary>
        public int Count => Math.Max(0, this.table.DataRange.RowCount);

        public ITableRow this[int index]
        {
            get
            {
                // Only existing data rows are valid, from 0 to Count − 1.
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return new TableRowImpl(this.sheet, this.table, index);
            }
        }

        public ITableRow Add(int position = -1)
        {
            this.Add(position, 1);
            // A negative position or one past the old rows means the row was added at the end, so
            // the last index is returned. Example: with 3 data rows, Add(-1) gives 4 rows and
            // returns row 3.
            return new TableRowImpl(this.sheet, this.table, position < 0 || position >= this.Count - 1 ? this.Count - 1 : position);
        }

        /// <summary>
        /// Inserts count rows of the table's width at the data row position (after the last data
        /// row for a negative or too large position); the table grows by them.
        /// </summary>
        public void Add(int position, int count)
        {
            // A zero or negative count does nothing.
            if (count <= 0)
            {
                return;
            }
            CellRange5 data = this.table.DataRange;
            int dataRows = Math.Max(0, data.RowCount);
            // A negative position or one at or beyond the data rows inserts after the last data
            // row, just above any totals row. Example: data from row 2 with 3 rows and position 1
            // inserts at row 3.
            int at = position < 0 || position >= dataRows ? data.Row + dataRows : data.Row + position;
            CellRange5 range = this.table.Range;
            new RangeImpl(this.sheet, new CellRange5(at, range.Column, count, range.ColumnCount), SelectionScope.Cell).Insert(InsertShiftDirection.Down);
            // The table is grown here only if the sheet's insert did not already grow it, so the
            // rows are never counted twice.
            if (this.table.Range.RowCount == range.RowCount)
            {
                range.RowCount += count;
                this.table.Range = range;
            }
        }

        /// <summary>Removes count data rows of the table from the position (the cells below move up).</summary>
        public void Delete(int position, int count)
        {
            // The whole block must lie within the existing data rows; any other input fails before
            // cells move.
            if (position < 0 || count <= 0 || position + count > this.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }
            CellRange5 data = this.table.DataRange;
            CellRange5 range = this.table.Range;
            // Only the table's columns are deleted; cells below them within those columns move up.
            new RangeImpl(this.sheet, new CellRange5(data.Row + position, range.Column, count, range.ColumnCount), SelectionScope.Cell).Delete(DeleteShiftDirection.Up);
            // As with Add, the range is shrunk only when the sheet's delete did not already shrink
            // the table.
            if (this.table.Range.RowCount == range.RowCount)
            {
                range.RowCount -= count;
                this.table.Range = range;
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }
    }

    /// <summary>One data row of a table (its index among the data rows).</summary>
    internal sealed class TableRowImpl : ITableRow
    {
        private readonly WorksheetImpl sheet;

        private readonly TableDefinition table;

        public TableRowImpl(WorksheetImpl sheet, TableDefinition table, int index)
        {
            this.sheet = sheet;
            this.table = table;
            // The index is fixed when the view is made and does not follow the row if rows above
            // it are inserted or removed.
            this.Index = index;
        }

        public int Index { get; }

        public IRange Range
        {
            get
            {
                CellRange5 data = this.table.DataRange;
                // The data range is read fresh on each access, so the row's cells follow the table
                // if it moves. The row spans the data columns only.
                return new RangeImpl(this.sheet, new CellRange5(data.Row + this.Index, data.Column, 1, data.ColumnCount), SelectionScope.Cell);
            }
        }

        public void Delete()
        {
            // Goes through TableRowsImpl.Delete, so the same bounds check applies and an index
            // that is no longer valid is refused.
            new TableRowsImpl(this.sheet, this.table).Delete(this.Index, 1);
        }
    }
}
