using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell store as the calculation engine sees it (IWorksheet3; the workbook model
    /// WorksheetCore hands its Worksheet4 stores to the engine as IWorksheet3). Cell values, the
    /// formula cells' result slots and the cells a function leaves out are read from the store; what
    /// only the sheet view knows (active cell, protection, a cell's format and lock for CELL(),
    /// names and references resolved on the sheet) is asked of the view the store serves
    /// (Views, the Worksheet2 as IWorksheet4).
    /// </summary>
    internal partial class Worksheet4 : IWorksheet3
    {
        private IFormulaContext calculator;

        /// <summary>The workbook's calculation engine (the model's Names).</summary>
        public ICalcEngine FormulaEngine
        {
            get { return book.Names; }
        }

        /// <summary>The engine's formula context of this sheet (made by the engine on first use).</summary>
        public IFormulaContext Calculator
        {
            get
            {
                if (calculator == null)
                {
                    calculator = book.Names.GetFormulaContext(this);
                }
                return calculator;
            }
        }

        public IFormulaContext Formulas
        {
            get { return Calculator; }
        }

        /// <summary>The sheet's position in the workbook (the view's; a store without one: its place in the book's list).</summary>
        public int Index
        {
            get { return Views != null ? ((IWorksheet4)Views).Index : book.Worksheets.IndexOf(this); }
        }

        public IntPoint ActiveCell
        {
            get { return Views != null ? ((IWorksheet4)Views).ActiveCell : default(IntPoint); }
        }

        /// <summary>
        /// The engine's handle of a cell: this store, the row, the column and the index of the cell's
        /// slot among its column's formula values (-1 when no formula run holds the row).
        /// </summary>
        public StackPosition GetCell(int row, int column)
        {
            StackPosition position = new StackPosition
            {
                Source = this,
                Line = row,
                Column = column,
                Offset = -1
            };
            CellValueStore store = GetColumn(column, false);
            if (store != null)
            {
                int index = store.FindRunIndex(row);
                if (index >= 0)
                {
                    SegmentInfo run = store.Runs[index];
                    if (row >= run.c && row < run.e && run.iml == ValueFlags.Formula)
                    {
                        position.Offset = row - run.c + run.b;
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// The formula cell of (row, column) through its column's store: recalculated when dirty
        /// (forceRecalc), and, unless allowArray, an array result brought to the cell's own element
        /// (or #SPILL!). An empty formula cell when no stored value holds the cell.
        /// </summary>
        public CellValue3 GetFormulaCell(int row, int column, bool forceRecalc, bool allowArray)
        {
            StackPosition position = GetCell(row, column);
            if (position.Offset < 0)
            {
                return default(CellValue3);
            }
            return columns[column].GetFormulaCell(row, position.Offset, forceRecalc, allowArray);
        }

        /// <summary>The formula cell at a slot of a column (a StackPosition's Column and Offset).</summary>
        public CellValue3 GetStyle(int column, int offset)
        {
            return columns[column].FormulaValues[offset];
        }

        /// <summary>Writes the formula cell at a slot of a column.</summary>
        public void SetStyle(int column, int offset, CellValue3 value)
        {
            columns[column].FormulaValues[offset] = value;
        }

        /// <summary>
        /// Writes an array result into the formula cell at (row, column), slot offset, through the
        /// spill store, which lays the result over the cells it spills into.
        /// </summary>
        public void ApplyStyle(int row, int column, int offset, CellValue3 value, CellGrid3 grid)
        {
            SpillStore.SetCellValue(row, column, offset, value, grid);
        }

        /// <summary>A cell's value as the engine's value (a spilled cell reads the spilled value).</summary>
        public CalcValue GetCellInfo(int row, int column)
        {
            if (SpillStore.IsSpillCell(row, column))
            {
                return SpillStore.GetCell(row, column);
            }
            return CellValueStore.ToCalcValue(GetValue(row, column, false));
        }

        /// <summary>The sheet the reference names (this one when it names none); null for a sheet the book lacks.</summary>
        public IWorksheet3 GetSheetFor(CellReference reference)
        {
            if (string.IsNullOrEmpty(reference.SheetName))
            {
                return this;
            }
            return book.FindSheet2(reference.SheetName, true);
        }

        /// <summary>The rows the view hides (filtered or hidden), which SUBTOTAL and AGGREGATE can leave out.</summary>
        public CellRefSet GetPageSetup()
        {
            return Views != null ? ((IWorksheet4)Views).GetDataArea() : null;
        }

        public bool IsProtected()
        {
            return Views != null && Views.IsProtected;
        }

        /// <summary>CELL("protect"): whether the cell is locked.</summary>
        public bool IsCellHidden(int row, int column)
        {
            return Views != null && Views.IsCellLocked(row, column);
        }

        /// <summary>CELL("color").</summary>
        public bool HasComment(int row, int column)
        {
            return Views != null && Views.HasComment(row, column);
        }

        /// <summary>CELL("parentheses").</summary>
        public bool HasFormula(int row, int column)
        {
            return Views != null && Views.HasFormula(row, column);
        }

        /// <summary>CELL("format").</summary>
        public string GetFormulaText(int row, int column)
        {
            return Views != null ? Views.GetFormulaText(row, column) : string.Empty;
        }

        /// <summary>CELL("prefix"), as the view gives it.</summary>
        public string GetDisplayText(int row, int column)
        {
            return Views != null ? ((IWorksheet4)Views).GetDisplayText(row, column) : string.Empty;
        }

        /// <summary>CELL("width"): the column's width and whether the cell shows.</summary>
        public Tuple<double, bool> GetValueWithStatus(int row, int column)
        {
            return Views != null ? Views.GetRowHeightAndWrap(row, column) : new Tuple<double, bool>(0d, false);
        }

        /// <summary>A value written as text straight away (no number format needed), as the view writes it.</summary>
        public bool TryParseInput(string text, object value, out string result)
        {
            if (Views == null)
            {
                result = null;
                return false;
            }
            return ((IWorksheet4)Views).TryGetCellText(text, value, out result);
        }

        /// <summary>
        /// A text read as a typed value: a number (with the format it was written in, e.g. "12%"
        /// gives 0.12 and "0%") when it reads as one in the book's culture, else the text itself.
        /// </summary>
        public object TryLookupValue(string text, out string format)
        {
            format = null;
            if (string.IsNullOrEmpty(text) || Views == null)
            {
                return text;
            }
            char[] chars = text.ToCharArray();
            double number;
            if (Views.Workbook2.b(chars, 0, chars.Length - 1, out number, out format, book.Styles))
            {
                return number;
            }
            format = null;
            return text;
        }

        /// <summary>
        /// A value as a cell takes it (a scenario's value): a text that reads as a number in the
        /// book's culture becomes the number (<paramref name="isNumericString"/>, with the format
        /// it was written in), an error text (with <paramref name="readErrors"/>) the error, any
        /// other text and any other value stay as they are.
        /// </summary>
        public object dn(object value, bool readErrors, out string format, out bool isNumericString)
        {
            format = null;
            isNumericString = false;
            string text = value as string;
            if (text == null)
            {
                return value;
            }
            CalcError error;
            if (readErrors && ErrorText.b(text, out error))
            {
                return error;
            }
            object typed = TryLookupValue(text, out format);
            isNumericString = typed is double;
            return typed;
        }

        /// <summary>
        /// A stored text as the cell value it stands for: an error text gives the error (its text
        /// in <paramref name="errorCode"/>), a number text (with <paramref name="readNumbers"/>) the
        /// number, any other text itself.
        /// </summary>
        public object dp(string text, bool readNumbers, out string errorCode)
        {
            errorCode = null;
            CalcError error;
            if (text != null && ErrorText.b(text, out error))
            {
                errorCode = text;
                return error;
            }
            if (!readNumbers)
            {
                return text;
            }
            string format;
            return TryLookupValue(text, out format);
        }

        public List<CellRange5> ResolveReferences(string formula, CellReference reference, Dictionary<string, string> names, ref CalcError error)
        {
            if (Views == null)
            {
                error = CalcError.Ref;
                return null;
            }
            return Views.ResolveReferences(formula, reference, names, ref error);
        }

        /// <summary>The cells of the range whose formula calls SUBTOTAL (left out of an outer SUBTOTAL or AGGREGATE).</summary>
        public CalcOperand GetUnionRange(CellRange5 range)
        {
            return FormulaCellsCalling(range, "SUBTOTAL(");
        }

        /// <summary>The cells of the range whose formula calls AGGREGATE (left out of an outer AGGREGATE).</summary>
        public CalcOperand GetIntersectRange(CellRange5 range)
        {
            return FormulaCellsCalling(range, "AGGREGATE(");
        }

        /// <summary>The cells of the range that hold an error value (stored or a formula's result).</summary>
        public CalcOperand GetEntireRange(CellRange5 range)
        {
            CalcOperand result = new CalcOperand();
            foreach (var (store, run, column, row, _) in StoredSlots(range, r => r.iml == ValueFlags.Error || r.iml == ValueFlags.Formula))
            {
                if (run.iml == ValueFlags.Error || store.GetValueObject(row, true) is CalcError)
                {
                    result.o(new CellRange5(row, column, 1, 1));
                }
            }
            return result;
        }

        private CalcOperand FormulaCellsCalling(CellRange5 range, string call)
        {
            CalcOperand result = new CalcOperand();
            foreach (var (store, _, column, row, _) in StoredSlots(range, r => r.iml == ValueFlags.Formula))
            {
                string text = store.GetFormulaText(row);
                if (text != null && text.IndexOf(call, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.o(new CellRange5(row, column, 1, 1));
                }
            }
            return result;
        }

        // ---- formula cells as the file readers hand them (SheetDataReader.2.cs, ExternalLinkHelper.cs) ----

        private readonly Dictionary<int, int> sharedFormulas = new Dictionary<int, int>();

        /// <summary>The workbook's table of cell objects (WorksheetCore.da), where a user-defined cell value's id points.</summary>
        public DynamicTable ag
        {
            get { return book.da; }
        }

        /// <summary>The sheet's formula context under the letter the readers call it by (IWorksheet3.dl).</summary>
        public IFormulaContext dl
        {
            get { return Calculator; }
        }

        /// <summary>
        /// A cell's own formula: the text is registered with the sheet's formula context (r1c1 when
        /// the file wrote it so) and the cell keeps its id and cached result; dirty: no cached result
        /// was read, so the cell is calculated.
        /// </summary>
        public void eo(int row, int column, string formula, double cachedValue, CellValueType2 valueType, bool r1c1, bool a1, bool? dirty)
        {
            int formulaId = Calculator.Compute(formula, new IntPoint(row, column), r1c1, false, a1, false, FormulaKind.General);
            ex(row, column, formulaId, cachedValue, valueType, RowCount, dirty);
        }

        /// <summary>
        /// The formula of a block (an array formula, or a formula the file wrote over a range): its
        /// text registered for the block and anchored on it, the first cell holding its id and result.
        /// </summary>
        public void eq(int row, int column, string formula, CellRange5 range, double cachedValue, CellValueType2 valueType, bool isArray, bool r1c1, bool a1, bool? dirty)
        {
            string written;
            int formulaId = Calculator.Query(formula, range, r1c1, isArray, true, a1, out written);
            ex(row, column, formulaId, cachedValue, valueType, RowCount, dirty);
            if (isArray)
            {
                AddArrayRange(formulaId, range);
            }
        }

        /// <summary>An array formula's block, listed with the sheet's arrays and under its formula id.</summary>
        private void AddArrayRange(int formulaId, CellRange5 range)
        {
            arrayRanges.Add(range);
            List<CellRange5> ranges;
            if (!arrayFormulaRanges.TryGetValue(formulaId, out ranges))
            {
                ranges = new List<CellRange5>();
                arrayFormulaRanges.Add(formulaId, ranges);
            }
            ranges.Add(range);
        }

        /// <summary>
        /// The first cell of a shared formula: the text is registered at this cell and the id kept
        /// under the file's shared index, which the other cells of the formula name (GetSharedFormula).
        /// </summary>
        public void ep(int row, int column, int sharedIndex, double cachedValue, CellValueType2 valueType, string formula, CellRange5 range, bool? dirty, bool r1c1)
        {
            int formulaId = Calculator.Compute(formula, new IntPoint(row, column), r1c1, false, !r1c1, false, FormulaKind.General);
            sharedFormulas[sharedIndex] = formulaId;
            WorkbookContext3 context = Calculator as WorkbookContext3;
            if (context != null)
            {
                // The context answers the other cells of the formula (dl.ke) from its own table.
                context.SetSharedFormula(sharedIndex, formulaId);
            }
            ex(row, column, formulaId, cachedValue, valueType, RowCount, dirty);
        }

        /// <summary>The formula id registered under a shared index of the file (-1 when none is).</summary>
        public int GetSharedFormula(int sharedIndex)
        {
            int formulaId;
            return sharedFormulas.TryGetValue(sharedIndex, out formulaId) ? formulaId : -1;
        }

        // ---- calculation as the workbook model asks it (WorksheetCore's flush and refresh, Worksheet2) ----

        /// <summary>
        /// Calculates the sheet's formula cells not yet calculated (Dirty) through the sheet's
        /// formula context; cells of other sheets are left to their own sheets.
        /// </summary>
        public void CalculateDirty()
        {
            CalcOperand dirty = FindCells(CalcState.Dirty);
            WorkbookContext3 context = Calculator as WorkbookContext3;
            if (context != null && !dirty.IsEmpty)
            {
                context.r(dirty, false, false);
            }
        }

        /// <summary>Every formula cell is to be calculated again: calculated and waiting cells become Dirty.</summary>
        public void ResetCalculation()
        {
            CopyCellFormat(CalcState.Valid, CalcState.Dirty);
            CopyCellFormat(CalcState.Calculating, CalcState.Dirty);
            CopyCellFormat(CalcState.AsyncWait, CalcState.Dirty);
        }

        /// <summary>
        /// The formula cells of the ranges are to be calculated again (Worksheet2.Dirty): the
        /// calculated and waiting ones among them become Dirty.
        /// </summary>
        public void RecalculateRanges(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                ForEachFormulaSlot(range, (store, row, offset) =>
                {
                    CalcState state = store.FormulaValues[offset].State;
                    if (state == CalcState.Valid || state == CalcState.Calculating || state == CalcState.AsyncWait)
                    {
                        store.FormulaValues[offset].State = CalcState.Dirty;
                    }
                });
            }
        }

        /// <summary>Brings the cells' results up to date before the sheet is read (the cells not yet calculated).</summary>
        public void Recalculate()
        {
            CalculateDirty();
        }

        // ---- the rest of IWorksheet3: the store's own parts and what the view answers ----

        /// <summary>The store of a part of the sheet: the cells (this one) or the row or column header area.</summary>
        public IWorksheet3 CreateView(HitTestArea area)
        {
            switch (area)
            {
                case HitTestArea.Cell:
                    return this;
                case HitTestArea.RowHeader:
                    return this.RowHeaderArea;
                case HitTestArea.ColumnHeader:
                    return this.ColumnHeaderArea;
                default:
                    return null;
            }
        }

        /// <summary>Whether the cell is inside a merged area.</summary>
        public bool IsMergedCell(int row, int column)
        {
            return GetRangeNullable(row, column).HasValue;
        }

        /// <summary>The block of the array formula that holds the cell (ANCHORARRAY's question); empty when none does.</summary>
        public CellRange5 GetRangeAt(int row, int column)
        {
            foreach (CellRange5 range in arrayRanges)
            {
                if (range.ContainsCell(column, row))
                {
                    return range;
                }
            }
            return CellRange5.Empty;
        }

        /// <summary>The range the dynamic-array formula at the cell spills into; empty when it spills nothing.</summary>
        public CellRange5 GetCellRange(int row, int column)
        {
            return SpillStore.GetSpillBounds(row, column);
        }

        /// <summary>
        /// Brings the range up to date before its cells are read (the engine asks so before it reads
        /// a range's used area and values): the dirty formula cells in it are calculated. The sheet
        /// model's ClearRange, which empties cells, is another member.
        /// </summary>
        void IWorksheet3.ClearRange(CellRange5 range)
        {
            CalcOperand dirty = FindCells(CalcState.Dirty);
            if (dirty.IsEmpty)
            {
                return;
            }
            dirty.q(range);
            WorkbookContext3 context = Calculator as WorkbookContext3;
            if (context != null && !dirty.IsEmpty)
            {
                context.r(dirty, false, false);
            }
        }

        /// <summary>The merged areas (auto-merge areas too) that reach into the row.</summary>
        public IEnumerable<CellRange5> GetRangesInRow(int row)
        {
            foreach (CellRange5 range in GetMergedRanges(true))
            {
                if (row >= range.Row && row < range.EndRow)
                {
                    yield return range;
                }
            }
        }

        /// <summary>The ranges grown until no merge (with the flag, no auto-merge area either) is cut by them.</summary>
        public CalcOperand ExpandRange(CalcOperand ranges, bool includeAutoMerge)
        {
            CalcOperand result = new CalcOperand();
            foreach (CellRange5 range in ranges.ac())
            {
                result.o(GetRangeRows(range, includeAutoMerge));
            }
            return result;
        }

        /// <summary>The part of the ranges that lies within the cells the store holds.</summary>
        public CalcOperand TrimRange(CalcOperand ranges)
        {
            CalcOperand result = new CalcOperand();
            CellRange5 used = GetUsedRange2(true);
            if (used.IsEmpty)
            {
                return result;
            }
            foreach (CellRange5 range in ranges.ac())
            {
                if (range.Intersects(used))
                {
                    CellRange5 part = range;
                    part.Intersect(used);
                    result.o(part);
                }
            }
            return result;
        }

        /// <summary>The ranges the sheet has chosen for the engine (SelectRange sets them).</summary>
        public CalcOperand Selection
        {
            get { return SelectedRanges; }
            set { SelectedRanges = value; }
        }

        /// <summary>
        /// Chooses the ranges: the view takes them (it marks and registers their formulas and
        /// refreshes the cells); the store keeps them as its selection.
        /// </summary>
        public void SelectRange(CalcOperand ranges)
        {
            SelectedRanges = ranges;
            if (Views != null)
            {
                ((IWorksheet4)Views).SetPageSetup(ranges);
            }
        }

        /// <summary>The text the view gives a cell (a table's text at it).</summary>
        public string GetText(int row, int column)
        {
            return Views != null ? ((IWorksheet4)Views).GetText(row, column) : GetStringValue(row, column);
        }

        /// <summary>The range of a table of the book found by its name (empty when there is none).</summary>
        public CellRange5 GetRangeByName(string name)
        {
            return Views != null ? ((IWorksheet4)Views).GetCellByAddress(name) : CellRange5.Empty;
        }

        /// <summary>Gives a column (by sheet column) of the named table its data formula.</summary>
        public void SetDefinedName(string name, int index, string formula)
        {
            if (Views != null)
            {
                ((IWorksheet4)Views).SetFormula(name, index, formula);
            }
        }

        /// <summary>The ranges of the sheet's tables, as the view lists them.</summary>
        public IList<CellRange5> GetMergedRanges()
        {
            return Views != null ? ((IWorksheet4)Views).GetMergedCells() : new List<CellRange5>();
        }

        /// <summary>The values a range of cells holds, by the view's range names.</summary>
        public RangeMap<string> GetRangeNames(CellRange5 range)
        {
            return Views != null ? ((IWorksheet4)Views).GetRangeNames(range) : new RangeMap<string>();
        }

        /// <summary>The formula id of the formula cell at the position's slot.</summary>
        public int GetCellIndex(StackPosition position)
        {
            return position.Offset < 0 ? -1 : columns[position.Column].FormulaValues[position.Offset].ReferenceId;
        }

        /// <summary>Gives the formula cell at the position's slot a formula id (its result is cleared).</summary>
        public void SetRowHeight(StackPosition position, int formulaId)
        {
            if (position.Offset >= 0)
            {
                columns[position.Column].FormulaValues[position.Offset].ReferenceId = formulaId;
            }
        }

        /// <summary>Gives every formula cell of the ranges a formula id (their results are cleared).</summary>
        public void SetRowHeight(CalcOperand ranges, int formulaId)
        {
            foreach (CellRange5 range in ranges.ac())
            {
                ForEachFormulaSlot(range, (store, row, offset) => store.FormulaValues[offset].ReferenceId = formulaId);
            }
        }

        /// <summary>Sets the calculation state of the formula cell at the position's slot.</summary>
        public void SetCellFormat(StackPosition position, CalcState state)
        {
            if (position.Offset >= 0)
            {
                columns[position.Column].FormulaValues[position.Offset].State = state;
            }
        }

        /// <summary>Writes a number result with its calculation state into the formula cell at the position's slot.</summary>
        public void SetCellFormatWithScale(StackPosition position, CalcState state, double value)
        {
            if (position.Offset >= 0)
            {
                CellValue3 cell = columns[position.Column].FormulaValues[position.Offset];
                cell.SetNumber(value);
                cell.State = state;
                columns[position.Column].FormulaValues[position.Offset] = cell;
            }
        }

        /// <summary>The formula cells in a calculation state (e.g. every Dirty cell).</summary>
        public CalcOperand FindCells(CalcState state)
        {
            CalcOperand result = new CalcOperand();
            ForEachFormulaSlot(CellRange5.MaxRange, (store, row, offset) =>
            {
                if (store.FormulaValues[offset].State == state)
                {
                    result.o(new CellRange5(row, store.StoreIndex, 1, 1));
                }
            });
            return result;
        }

        /// <summary>
        /// The formula ids of the formula cells by cell; with <paramref name="includeUnregistered"/>
        /// cells without an id (0) are listed too, with <paramref name="dirtyOnly"/> only cells
        /// still to be calculated.
        /// </summary>
        public RangeMap<int> FindCells(bool includeUnregistered = true, bool dirtyOnly = false)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            ForEachFormulaSlot(CellRange5.MaxRange, (store, row, offset) =>
            {
                CellValue3 cell = store.FormulaValues[offset];
                if ((includeUnregistered || cell.ReferenceId > 0) && (!dirtyOnly || cell.State == CalcState.Dirty))
                {
                    result.ac(new CellRange5(row, store.StoreIndex, 1, 1), cell.ReferenceId);
                }
            });
            return result;
        }

        /// <summary>Moves every formula cell in one calculation state to another (e.g. Calculating back to Dirty).</summary>
        public void CopyCellFormat(CalcState source, CalcState target)
        {
            ForEachFormulaSlot(CellRange5.MaxRange, (store, row, offset) =>
            {
                if (store.FormulaValues[offset].State == source)
                {
                    store.FormulaValues[offset].State = target;
                }
            });
        }

        /// <summary>The spilled array results as the spill store reports them.</summary>
        public QueryResult GetPrintSettings()
        {
            return SpillStore.GetSpillSnapshot();
        }

        /// <summary>A cell's number (a number or a formula's numeric result); 0 for any other cell.</summary>
        public double GetNumber(int row, int column)
        {
            object value = GetValue(row, column, true);
            return value is double ? (double)value : 0d;
        }

        /// <summary>
        /// A cell's value as the sheet shows it: formatted by the cell's number format (the view's
        /// format code at the cell) in the book's culture; an empty cell gives an empty text.
        /// </summary>
        public string FormatValue(int row, int column, bool option1 = false, bool option2 = false, bool option3 = false)
        {
            object value = GetValue(row, column, true);
            if (value == null)
            {
                return string.Empty;
            }
            if (Views == null)
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            string code = ((IWorksheet4)Views).GetFormula(row, column);
            return Views.Workbook2.aky(string.IsNullOrEmpty(code) ? "General" : code, book.Styles).aki(value);
        }

        /// <summary>
        /// A cell's text: formatted (FormatValue) unless <paramref name="formatted"/> is false, when
        /// the value is written invariantly.
        /// </summary>
        public string GetFormattedText(int row, int column, bool? formatted, bool useCache, bool legacyReader)
        {
            if (formatted == false)
            {
                return GetStringValue(row, column);
            }
            return FormatValue(row, column);
        }

        /// <summary>The spills are worked out again from the formula results.</summary>
        public void Refresh()
        {
            SpillStore.Refresh();
        }

        /// <summary>
        /// Fills the cells of the runs (a column span each, with its row spans) with the value of the
        /// cell at row and column, as a fill of a copied cell over a selection does.
        /// </summary>
        public void SetValues(IList<CellRun> runs, int row, int column)
        {
            object value = GetValue(row, column, false);
            foreach (CellRun run in runs)
            {
                foreach (IndexSpan span in run.e)
                {
                    if (value == null)
                    {
                        ClearRange(span.iux, run.ivk, span.c, run.d);
                    }
                    else
                    {
                        SetValueInRange(span.iux, run.ivk, span.c, run.d, value, false, false);
                    }
                }
            }
            NotifyChanged(WorksheetChangeFlags.ValueChanged);
        }

        /// <summary>
        /// Hides the rows whose flag is set and shows the others (from row 0 on) in the view's hidden
        /// row set, the set GetPageSetup hands SUBTOTAL and AGGREGATE.
        /// </summary>
        public void SetHiddenRows(bool[] hidden)
        {
            CellRefSet rows = GetPageSetup();
            if (rows == null || hidden == null)
            {
                return;
            }
            for (int row = 0; row < hidden.Length; row++)
            {
                rows.Set(row, 1, hidden[row]);
            }
        }

        /// <summary>
        /// Moves the cursor to the next cell of the ranges that holds a value, run by run, row span by
        /// row span, row by row, column by column: LastIndex is the run, ParentIndex its row span,
        /// Position the row, NextIndex the column and Depth the number of cells found so far (a
        /// cursor fresh from ParseState2.Reset starts before the first cell). False when no cell is
        /// left.
        /// </summary>
        public bool TryGetCellValue(CalcOperand ranges, ref ParseState2 state)
        {
            if (ranges == null)
            {
                return false;
            }
            int runIndex = Math.Max(state.LastIndex, 0);
            bool started = state.LastIndex >= 0;
            for (; runIndex < ranges.Count; runIndex++)
            {
                CellRun run = ranges[runIndex];
                int spanIndex = started ? Math.Max(state.ParentIndex, 0) : 0;
                for (; spanIndex < run.e.SpanCount; spanIndex++)
                {
                    IndexSpan span = run.e[spanIndex];
                    int row = started ? Math.Max(state.Position, span.iux) : span.iux;
                    for (; row < span.iuy; row++)
                    {
                        int column = started ? state.NextIndex + 1 : run.ivk;
                        started = false;
                        for (; column < run.ivl; column++)
                        {
                            if (GetValue(row, column, true) != null)
                            {
                                state.LastIndex = runIndex;
                                state.ParentIndex = spanIndex;
                                state.Position = row;
                                state.NextIndex = column;
                                state.Depth++;
                                return true;
                            }
                        }
                    }
                    started = false;
                }
                started = false;
            }
            state.LastIndex = ranges.Count;
            return false;
        }

        // ---- the store under the letters and names the calculation code calls ----

        private readonly List<CellRange5> arrayRanges = new List<CellRange5>();
        private readonly Dictionary<int, List<CellRange5>> arrayFormulaRanges = new Dictionary<int, List<CellRange5>>();

        /// <summary>
        /// The array formula blocks per formula index (eq registers them): the writers ask whether a
        /// cell lies in a block of its formula and whether it is the block's top-left cell; a sort
        /// may not cut a block, and a block's cells are not set one by one.
        /// </summary>
        public IDictionary<int, List<CellRange5>> RangeGroups => arrayFormulaRanges;

        /// <summary>The workbook core the store belongs to.</summary>
        public WorksheetCore ae => book;

        /// <summary>The workbook's calculation engine.</summary>
        public ICalcEngine ah => book.Names;

        /// <summary>Whether count rows can be deleted at row: no array formula block is cut (each lies wholly inside or outside them).</summary>
        public bool IsColumnSpanFree(int row, int count)
        {
            foreach (CellRange5 block in arrayRanges)
            {
                if (CutsBlock(block.Row, block.EndRow, row, count))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether count columns can be deleted at column: no array formula block is cut.</summary>
        public bool IsRowSpanFree(int column, int count)
        {
            foreach (CellRange5 block in arrayRanges)
            {
                if (CutsBlock(block.Column, block.EndColumn, column, count))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether cells can be inserted at the range, shifting the cells beside it right
        /// (shiftRight) or down: every array formula block the shift reaches moves whole.
        /// </summary>
        public bool CanInsertOrDeleteArea(CellRange5 range, bool shiftRight)
        {
            foreach (CellRange5 block in arrayRanges)
            {
                if (!MovesWhole(block, range, shiftRight))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the range's cells can be deleted, pulling the cells beside it left (shiftRight)
        /// or up: a block inside the range goes, a block it cuts stops it, and every other block the
        /// shift reaches moves whole.
        /// </summary>
        public bool CanInsertOrDeleteCells(CellRange5 range, bool shiftRight)
        {
            foreach (CellRange5 block in arrayRanges)
            {
                if (range.ContainsRange(block))
                {
                    continue;
                }
                if (block.Intersects(range) || !MovesWhole(block, range, shiftRight))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether deleting count indexes at index takes part of the span start..end (end past the last) and leaves the rest.</summary>
        private static bool CutsBlock(int start, int end, int index, int count)
        {
            int deleteEnd = index + count;
            bool overlaps = start < deleteEnd && index < end;
            bool inside = start >= index && end <= deleteEnd;
            return overlaps && !inside;
        }

        /// <summary>
        /// Whether a block moves whole when the band of the range shifts (right or down): it lies
        /// outside the band, before the shifted cells, or wholly across the band after its start.
        /// </summary>
        private static bool MovesWhole(CellRange5 block, CellRange5 range, bool shiftRight)
        {
            if (shiftRight)
            {
                if (block.EndRow <= range.Row || block.Row >= range.EndRow || block.EndColumn <= range.Column)
                {
                    return true;
                }
                return block.Row >= range.Row && block.EndRow <= range.EndRow && block.Column >= range.Column;
            }
            if (block.EndColumn <= range.Column || block.Column >= range.EndColumn || block.EndRow <= range.Row)
            {
                return true;
            }
            return block.Column >= range.Column && block.EndColumn <= range.EndColumn && block.Row >= range.Row;
        }

        /// <summary>One cell's value is set (a copied cell's value, a value set from the sheet); spill results are told.</summary>
        public void dr(int row, int column, object value)
        {
            SetValueInRange(row, column, 1, 1, value, false, true);
        }

        /// <summary>The value at a row of the column store at storeIndex (a formula's result array reads its cells so).</summary>
        public object br(int row, int storeIndex)
        {
            return GetValue(row, storeIndex, false);
        }

        /// <summary>The cells that hold a formula (a spill stops at them).</summary>
        public CalcOperand GetFormulaRanges()
        {
            CalcOperand result = new CalcOperand();
            foreach (var (_, _, column, row, _) in StoredSlots(CellRange5.MaxRange, r => r.iml == ValueFlags.Formula))
            {
                result.o(new CellRange5(row, column, 1, 1));
            }
            return result;
        }

        /// <summary>The ranges of the spilled array results that touch one of the ranges.</summary>
        public IEnumerable<CellRange5> GetRangesForSpill(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> result = new List<CellRange5>();
            foreach (CellRange5 spill in GetSpillList())
            {
                foreach (CellRange5 range in ranges)
                {
                    if (spill.Intersects(range))
                    {
                        result.Add(spill);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>The ranges of the array formulas the readers registered (eq); a spill cannot enter them.</summary>
        public IEnumerable<CellRange5> GetSpillList()
        {
            return arrayRanges;
        }

        /// <summary>Makes the column stores of the area the spills may cover, so spilled values have somewhere to go.</summary>
        public void ApplyRangeValues(CalcOperand area)
        {
            if (area == null)
            {
                return;
            }
            foreach (CellRange5 range in area.ToRanges())
            {
                for (int column = range.Column; column < range.EndColumn; column++)
                {
                    GetColumn(column, true);
                }
            }
        }

        /// <summary>
        /// Rewinds the store for the next sheet a reader fills with it: no cells, merges, auto-merge
        /// entries, array formulas or spills are left; the workbook, area and size stay.
        /// </summary>
        public void ResetBeginning()
        {
            columns.Clear();
            mergeView = null;
            arrayRanges.Clear();
            arrayFormulaRanges.Clear();
            sharedFormulas.Clear();
            SpillStore.Invalidate();
        }

        /// <summary>The next visible row (isRow) or column from index on in the sheet view; -1 past the sheet's last one.</summary>
        public int GetIntValue(int index, bool isRow)
        {
            if (Views == null)
            {
                return -1;
            }
            int next = (isRow ? Views.Rows : Views.Columns).GetNextVisibleRow(index);
            return next >= (isRow ? RowCount : 16384) ? -1 : next;
        }

        /// <summary>The previous visible row (isRow) or column from index back in the sheet view; -1 before the first one.</summary>
        public int GetIntValueAlt(int index, bool isRow)
        {
            if (Views == null || index < 0)
            {
                return -1;
            }
            int previous = (isRow ? Views.Rows : Views.Columns).GetPrevVisibleRow(index);
            return previous < 0 ? -1 : previous;
        }

        /// <summary>The workbook's table of cell objects (user-defined values) the store's object ids index.</summary>
        public DynamicTable ObjectTable => book.da;

        /// <summary>The workbook's string table the store's text ids index.</summary>
        public StringTable Strings => book.Calculation;

        /// <summary>
        /// Writes the values of detached column stores (one per column of the target, their rows
        /// from 0) into the target block, count rows of each: numbers, texts (by their ids),
        /// logicals and errors go in by their runs' kinds; the block is cleared first.
        /// </summary>
        public void SetRuns(CellRange5 target, CellValueStore[] stores, int count)
        {
            ClearRange(target.Row, target.Column, count, stores.Length);
            // The cells go in one by one (the sequential writers append and suit only a column read
            // from the top).
            for (int k = 0; k < stores.Length; k++)
            {
                CellValueStore source = stores[k];
                if (source == null)
                {
                    continue;
                }
                int column = target.Column + k;
                for (int i = 0; i < source.RunCount; i++)
                {
                    SegmentInfo run = source.Runs[i];
                    int end = System.Math.Min(run.e, count);
                    for (int r = run.c; r < end; r++)
                    {
                        int slot = run.a(r);
                        int row = target.Row + r;
                        switch (run.iml)
                        {
                            case ValueFlags.Number:
                                SetNumberCell(row, column, source.NumberValues[slot]);
                                break;
                            case ValueFlags.Text:
                                SetEntry(row, column, 1, ValueFlags.Text, source.TextIds[slot]);
                                break;
                            case ValueFlags.Logical:
                                SetBoolCell(row, column, source.LogicalValues[slot]);
                                break;
                            case ValueFlags.Error:
                                SetErrorCell(row, column, source.ErrorValues[slot]);
                                break;
                        }
                    }
                }
            }
            SpillStore.Invalidate();
            NotifyChanged(WorksheetChangeFlags.ValueChanged);
        }

        /// <summary>Whether the row (isRow) or column at index is hidden in the sheet view the store serves.</summary>
        public bool GetBoolValue(int index, bool isRow)
        {
            return Views != null && Views.IsHiddenAt(index, isRow);
        }

        /// <summary>The height of the row (isRow) or the width of the column at index in the sheet view (0 without one).</summary>
        public double GetDoubleValue(int index, bool isRow)
        {
            if (Views == null)
            {
                return 0d;
            }
            return (isRow ? Views.Rows : Views.Columns).GetSize(index);
        }

        /// <summary>The cells that hold something, each run of a column mapped to the kind of what it holds (its ValueFlags).</summary>
        public RangeMap<int> GetIndexMap()
        {
            RangeMap<int> map = new RangeMap<int>(-1, true);
            for (int c = 0; c < columns.Count; c++)
            {
                CellValueStore store = columns[c];
                if (store == null)
                {
                    continue;
                }
                for (int i = 0; i < store.RunCount; i++)
                {
                    SegmentInfo run = store.Runs[i];
                    if (run.e > run.c)
                    {
                        map.ac(new CellRange5(run.c, c, run.e - run.c, 1), (int)run.iml);
                    }
                }
            }
            return map;
        }

        /// <summary>The map of the cells that hold something (GetIndexMap), as the loaders and writers read it.</summary>
        public RangeMap<int> s() => GetIndexMap();

        /// <summary>Calls the action for every stored formula cell of the range: its column store, row and slot.</summary>
        private void ForEachFormulaSlot(CellRange5 range, Action<CellValueStore, int, int> action)
        {
            foreach (var (store, _, _, row, slot) in StoredSlots(range, r => r.iml == ValueFlags.Formula))
            {
                action(store, row, slot);
            }
        }
    }
}
