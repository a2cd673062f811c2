// The sheet files name a table unqualified without the tables' namespace in scope, and the files of
// another version name the same table TableItem.
global using TableDefinition = GrapeCity.Documents.Excel.Core.Table.TableDefinition;
global using TableItem = GrapeCity.Documents.Excel.Core.Table.TableDefinition;

using System;

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// A table of a sheet (a list object, the table part): its id and name, the cells it covers
    /// (Range, the whole range with its header and totals rows; HeaderRange the header rows, DataRange
    /// the data rows, TotalsRange the totals rows), its Columns, the settings the table part keeps (type, connection,
    /// differential formats and cell styles of its parts, insert row, published, the lossless
    /// settings of the JSON form), its style options, its AutoFilter and SortState.
    /// A table belongs to the table list of a sheet (TableContainer), which gives it its Worksheet.
    /// The names of the readers, writers and the template writer for the same settings all stand.
    /// </summary>
    internal partial class TableDefinition : DocumentBase
    {
        private readonly ColumnCollection columns;
        private int id;
        private string name;
        private string comment;
        private CellRange5 range;
        private int headerRowCount = 1;
        private int totalsRowCount;
        private TableStyleOptions styleInfo = new TableStyleOptions();
        private AutoFilterSheet autoFilter;
        private SortState2 sortState;

        public TableDefinition()
        {
            this.columns = new ColumnCollection(this);
        }

        /// <summary>The table list the table belongs to, or null.</summary>
        public TableContainer Container
        {
            get { return base.e as TableContainer; }
        }

        /// <summary>The sheet of the table (through its table list).</summary>
        public Worksheet2 Worksheet
        {
            get { return this.Container?.Worksheet; }
        }

        public Worksheet2 Sheet
        {
            get { return this.Worksheet; }
        }

        /// <summary>id: unique among the tables of the workbook.</summary>
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>displayName: the name formulas use for the table.</summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string TableName
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>comment</summary>
        public string CommentArea
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        public string AltText { get; set; }

        public string AltTextSummary { get; set; }

        /// <summary>ref: the cells of the table, header and totals rows included.</summary>
        public CellRange5 ActualRange
        {
            get { return this.range; }
            set { this.range = value; }
        }

        public CellRange5 Range
        {
            get { return this.range; }
            set { this.range = value; }
        }

        public CellRange5 Area
        {
            get { return this.range; }
        }

        /// <summary>The header rows (none when the header row is off).</summary>
        public CellRange5 HeaderRange
        {
            get { return new CellRange5(this.range.Row, this.range.Column, Math.Min(this.headerRowCount, this.range.RowCount), this.range.ColumnCount); }
        }

        /// <summary>The data rows: the range without its header and totals rows.</summary>
        public CellRange5 DataRange
        {
            get
            {
                int header = Math.Min(this.headerRowCount, this.range.RowCount);
                int totals = Math.Min(this.totalsRowCount, this.range.RowCount - header);
                return new CellRange5(this.range.Row + header, this.range.Column, this.range.RowCount - header - totals, this.range.ColumnCount);
            }
        }

        /// <summary>The totals rows (none when the totals row is off; the table's list is its owner, base.e).</summary>
        public CellRange5 TotalsRange
        {
            get
            {
                int header = Math.Min(this.headerRowCount, this.range.RowCount);
                int totals = Math.Min(this.totalsRowCount, this.range.RowCount - header);
                return new CellRange5(this.range.EndRow - totals, this.range.Column, totals, this.range.ColumnCount);
            }
        }

        /// <summary>headerRowCount: 1 with the header row shown, 0 without.</summary>
        public int HeaderRowCount
        {
            get { return this.headerRowCount; }
            set { this.headerRowCount = value; }
        }

        /// <summary>totalsRowCount: 1 with the totals row shown, 0 without.</summary>
        public int TotalsRowCount
        {
            get { return this.totalsRowCount; }
            set { this.totalsRowCount = value; }
        }

        public bool ShowHeaderRow
        {
            get { return this.headerRowCount > 0; }
            set { this.headerRowCount = value ? Math.Max(1, this.headerRowCount) : 0; }
        }

        public bool ShowTotals
        {
            get { return this.totalsRowCount > 0; }
            set { this.totalsRowCount = value ? Math.Max(1, this.totalsRowCount) : 0; }
        }

        /// <summary>totalsRowShown: whether the table has ever shown its totals row (true unless the file says 0).</summary>
        public bool TotalsRowShown { get; set; } = true;

        /// <summary>tableType</summary>
        public TableSourceType TableType { get; set; }

        public bool IsQueryTable
        {
            get { return this.TableType == TableSourceType.queryTable; }
            set { this.TableType = value ? TableSourceType.queryTable : TableSourceType.worksheet; }
        }

        /// <summary>connectionId (query tables)</summary>
        public int ConnectionID { get; set; }

        public int ConnectionId
        {
            get { return this.ConnectionID; }
            set { this.ConnectionID = value; }
        }

        /// <summary>dataDxfId, headerRowDxfId, totalsRowDxfId and the border formats: -1 when unset.</summary>
        public int DataDxfId { get; set; } = -1;

        public int DataFormatId
        {
            get { return this.DataDxfId; }
            set { this.DataDxfId = value; }
        }

        public int DataFormatIndex
        {
            get { return this.DataDxfId; }
            set { this.DataDxfId = value; }
        }

        public int HeaderRowDxfId { get; set; } = -1;

        public int HeaderRowFormatId
        {
            get { return this.HeaderRowDxfId; }
            set { this.HeaderRowDxfId = value; }
        }

        public int TotalsRowDxfId { get; set; } = -1;

        public int TotalsRowFormatId
        {
            get { return this.TotalsRowDxfId; }
            set { this.TotalsRowDxfId = value; }
        }

        public int HeaderRowBorderFormatId { get; set; } = -1;

        public int TableBorderFormatId { get; set; } = -1;

        public int TotalsRowBorderFormatId { get; set; } = -1;

        /// <summary>dataCellStyle, headerRowCellStyle, totalsRowCellStyle: names of cell styles, or null.</summary>
        public string DataCellStyle { get; set; }

        public string DataStyleName
        {
            get { return this.DataCellStyle; }
            set { this.DataCellStyle = value; }
        }

        public string HeaderRowCellStyle { get; set; }

        public string HeaderRowStyleName
        {
            get { return this.HeaderRowCellStyle; }
            set { this.HeaderRowCellStyle = value; }
        }

        public string TotalsRowCellStyle { get; set; }

        public string TotalsRowStyleName
        {
            get { return this.TotalsRowCellStyle; }
            set { this.TotalsRowCellStyle = value; }
        }

        /// <summary>insertRow, insertRowShift, published</summary>
        public bool IsInsertRow { get; set; }

        public bool InsertRow
        {
            get { return this.IsInsertRow; }
            set { this.IsInsertRow = value; }
        }

        public bool IsInsertRowShift { get; set; }

        public bool InsertRowShift
        {
            get { return this.IsInsertRowShift; }
            set { this.IsInsertRowShift = value; }
        }

        public bool IsPublished { get; set; }

        public bool Published
        {
            get { return this.IsPublished; }
            set { this.IsPublished = value; }
        }

        /// <summary>The settings the JSON form keeps beside the table part (its lossless block).</summary>
        public bool IsExpandBoundRows { get; set; }

        public bool CanAutoExpand { get; set; }

        public string BindingPath { get; set; }

        public bool AutoColumnGeneration { get; set; }

        public bool UseFooterDropDownList { get; set; }

        public bool IsShowResizeHandle { get; set; }

        /// <summary>
        /// The data manager table the table is bound to: a table without one holds its own data, so its
        /// auto filter's hidden rows are computed after a load (WorkbookJsonSerializer.ApplyAutoFilters).
        /// </summary>
        public string DataManagerTableBinding { get; set; }

        public string DataManagerViewBinding { get; set; }

        /// <summary>The extension list of the table part, kept as read.</summary>
        public object ExtensionData { get; set; }

        /// <summary>
        /// The part the table part relates to (its query table), kept as the bytes read and written
        /// back as they are; null without one.
        /// </summary>
        public byte[] RawPartData { get; set; }

        /// <summary>The columns, one a column of the range, left to right.</summary>
        public ColumnCollection Columns
        {
            get { return this.columns; }
        }

        public ColumnCollection TableColumns
        {
            get { return this.columns; }
        }

        /// <summary>tableStyleInfo: the style and the parts it shows.</summary>
        public TableStyleOptions TableStyleInfo
        {
            get { return this.styleInfo; }
            set { this.styleInfo = value ?? new TableStyleOptions(); }
        }

        public string TableStyle
        {
            get { return this.styleInfo.StyleName; }
            set { this.styleInfo.StyleName = value; }
        }

        public bool ShowFirstColumn
        {
            get { return this.styleInfo.ShowFirstColumn; }
            set { this.styleInfo.ShowFirstColumn = value; }
        }

        public bool ShowLastColumn
        {
            get { return this.styleInfo.ShowLastColumn; }
            set { this.styleInfo.ShowLastColumn = value; }
        }

        public bool ShowRowStripes
        {
            get { return this.styleInfo.ShowRowStripes; }
            set { this.styleInfo.ShowRowStripes = value; }
        }

        public bool ShowColumnStripes
        {
            get { return this.styleInfo.ShowColumnStripes; }
            set { this.styleInfo.ShowColumnStripes = value; }
        }

        public bool ShowAutoFilter
        {
            get { return this.styleInfo.ShowFilterButton; }
            set { this.styleInfo.ShowFilterButton = value; }
        }

        /// <summary>The auto filter of the table (made when first asked for).</summary>
        public AutoFilterSheet AutoFilter
        {
            get
            {
                if (this.autoFilter == null)
                {
                    AutoFilterSheet filter = new AutoFilterSheet();
                    base.d(ref this.autoFilter, filter);
                }
                return this.autoFilter;
            }
            set { base.d(ref this.autoFilter, value); }
        }

        public AutoFilterSheet AutoFilterSettings
        {
            get { return this.AutoFilter; }
        }

        public AutoFilterSheet Filter
        {
            get { return this.AutoFilter; }
        }

        /// <summary>The sort state of the table, or null.</summary>
        public SortState2 SortState
        {
            get { return this.sortState; }
            set { base.d(ref this.sortState, value); }
        }

        /// <summary>
        /// Gives the table one column a column of its range once its columns are read (or copied):
        /// missing columns are added at the right with names made from the column before them
        /// (Column1, Column2 ... when there is none), columns past the range are dropped.
        /// </summary>
        public void FinishInitTableColumns()
        {
            int count = Math.Max(0, this.range.ColumnCount);
            while (this.columns.Count > count)
            {
                this.columns.RemoveAt(this.columns.Count - 1);
            }
            while (this.columns.Count < count)
            {
                TableColumn column = new TableColumn();
                column.Name = this.columns.GenerateName(this.columns.Count, null, true);
                this.columns.Add(column);
            }
        }

        /// <summary>
        /// The table's step once every sheet of the workbook is read (WorkbookLoader): its columns are
        /// brought in step with its range and their formulas (calculated column, totals row) parsed,
        /// which may name other sheets and tables read after this one.
        /// </summary>
        public void UpdateRangeRoute()
        {
            this.FinishInitTableColumns();
            foreach (TableColumn column in this.columns)
            {
                column.ParseFormulas();
            }
        }

        /// <summary>The slicer and timeline caches that filter this table, in the order they were attached.</summary>
        public System.Collections.Generic.List<SlicerCache3> SlicerCaches { get; } = new System.Collections.Generic.List<SlicerCache3>();

        /// <summary>Attaches a slicer or timeline cache to the table (once).</summary>
        public void AddSlicerCache(SlicerCache3 cache)
        {
            if (!this.SlicerCaches.Contains(cache))
            {
                this.SlicerCaches.Add(cache);
            }
        }

        /// <summary>The SUBTOTAL function number a totals function writes (0 for none and custom).</summary>
        private static int SubtotalNumber(TotalsRowFunction function)
        {
            switch (function)
            {
                case TotalsRowFunction.average: return 101;
                case TotalsRowFunction.countNums: return 102;
                case TotalsRowFunction.count: return 103;
                case TotalsRowFunction.max: return 104;
                case TotalsRowFunction.min: return 105;
                case TotalsRowFunction.stdDev: return 107;
                case TotalsRowFunction.sum: return 109;
                case TotalsRowFunction.@var: return 110;
                default: return 0;
            }
        }

        /// <summary>A column name as a structured reference writes it: ', [, ], # escaped with '.</summary>
        private static string EscapeColumnName(string name)
        {
            return System.Text.RegularExpressions.Regex.Replace(name ?? string.Empty, "(['\\[\\]#])", "'$1");
        }

        /// <summary>
        /// Writes the totals cell of the column at a position for its totals function, when the totals
        /// row is shown: SUBTOTAL over the column (e.g. "=SUBTOTAL(109,Table1[Sales])" for sum), the
        /// column's totals label for none; a custom function keeps the formula the cell holds.
        /// </summary>
        public void ApplyTotalsFunction(int index, TotalsRowFunction function)
        {
            Worksheet2 sheet = this.Worksheet;
            if (sheet == null || !this.ShowTotals || index < 0 || index >= this.columns.Count)
            {
                return;
            }
            CellRange5[] cell = new[] { new CellRange5(this.TotalsRange.Row, this.range.Column + index, 1, 1) };
            int number = SubtotalNumber(function);
            if (number > 0)
            {
                sheet.SetRangesFormula(cell, "=SUBTOTAL(" + number.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + this.name + "[" + EscapeColumnName(this.columns[index].Name) + "])");
            }
            else if (function == TotalsRowFunction.none)
            {
                sheet.SetRangesValueObject(cell, this.columns[index].totalLabel);
            }
        }

        /// <summary>
        /// The SUBTOTAL function number of a totals cell's formula (formulaIndex, the cell's formula)
        /// when it is SUBTOTAL(n, [column]) over this table's column of that name; 0 otherwise.
        /// </summary>
        public int GetSubtotalFunction(int formulaIndex, string tableName, string columnName)
        {
            Worksheet2 sheet = this.Worksheet;
            TableColumn column = this.columns[columnName];
            if (sheet == null || column == null)
            {
                return 0;
            }
            string text = ((IFormulaService)sheet.Formulas).ToText(formulaIndex, this.TotalsRange.Row, this.range.Column + column.Index, null, OutputFormat.File, false);
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(text.Trim(),
                @"^=?\s*SUBTOTAL\(\s*(\d+)\s*,\s*([^\[\s]*)\[\s*\[?(.*?)\]?\s*\]\s*\)$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            if (!match.Success)
            {
                return 0;
            }
            string table = match.Groups[2].Value;
            string name = System.Text.RegularExpressions.Regex.Replace(match.Groups[3].Value, "'(.)", "$1");
            if (table.Length > 0 && !string.Equals(table, tableName, StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            if (!string.Equals(name, columnName, StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            return int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Enters a calculated column's formula into every data cell of the column at a position (a
        /// text without "=" gets one); nothing for an empty formula.
        /// </summary>
        public void ApplyColumnFormula(int index, string formula)
        {
            Worksheet2 sheet = this.Worksheet;
            CellRange5 data = this.DataRange;
            if (sheet == null || string.IsNullOrEmpty(formula) || index < 0 || index >= this.columns.Count || data.RowCount <= 0)
            {
                return;
            }
            string text = formula.StartsWith("=", StringComparison.Ordinal) ? formula : "=" + formula;
            sheet.SetRangesFormula(new[] { new CellRange5(data.Row, data.Column + index, data.RowCount, 1) }, text);
        }

        /// <summary>
        /// A column renamed: the calculated column formulas the table keeps as text name it by its
        /// new name (the parsed formulas give the column's name as it stands when written out).
        /// </summary>
        public void RenameColumn(string tableName, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName) || oldName == newName)
            {
                return;
            }
            string oldReference = "[" + EscapeColumnName(oldName) + "]";
            string newReference = "[" + EscapeColumnName(newName) + "]";
            // "[Sales]" alone or inside "[[#This Row],[Sales]]" means this table's column, as does "Table1[Sales]".
            string bare = "(?<=^|[^\\w.\\]'])" + System.Text.RegularExpressions.Regex.Escape(oldReference);
            string named = System.Text.RegularExpressions.Regex.Escape((tableName ?? this.name) + oldReference);
            foreach (TableColumn column in this.columns)
            {
                string formula = column.ColumnFormula;
                if (string.IsNullOrEmpty(formula) || formula.IndexOf(oldReference, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                formula = System.Text.RegularExpressions.Regex.Replace(formula, named, (tableName ?? this.name) + newReference.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                column.SetColumnFormulaSilently = System.Text.RegularExpressions.Regex.Replace(formula, bare, newReference.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// The workbook's formulas read the table by its name, columns and cells: after one of them
        /// changed (a column renamed or removed, the table removed) they are worked out again when
        /// the workbook calculates by itself and is not being read or calculated.
        /// </summary>
        public void UpdateFormulaReferences()
        {
            ICalcEngine engine = this.Worksheet?.Book?.CellMap;
            // Not while the workbook is read or calculated (the load calculates once at its end).
            if (engine != null && engine.IsReady && engine.AutoCalc)
            {
                engine.Recalculate();
            }
        }

        /// <summary>Brings the columns back in step with the range after the table's settings were set.</summary>
        public void Refresh()
        {
            this.FinishInitTableColumns();
        }

        /// <summary>Adds count new columns at a position of the table (0 the first column).</summary>
        public void InsertColumns(int position, int count)
        {
            for (int n = 0; n < count; n++)
            {
                TableColumn column = new TableColumn();
                column.Name = this.columns.GenerateName(position + n, null, true);
                this.columns.Insert(position + n, column);
            }
        }

        /// <summary>Removes count columns from a position of the table (0 the first column).</summary>
        public void RemoveColumns(int position, int count)
        {
            for (int n = 0; n < count && position < this.columns.Count; n++)
            {
                this.columns.RemoveAt(position);
            }
        }

        /// <summary>A copy of the table's settings and columns over another range, for another list.</summary>
        public TableDefinition CloneFor(CellRange5 target)
        {
            TableDefinition copy = new TableDefinition();
            copy.name = this.name;
            copy.comment = this.comment;
            copy.AltText = this.AltText;
            copy.AltTextSummary = this.AltTextSummary;
            copy.range = target;
            copy.headerRowCount = this.headerRowCount;
            copy.totalsRowCount = this.totalsRowCount;
            copy.TotalsRowShown = this.TotalsRowShown;
            copy.TableType = this.TableType;
            copy.ConnectionID = this.ConnectionID;
            copy.DataDxfId = this.DataDxfId;
            copy.HeaderRowDxfId = this.HeaderRowDxfId;
            copy.TotalsRowDxfId = this.TotalsRowDxfId;
            copy.HeaderRowBorderFormatId = this.HeaderRowBorderFormatId;
            copy.TableBorderFormatId = this.TableBorderFormatId;
            copy.TotalsRowBorderFormatId = this.TotalsRowBorderFormatId;
            copy.DataCellStyle = this.DataCellStyle;
            copy.HeaderRowCellStyle = this.HeaderRowCellStyle;
            copy.TotalsRowCellStyle = this.TotalsRowCellStyle;
            copy.IsInsertRow = this.IsInsertRow;
            copy.IsInsertRowShift = this.IsInsertRowShift;
            copy.IsPublished = this.IsPublished;
            copy.IsExpandBoundRows = this.IsExpandBoundRows;
            copy.CanAutoExpand = this.CanAutoExpand;
            copy.BindingPath = this.BindingPath;
            copy.AutoColumnGeneration = this.AutoColumnGeneration;
            copy.UseFooterDropDownList = this.UseFooterDropDownList;
            copy.IsShowResizeHandle = this.IsShowResizeHandle;
            copy.DataManagerTableBinding = this.DataManagerTableBinding;
            copy.DataManagerViewBinding = this.DataManagerViewBinding;
            copy.ExtensionData = this.ExtensionData;
            copy.RawPartData = this.RawPartData;
            copy.styleInfo = this.styleInfo.Clone();
            if (this.autoFilter != null)
            {
                copy.autoFilter = this.autoFilter.CloneFor(copy);
            }
            foreach (TableColumn column in this.columns)
            {
                copy.columns.Add(column.Clone());
            }
            return copy;
        }
    }
}
