using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell store of one sheet (Worksheet2.Data / ChartObjects): one CellValueStore per column,
    /// each holding its rows as runs of numbers, text ids, logicals, errors and formulas. Texts are
    /// kept once in the book's string table and the cells keep their ids. A sheet of the Cell area
    /// has a row header and a column header store beside it (its "rh" and "ch" areas, which
    /// WorksheetCore.FindSheet2 finds by name). The store also keeps the sheet's merged areas.
    /// </summary>
    internal partial class Worksheet4
    {
        private readonly WorksheetCore book;
        private readonly HitTestArea area;
        private readonly List<CellValueStore> columns = new List<CellValueStore>();
        private Worksheet4 rowHeaderArea;
        private Worksheet4 columnHeaderArea;
        private SpillManager spillStore;
        private WorksheetRangeView mergeView;
        private string name;

        public Worksheet4(WorksheetCore book, HitTestArea area)
        {
            this.book = book;
            this.area = area;
            RowCount = 1048576;
            if (area == HitTestArea.Cell && book != null)
            {
                rowHeaderArea = book.CreateSheet(HitTestArea.RowHeader);
                columnHeaderArea = book.CreateSheet(HitTestArea.ColumnHeader);
            }
        }

        public WorksheetCore Book
        {
            get { return book; }
        }

        public IWorkbookModel2 Workbook
        {
            get { return book; }
        }

        public HitTestArea Area
        {
            get { return area; }
        }

        /// <summary>
        /// The header stores take their sheet's name, so a rename reaches them too.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (rowHeaderArea != null)
                {
                    rowHeaderArea.Name = value;
                }
                if (columnHeaderArea != null)
                {
                    columnHeaderArea.Name = value;
                }
            }
        }

        public int RowCount { get; set; }

        /// <summary>
        /// The number of column stores held (Columns' length): the readers grow it as cells arrive and
        /// the store walks loop up to it. The calculation sees the sheet's full width through IWorksheet3.
        /// </summary>
        public int ColumnCount
        {
            get { return columns.Count; }
            set
            {
                while (columns.Count < value)
                {
                    columns.Add(null);
                }
                if (columns.Count > value)
                {
                    columns.RemoveRange(value, columns.Count - value);
                }
            }
        }

        int IWorksheet3.ColumnCount
        {
            get { return 16384; }
        }

        /// <summary>
        /// The sheet view this store serves (set by Worksheet2 when it creates or takes the store).
        /// </summary>
        public Worksheet2 Views { get; set; }

        public Worksheet4 RowHeaderArea
        {
            get { return rowHeaderArea; }
        }

        public Worksheet4 ColumnHeaderArea
        {
            get { return columnHeaderArea; }
        }

        /// <summary>
        /// The column stores by column index; a column never written is null or missing at the end.
        /// </summary>
        public List<CellValueStore> Columns
        {
            get { return columns; }
        }

        public IEnumerable<CellValueStore> ValueStores
        {
            get
            {
                foreach (CellValueStore store in columns)
                {
                    if (store != null)
                    {
                        yield return store;
                    }
                }
            }
        }

        /// <summary>
        /// The book's shared strings the text cells point into.
        /// </summary>
        public StringTable Styles
        {
            get { return book.Calculation; }
        }

        public StringTable StringTable
        {
            get { return book.Calculation; }
        }

        public SpillManager SpillStore
        {
            get
            {
                if (spillStore == null)
                {
                    spillStore = new SpillManager(this);
                }
                return spillStore;
            }
        }

        public CalcOperand SelectedRanges { get; set; }

        /// <summary>
        /// The store of a column; with <paramref name="create"/> a missing one is made (and the list
        /// grown to reach it), else null is returned for it.
        /// </summary>
        public CellValueStore GetColumn(int column, bool create)
        {
            if (column < 0)
            {
                return null;
            }
            if (column < columns.Count && columns[column] != null)
            {
                return columns[column];
            }
            if (!create)
            {
                return null;
            }
            while (columns.Count <= column)
            {
                columns.Add(null);
            }
            CellValueStore store = new CellValueStore();
            store.Sheet = this;
            store.StoreIndex = column;
            columns[column] = store;
            return store;
        }

        /// <summary>
        /// A cell's value as an object (double, string, bool, CalcError, or the cached result of a
        /// formula); null for an empty cell. With <paramref name="useSpill"/> a cell inside a spilled
        /// array result reads the spilled value.
        /// </summary>
        public object GetValue(int row, int column, bool useSpill)
        {
            CellValueStore store = GetColumn(column, false);
            return store == null ? null : store.GetValueObject(row, useSpill);
        }

        /// <summary>
        /// The shared-string id of a text cell, -1 when the cell holds no text.
        /// </summary>
        public int GetStringIdAt(int row, int column)
        {
            CellValueStore store = GetColumn(column, false);
            if (store == null)
            {
                return -1;
            }
            int valueIndex;
            CellValueEntry entry = store.GetValue(row, out valueIndex, false);
            return entry.Flags == ValueFlags.Text ? (int)entry.Number : -1;
        }

        public string GetStringAt(int row, int column)
        {
            int id = GetStringIdAt(row, column);
            return id < 0 ? null : Styles.e(id);
        }

        /// <summary>
        /// The number format code of a cell as the sheet view gives it (the format of the cell's
        /// style); the callers parse it into a formatter (Worksheet2.CellsAndMerges.cs). Null without a view.
        /// </summary>
        public string GetFormula(int row, int column)
        {
            return Views != null ? ((IWorksheet4)Views).GetFormula(row, column) : null;
        }

        public void SetNumberCell(int row, int column, double value)
        {
            SetEntry(row, column, 1, ValueFlags.Number, value);
        }

        public void SetBoolCell(int row, int column, bool value)
        {
            SetEntry(row, column, 1, ValueFlags.Logical, value ? 1.0 : 0.0);
        }

        public void SetErrorCell(int row, int column, CalcError error)
        {
            SetEntry(row, column, 1, ValueFlags.Error, (int)error);
        }

        /// <summary>
        /// Stores a text cell; <paramref name="newEntry"/> asks the string table for an entry of its
        /// own even when the text is held already (the one a rich-text run list is then kept under).
        /// </summary>
        public void SetTextCell(int row, int column, string text, bool newEntry)
        {
            if (text == null)
            {
                ClearRange(row, column, 1, 1);
                return;
            }
            SetEntry(row, column, 1, ValueFlags.Text, Styles.i(text, newEntry, false));
        }

        public void SetNumbers(int row, int column, int rowCount, int columnCount, double value)
        {
            SetBlock(row, column, rowCount, columnCount, ValueFlags.Number, value);
        }

        public void SetBooleans(int row, int column, int rowCount, int columnCount, bool value)
        {
            SetBlock(row, column, rowCount, columnCount, ValueFlags.Logical, value ? 1.0 : 0.0);
        }

        public void SetErrors(int row, int column, int rowCount, int columnCount, CalcError error)
        {
            SetBlock(row, column, rowCount, columnCount, ValueFlags.Error, (int)error);
        }

        public void SetStrings(int row, int column, int rowCount, int columnCount, string text, bool newEntry)
        {
            if (text == null)
            {
                ClearRange(row, column, rowCount, columnCount);
                return;
            }
            SetBlock(row, column, rowCount, columnCount, ValueFlags.Text, Styles.i(text, newEntry, false));
        }

        private void SetEntry(int row, int column, int rowCount, ValueFlags flags, double number)
        {
            CellValueEntry entry = default(CellValueEntry);
            entry.Flags = flags;
            entry.Number = number;
            GetColumn(column, true).SetValue(entry, row, rowCount);
            SpillStore.Invalidate();
        }

        private void SetBlock(int row, int column, int rowCount, int columnCount, ValueFlags flags, double number)
        {
            if (rowCount <= 0 || columnCount <= 0)
            {
                return;
            }
            for (int c = column; c < column + columnCount; c++)
            {
                SetEntry(row, c, rowCount, flags, number);
            }
        }

        /// <summary>
        /// Empties the cells of the block; later rows and columns do not move.
        /// </summary>
        public void ClearRange(int row, int column, int rowCount, int columnCount)
        {
            int end = Math.Min(column + columnCount, columns.Count);
            for (int c = Math.Max(column, 0); c < end; c++)
            {
                if (columns[c] != null)
                {
                    columns[c].ClearRange(row, rowCount);
                }
            }
            SpillStore.Invalidate();
        }

        public void ClearRange(CellRange5 range)
        {
            ClearRange(range.Row, range.Column, range.RowCount, range.ColumnCount);
        }

        /// <summary>
        /// Inserts empty rows: every column's cells at and below <paramref name="row"/> move down.
        /// </summary>
        public void InsertRows(int row, int count)
        {
            if (count <= 0)
            {
                return;
            }
            foreach (CellValueStore store in ValueStores)
            {
                store.InsertSpace(row, count);
            }
            // Merges and auto-merge areas below move down; one the new rows fall inside grows.
            MergeView.ExpandRow(row, count);
            SpillStore.Invalidate();
        }

        /// <summary>
        /// The first and last row and column holding a cell (inclusive). An empty store gives
        /// int.MaxValue for the firsts and -1 for the lasts, so a caller's Min/Max with other bounds
        /// keeps those.
        /// </summary>
        public void GetBounds(out int firstRow, out int lastRow, out int firstColumn, out int lastColumn)
        {
            firstRow = int.MaxValue;
            lastRow = -1;
            firstColumn = int.MaxValue;
            lastColumn = -1;
            for (int c = 0; c < columns.Count; c++)
            {
                CellValueStore store = columns[c];
                if (store == null || store.RunCount == 0)
                {
                    continue;
                }
                firstRow = Math.Min(firstRow, store.Runs[0].c);
                lastRow = Math.Max(lastRow, store.Runs[store.RunCount - 1].e - 1);
                if (firstColumn == int.MaxValue)
                {
                    firstColumn = c;
                }
                lastColumn = c;
            }
        }

        /// <summary>
        /// The part of <paramref name="bounds"/> that holds cells; an empty range when none does.
        /// </summary>
        public CellRange5 GetUsedRange(CellRange5 bounds)
        {
            return GetUsedRangeIn(bounds, false);
        }

        /// <summary>
        /// The part of <paramref name="bounds"/> that holds cells; with
        /// <paramref name="includeSpill"/> the cells that spilled array results cover count too.
        /// </summary>
        public CellRange5 GetUsedRangeIn(CellRange5 bounds, bool includeSpill)
        {
            int firstRow = int.MaxValue, lastRow = -1, firstColumn = int.MaxValue, lastColumn = -1;
            int end = Math.Min(bounds.EndColumn, columns.Count);
            for (int c = Math.Max(bounds.Column, 0); c < end; c++)
            {
                CellValueStore store = columns[c];
                if (store == null || store.RunCount == 0)
                {
                    continue;
                }
                SpanList runs = store.GetRuns(false, includeSpill);
                for (int i = 0; i < runs.Count; i++)
                {
                    SegmentInfo run = runs[i];
                    int start = Math.Max(run.c, bounds.Row);
                    int stop = Math.Min(run.e, bounds.EndRow);
                    if (start >= stop)
                    {
                        continue;
                    }
                    firstRow = Math.Min(firstRow, start);
                    lastRow = Math.Max(lastRow, stop - 1);
                    firstColumn = Math.Min(firstColumn, c);
                    lastColumn = Math.Max(lastColumn, c);
                }
            }
            if (lastRow < 0)
            {
                return CellRange5.Empty;
            }
            return new CellRange5(firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
        }

        public CellRange5 GetUsedRange2(bool includeSpill)
        {
            return GetUsedRangeIn(new CellRange5(0, 0, RowCount, ColumnCount), includeSpill);
        }

        /// <summary>
        /// The bounds of the merges within the range.
        /// </summary>
        public CellRange5 GetUsedRangeOf(CellRange5 bounds)
        {
            return MergeView.GetUsedRange(bounds);
        }

        /// <summary>
        /// The bounds of all merges.
        /// </summary>
        public CellRange5 UsedArea
        {
            get { return MergeView.UsedRange; }
        }

        public CellRange5 UsedRange
        {
            get { return GetUsedRange(new CellRange5(0, 0, RowCount, ColumnCount)); }
        }

        /// <summary>
        /// The values of a block as a rows x columns array (null for empty cells).
        /// </summary>
        public object[,] GetValueBlock(int row, int column, int rowCount, int columnCount)
        {
            object[,] result = new object[Math.Max(rowCount, 0), Math.Max(columnCount, 0)];
            for (int c = 0; c < columnCount; c++)
            {
                CellValueStore store = GetColumn(column + c, false);
                if (store == null)
                {
                    continue;
                }
                for (int r = 0; r < rowCount; r++)
                {
                    result[r, c] = store.GetValueObject(row + r, true);
                }
            }
            return result;
        }

        /// <summary>
        /// A copy of the store with its own column stores (the header areas are made anew).
        /// </summary>
        public Worksheet4 Copy() => CopyInto(book);

        /// <summary>
        /// A copy of the store for a sheet copied into the workbook target (its cell store host is
        /// the target's), as Copy makes one for this workbook.
        /// </summary>
        public Worksheet4 CopyToBook(SpreadsheetDocument target) => CopyInto(target.Protection);

        private Worksheet4 CopyInto(WorksheetCore targetBook)
        {
            Worksheet4 copy = new Worksheet4(targetBook, area);
            copy.name = name;
            copy.RowCount = RowCount;
            foreach (CellRange5 merge in GetMergedRanges(false))
            {
                copy.MergeView.AddRange(merge);
            }
            // The auto-merge entries are copied, not shared: their ranges move with their sheet.
            foreach (IPivotCellInfo info in AutoMergeRanges.Entries)
            {
                copy.MergeView.AddInfo(new DrawingAnchor(info.Range, info.Axis, info.Protection, info.Source, info.Region));
            }
            for (int c = 0; c < columns.Count; c++)
            {
                if (columns[c] == null)
                {
                    copy.columns.Add(null);
                    continue;
                }
                CellValueStore store = columns[c].Clone();
                store.Sheet = copy;
                store.StoreIndex = c;
                copy.columns.Add(store);
            }
            return copy;
        }

        // Sequential writers of the file readers: the rows of a column arrive in ascending order,
        // so each value is appended to (or extends) the column's last run. rowCount is the sheet's
        // row count the readers pass along.

        public void eu(int row, int column, double value, int rowCount)
        {
            GetColumn(column, true).SetNumberCell(row, value, rowCount);
        }

        public void es(int row, int column, int textId, int rowCount)
        {
            GetColumn(column, true).SetTextCell(row, textId, rowCount);
        }

        public void ev(int row, int column, bool value, int rowCount)
        {
            GetColumn(column, true).SetLogicalCell(row, value, rowCount);
        }

        public void ew(int row, int column, CalcError error, int rowCount)
        {
            GetColumn(column, true).SetErrorCell(row, error, rowCount);
        }

        /// <summary>
        /// A user-defined value (the id of an object of the sheet's object table).
        /// </summary>
        public void em(int row, int column, int objectId)
        {
            GetColumn(column, true).SetUserDefinedCell(row, objectId, RowCount);
        }

        /// <summary>
        /// A cell of an already registered formula: its id, the cached result and whether the
        /// result is missing (the cell is then calculated).
        /// </summary>
        public void ex(int row, int column, int formulaId, double cachedValue, CellValueType2 valueType, int rowCount, bool? dirty)
        {
            GetColumn(column, true).SetFormulaCells(row, 1, formulaId, cachedValue, valueType, rowCount, dirty);
        }

        public void SetFormatDouble(int row, int column, double value, int rowCount)
        {
            eu(row, column, value, rowCount);
        }

        /// <summary>
        /// A shared-string cell (the number is the text's id).
        /// </summary>
        public void SetFormatNumber(int row, int column, int textId, int rowCount)
        {
            es(row, column, textId, rowCount);
        }

        public void SetFormatBool(int row, int column, bool value, int rowCount)
        {
            ev(row, column, value, rowCount);
        }

        public void SetFormatError(int row, int column, CalcError error, int rowCount)
        {
            ew(row, column, error, rowCount);
        }

        // Random-access writers of the same values (rows in any order).

        public void ci(int row, int column, double value)
        {
            SetNumberCell(row, column, value);
        }

        public void cj(int row, int column, bool value)
        {
            SetBoolCell(row, column, value);
        }

        public void co(int row, int column, CalcError error)
        {
            SetErrorCell(row, column, error);
        }

        /// <summary>
        /// Stores a text cell and returns the text's id.
        /// </summary>
        public int StoreTextCell(int row, int column, string text)
        {
            int id = Styles.i(text, false, false);
            SetEntry(row, column, 1, ValueFlags.Text, id);
            return id;
        }

        /// <summary>
        /// Writes one value to every cell of a block, by its kind: null clears, a double (or other
        /// number), bool, CalcError or string is stored as such.
        /// </summary>
        public void SetBlockValue(int row, int column, int rowCount, int columnCount, object value)
        {
            if (value == null)
            {
                ClearRange(row, column, rowCount, columnCount);
            }
            else if (value is bool)
            {
                SetBooleans(row, column, rowCount, columnCount, (bool)value);
            }
            else if (value is CalcError)
            {
                SetErrors(row, column, rowCount, columnCount, (CalcError)value);
            }
            else if (value is string)
            {
                SetStrings(row, column, rowCount, columnCount, (string)value, false);
            }
            else if (value is IConvertible && !(value is char) && !(value is DateTime))
            {
                SetNumbers(row, column, rowCount, columnCount, Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                SetNumbers(row, column, rowCount, columnCount, ((DateTime)value).ToOADate());
            }
            else
            {
                SetStrings(row, column, rowCount, columnCount, value.ToString(), false);
            }
        }

        /// <summary>
        /// Writes a user-defined value (an object table id) to every cell of a block.
        /// </summary>
        public void SetBlockValue(int row, int column, int rowCount, int columnCount, int objectId)
        {
            SetBlock(row, column, rowCount, columnCount, ValueFlags.UserDefined, objectId);
        }

        /// <summary>
        /// The row count the sheet is held to (set through Worksheet2.ForcedColumns), null for none.
        /// </summary>
        public int? PendingRowIndex { get; set; }

        /// <summary>
        /// The column count the sheet is held to, null for none.
        /// </summary>
        public int? PendingColumnIndex { get; set; }

        public int GetTotalColumnCount()
        {
            return 16384;
        }

        /// <summary>
        /// Gives the store its new name (the sheet's references are rekeyed by the caller).
        /// </summary>
        public void RenameSheet(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Tells the spill results that the cells changed, so they are worked out again.
        /// </summary>
        public void NotifyChanged(WorksheetChangeFlags flags)
        {
            SpillStore.Invalidate(flags);
        }

        public object GetCellValue(int row, int column, bool useSpill)
        {
            return GetValue(row, column, useSpill);
        }

        /// <summary>
        /// The formula id of a formula cell, -1 for any other cell.
        /// </summary>
        public int GetFormulaIdAt(int row, int column)
        {
            CellValueStore store = GetColumn(column, false);
            if (store == null)
            {
                return -1;
            }
            int valueIndex;
            CellValueEntry entry = store.GetValue(row, out valueIndex, false);
            return entry.Flags == ValueFlags.Formula ? entry.Formula.ReferenceId : -1;
        }

        /// <summary>
        /// The values of the cells where the row spans cross the column spans, rows in span order
        /// and columns in span order, as one rows x columns array.
        /// </summary>
        public object[,] GetValueArray(IEnumerable<IndexSpan> columnSpans, IEnumerable<IndexSpan> rowSpans)
        {
            List<int> rows = new List<int>();
            foreach (IndexSpan span in rowSpans)
            {
                for (int r = span.iux; r < span.iuy; r++)
                {
                    rows.Add(r);
                }
            }
            List<int> cols = new List<int>();
            foreach (IndexSpan span in columnSpans)
            {
                for (int c = span.iux; c < span.iuy; c++)
                {
                    cols.Add(c);
                }
            }
            object[,] result = new object[rows.Count, cols.Count];
            for (int j = 0; j < cols.Count; j++)
            {
                CellValueStore store = GetColumn(cols[j], false);
                if (store == null)
                {
                    continue;
                }
                for (int i = 0; i < rows.Count; i++)
                {
                    result[i, j] = store.GetValueObject(rows[i], true);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads <paramref name="count"/> cells of a row from <paramref name="column"/> on into
        /// <paramref name="values"/>.
        /// </summary>
        public void ReadRowValues(int row, int column, int count, object[] values)
        {
            for (int i = 0; i < count && i < values.Length; i++)
            {
                values[i] = GetValue(row, column + i, true);
            }
        }

        /// <summary>
        /// The numbers the ranges hold (numeric cells and numeric formula results), column by
        /// column; other cells are passed over.
        /// </summary>
        public IEnumerable<double> GetNumericValues(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                foreach (object value in StoredValues(range))
                {
                    if (value is double)
                    {
                        yield return (double)value;
                    }
                }
            }
        }

        /// <summary>
        /// Whether a cell of the range holds the value (numbers by value, texts ignoring case).
        /// </summary>
        public bool FindValue(CellRange5 range, object value)
        {
            foreach (object cell in StoredValues(range))
            {
                if (cell is string && value is string)
                {
                    if (string.Equals((string)cell, (string)value, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (object.Equals(cell, value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The values of the stored cells of a range, column by column; cells no run holds are passed over.
        /// </summary>
        private IEnumerable<object> StoredValues(CellRange5 range)
        {
            foreach (var (store, _, _, row, _) in StoredSlots(range, null))
            {
                yield return store.GetValueObject(row, true);
            }
        }

        /// <summary>
        /// The stored cells of a range, column by column: the column's store, the run that holds the
        /// cell, the column, the row and its slot in the run's values; <paramref name="take"/> (when given) picks the runs.
        /// </summary>
        private IEnumerable<(CellValueStore Store, SegmentInfo Run, int Column, int Row, int Slot)> StoredSlots(CellRange5 range, Func<SegmentInfo, bool> take)
        {
            int end = (int)Math.Min((long)range.Column + range.ColumnCount, columns.Count);
            for (int c = Math.Max(range.Column, 0); c < end; c++)
            {
                CellValueStore store = columns[c];
                if (store == null)
                {
                    continue;
                }
                for (int i = 0; i < store.RunCount; i++)
                {
                    SegmentInfo run = store.Runs[i];
                    if (take != null && !take(run))
                    {
                        continue;
                    }
                    int start = Math.Max(run.c, range.Row);
                    int stop = (int)Math.Min(run.e, (long)range.Row + range.RowCount);
                    for (int r = start; r < stop; r++)
                    {
                        yield return (store, run, c, r, r - run.c + run.b);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one value to a block; <paramref name="newEntry"/> gives a text its own string
        /// table entry, and <paramref name="notify"/> tells the spill results of the change.
        /// </summary>
        public void SetValueInRange(int row, int column, int rowCount, int columnCount, object value, bool newEntry, bool notify)
        {
            if (value is string)
            {
                SetStrings(row, column, rowCount, columnCount, (string)value, newEntry);
            }
            else
            {
                SetBlockValue(row, column, rowCount, columnCount, value);
            }
            if (notify)
            {
                NotifyChanged(WorksheetChangeFlags.ValueChanged);
            }
        }

        /// <summary>
        /// The sheet's merged areas and auto-merge settings (WorksheetRangeView over this store:
        /// its RangeCollection2 holds the merges, its RangeSpanCollection the auto-merge entries).
        /// </summary>
        private WorksheetRangeView MergeView
        {
            get
            {
                if (mergeView == null)
                {
                    mergeView = new WorksheetRangeView(this);
                }
                return mergeView;
            }
        }

        public RangeCollection2 CellStore
        {
            get { return MergeView.CellStore; }
        }

        public RangeSpanCollection AutoMergeRanges
        {
            get { return MergeView.ShapeStore; }
        }

        public RangeSpanCollection AutoMergeManager
        {
            get { return MergeView.ShapeStore; }
        }

        /// <summary>
        /// Merges one area.
        /// </summary>
        public void AddRange2(CellRange5 range)
        {
            MergeView.AddRange(range);
        }

        /// <summary>
        /// Merges the areas; each absorbs the merges it overlaps.
        /// </summary>
        public void MergeRanges(IEnumerable<CellRange5> ranges)
        {
            MergeView.Clear(ranges);
        }

        /// <summary>
        /// Unmerges: every merge that overlaps one of the ranges is dropped.
        /// </summary>
        public void SetRangesCache(IEnumerable<CellRange5> ranges)
        {
            MergeView.SelectAll(ranges);
        }

        public IEnumerable<CellRange5> GetRangeOverlaps(CellRange5 range)
        {
            return MergeView.GetExpanded(range, false);
        }

        /// <summary>The merges overlapping the range, with <paramref name="includeSpans"/> also the auto-merged spans.</summary>
        public IEnumerable<CellRange5> GetRangeOverlaps(CellRange5 range, bool includeSpans)
        {
            return MergeView.GetExpanded(range, includeSpans);
        }

        public IEnumerable<CellRange5> GetRangeSetOverlaps(CalcOperand ranges)
        {
            return MergeView.GetExpanded(ranges, false);
        }

        /// <summary>
        /// The merges, with <paramref name="includeAutoMerge"/> also the areas auto-merge makes.
        /// </summary>
        public List<CellRange5> GetMergedRanges(bool includeAutoMerge)
        {
            return MergeView.GetRanges(includeAutoMerge);
        }

        /// <summary>
        /// The cells of the merges mapped to their index in GetMergedRanges of the same flag.
        /// </summary>
        public RangeMap<int> GetMergedIndexes(bool includeAutoMerge)
        {
            return MergeView.GetIndexes(includeAutoMerge);
        }

        /// <summary>
        /// Whether a merge overlaps one of the ranges.
        /// </summary>
        public bool CanMergeRanges(IEnumerable<CellRange5> ranges)
        {
            return MergeView.ContainsAll(ranges);
        }

        /// <summary>
        /// Whether the ranges can be merged (none overlaps another).
        /// </summary>
        public bool ContainsRanges(IEnumerable<CellRange5> ranges)
        {
            return MergeView.ContainsRanges(ranges);
        }

        /// <summary>
        /// The merge that holds the cell, or Empty.
        /// </summary>
        public CellRange5 GetRangeAt2(int row, int column)
        {
            return MergeView.GetRangeAt(row, column);
        }

        /// <summary>
        /// The merge that holds the cell, or null.
        /// </summary>
        public CellRange5? GetRangeNullable(int row, int column)
        {
            return MergeView.FindRange(row, column);
        }

        /// <summary>
        /// The range grown until no merge (and, with the flag, no auto-merge area) is cut by it.
        /// </summary>
        public CellRange5 GetRangeRows(CellRange5 range, bool includeAutoMerge)
        {
            return MergeView.Offset(range, includeAutoMerge);
        }

        public void AddAutoMerge(DrawingAnchor info)
        {
            MergeView.AddInfo(info);
        }

        public void ClearAutoMerge(CellRange5 range)
        {
            MergeView.RemoveRange(range);
        }

        /// <summary>
        /// The kind of value a cell holds (None for an empty cell).
        /// </summary>
        public ValueFlags GetShapeAt(int row, int column)
        {
            CellValueStore store = GetColumn(column, false);
            return store == null ? ValueFlags.None : store.GetRunType(row);
        }

        /// <summary>
        /// A cell's value as text: a text cell's text, any other value written invariantly, null for
        /// an empty cell.
        /// </summary>
        public string GetStringValue(int row, int column)
        {
            object value = GetValue(row, column, true);
            if (value == null || value is string)
            {
                return (string)value;
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether a merge overlaps the block.
        /// </summary>
        public bool HasCells(int row, int column, int rowCount, int columnCount)
        {
            return MergeView.ContainsAll(new CellRange5[] { new CellRange5(row, column, rowCount, columnCount) });
        }

        // Row and column changes of the sheet (Worksheet2's DeleteRows, InsertColumns and
        // DeleteColumns run them on the store): the cells move, and the merges with them.

        /// <summary>
        /// Deletes rows: the cells below move up, merges shrink or move.
        /// </summary>
        public void DeleteRows(int row, int count)
        {
            if (count <= 0)
            {
                return;
            }
            foreach (CellValueStore store in ValueStores)
            {
                store.DeleteRange(row, count);
            }
            MergeView.CollapseRow(row, count);
            SpillStore.Invalidate();
        }

        /// <summary>
        /// Inserts empty columns: the columns at and after <paramref name="column"/> move right.
        /// </summary>
        public void InsertColumns(int column, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (column < columns.Count)
            {
                columns.InsertRange(column, new CellValueStore[count]);
                RenumberColumns(column);
            }
            MergeView.ShowRow(column, count);
            SpillStore.Invalidate();
        }

        /// <summary>
        /// Deletes columns: the columns after them move left.
        /// </summary>
        public void DeleteColumns(int column, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (column < columns.Count)
            {
                columns.RemoveRange(column, Math.Min(count, columns.Count - column));
                RenumberColumns(column);
            }
            MergeView.SetRowLevel(column, count);
            SpillStore.Invalidate();
        }

        private void RenumberColumns(int from)
        {
            for (int c = from; c < columns.Count; c++)
            {
                if (columns[c] != null)
                {
                    columns[c].StoreIndex = c;
                }
            }
        }

        /// <summary>
        /// Whether rows can be inserted at <paramref name="row"/> without pushing a merge off the sheet.
        /// </summary>
        public bool IsColumnFree(int row, int count)
        {
            return MergeView.IsRowExpanded(row, count);
        }

        /// <summary>
        /// Whether columns can be inserted at <paramref name="column"/> without pushing a merge off the sheet.
        /// </summary>
        public bool IsRowFree(int column, int count)
        {
            return MergeView.IsColumnExpanded(column, count);
        }

        /// <summary>
        /// Whether cells can be inserted at the range (shifted right or down) without cutting a merge.
        /// </summary>
        public bool CanInsertCells(CellRange5 range, bool shiftRight)
        {
            return MergeView.SetExpanded(range, shiftRight);
        }

        /// <summary>
        /// Whether the range's cells can be deleted (shifted left or up) without cutting a merge.
        /// </summary>
        public bool CanDeleteCells(CellRange5 range, bool shiftLeft)
        {
            return MergeView.SetCollapsed(range, shiftLeft);
        }

        // Copy and move checks and the copy of the merges to another sheet's store (the target
        // store of Worksheet2's copy and paste).

        public bool ao(CellRange5 source, CellRange5 destination, Worksheet4 target)
        {
            return MergeView.Merge(source, destination, target.MergeView);
        }

        public bool ap(CellRange5 source, int row, int column, Worksheet4 target)
        {
            return MergeView.Merge(source, row, column, target.MergeView);
        }

        public bool aq(CellRange5 source, int row, int column, Worksheet4 target)
        {
            return MergeView.MergeArea(source, row, column, target.MergeView);
        }

        public void at(CellRange5 source, CellRange5 destination, Worksheet4 target)
        {
            MergeView.Copy(source, destination, target.MergeView);
        }

        public void au(CellRange5 source, int row, int column, Worksheet4 target)
        {
            MergeView.Copy(source, row, column, target.MergeView);
        }

        /// <summary>
        /// Drops the spilled-result rows every column lays over its stored cells (when the spills
        /// are gone).
        /// </summary>
        public void ResetColumns()
        {
            foreach (CellValueStore store in ValueStores)
            {
                store.ClearOverlay();
            }
        }

        /// <summary>
        /// Writes one value to every cell of the ranges (as SetValueInRange), telling the spill
        /// results once at the end when <paramref name="notify"/> is set.
        /// </summary>
        public void SetValues(IEnumerable<CellRange5> ranges, object value, bool newEntry, bool notify)
        {
            foreach (CellRange5 range in ranges)
            {
                SetValueInRange(range.Row, range.Column, range.RowCount, range.ColumnCount, value, newEntry, false);
            }
            if (notify)
            {
                NotifyChanged(WorksheetChangeFlags.ValueChanged);
                foreach (CellRange5 range in ranges)
                {
                    Calculator.Mark(range);
                }
            }
        }

        /// <summary>
        /// Reorders the block after a sort: line i of the block (a row, or a column when
        /// <paramref name="byColumns"/>) goes to line positions[i]. Every cell keeps its kind and
        /// value (a formula its formula, recalculated).
        /// </summary>
        public void FillRange(int row, int column, int rowCount, int columnCount, bool byColumns, int[] positions)
        {
            int count = byColumns ? columnCount : rowCount;
            int across = byColumns ? rowCount : columnCount;
            CellValueEntry[] line = new CellValueEntry[count];
            for (int k = 0; k < across; k++)
            {
                for (int i = 0; i < count; i++)
                {
                    line[i] = byColumns ? GetEntry(row + k, column + i) : GetEntry(row + i, column + k);
                }
                for (int i = 0; i < count; i++)
                {
                    int target = positions[i];
                    if (byColumns)
                    {
                        PutEntry(row + k, column + target, line[i]);
                    }
                    else
                    {
                        PutEntry(row + target, column + k, line[i]);
                    }
                }
            }
            SpillStore.Invalidate();
        }

        private CellValueEntry GetEntry(int row, int column)
        {
            CellValueStore store = GetColumn(column, false);
            if (store == null)
            {
                return default(CellValueEntry);
            }
            int valueIndex;
            CellValueEntry entry = store.GetValue(row, out valueIndex, false);
            // A spilled value belongs to its formula's result, not to the cell; it does not move.
            if (entry.Flags == ValueFlags.SpillValue)
            {
                return default(CellValueEntry);
            }
            return entry;
        }

        private void PutEntry(int row, int column, CellValueEntry entry)
        {
            CellValueStore store = GetColumn(column, entry.Flags != ValueFlags.None);
            if (store != null)
            {
                store.SetValue(entry, row, 1);
            }
        }
    }
}
