/*
 * Copies values from a bound data source into worksheet cells and table ranges. It also exposes
 * small adapters that forward to the sheet's drawing, formula, style and row-layout members.
 * ResolveSourceKind picks the source kind. The shared dataSource field, with listSource and
 * jsonSource holding the raw list and JSON root, is then read by RefreshBindings,
 * LoadColumnHeaders, SetColumnValues, FillCell, AddHyperlink and AddHyperlinkTo, which write
 * through SetCellValue, SetCellValueBatched or SetRangeValue. Table bindings call ResizeTable
 * before writing and then take a new change set from the layout tracker. JSON lists go through
 * BindRowsFromList, which fetches a value grid in one call and writes it as a block, per column,
 * or cell by cell. GetUsedRegions groups used rows into runs that carry height, visibility, level
 * and style data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
    {

        /// <summary>
        /// Builds a new CellRange3 that starts with range, unions ranges into it, and returns
        /// whatever pieces that set reports as a new list. How overlapping pieces are combined is
        /// decided by CellRange3.Union.
        /// </summary>
        private List<CellRange> ExpandRange(CellRange range, CellRange3 ranges)
        {
            CellRange3 set = new CellRange3();
            set.Add(range);
            set.Union(ranges);
            return new List<CellRange>(set.GetRanges());
        }

        /// <summary>
        /// Creates the ImportReport on first read and keeps it in drawingEvents. Later reads return
        /// that same object, cast to IShapeAdapter.
        /// </summary>
        IShapeAdapter IDrawingHost.ShapeAdapter
        {
            get
            {
                if (this.drawingEvents == null)
                {
                    this.drawingEvents = new ImportReport(this);
                }
                return (IShapeAdapter)this.drawingEvents;
            }
        }

        /// <summary>
        /// Shares drawingEvents with IDrawingHost.ShapeAdapter, so whichever property is read first
        /// creates the ImportReport and both return the same instance.
        /// </summary>
        object IWorksheet2.ShapeAdapterObject
        {
            get
            {
                if (this.drawingEvents == null)
                {
                    this.drawingEvents = new ImportReport(this);
                }
                return (IShapeAdapter)this.drawingEvents;
            }
        }

        /// <summary>
        /// The drawing host's control sheet is the DefinedNames member.
        /// </summary>
        IControlShapeSheet IDrawingHost.ControlSheet
        {
            get { return this.DefinedNames; }
        }

        /// <summary>
        /// The setter casts to RelationCollection, so assigning an IItemSource of any other type
        /// throws InvalidCastException, while null passes the cast and clears Anchor.
        /// </summary>
        IItemSource IDrawingHost.ItemSource
        {
            get { return this.Anchor; }
            set { this.Anchor = (RelationCollection)value; }
        }

        /// <summary>
        /// The property has no getter, and every assignment throws InvalidOperationException.
        /// </summary>
        public bool IsFrozen
        {
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// These three FilterContext members expose Book, Tables and Layout, so filter code reaches
        /// the workbook, tables and layout through this worksheet.
        /// </summary>
        ICoreHost FilterContext.Workbook
        {
            get { return this.Book; }
        }

        object FilterContext.Tables
        {
            get { return this.Tables; }
        }

        FormulaFactory FilterContext.Layout
        {
            get { return this.Layout; }
        }

        /// <summary>
        /// Reads and writes the displayText field directly, with no validation.
        /// </summary>
        public string CodeName2
        {
            get { return displayText; }
            set { displayText = value; }
        }

        /// <summary>
        /// The order of the checks decides the kind. DataSet comes before DataTable, JSON is
        /// detected on the source itself or on the first element of a list, ITableDataSource comes
        /// after JSON, and anything else becomes Variable. For example, a one-item list whose item
        /// is a JsonRecord gives Json, and a plain list of objects gives Variable.
        /// </summary>
        private DataSourceKind ResolveSourceKind(object source)
        {
            DataSourceKind kind = DataSourceKind.None;
            object first = null;
            IList list = source as IList;
            if (list != null)
            {
                // An empty list leaves first null. An empty list of records is therefore never
                // classed as Json and ends up as Variable unless the list itself implements
                // ITableDataSource.
                first = list.Count > 0 ? list[0] : null;
            }
            if (source is DataSet)
            {
                kind = DataSourceKind.DataSet;
            }
            else if (source is DataTable)
            {
                kind = DataSourceKind.DataTable;
            }
            else if (source is JsonRecord || first is JsonRecord)
            {
                kind = DataSourceKind.Json;
            }
            else if (source is ITableDataSource)
            {
                kind = DataSourceKind.TableDataSource;
            }
            else
            {
                // The None initial value is always replaced, because this branch catches every
                // remaining case, including a null source.
                kind = DataSourceKind.Variable;
            }
            return kind;
        }

        /// <summary>
        /// Only JsonSource.MissingValue instances count as the marker; null returns false. Callers
        /// test null separately.
        /// </summary>
        private static bool IsEmptyMarker(object value)
        {
            return value is JsonSource.MissingValue;
        }

        /// <summary>
        /// Runs two passes. The first rewrites single cells bound through path strings in
        /// ColumnNames.RangeValues. The second refills each table whose DataSourceName is set,
        /// resizing it to the source first. Which branch runs depends on dataSource.Kind; kinds
        /// with no branch write nothing in the second pass.
        /// </summary>
        private void RefreshBindings()
        {
            IntervalSet<int> columns = this.ColumnNames.RangeValues.Columns.Clone();
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            // Restrict is applied to the result of Clone, not to ColumnNames.RangeValues.Columns
            // directly, and it limits the runs visited to the tracker's range set.
            columns.Restrict(changes);
            foreach (ValuedRange<int> column in columns)
            {
                foreach (PositionEntry<int> entry in column.Content)
                {
                    // The path is read at the top-left cell of each run (entry.Start,
                    // column.Start). The whole run of entry.Length rows by column.Length columns
                    // then receives that one value.
                    string path = this.ColumnNames.RangeValues.GetValue(entry.Start, column.Start);
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (dataSource.Kind == DataSourceKind.Variable)
                        {
                            // Variable lookups are rooted under "ds", the same root used for table
                            // sources below. For example, "Order.Total" becomes "ds.Order.Total".
                            path = "ds." + path;
                        }
                        object value = null;
                        if (dataSource.Kind == DataSourceKind.Json)
                        {
                            // For JSON the whole path is tried first against the jsonSource root
                            // as a single segment, without splitting on dots.
                            value = ((JsonSource)dataSource).GetPathValue(this.jsonSource, new string[] { path });
                        }
                        // The fallback passes row -1 for JSON sources and row 0 for all other
                        // kinds, so both read one scalar value rather than a row of a list.
                        if (value == null || IsEmptyMarker(value))
                        {
                            if (dataSource.Kind == DataSourceKind.Json)
                            {
                                value = dataSource.GetValue(path, -1);
                            }
                            else
                            {
                                value = dataSource.GetValue(path, 0);
                            }
                        }
                        if (dataSource.Kind == DataSourceKind.Json)
                        {
                            // A JSON list result is passed through Unwrap. A JsonRecord, which is
                            // a nested object, is then dropped so that no object is written into a
                            // cell.
                            if (value is IList)
                            {
                                value = ((JsonSource)dataSource).Unwrap(value);
                            }
                            if (value is JsonRecord)
                            {
                                value = null;
                            }
                        }
                        if (value != null && !IsEmptyMarker(value))
                        {
                            CellRange target = new CellRange(entry.Start, column.Start, entry.Length, column.Length);
                            // An array value bound to exactly one cell goes through
                            // SetCellValueBatched. Any other value, or any larger run, is written
                            // over the whole run by SetRangeValue.
                            if (target.RowCount == 1 && target.ColumnCount == 1 && value.GetType().IsArray)
                            {
                                this.SetCellValueBatched(target.Row, target.Column, value, changes);
                            }
                            else
                            {
                                this.SetRangeValue(target, value, changes);
                            }
                        }
                    }
                }
            }
            // Second pass. Tables without a DataSourceName are left untouched.
            foreach (TableItem table in this.Drawings.Tables)
            {
                if (!string.IsNullOrEmpty(table.DataSourceName))
                {
                    if (dataSource.Kind == DataSourceKind.DataSet)
                    {
                        // A DataSet source resolves the table's data by name. If no table has that
                        // name, this table is skipped.
                        ITableDataSource source = ((DataSetSource)dataSource).GetTable(table.DataSourceName);
                        if (source != null)
                        {
                            // The resize runs before any value is written, and the change set is
                            // taken again afterwards so the writes are collected in a set created
                            // after the table has changed shape.
                            this.ResizeTable(table, source.GetRowCount(), source.GetColumnCount());
                            changes = this.Layout.GetTracker(true).CreateRangeSet();
                            // Column headers are regenerated only when the source has rows. Column
                            // i gets the source's column name i as both its FormulaText and its
                            // name.
                            if (table.AutoGenerateColumns && source.GetRowCount() > 0)
                            {
                                for (int i = 0; i < source.GetColumnCount(); i++)
                                {
                                    string name = source.GetColumnName(i);
                                    table.Columns[i].FormulaText = name;
                                    table.Columns[i].SetName(name, false, false);
                                }
                            }
                            // Each table column with a ColumnFormula is matched to the source
                            // column of that name. Values land at DataRange.Top + row and
                            // DataRange.Column + the column's Index. Null values are not written,
                            // so those cells keep their current content.
                            for (int row = 0; row < source.GetRowCount(); row++)
                            {
                                foreach (TableColumn tableColumn in table.Columns)
                                {
                                    if (!string.IsNullOrEmpty(tableColumn.ColumnFormula))
                                    {
                                        int columnIndex = source.GetColumnIndex(tableColumn.ColumnFormula);
                                        object cellValue = source.GetValue(row, columnIndex);
                                        if (cellValue != null)
                                        {
                                            this.SetCellValue(row + table.DataRange.Top, table.DataRange.Column + tableColumn.Index, cellValue, changes);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (dataSource.Kind == DataSourceKind.Variable)
                    {
                        // A Variable source must return a non-empty list of VariableItem entries
                        // for the "ds."-prefixed name. Otherwise this table is left as it is.
                        object items = dataSource.GetValue("ds." + table.DataSourceName, 0);
                        if (items is IList && ((IList)items).Count > 0)
                        {
                            // Column names come from the first item only: INameLookup names when
                            // the value provides them, otherwise the property names of its runtime
                            // type.
                            object first = ((items as IList)[0] as VariableItem).Value;
                            IReadOnlyCollection<string> names = null;
                            if (first is INameLookup)
                            {
                                names = (first as INameLookup).GetNames();
                            }
                            else
                            {
                                names = TypeMembers.GetPropertyNames(first.GetType());
                            }
                            this.ResizeTable(table, ((IList)items).Count, names.Count);
                            changes = this.Layout.GetTracker(true).CreateRangeSet();
                            if (table.AutoGenerateColumns)
                            {
                                // The index starts at -1 and is incremented before use, so the
                                // names map to columns 0, 1, 2 and so on in enumeration order.
                                int index = -1;
                                foreach (string name in names)
                                {
                                    index++;
                                    table.Columns[index].FormulaText = name;
                                    table.Columns[index].SetName(name, false, false);
                                }
                            }
                            for (int row = 0; row < ((IList)items).Count; row++)
                            {
                                foreach (TableColumn tableColumn in table.Columns)
                                {
                                    if (!string.IsNullOrEmpty(tableColumn.ColumnFormula))
                                    {
                                        // Binds the list name to the current row, so the path
                                        // expression below is read from that row's item.
                                        List<VariableScope> scope = new List<VariableScope>();
                                        scope.Add(new VariableScope("ds." + table.DataSourceName, row));
                                        List<List<VariableScope>> scopes = new List<List<VariableScope>>() { scope };
                                        // For DataSourceName "orders" and ColumnFormula "Total",
                                        // the expression is "ds.orders.Total", evaluated with
                                        // "ds.orders" bound to the current row.
                                        object cellValue = ((VariableSource)dataSource).Evaluate("ds." + table.DataSourceName + "." + tableColumn.ColumnFormula, scopes);
                                        if (cellValue != null)
                                        {
                                            // Evaluate returns a VariableItem wrapper. Its Value
                                            // is written only when it is not null.
                                            cellValue = ((VariableItem)cellValue).Value;
                                            if (cellValue != null)
                                            {
                                                this.SetCellValue(row + table.DataRange.Top, table.DataRange.Column + tableColumn.Index, cellValue, changes);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (dataSource.Kind == DataSourceKind.Json)
                    {
                        // A JSON source must return a list of records for the table's name. A
                        // non-list result skips the table.
                        IList records = dataSource.GetValue(table.DataSourceName, 0) as IList;
                        if (records != null)
                        {
                            if (records.Count == 0)
                            {
                                // An empty list moves on to the next table without resizing, so
                                // the table keeps its current rows.
                                continue;
                            }
                            JsonRecord first = (JsonRecord)records[0];
                            // The column count is taken from the first record alone. Fields that
                            // appear only in later records do not add columns.
                            this.ResizeTable(table, records.Count, first.GetNames().Count);
                            if (table.AutoGenerateColumns)
                            {
                                int index = 0;
                                foreach (string name in first.GetNames())
                                {
                                    table.Columns[index].FormulaText = name;
                                    table.Columns[index].SetName(name, true, true);
                                    index++;
                                }
                            }
                            // BindRowsFromList takes its own change set, so none is taken here
                            // after the resize.
                            this.BindRowsFromList(table, records);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a JSON record list into the table's data range, one source item per row. Callers
        /// pass a non-empty list, because items[0] is read whenever any column has a ColumnFormula.
        /// Each column's path comes from its ColumnFormula. GetValues returns a grid indexed [row,
        /// column] in table column order, together with a flag telling whether any cells are
        /// missing.
        /// </summary>
        private void BindRowsFromList(TableItem table, IList items)
        {
            string[][] paths = new string[table.Columns.Count][];
            JsonRecord first = null;
            HashSet<int> skipped = new HashSet<int>();
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            object[,] values;
            bool sparse;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                TableColumn column = table.Columns[i];
                if (string.IsNullOrEmpty(column.ColumnFormula))
                {
                    // A column without a ColumnFormula keeps a null path and is never written, so
                    // its existing cells stay as they are.
                    skipped.Add(i);
                }
                else
                {
                    if (first == null && items[0] is JsonRecord)
                    {
                        first = (JsonRecord)items[0];
                    }
                    // A field whose literal name equals the whole formula wins over dotted
                    // navigation. For example, a key named "a.b" in the first record is read as
                    // one segment, not as field b inside a.
                    if (first != null && first.GetByName(column.ColumnFormula) != null)
                    {
                        paths[i] = new string[] { column.ColumnFormula };
                    }
                    else
                    {
                        // Otherwise the formula is split on dots into nested steps. For example,
                        // "address.city" becomes ["address", "city"].
                        paths[i] = column.ColumnFormula.Split('.', StringSplitOptions.None);
                    }
                }
            }
            values = ((JsonSource)dataSource).GetValues(items, paths, out sparse);
            // With missing values present, cells are written one by one and MissingValue cells are
            // skipped, so those cells keep their current content.
            if (sparse)
            {
                for (int column = 0; column < table.Columns.Count; column++)
                {
                    if (!skipped.Contains(column))
                    {
                        for (int row = 0; row < values.GetLength(0); row++)
                        {
                            if (!(values[row, column] is JsonSource.MissingValue))
                            {
                                this.SetCellValue(row + table.DataRange.Top, table.DataRange.Column + column, values[row, column], changes);
                            }
                        }
                    }
                }
                return;
            }
            if (skipped.Count != 0)
            {
                // Unbound columns must not be overwritten, so the grid is turned into per-column
                // arrays and each bound column is written as a DataRange.RowCount by 1 strip.
                object[][] byColumn = TransposeValues(values);
                for (int column = 0; column < table.Columns.Count; column++)
                {
                    if (!skipped.Contains(column))
                    {
                        this.SetRangeValue(new CellRange(table.DataRange.Top, table.DataRange.Column + column, table.DataRange.RowCount, 1), byColumn[column], changes);
                    }
                }
                return;
            }
            // With no gaps and every column bound, the whole grid goes into DataRange in one call.
            this.SetRangeValue(table.DataRange, values, changes);
        }

        /// <summary>
        /// Copies a [row, column] grid into one array per column. For example, a 3-by-2 grid gives
        /// 2 arrays of 3 values, with result[1][2] taken from values[2, 1].
        /// </summary>
        private static object[][] TransposeValues(object[,] values)
        {
            int rowCount = values.GetLength(0);
            int columnCount = values.GetLength(1);
            object[][] result = new object[columnCount][];
            for (int column = 0; column < columnCount; column++)
            {
                result[column] = new object[rowCount];
                for (int row = 0; row < rowCount; row++)
                {
                    result[column][row] = values[row, column];
                }
            }
            return result;
        }

        /// <summary>
        /// Changes the table shape to rowCount data rows and, when AutoGenerateColumns is set, to
        /// columnCount columns. Column changes happen before row changes. Each structural change is
        /// checked first with CanInsertRange or CanDeleteRange, and if a check fails,
        /// InvalidOperationException is thrown before that change is made.
        /// </summary>
        private void ResizeTable(TableItem table, int rowCount, int columnCount)
        {
            // With zero source rows nothing changes, including the column count.
            if (rowCount == 0)
            {
                return;
            }
            if (table.AutoGenerateColumns)
            {
                if (table.Columns.Count < columnCount)
                {
                    // Growth needs the strip directly to the right of the table, as tall as the
                    // table and as wide as the missing columns. For example, 3 columns and a
                    // source of 5 check a 2-wide strip at Range.Right and then insert 2 columns at
                    // index 3.
                    if (!this.CanInsertRange(new CellRange(table.Range.Top, table.Range.Right, table.Range.RowCount, columnCount - table.Columns.Count), true))
                    {
                        throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationTableDamagedWhenBinding2);
                    }
                    table.InsertColumns(table.Columns.Count, columnCount - table.Columns.Count);
                }
                else if (table.Columns.Count > columnCount)
                {
                    // Shrinking removes trailing columns only. The strip checked starts
                    // columnCount columns from the left edge and covers the surplus.
                    if (!this.CanDeleteRange(new CellRange(table.Range.Top, table.Range.Left + columnCount, table.Range.RowCount, table.Columns.Count - columnCount), true))
                    {
                        throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationTableDamagedWhenBinding2);
                    }
                    table.DeleteColumns(columnCount, table.Columns.Count - columnCount);
                }
            }
            // Surplus data rows are taken from the end of the data range.
            if (table.DataRange.RowCount > rowCount)
            {
                // For example, 5 data rows and 3 source rows give removeCount 2, and start is
                // DataRange.Bottom minus 2.
                int removeCount = table.DataRange.RowCount - rowCount;
                int start = table.DataRange.Bottom - removeCount;
                if (table.UsesEntireRows)
                {
                    this.InsertColumns(start, removeCount, false);
                    return;
                }
                if (!this.CanDeleteRange(new CellRange(start, table.DataRange.Column, removeCount, table.DataRange.ColumnCount), false))
                {
                    throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationTableDamagedWhenBinding2);
                }
                this.SwapRange(start, table.DataRange.Column, removeCount, table.DataRange.ColumnCount, false);
                return;
            }
            // With fewer data rows than the source, rows are added below the data range: whole
            // sheet rows when UsesEntireRows is set, otherwise a checked block under the table's
            // columns only.
            if (table.DataRange.RowCount < rowCount)
            {
                int addCount = rowCount - table.DataRange.RowCount;
                if (table.UsesEntireRows)
                {
                    this.InsertRows(table.DataRange.Bottom, addCount, false);
                }
                else
                {
                    if (!this.CanInsertRange(new CellRange(table.DataRange.Bottom, table.DataRange.Column, addCount, table.DataRange.ColumnCount), false))
                    {
                        throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationTableDamagedWhenBinding2);
                    }
                    this.MoveRange(table.DataRange.Bottom, table.DataRange.Column, addCount, table.DataRange.ColumnCount, false);
                }
                // With AutoExpands, the row count is kept as Range.RowCount reads after the
                // insert. Otherwise Range grows by addCount; for example, 6 rows plus 4 gives 10.
                int newRowCount = table.AutoExpands ? table.Range.RowCount : table.Range.RowCount + addCount;
                table.Range = new CellRange(table.Range.Row, table.Range.Column, newRowCount, table.Range.ColumnCount);
            }
        }

        /// <summary>
        /// Fills sheet cells from a list or DataTable source using the captions stored in row 0 of
        /// HeaderCells to pick fields. DataTable and Variable sources may first rebuild those
        /// captions when fitToPage is set. JSON sources may rebuild the captions and write the
        /// whole grid directly, and in that case return early. Kinds with no branch here leave
        /// rowCount at 0 and write nothing.
        /// </summary>
        private void LoadColumnHeaders()
        {
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            int rowCount = 0;
            IntervalSet<int> columns;
            if (dataSource.Kind == DataSourceKind.DataTable)
            {
                ITableDataSource table = (ITableDataSource)dataSource;
                rowCount = table.GetRowCount();
                // Captions are rebuilt only when fitToPage is set and there is at least one row.
                // Existing header entries are cleared first, so no stale captions remain beyond
                // the new column count.
                if (this.fitToPage && rowCount > 0)
                {
                    this.HeaderCells.CellValues.Columns.Clear();
                    for (int i = 0; i < table.GetColumnCount(); i++)
                    {
                        this.SetColumnHeader(table.GetColumnName(i), i);
                    }
                }
            }
            else if (dataSource.Kind == DataSourceKind.Variable)
            {
                // A Variable source needs listSource to be an IList. Otherwise rowCount stays 0
                // and nothing is written.
                if (this.listSource is IList)
                {
                    IList list = (IList)this.listSource;
                    rowCount = list.Count;
                    if (this.fitToPage && rowCount > 0)
                    {
                        this.HeaderCells.CellValues.Columns.Clear();
                        object first = list[0];
                        IReadOnlyCollection<string> names = null;
                        if (first is INameLookup)
                        {
                            names = (first as INameLookup).GetNames();
                        }
                        else
                        {
                            names = TypeMembers.GetPropertyNames(first.GetType());
                        }
                        int index = -1;
                        foreach (string name in names)
                        {
                            index++;
                            this.SetColumnHeader(name, index);
                        }
                    }
                }
            }
            else if (dataSource.Kind == DataSourceKind.Json && this.listSource is IList)
            {
                // Field names come from the first item, and only when that item is a JsonRecord.
                IList list = (IList)this.listSource;
                rowCount = list.Count;
                object first = null;
                if (rowCount > 0)
                {
                    first = list[0];
                }
                string[] names = null;
                JsonRecord record = first as JsonRecord;
                if (record != null)
                {
                    names = new string[record.GetNames().Count];
                    int index = -1;
                    foreach (string name in record.GetNames())
                    {
                        index++;
                        names[index] = name;
                    }
                }
                // Without a first record there are no names, and the method returns before
                // touching headers or cells.
                if (names == null)
                {
                    return;
                }
                // With AutoGenerateColumns and rows present, captions are replaced by the first
                // record's field names and the data is written from cell (0, 0) as a list.Count by
                // names.Length block.
                if (AutoGenerateColumns && rowCount > 0)
                {
                    this.HeaderCells.CellValues.Columns.Clear();
                    bool sparse;
                    object[,] values;
                    for (int i = 0; i < names.Length; i++)
                    {
                        this.SetColumnHeader(names[i], i);
                    }
                    values = this.GetTableValues(list, names, out sparse);
                    // When some fields are missing, cells are written singly and MissingValue
                    // cells are skipped.
                    if (sparse)
                    {
                        for (int column = 0; column < values.GetLength(1); column++)
                        {
                            for (int row = 0; row < values.GetLength(0); row++)
                            {
                                if (!(values[row, column] is JsonSource.MissingValue))
                                {
                                    this.SetCellValue(row, column, values[row, column], changes);
                                }
                            }
                        }
                        return;
                    }
                    this.SetRangeValue(new CellRange(0, 0, list.Count, names.Length), values, changes);
                    return;
                }
            }
            // Generic path. Each caption run in row 0 of HeaderCells names a field, and each
            // source row fills that run's width in the same sheet row index.
            columns = this.HeaderCells.CellValues.Columns;
            for (int row = 0; row < rowCount; row++)
            {
                foreach (ValuedRange<int> column in columns)
                {
                    ReferenceEntry header = this.HeaderCells.CellValues.GetValue(0, column.Start);
                    if (header != null)
                    {
                        string name = header.Caption;
                        object value;
                        // DataTable looks up the column index by caption, JSON reads the caption
                        // directly, and Variable prefixes it with "ds.". Null results are skipped.
                        if (dataSource.Kind == DataSourceKind.DataTable)
                        {
                            ITableDataSource table = (ITableDataSource)dataSource;
                            int columnIndex = table.GetColumnIndex(name);
                            value = table.GetValue(row, columnIndex);
                        }
                        else if (dataSource.Kind == DataSourceKind.Json)
                        {
                            value = dataSource.GetValue(name, row);
                        }
                        else
                        {
                            value = dataSource.GetValue("ds." + name, row);
                        }
                        if (value != null)
                        {
                            CellRange target = new CellRange(row, column.Start, 1, column.Length);
                            this.SetRangeValue(target, value, changes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike BindRowsFromList, every name is used as one literal segment and never split on
        /// dots. Grid columns follow the order of names.
        /// </summary>
        private object[,] GetTableValues(IList items, string[] names, out bool sparse)
        {
            string[][] paths = new string[names.Length][];
            for (int i = 0; i < names.Length; i++)
            {
                paths[i] = new string[] { names[i] };
            }
            return ((JsonSource)dataSource).GetValues(items, paths, out sparse);
        }

        /// <summary>
        /// An existing entry at (0, column) is reused, so only its Caption changes. A new entry is
        /// created when none exists.
        /// </summary>
        private void SetColumnHeader(string name, int column)
        {
            ReferenceEntry header = this.HeaderCells.CellValues.GetValue(0, column);
            if (header == null)
            {
                header = new ReferenceEntry();
            }
            header.Caption = name;
            this.HeaderCells.CellValues.Add(0, column, header);
        }

        /// <summary>
        /// Fills one sheet column from row 0 down, one value per source row, using path. Nothing
        /// happens when no source is bound or path is empty. Only DataTable, Variable and Json
        /// sources give a row count; other kinds write nothing.
        /// </summary>
        public void SetColumnValues(int column, string path)
        {
            if (dataSource == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            int rowCount = 0;
            if (dataSource.Kind == DataSourceKind.DataTable)
            {
                rowCount = ((ITableDataSource)dataSource).GetRowCount();
            }
            else if (dataSource.Kind == DataSourceKind.Variable || dataSource.Kind == DataSourceKind.Json)
            {
                if (this.listSource is IList)
                {
                    rowCount = ((IList)this.listSource).Count;
                }
            }
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            for (int row = 0; row < rowCount; row++)
            {
                object value = null;
                if (dataSource.Kind == DataSourceKind.Json)
                {
                    // For JSON, jsonSource must be an IList at least as long as listSource,
                    // because it is indexed by the row count taken from listSource.
                    value = ((JsonSource)dataSource).GetPathValue(((IList)this.jsonSource)[row], new string[] { path });
                }
                if (value == null || IsEmptyMarker(value))
                {
                    // The path is passed as given, with no "ds." prefix for Variable sources,
                    // unlike FillCell.
                    value = dataSource.GetValue(path, row);
                }
                if (dataSource.Kind == DataSourceKind.Json)
                {
                    if (value is IList)
                    {
                        value = ((JsonSource)dataSource).Unwrap(value);
                    }
                    if (value is JsonRecord)
                    {
                        value = null;
                    }
                }
                if (value != null && !IsEmptyMarker(value))
                {
                    // Arrays go through SetCellValueBatched starting at this cell. Other values
                    // are written to the single cell.
                    if (value.GetType().IsArray)
                    {
                        this.SetCellValueBatched(row, column, value, changes);
                    }
                    else
                    {
                        this.SetCellValue(row, column, value, changes);
                    }
                }
            }
        }

        /// <summary>
        /// Single-cell form of the bound-cell lookup in RefreshBindings: the same "ds." prefix,
        /// JSON root lookup, fallback row arguments and record dropping. The change set is taken
        /// only when a value will be written.
        /// </summary>
        public void FillCell(int row, int column, string path)
        {
            if (dataSource == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            if (dataSource.Kind == DataSourceKind.Variable)
            {
                path = "ds." + path;
            }
            object value = null;
            if (dataSource.Kind == DataSourceKind.Json)
            {
                value = ((JsonSource)dataSource).GetPathValue(this.jsonSource, new string[] { path });
            }
            if (value == null || IsEmptyMarker(value))
            {
                if (dataSource.Kind == DataSourceKind.Json)
                {
                    value = dataSource.GetValue(path, -1);
                }
                else
                {
                    value = dataSource.GetValue(path, 0);
                }
            }
            if (dataSource.Kind == DataSourceKind.Json)
            {
                if (value is IList)
                {
                    value = ((JsonSource)dataSource).Unwrap(value);
                }
                if (value is JsonRecord)
                {
                    value = null;
                }
            }
            if (value != null && !IsEmptyMarker(value))
            {
                CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
                if (value.GetType().IsArray)
                {
                    this.SetCellValueBatched(row, column, value, changes);
                    return;
                }
                this.SetCellValue(row, column, value, changes);
            }
        }

        /// <summary>
        /// Fills only the table column at columnOffset with field values for every source row,
        /// after resizing the table to the source. Nothing happens when the table has no
        /// DataSourceName, field is empty or no source is bound. Unlike AddHyperlinkTo, column
        /// headers are never regenerated here.
        /// </summary>
        public void AddHyperlink(string tableName, int columnOffset, string field)
        {
            TableItem table = this.Drawings.Tables[tableName];
            if (string.IsNullOrEmpty(table.DataSourceName) || string.IsNullOrEmpty(field) || dataSource == null)
            {
                return;
            }
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            if (dataSource.Kind == DataSourceKind.DataSet)
            {
                ITableDataSource source = ((DataSetSource)dataSource).GetTable(table.DataSourceName);
                if (source == null)
                {
                    return;
                }
                this.ResizeTable(table, source.GetRowCount(), source.GetColumnCount());
                changes = this.Layout.GetTracker(true).CreateRangeSet();
                for (int row = 0; row < source.GetRowCount(); row++)
                {
                    int columnIndex = source.GetColumnIndex(field);
                    object cellValue = source.GetValue(row, columnIndex);
                    if (cellValue != null)
                    {
                        // In the DataSet branch the column is Range.Column + columnOffset. The
                        // Variable and JSON branches add the offset to DataRange.Column and
                        // DataRange.Left.
                        this.SetCellValue(row + table.DataRange.Top, table.Range.Column + columnOffset, cellValue, changes);
                    }
                }
                return;
            }
            if (dataSource.Kind == DataSourceKind.Variable)
            {
                object items = dataSource.GetValue("ds." + table.DataSourceName, 0);
                if (items is IList && ((IList)items).Count > 0)
                {
                    object first = ((items as IList)[0] as VariableItem).Value;
                    IReadOnlyCollection<string> names = null;
                    if (first is INameLookup)
                    {
                        names = (first as INameLookup).GetNames();
                    }
                    else
                    {
                        names = TypeMembers.GetPropertyNames(first.GetType());
                    }
                    this.ResizeTable(table, ((IList)items).Count, names.Count);
                    changes = this.Layout.GetTracker(true).CreateRangeSet();
                    for (int row = 0; row < ((IList)items).Count; row++)
                    {
                        List<VariableScope> scope = new List<VariableScope>();
                        scope.Add(new VariableScope("ds." + table.DataSourceName, row));
                        List<List<VariableScope>> scopes = new List<List<VariableScope>>() { scope };
                        // For example, field "Price" on source "items" evaluates "ds.items.Price"
                        // with the row bound in scope.
                        object cellValue = ((VariableSource)dataSource).Evaluate("ds." + table.DataSourceName + "." + field, scopes);
                        if (cellValue != null)
                        {
                            cellValue = ((VariableItem)cellValue).Value;
                            if (cellValue != null)
                            {
                                this.SetCellValue(row + table.DataRange.Top, table.DataRange.Column + columnOffset, cellValue, changes);
                            }
                        }
                    }
                    return;
                }
            }
            else if (dataSource.Kind == DataSourceKind.Json)
            {
                object items = dataSource.GetValue(table.DataSourceName, 0);
                if (items == null)
                {
                    return;
                }
                IList records = items as IList;
                if (records != null)
                {
                    if (records.Count == 0)
                    {
                        return;
                    }
                    JsonRecord first = (JsonRecord)records[0];
                    this.ResizeTable(table, records.Count, first.GetNames().Count);
                    changes = this.Layout.GetTracker(true).CreateRangeSet();
                    string[][] paths = new string[1][];
                    // A dotted field is always split into nested steps here, with no literal-key
                    // check. For example, "a.b" reads field b inside a.
                    paths[0] = field.Split('.', StringSplitOptions.None);
                    bool sparse;
                    object[,] values = ((JsonSource)dataSource).GetValues(records, paths, out sparse);
                    if (values == null)
                    {
                        return;
                    }
                    if (sparse)
                    {
                        for (int row = 0; row < records.Count; row++)
                        {
                            if (!(values[row, 0] is JsonSource.MissingValue))
                            {
                                this.SetCellValue(table.DataRange.Top + row, table.DataRange.Left + columnOffset, values[row, 0], changes);
                            }
                        }
                        return;
                    }
                    // Without gaps, the records.Count by 1 grid is written as one strip.
                    this.SetRangeValue(new CellRange(table.DataRange.Top, table.DataRange.Left + columnOffset, records.Count, 1), values, changes);
                }
            }
        }

        /// <summary>
        /// Rebinds the named table to sourceName, resizing it and, when AutoGenerateColumns is set,
        /// renaming its columns, then filling every column that has a ColumnFormula. It follows the
        /// same three branches as the table pass of RefreshBindings but with an explicit source
        /// name. In the DataSet branch headers are renamed without the row-count check that
        /// RefreshBindings applies.
        /// </summary>
        public void AddHyperlinkTo(string tableName, string sourceName)
        {
            TableItem table = this.Drawings.Tables[tableName];
            if (string.IsNullOrEmpty(sourceName) || dataSource == null)
            {
                return;
            }
            CellRange3 changes = this.Layout.GetTracker(true).CreateRangeSet();
            if (dataSource.Kind == DataSourceKind.DataSet)
            {
                ITableDataSource source = ((DataSetSource)dataSource).GetTable(sourceName);
                if (source == null)
                {
                    return;
                }
                this.ResizeTable(table, source.GetRowCount(), source.GetColumnCount());
                changes = this.Layout.GetTracker(true).CreateRangeSet();
                // Headers are renamed whenever AutoGenerateColumns is set. ResizeTable makes no
                // change for an empty source.
                if (table.AutoGenerateColumns)
                {
                    for (int i = 0; i < source.GetColumnCount(); i++)
                    {
                        string name = source.GetColumnName(i);
                        table.Columns[i].FormulaText = name;
                        table.Columns[i].SetName(name, false, false);
                    }
                }
                for (int row = 0; row < source.GetRowCount(); row++)
                {
                    foreach (TableColumn tableColumn in table.Columns)
                    {
                        if (!string.IsNullOrEmpty(tableColumn.ColumnFormula))
                        {
                            int columnIndex = source.GetColumnIndex(tableColumn.ColumnFormula);
                            object cellValue = source.GetValue(row, columnIndex);
                            if (cellValue != null)
                            {
                                this.SetCellValue(row + table.DataRange.Top, tableColumn.Index + table.DataRange.Column, cellValue, changes);
                            }
                        }
                    }
                }
                return;
            }
            if (dataSource.Kind == DataSourceKind.Variable)
            {
                object items = dataSource.GetValue("ds." + sourceName, 0);
                if (items is IList && ((IList)items).Count > 0)
                {
                    object first = ((items as IList)[0] as VariableItem).Value;
                    IReadOnlyCollection<string> names = null;
                    if (first is INameLookup)
                    {
                        names = (first as INameLookup).GetNames();
                    }
                    else
                    {
                        names = TypeMembers.GetPropertyNames(first.GetType());
                    }
                    this.ResizeTable(table, ((IList)items).Count, names.Count);
                    changes = this.Layout.GetTracker(true).CreateRangeSet();
                    if (table.AutoGenerateColumns)
                    {
                        int index = -1;
                        foreach (string name in names)
                        {
                            index++;
                            table.Columns[index].FormulaText = name;
                            table.Columns[index].SetName(name, false, false);
                        }
                    }
                    for (int row = 0; row < ((IList)items).Count; row++)
                    {
                        foreach (TableColumn tableColumn in table.Columns)
                        {
                            if (!string.IsNullOrEmpty(tableColumn.ColumnFormula))
                            {
                                List<VariableScope> scope = new List<VariableScope>();
                                scope.Add(new VariableScope("ds." + sourceName, row));
                                List<List<VariableScope>> scopes = new List<List<VariableScope>>() { scope };
                                object cellValue = ((VariableSource)dataSource).Evaluate("ds." + sourceName + "." + tableColumn.ColumnFormula, scopes);
                                if (cellValue != null)
                                {
                                    cellValue = ((VariableItem)cellValue).Value;
                                    if (cellValue != null)
                                    {
                                        this.SetCellValue(row + table.DataRange.Top, table.DataRange.Column + tableColumn.Index, cellValue, changes);
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
            }
            else if (dataSource.Kind == DataSourceKind.Json)
            {
                // A null JSON result, a non-list result or an empty list all return without
                // changing the table.
                object items = dataSource.GetValue(sourceName, 0);
                if (items == null)
                {
                    return;
                }
                IList records = items as IList;
                if (records != null)
                {
                    if (records.Count == 0)
                    {
                        return;
                    }
                    JsonRecord first = (JsonRecord)records[0];
                    this.ResizeTable(table, records.Count, first.GetNames().Count);
                    if (table.AutoGenerateColumns)
                    {
                        int index = 0;
                        foreach (string name in first.GetNames())
                        {
                            table.Columns[index].FormulaText = name;
                            table.Columns[index].SetName(name, true, true);
                            index++;
                        }
                    }
                    this.BindRowsFromList(table, records);
                }
            }
        }

        /// <summary>
        /// The formula engine is created once on first use, owned by this worksheet, and reused by
        /// later calls.
        /// </summary>
        public List<CellResult> GetDataSourceItems(string text)
        {
            if (formatWriter == null)
            {
                formatWriter = this.Book.Engines.Create(this.Host);
                formatWriter.Owner = this;
            }
            return formatWriter.Formulas.GetItems(text);
        }

        /// <summary>
        /// Each call returns a new ValueResolver over Tables.Cells.
        /// </summary>
        public CellResolver CreateCellIterator()
        {
            return new ValueResolver(this.Tables.Cells);
        }

        /// <summary>
        /// The stored value is cast directly. A stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        public CellReference GetCellAt(int row, int column)
        {
            return (CellReference)this.Tables.Cells.GetValue(row, column);
        }

        /// <summary>
        /// A negative index is ignored. Otherwise the workbook style at that index is assigned to
        /// every cell in range within CellFormats.
        /// </summary>
        public void SetCellIndent(CellRange3 range, int index)
        {
            if (index >= 0)
            {
                this.CellFormats.RangeValues.Add(range, this.Book.CellStyles.GetAt(index));
            }
        }

        /// <summary>
        /// Same pattern as SetCellIndent: a negative index is ignored, otherwise the workbook's
        /// CellComments entry at that index is stored for range in Charts2.
        /// </summary>
        public void SetCellPadding(CellRange3 range, int index)
        {
            if (index >= 0)
            {
                this.Charts2.RangeValues.Add(range, this.Book.CellComments.GetAt(index));
            }
        }

        /// <summary>
        /// Without calcInfo, error is set to CalcError.Ref and null is returned. Otherwise calcInfo
        /// evaluates the formula and may set error itself.
        /// </summary>
        public List<CellRange> Evaluate2(string formula, CellResult cell, Dictionary<string, string> names, ref CalcError error)
        {
            if (this.calcInfo == null)
            {
                error = CalcError.Ref;
                return null;
            }
            return this.calcInfo.Evaluate(formula, cell, names, ref error);
        }

        /// <summary>
        /// Requires Tag3 to implement IImageExporter. Both overloads pass their argument straight
        /// to it.
        /// </summary>
        public Tuple<double, double> LoadImageSize(string path)
        {
            return (this.Tag3 as IImageExporter).GetImageSize(path);
        }

        public Tuple<double, double> LoadImageSize(Stream stream)
        {
            return (this.Tag3 as IImageExporter).GetImageSizeFromStream(stream);
        }

        /// <summary>
        /// Invalidates the pivot data with every change flag set.
        /// </summary>
        public void RefreshLayout()
        {
            this.Pivots.Invalidate(WorkbookChangeFlags.All);
        }

        /// <summary>
        /// These members and the ones that follow forward their arguments unchanged to
        /// Pivots.Formulas and return its result.
        /// </summary>
        public List<string> GetNames(string fomula)
        {
            return this.Pivots.Formulas.GetListElements(fomula);
        }

        public List<KeyValuePair<string, string>> GetNameValuePairs(string callExpression)
        {
            return this.Pivots.Formulas.GetCustomFunctionArgumentNames(callExpression);
        }

        public object Substitute(object context, Dictionary<string, object> namedArgsValues)
        {
            return this.Pivots.Formulas.CallCustomHandler(context, namedArgsValues);
        }

        public void SetList(string customFnName, List<string> argNames)
        {
            this.Pivots.Formulas.DeclareCustomHandler(customFnName, argNames);
        }

        /// <summary>
        /// Scenarios with no changing cells are collected first and deleted in a second loop, so
        /// the Scenarios collection is not changed while it is being enumerated. Each deletion logs
        /// one warning.
        /// </summary>
        public void RemoveEmptyScenarios()
        {
            var invalid = new List<ScenarioData>();
            foreach (var senario in this.MergedRanges.Scenarios)
            {
                if (senario.ChangingCells.Count == 0)
                {
                    invalid.Add(senario);
                }
            }

            foreach (var senario in invalid)
            {
                logger.LogWarning($"The scenario \"{senario.Name}\" has no changing cells, so it is deleted.");
                senario.Delete();
            }
        }

        public void SetGroupedList(string refinfo, string asexpression, Dictionary<string, List<string>> arglistvalues)
        {
            this.Pivots.Formulas.DefineName(refinfo, asexpression, arglistvalues);
        }

        public string Prefix(string asexpression, string langCulture)
        {
            return this.Pivots.Formulas.NormalizeExpression(asexpression, langCulture);
        }

        public string Suffix(string asexpression, string langCulture)
        {
            return this.Pivots.Formulas.GetDisplayExpression(asexpression, langCulture);
        }

        public object GetValue(string asexpression)
        {
            return this.Pivots.Formulas.CalculateExpression(asexpression);
        }

        /// <summary>
        /// Returns the Locked protection flag of the cell's style.
        /// </summary>
        public bool IsRowInView(int row, int col)
        {
            return this.Tables.GetCellStyle(row, col).Protection.Locked;
        }

        /// <summary>
        /// This method and the next two parse the string that GetDisplayString returns for the cell
        /// as a FormatSection under the workbook culture. Each returns one part: QuotePrefix here,
        /// then Hidden, then Text.
        /// </summary>
        public bool IsColumnInView(int row, int col)
        {
            var fmt = new FormatSection(GetDisplayString(this.Tables, row, col), this.Book.Culture);
            return fmt.QuotePrefix;
        }

        public bool IsCellInView(int row, int col)
        {
            var fmt = new FormatSection(GetDisplayString(this.Tables, row, col), this.Book.Culture);
            return fmt.Hidden;
        }

        public string GetDisplayText(int row, int col)
        {
            var fmt = new FormatSection(GetDisplayString(this.Tables, row, col), this.Book.Culture);
            return fmt.Text;
        }

        /// <summary>
        /// Returns only a one-character alignment prefix, never the cell text, and only for string
        /// values. Any other value gives an empty string. For example, right-aligned text gives a
        /// double quote, centred text gives a caret, and left-aligned or General text gives an
        /// apostrophe.
        /// </summary>
        public string GetEditText(int row, int col)
        {
            var v_obj = this.GetCellValue(row, col, false, true);
            if (v_obj is string)
            {
                var sty = this.Tables.GetCellStyle(row, col).Alignment;
                switch (sty.Horizontal)
                {
                    case HorizontalAlignment.General:
                    case HorizontalAlignment.Left:
                    case HorizontalAlignment.Justify:
                    case HorizontalAlignment.Distributed:
                        return "'";

                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.CenterContinuous:
                        return "^";

                    case HorizontalAlignment.Right:
                        return "\"";

                    case HorizontalAlignment.Fill:
                        return "\\";
                    default:
                        return "";
                }

            }
            return string.Empty;
        }

        public Tuple<double, bool> GetCellSize(int r, int c)
        {
            double w = this.GetRowPixelHeight(c, true);
            var list = new List<CellRange>();
            list.Add(new CellRange(r, c, 1, 1));
            bool noWrap = this.AreAllFlagged(list, false);
            // Math.Round rounds half to even by default, so 20.5 becomes 20 and 21.5 becomes 22.
            return new Tuple<double, bool>((Math.Round(w)), noWrap);
        }

        /// <summary>
        /// Passes the per-row style indexes as sqlcalc with useCalcValue false, so they set each
        /// region's StyleIndex while GetUsedRowIndexes receives null.
        /// </summary>
        public List<RowRegion> GetRegions(CellRange rect, bool OnlyInRect)
        {
            AnchorCollection<int> sqlcalc = this.Tables.GetStyleIndexes();
            return GetUsedRegions(rect, OnlyInRect, sqlcalc, false);
        }

        /// <summary>
        /// Treats the used row indexes as boundaries. Each pair of neighbours forms one candidate
        /// region, so n boundaries give at most n - 1 regions. A region is returned only when it
        /// differs from a default row in style, height, visibility, level, collapsed state or flag.
        /// With OnlyInRect the scan stops at rect.Bottom.
        /// </summary>
        public List<RowRegion> GetUsedRegions(CellRange rect, bool OnlyInRect, AnchorCollection<int> sqlcalc, bool useCalcValue = false)
        {
            var retList = new List<RowRegion>();
            var usedRows = this.GetUsedRowIndexes(UsedRangeType.All, useCalcValue ? sqlcalc : null);
            for (int i = 0; i < usedRows.Count - 1; i++)
            {
                int rstart = usedRows[i];
                if (OnlyInRect && rstart >= rect.Bottom)
                {
                    break;
                }

                // The baseline style is 0, or -1 when useCalcValue is set. Without sqlcalc the row
                // style equals the baseline and never counts as a difference.
                int iStyle = useCalcValue ? -1 : 0;
                int tt = iStyle;
                if (sqlcalc != null)
                {
                    tt = sqlcalc.Get(rstart);
                }
                bool hasHeight;
                double h = this.RowSpans.GetSize(rstart, out hasHeight, true);
                bool isHidden = this.RowSpans.Hidden.Get(rstart);
                // A zero height counts as hidden even when the Hidden flag is not set.
                if (!isHidden && h == 0)
                {
                    isHidden = true;
                }
                bool ax = this.RowSpans.Flags.Get(rstart);
                int ay = this.RowSpans.Levels.Get(rstart);
                bool aw = this.RowSpans.Collapsed.Contains(rstart);
                // A hidden row that has a height reports a height of 0.
                if (hasHeight)
                {
                    if (isHidden)
                    {
                        h = 0;
                    }
                }

                // A region is skipped only when its style is at or below the baseline, hasHeight
                // is true, and it is visible, at level 0, not collapsed and not flagged.
                if (!((tt > iStyle || !hasHeight) || isHidden || ay > 0 || aw || ax))
                {
                    continue;
                }

                var r = new RowRegion();
                // StartRow is one more than the boundary and EndRow is the next boundary. For
                // example, boundaries 3 and 7 give StartRow 4 and EndRow 7.
                r.StartRow = rstart + 1;
                // With OnlyInRect the end is clipped to rect.Bottom. The loop above also stops once
                // a region would start at or beyond that bound.
                if (OnlyInRect)
                {
                    r.EndRow = Math.Min(usedRows[i + 1], rect.Bottom);
                }
                else
                {
                    r.EndRow = usedRows[i + 1];
                }
                r.StyleIndex = tt;
                r.Height = h;
                r.IsHidden = isHidden;
                r.Level = ay;
                r.IsCollapsed = aw;
                // IsCustom is set for hidden regions and for regions whose hasHeight came back
                // false.
                r.IsCustom = isHidden | (!hasHeight);
                r.IsFlagged = ax;
                retList.Add(r);
            }
            return retList;
        }

        public bool IsEmptyAt(int row, int column)
        {
            return this.Tables.IsEmptyAt(row, column);
        }

        /// <summary>
        /// Returns the column-side Levels collection. GetRowPositions returns the row-side one, the
        /// same data GetUsedRegions reads for RowRegion.Level.
        /// </summary>
        public AnchorCollection<int> GetColumnPositions()
        {
            return this.ColumnSpans.Levels;
        }

        public AnchorCollection<int> GetRowPositions()
        {
            return this.RowSpans.Levels;
        }
    }
}
