/*
 * Holds a window of worksheet cell contents for template processing as a list of per-column
 * CellValueStore objects. Slot j stands for sheet column firstColumn + j, and null slots mark
 * columns with no store. LoadFrom fills the list from a Worksheet4's column stores and records the
 * covered rows in ranges. CopyRegion, ClearRegion, ShiftRows, Remap, MergeFrom and ExtractRegion
 * then rework the cells in memory, and SaveTo or FillRegion write them back into a sheet. Every
 * read and write finds its column through GetColumnStore, which grows the list on either side when
 * asked to create. SetText turns formula text into an int that is stored as the cell's style
 * index, and GetDisplayText hands that int back to the target sheet's formula context for text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellGrid
    {
        
/// <summary>
/// LoadFrom builds this from one CellRange5 per run and then passes clip to it. It stays null until
/// LoadFrom finds a column with runs, and ExtractRegion returns null while it is null. Copy carries
/// it over, and ExtractRegion sets it on the grid it builds.
/// </summary>
CalcOperand ranges;
        
/// <summary>
/// Sheet column of columns[0]. A new grid leaves it at 0, so the first GetColumnStore call with
/// create pads the list from column 0. LoadFrom sets it to -1 when the sheet has no runs, and Remap
/// sets it to -1 when no column maps below 16384.
/// </summary>
int firstColumn;
        
/// <summary>
/// Null slots keep the later columns at their positions, so slot j always means column firstColumn
/// + j.
/// </summary>
List<CellValueStore> columns;
        
TemplateRegion document;
        
/// <summary>
/// True only for a null or zero-length list; a list holding nothing but null slots still counts as
/// not empty, and ShiftRows makes it true when it clears the list.
/// </summary>
public bool IsEmpty
        {
            get
            {
                return this.columns == null || this.columns.Count == 0;
            }
        }

        
public TemplateRegion Document
        {
            get
            {
                return this.document;
            }
            private set
            {
                this.document = value;
            }
        }

        
/// <summary>
/// Starts with an empty column list and no ranges. region supplies the target sheet whose formula
/// context EvaluateFormula and GetDisplayText use.
/// </summary>
public CellGrid(TemplateRegion region)
        {
            this.columns = new List<CellValueStore>();
            this.Document = region;
        }

        
/// <summary>
/// First scans every sheet column for the lowest and highest index with at least one run; runs in
/// columns 3 and 7, for example, give firstColumn 3 and five slots. A store is created for every
/// column in that span, including columns 4 to 6 without runs, so slot positions stay aligned. With
/// no runs at all it sets firstColumn to -1 and returns, leaving columns and ranges as they were.
/// </summary>
public void LoadFrom(Worksheet4 sheet, CalcOperand clip)
        {
            this.firstColumn = -1;
            int i = -1;
            for (int j = 0; j < sheet.Columns.Count; j++)
            {
                if (sheet.Columns[j] != null && sheet.Columns[j].RunCount != 0)
                {
                    if (this.firstColumn == -1)
                    {
                        this.firstColumn = j;
                    }
                    i = j;
                }
            }
            if (this.firstColumn == -1)
            {
                return;
            }
            // Replaces any earlier list, so cells set before a second load are dropped.
            this.columns = new List<CellValueStore>();
            for (int k = this.firstColumn; k <= i; k++)
            {
                CellValueStore store = new CellValueStore(this);
                this.columns.Add(store);
                GrapeCity.Documents.Excel.CellValueStore column = sheet.Columns[k];
                if (column != null && column.RunCount != 0)
                {
                    this.LoadColumn(store, column, true, sheet);
                }
            }
            // Each run of each loaded column gives one CellRange5 at its start row and its sheet
            // column, passed to o. clip is handed to v only after all runs are in.
            this.ranges = new CalcOperand();
            for (int j = 0; j < this.columns.Count; j++)
            {
                if (this.columns[j] != null)
                {
                    int columnIndex = this.firstColumn + j;
                    foreach (var run in this.columns[j].Entries)
                    {
                        this.ranges.o(new CellRange5(run.StartIndex, columnIndex, run.Length, 1));
                    }
                }
            }
            this.ranges.v(clip);
        }

        
/// <summary>
/// Hands formula to the WorkbookContext3 behind the target sheet's Formulas, with an IntPoint whose
/// X is the row and Y the column and a one-cell area at that cell. The result's c(row, column)
/// gives the int that SetText stores as the cell's style index. option1 and option2 pass straight
/// through, and option3 counts as true unless it is exactly false, so null behaves like true.
/// </summary>
public int EvaluateFormula(string formula, int row, int column, bool option1, bool option2, bool? option3)
        {
            WorkbookContext3 engine = this.Document.TargetSheet.Formulas as WorkbookContext3;
            CalcOperand area = new CalcOperand();
            area.o(new CellRange5(row, column, 1, 1));
            return engine.az(formula, new IntPoint
            {
                X = row,
                Y = column
            }, area, option1, option2, true, true
            , option3 != false
            , out _, out _).c(row, column);
        }

        
/// <summary>
/// Returns null for a column without a store; otherwise the store's GetValue decides.
/// </summary>
public object GetValue(int row, int column)
        {
            CellValueStore store = this.GetColumnStore(column, false);
            if (store == null)
            {
                return null;
            }
            return store.GetValue(row);
        }

        
/// <summary>
/// Creates the column store, padding the list with null slots, when the column lies outside the
/// loaded span; SetTag and SetFormatId do the same.
/// </summary>
public void SetValue(int row, int column, object value)
        {
            this.GetColumnStore(column, true).SetValue(row, value);
        }

        
/// <summary>
/// Reads the store's raw value, where GetValue goes through the store's GetValue; both give null
/// for a column without a store.
/// </summary>
public object GetTag(int row, int column)
        {
            CellValueStore store = this.GetColumnStore(column, false);
            if (store == null)
            {
                return null;
            }
            return store.GetRawValue(row);
        }

        
public void SetTag(int row, int column, object value)
        {
            this.GetColumnStore(column, true).SetRawValue(row, value);
        }

        
/// <summary>
/// Gives -1 for a column without a store. This is the same index that GetDisplayText reads and
/// SetText writes.
/// </summary>
public int GetFormatId(int row, int column)
        {
            CellValueStore store = this.GetColumnStore(column, false);
            if (store == null)
            {
                return -1;
            }
            return store.GetStyleIndex(row);
        }

        
public void SetFormatId(int row, int column, int formatId)
        {
            this.GetColumnStore(column, true).SetStyleIndex(row, formatId);
        }

        
/// <summary>
/// Passes the cell's stored index and position to the formula context's ToText with
/// OutputFormat.General and option2; option1 is not passed on. Returns null for a column without a
/// store or when the sheet has no formula context.
/// </summary>
public string GetDisplayText(int row, int column, bool option1 = false, bool option2 = false)
        {
            CellValueStore store = this.GetColumnStore(column, false);
            if (store == null)
            {
                return null;
            }
            int formatId = store.GetStyleIndex(row);
            // A negative index means the cell holds no formula, so there is no formula text.
            if (formatId < 0)
            {
                return null;
            }
            IFormulaContext formatter = this.Document.TargetSheet.Formulas;
            
if (formatter == null)
            {
                return null;
            }
            return formatter.ToText(formatId, row, column, false, OutputFormat.General, true, option2);
        }

        
/// <summary>
/// Evaluation runs before the store is looked up, so an evaluation that throws leaves the grid
/// untouched.
/// </summary>
public void SetText(int row, int column, string text, bool option1, bool option2, bool? option3)
        {
            int formatId = this.EvaluateFormula(text, row, column, option1, option2, option3);
            this.GetColumnStore(column, true).SetStyleIndex(row, formatId);
        }

        
/// <summary>
/// Copies each run of a sheet column store into target cell by cell, choosing the source array by
/// the run's ValueFlags. Value k of a run is read at segment.b + k of the matching array and
/// written to row segment.c + k of target.
/// </summary>
void LoadColumn(CellValueStore target, GrapeCity.Documents.Excel.CellValueStore source, bool includeAll, Worksheet4 sheet)
        {
            for (int runIndex = 0; runIndex < source.RunCount; runIndex++)
            {
                SegmentInfo segment = source.Runs[runIndex];
                if (segment.iml == ValueFlags.Number)
                {
                    for (int k = 0; k < segment.d; k++)
                    {
                        double number = source.NumberValues[segment.b + k];
                        target.SetValueDirect(segment.c + k, number);
                    }
                }
                else
                {
                    // Text ids whose string from sheet.Styles.e is null or empty are skipped, so
                    // those rows stay unset in target.
                    if (segment.iml == ValueFlags.Text)
                    {
                        for (int k = 0; k < segment.d; k++)
                        {
                            int textId = source.TextIds[segment.b + k];
                            if (!string.IsNullOrEmpty(sheet.Styles.e(textId)))
                            {
                                target.SetValueDirect(segment.c + k, textId);
                            }
                        }
                        continue;
                    }
                    if (segment.iml == ValueFlags.Logical)
                    {
                        for (int k = 0; k < segment.d; k++)
                        {
                            bool logical = source.LogicalValues[segment.b + k];
                            target.SetValueDirect(segment.c + k, logical);
                        }
                        continue;
                    }
                    if (segment.iml == ValueFlags.Error)
                    {
                        for (int k = 0; k < segment.d; k++)
                        {
                            CalcError error = source.ErrorValues[segment.b + k];
                            target.SetValueDirect(segment.c + k, error);
                        }
                        continue;
                    }
                    // User-defined values are read by row through GetValueObjectCached, not from
                    // an array at segment.b.
                    if (segment.iml == ValueFlags.UserDefined)
                    {
                        for (int k = 0; k < segment.d; k++)
                        {
                            object obj = source.GetValueObjectCached(segment.c + k);
                            target.SetValueDirect(segment.c + k, obj);
                        }
                        continue;
                    }
                    if (segment.iml == ValueFlags.Formula)
                    {
                        for (int k = 0; k < segment.d; k++)
                        {
                            CellValue3 formula = source.FormulaValues[segment.b + k];
                            target.SetValueDirect(segment.c + k, formula);
                        }
                        continue;
                    }
                    
// Runs with any other flag add nothing.
continue;
                }
            }
        }

        
/// <summary>
/// Copies the source area of this grid onto the target area of destination column by column, with
/// column i of source going to target.Column + i. A source column without a store, or with an empty
/// store, clears the matching target rows instead, so old destination cells do not survive. Row
/// handling within a column is left to CopyRange, which gets both row counts.
/// </summary>
public void CopyRegion(CellRange5 source, CellRange5 target, CellGrid destination)
        {
            // Copying within one grid between overlapping, offset areas would overwrite source
            // cells before they are read; moving rows 0 to 4 down by 2, for example, would read
            // rows 2 to 4 after writing them. The source is therefore extracted into a separate
            // grid and the copy restarted from there, and because that grid is not destination the
            // call goes straight to the loop. If extraction yields null, an empty grid stands in,
            // so the target area is only cleared.
            if ((object)this == destination && source.Intersects(target) && (source.Row != target.Row || source.Column != target.Column))
            {
                CalcOperand area = new CalcOperand();
                area.o(source);
                CellGrid extracted = this.ExtractRegion(area);
                (extracted ?? new CellGrid(this.Document)).CopyRegion(source, target, destination);
                return;
            }
            for (int i = 0; i < source.ColumnCount; i++)
            {
                CellValueStore sourceStore = this.GetColumnStore(source.Column + i, false);
                if (sourceStore == null || sourceStore.IsEmpty)
                {
                    CellValueStore existing = destination.GetColumnStore(target.Column + i, false);
                    if (existing != null)
                    {
                        existing.ClearRange(target.Row, target.RowCount);
                    }
                }
                else
                {
                    CellValueStore targetStore = destination.GetColumnStore(target.Column + i, true);
                    sourceStore.CopyRange(source.Row, source.RowCount, targetStore, target.Row, target.RowCount);
                }
            }
        }

        
/// <summary>
/// Columns without a store, or with an empty one, are left alone, and the list never grows here.
/// </summary>
public void ClearRegion(CellRange5 range)
        {
            for (int i = 0; i < range.ColumnCount; i++)
            {
                CellValueStore store = this.GetColumnStore(range.Column + i, false);
                if (store != null)
                {
                    if (!store.IsEmpty)
                    {
                        store.ClearRange(range.Row, range.RowCount);
                    }
                }
            }
        }

        
/// <summary>
/// Writes every run of every non-null slot into sheet column firstColumn + slot, first adding blank
/// sheet column stores until that index exists. Typed runs go in as whole blocks through the
/// matching Set method, while Object runs go in one cell at a time through sheet.dr. Empty runs
/// write nothing and do not raise the row count. After each written run, sheet.RowCount is raised
/// to the run's EndIndex if it is smaller, so a run of 4 values starting at row 8 turns a RowCount
/// of 10 into 12.
/// </summary>
public void SaveTo(Worksheet4 sheet)
        {
            for (int index = 0; index < this.columns.Count; index++)
            {
                if (this.columns[index] != null)
                {
                    int columnIndex = this.firstColumn + index;
                    while (sheet.Columns.Count <= columnIndex)
                    {
                        sheet.Columns.Add(new GrapeCity.Documents.Excel.CellValueStore());
                    }
                    GrapeCity.Documents.Excel.CellValueStore store = sheet.GetColumn(columnIndex, false);
                    foreach (var run in this.columns[index].Entries)
                    {
                        bool flag = false;
                        RunKind kind = run.Kind;
                        switch (kind)
                        {
                        case RunKind.Number:
                            store.SetNumbers(run.StartIndex, run.Length, (run.Data as List<double>).ToArray(), 0);
                            flag = true;
                            break;
                        case RunKind.Object:
                            {
                                List<object> list = run.Data as List<object>;
                                for (int k = 0; k < list.Count; k++)
                                {
                                    sheet.dr(run.StartIndex + k, columnIndex, list[k]);
                                }
                                flag = true;
                                break;
                            }
                        case RunKind.Text:
                            store.SetTextIds(run.StartIndex, run.Length, (run.Data as List<int>).ToArray(), 0);
                            flag = true;
                            break;
                        case RunKind.Boolean:
                            {
                                // The bool list becomes a BitArray with one bit per row, the form
                                // SetLogicalValues takes.
                                BitArray bitArray = new BitArray((run.Data as List<bool>).ToArray());
                                store.SetLogicalValues(run.StartIndex, run.Length, bitArray, 0);
                                flag = true;
                                break;
                            }
                        case RunKind.Error:
                            store.SetErrors(run.StartIndex, run.Length, (run.Data as List<CalcError>).ToArray(), 0);
                            flag = true;
                            break;
                        case RunKind.Formula:
                            store.SetFormulaRange(run.StartIndex, run.Length, (run.Data as List<CellValue3>).ToArray(), 0, true);
                            flag = true;
                            break;
                        }
                        if (flag && sheet.RowCount < run.EndIndex)
                        {
                            sheet.RowCount = run.EndIndex;
                        }
                    }
                }
            }
            // These two calls come once, after all columns are written, and run even when the grid
            // has no columns.
            sheet.Calculator.jq();
            sheet.SpillStore.a(WorksheetChangeFlags.All);
        }

        
/// <summary>
/// Tiles the grid's contents across target, repeating them every source.RowCount rows and every
/// source.ColumnCount columns, offset by target's position relative to source. The repeat counts
/// use integer division, so a partial tile is dropped: a 2 by 1 source into a 7 by 3 target gives 3
/// row repeats and 3 column repeats. A zero RowCount or ColumnCount in source throws
/// DivideByZeroException.
/// </summary>
public void FillRegion(Worksheet4 sheet, CellRange5 source, CellRange5 target)
        {
            int rowRepeats = target.RowCount / source.RowCount;
            int columnRepeats = target.ColumnCount / source.ColumnCount;
            int rowOffset = target.Row - source.Row;
            int columnOffset = target.Column - source.Column;
            for (int repeat = 0; repeat < columnRepeats; repeat++)
            {
                for (int index = 0; index < this.columns.Count; index++)
                {
                    if (this.columns[index] != null)
                    {
                        // In column repeat c, slot index goes to firstColumn + index +
                        // columnOffset + source.ColumnCount * c, and a run starting at row s lands
                        // at s + rowOffset + source.RowCount * r for each row repeat r.
                        int columnIndex = this.firstColumn + index + columnOffset + source.ColumnCount * repeat;
                        while (sheet.Columns.Count <= columnIndex)
                        {
                            sheet.Columns.Add(new GrapeCity.Documents.Excel.CellValueStore());
                        }

                        GrapeCity.Documents.Excel.CellValueStore store = sheet.GetColumn(columnIndex, false);
                        foreach (var run in this.columns[index].Entries)
                        {
                            bool flag = false;
                            RunKind kind = run.Kind;
                            // Only Number, Text, Boolean, Error and Formula runs are written here;
                            // each array is built once and written once per row repeat.
                            switch (kind)
                            {
                            case RunKind.Number:
                                {
                                    double[] array = (run.Data as List<double>).ToArray<double>();
                                    for (int r = 0; r < rowRepeats; r++)
                                    {
                                        store.SetNumbers(run.StartIndex + rowOffset + source.RowCount * r, run.Length, array, 0);
                                    }
                                    flag = true;
                                    break;
                                }
                            case RunKind.Text:
                                {
                                    int[] array2 = (run.Data as List<int>).ToArray<int>();
                                    for (int r = 0; r < rowRepeats; r++)
                                    {
                                        store.SetTextIds(run.StartIndex + rowOffset + source.RowCount * r, run.Length, array2, 0);
                                    }
                                    flag = true;
                                    break;
                                }
                            case RunKind.Boolean:
                                {
                                    BitArray bitArray = new BitArray((run.Data as List<bool>).ToArray<bool>());
                                    for (int r = 0; r < rowRepeats; r++)
                                    {
                                        store.SetLogicalValues(run.StartIndex + rowOffset + source.RowCount * r, run.Length, bitArray, 0);
                                    }
                                    flag = true;
                                    break;
                                }
                            case RunKind.Error:
                                {
                                    CalcError[] array3 = (run.Data as List<CalcError>).ToArray<CalcError>();
                                    for (int r = 0; r < rowRepeats; r++)
                                    {
                                        store.SetErrors(run.StartIndex + rowOffset + source.RowCount * r, run.Length, array3, 0);
                                    }
                                    flag = true;
                                    break;
                                }
                            case RunKind.Formula:
                                {
                                    CellValue3[] array4 = (run.Data as List<CellValue3>).ToArray<CellValue3>();
                                    for (int r = 0; r < rowRepeats; r++)
                                    {
                                        store.SetFormulaRange(run.StartIndex + rowOffset + source.RowCount * r, run.Length, array4, 0, true);
                                    }
                                    flag = true;
                                    break;
                                }
                            }
                            // RowCount is compared with the e value of the column's last run and
                            // raised to it if smaller, rather than to this run's EndIndex as in
                            // SaveTo.
                            if (flag && store.RunCount > 0)
                            {
                                int lastRow = store.Runs[store.RunCount - 1].e;
                                if (sheet.RowCount < lastRow)
                                {
                                    sheet.RowCount = lastRow;
                                }
                            }
                        }
                    }
                }
            }
        }

        
/// <summary>
/// Builds a grid for region in which each column store comes from Clone. Null slots are kept so
/// columns stay in place, firstColumn is carried over, and ranges is set from ranges.aa() when
/// present.
/// </summary>
public CellGrid Copy(TemplateRegion region)
        {
            CellGrid grid = new CellGrid(region);
            if (this.ranges != null)
            {
                grid.ranges = this.ranges.aa();
            }
            grid.firstColumn = this.firstColumn;
            foreach (var store in this.columns)
            {
                if (store == null)
                {
                    grid.columns.Add(null);
                }
                else
                {
                    grid.columns.Add(store.Clone());
                }
            }
            return grid;
        }

        
/// <summary>
/// Moves the grid by columnOffset columns and then calls TruncateFrom(row) on every store. The grid
/// is held within the 16384 columns of a worksheet. If firstColumn reaches 16384, the list is
/// cleared and firstColumn reset to 0. Otherwise slots past column 16383 are removed, so
/// firstColumn 16380 with 10 slots keeps 4. A null list returns before firstColumn changes.
/// </summary>
public void ShiftRows(int row, int columnOffset)
        {
            if (this.columns == null)
            {
                return;
            }
            this.firstColumn += columnOffset;
            if (this.firstColumn >= 16384)
            {
                this.firstColumn = 0;
                this.columns.Clear();
                return;
            }
            if (this.columns.Count + this.firstColumn > 16384)
            {
                this.columns.RemoveRange(16384 - this.firstColumn, this.columns.Count - (16384 - this.firstColumn));
            }
            foreach (var store in this.columns)
            {
                if (store != null)
                {
                    store.TruncateFrom(row);
                }
            }
        }

        
/// <summary>
/// Copies each non-empty column of other into this grid at the same sheet column through CopyFrom,
/// creating stores and growing the list as needed. Null and empty columns of other leave this
/// grid's columns untouched, and ranges is not changed.
/// </summary>
public void MergeFrom(CellGrid other)
        {
            for (int i = 0; i < other.columns.Count; i++)
            {
                CellValueStore store = other.columns[i];
                if (store != null)
                {
                    if (!store.IsEmpty)
                    {
                        this.GetColumnStore(other.firstColumn + i, true).CopyFrom(store);
                    }
                }
            }
        }

        
public CellGrid ExtractRegion(CalcOperand area)
        {
            // Returns null when there is nothing loaded or the clipped area is empty. Callers such
            // as CopyRegion on an overlap then handle that result.
            if (this.ranges == null || this.ranges.j)
            {
                return null;
            }
            // ranges.aa() and area.aa() are combined through p into clipped, whose bands drive the
            // copy below.
            CalcOperand clipped = this.ranges.aa();
            clipped.p(area.aa());
            if (clipped.j)
            {
                return null;
            }
            // The new grid starts at column 0 and grows as columns are requested. For each band,
            // columns from band.ivk up to but not including band.ivl go through CopyRangesFrom
            // with band.e. Keeping clipped as the new grid's ranges lets it be extracted from
            // again.
            CellGrid grid = new CellGrid(this.Document);
            foreach (var band in clipped)
            {
                for (int i = band.ivk; i < band.ivl; i++)
                {
                    CellValueStore source = this.GetColumnStore(i, false);
                    CellValueStore store = grid.GetColumnStore(i, true);
                    source.CopyRangesFrom(band.e, store);
                }
            }
            grid.ranges = clipped;
            return grid;
        }

        
/// <summary>
/// Rebuilds the column list through the page mapper's column and row maps. Each non-null column
/// moves to mapper.columnMap.MapIndex of its sheet column, and the first one mapping to 16384 or
/// beyond ends the loop, dropping it and every later column. Gaps between mapped columns become
/// null slots counted from the first mapped column, which becomes firstColumn, or -1 if there is
/// none. A column left with no runs gets no slot.
/// </summary>
public void Remap(GrapeCity.Documents.Excel.Template.PageMapper mapper)
        {
            int first = -1;
            List<CellValueStore> list = new List<CellValueStore>();
            for (int i = 0; i < this.columns.Count; i++)
            {
                if (this.columns[i] != null)
                {
                    int mapped = mapper.columnMap.MapIndex(this.firstColumn + i);
                    if (mapped >= 16384)
                    {
                        break;
                    }
                    if (first == -1)
                    {
                        first = mapped;
                    }
                    else
                    {
                        while (list.Count < mapped - first)
                        {
                            list.Add(null);
                        }
                    }
                    CellValueStore store = new CellValueStore(this);
                    // Each run becomes a span carrying its own position j in ivb, so after
                    // rowMap.MapRuns every mapped span can find the run it came from.
                    AnchorCollection<int> spans = (new AnchorCollection<int>(-1, false));
                    for (int j = 0; j < this.columns[i].Entries.Count; j++)
                    {
                        global::CellRun run = this.columns[i].Entries[j];
                        RangeEntry<int> entry = new RangeEntry<int>
                        {
                            iuz = run.StartIndex,
                            iva = run.EndIndex,
                            ivb = j
                        };
                        spans.SetRun(entry, true);
                    }
                    spans = mapper.rowMap.MapRuns<int>(spans);
                    // offset counts how many values of the current run earlier pieces have taken,
                    // and it resets when the pieces switch to another run. A run at rows 10 to 14
                    // split into pieces of 2 and 3, for example, yields Slice(10, 2) and Slice(12,
                    // 3), each then moved to its mapped start row.
                    int lastRun = -1;
                    int offset = 0;
                    for (int k = 0; k < spans.RunCount; k++)
                    {
                        RangeEntry<int> mappedEntry = spans[k];
                        global::CellRun part = this.columns[i].Entries[mappedEntry.ivb];
                        if (mappedEntry.ivb != lastRun)
                        {
                            offset = 0;
                            lastRun = mappedEntry.ivb;
                        }
                        part = part.Slice(part.StartIndex + offset, mappedEntry.d);
                        part.StartIndex = mappedEntry.iuz;
                        store.Entries.Add(part);
                        offset += mappedEntry.d;
                    }
                    if (store.Entries.Count > 0)
                    {
                        list.Add(store);
                    }
                }
            }
            this.firstColumn = first;
            this.columns = list;
        }

        
/// <summary>
/// Turns a sheet column into a slot. Outside the span it returns null unless create is set; with
/// create, null slots are added in front or behind so the column fits. With firstColumn 5 and 3
/// slots, column 2 inserts 3 slots in front and makes firstColumn 2, while column 9 appends 2 slots
/// and lands in slot 4. A null slot gets a new store only with create.
/// </summary>
CellValueStore GetColumnStore(int column, bool create = false)
        {
            if (column < this.firstColumn || column >= this.firstColumn + this.columns.Count)
            {
                if (!create)
                {
                    return null;
                }
                if (column < this.firstColumn)
                {
                    this.columns.InsertRange(0, Enumerable.Repeat<CellValueStore>(null
                    , this.firstColumn - column));
                    this.firstColumn = column;
                }
                else if (column >= this.firstColumn + this.columns.Count)
                {
                    this.columns.InsertRange(this.columns.Count, Enumerable.Repeat<CellValueStore>(null
                    , column - (this.firstColumn + this.columns.Count) + 1));
                }
            }
            column -= this.firstColumn;
            CellValueStore store = this.columns[column];
            if (store == null & create)
            {
                store = new CellValueStore(this);
                this.columns[column] = store;
            }
            return store;
        }
    }
    
/// <summary>
/// One run of consecutive rows of one kind, with one value per row from StartIndex. EndIndex is
/// exclusive: StartIndex 10 with 3 items covers rows 10 to 12, EndIndex is 13, and GetValueAt(12)
/// reads items[2]. Values come in as object and are cast to T, so a value of another type throws
/// InvalidCastException.
/// </summary>
internal class ValueRun<T> : global::CellRun
    {
        
public List<T> items = new List<T>();
        
RunKind kind;
        
int startIndex;
        
public RunKind Kind
        {
            get
            {
                return ((this.kind));
            }
            set
            {
                this.kind = value;
            }
        }

        
public int StartIndex
        {
            get
            {
                return ((this.startIndex));
            }
            set
            {
                this.startIndex = value;
            }
        }

        
public int Length
        {
            get
            {
                return ((this.items.Count));
            }
        }

        
public int EndIndex
        {
            get
            {
                return this.StartIndex + this.Length;
            }
        }

        
object global::CellRun.Data
        {
            get
            {
                return ((this.items));
            }
        }

        
/// <summary>
/// The clone gets a new item list, so adding or removing on one run leaves the other alone;
/// reference-type items are shared.
/// </summary>
public global::CellRun Clone()
        {
            return new ValueRun<T>
            {
                Kind = this.Kind,
                items = new List<T>(this.items),
                StartIndex = this.StartIndex
            };
        }
        public object GetValueAt(int index)
        {
            return this.items[index - this.StartIndex];
        }
        /// <summary>
        /// Takes up to count values from row start, with the end clamped to the run: StartIndex 10
        /// with 5 items and Slice(12, 10) gives rows 12 to 14. The run itself is unchanged.
        /// </summary>
        public global::CellRun Slice(int start, int count)
        {
            int end = System.Math.Min(start - this.StartIndex + count, this.items.Count);
            return new ValueRun<T>
            {
                Kind = this.Kind,
                items = this.items.GetRange(start - this.StartIndex, end - (start - this.StartIndex)),
                StartIndex = start
            };
        }

        
/// <summary>
/// Cuts the run at row index: this run keeps the rows before it, and the returned run holds the
/// rest. StartIndex 10 with 5 items split at 13 leaves rows 10 to 12 here and returns rows 13 and
/// 14.
/// </summary>
public global::CellRun SplitAt(int index)
        {
            ValueRun<T> run = new ValueRun<T>();
            run.Kind = this.Kind;
            run.StartIndex = index;
            int offset = index - this.StartIndex;
            for (int i = offset; i < this.items.Count; i++)
            {
                run.items.Add(this.items[i]);
            }
            this.items.RemoveRange(offset, this.items.Count - offset);
            return run;
        }

        
/// <summary>
/// Joins other onto the end only when it is a non-empty ValueRun of the same T and Kind that starts
/// exactly at EndIndex; otherwise nothing changes and the result is false.
/// </summary>
public bool TryAppend(global::CellRun other)
        {
            ValueRun<T> run = other as ValueRun<T>;
            if (run == null || run.Length == 0 || run.Kind != this.Kind)
            {
                return false;
            }
            if (this.EndIndex != other.StartIndex)
            {
                return false;
            }
            this.items.AddRange(run.items);
            return true;
        }

        
public void Shift(int offset)
        {
            this.StartIndex += offset;
        }

        
/// <summary>
/// A run of Kind Empty still grows by one default(T) item, keeping Length in step with its rows.
/// </summary>
public void Append(object value)
        {
            if (this.Kind == RunKind.Empty)
            {
                this.items.Add(default(T));
                return;
            }
            this.items.Add((T)value);
        }

        
public void SetValueAt(int index, object value)
        {
            this.items[index - this.StartIndex] = (T)value;
        }
    }
    
/// <summary>
/// A run of blank rows that keeps only a start and a length: Data and GetValueAt give null, and
/// SetValueAt does nothing.
/// </summary>
internal class EmptyRun : global::CellRun
    {
        
int startIndex;
        
int length;
        
public RunKind Kind
        {
            get
            {
                return RunKind.Empty;
            }
        }

        
public object Data
        {
            get
            {
                return null;
            }
        }

        
public int StartIndex
        {
            get
            {
                return ((this.startIndex));
            }
            set
            {
                this.startIndex = value;
            }
        }

        
public int Length
        {
            get
            {
                return ((this.length));
            }
            set
            {
                this.length = value;
            }
        }

        
public int EndIndex
        {
            get
            {
                return this.StartIndex + this.Length;
            }
        }

        
public void Append(object value)
        {
            this.Length++;
        }

        
public global::CellRun Clone()
        {
            return new EmptyRun
            {
                StartIndex = this.StartIndex,
                Length = this.Length
            };
        }
        public object GetValueAt(int index)
        {
            return null;
        }
        /// <summary>
        /// Merges any contiguous run whose Kind is Empty by adding its Length, even when it is not
        /// an EmptyRun.
        /// </summary>
        public bool TryAppend(global::CellRun other)
        {
            if (other.Kind == RunKind.Empty && other.StartIndex == this.EndIndex)
            {
                this.Length += other.Length;
                return true;
            }
            return false;
        }

        
public void Shift(int offset)
        {
            this.StartIndex += offset;
        }

        
public void SetValueAt(int index, object value)
        {
        }

        
/// <summary>
/// Unlike ValueRun.Slice, count is not clamped to this run's length.
/// </summary>
public global::CellRun Slice(int start, int count)
        {
            return new EmptyRun
            {
                StartIndex = start,
                Length = count
            };
        }

        
/// <summary>
/// Rows 4 to 9 (Length 6) split at 7, for example, leave Length 3 here and return rows 7 to 9.
/// </summary>
public global::CellRun SplitAt(int index)
        {
            EmptyRun run = new EmptyRun
            {
                StartIndex = index,
                Length = this.EndIndex - index
            };
            this.Length = index - this.StartIndex;
            return run;
        }
    }
}
