/*
 * Holds a worksheet's lazily created sub-objects and the thin explicit-interface members that pass
 * calls on to the Rows, Columns, Formulas, ChartObjects and Book members, and adds CSV export and
 * import. Export takes the used data range, reads each row into a reused array, and hands every
 * cell to WriteCsvValue, which formats it and sends it to WriteQuotedText for quoting. Import
 * rents one char buffer and has ParseCsvStream scan it using three instance fields shared with
 * FillReadBuffer and MatchDelimiter: readOffset marks where the current field starts, rowOffset is
 * the scan position and columnOffset is the end of valid data. Each finished field goes to
 * StoreCsvField, which writes it as a formula or passes it to StoreParsedField or
 * StoreCustomParsedField. Because the offsets live on the instance, the buffer helpers must run
 * only from inside ParseCsvStream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Imaging;
using System.Buffers;
namespace GrapeCity.Documents.Excel{
    internal partial class Worksheet2: DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost{
        /// <summary>
        /// Takes the used range of Tables, limited to the given range when one is passed and for
        /// the whole sheet otherwise, and widens the bounds to cover it.
        /// </summary>
        private void ApplyUsedRange(CellBounds bounds, CellRange5? range){
            CellRange5 usedRange=range.HasValue?this.Tables.GetUsedRange(range.Value):this.Tables.UsedRange;
            this.ExpandBounds(usedRange, bounds);
        }
        /// <summary>
        /// An empty range leaves the bounds unchanged. Start values only move down through Math.Min
        /// and end values only move up through Math.Max. For example, bounds with StartRow 5 merged
        /// with a range starting at row 2 end with StartRow 2.
        /// </summary>
        private void ExpandBounds(CellRange5 range, CellBounds bounds){
            if(!range.IsEmpty){
                // A Row of -1 sets the StartColumn slot to at least 1 before the merge, and a
                // Column of -1 does the same to EndColumn.
                if(range.Row==-1){
                    bounds.StartColumn=Math.Max(1, bounds.StartColumn);
                }
                if(range.Column==-1){
                    bounds.EndColumn=Math.Max(1, bounds.EndColumn);
                }
                bounds.StartRow=Math.Min(bounds.StartRow, range.StartRow);
                // The bounds are filled crosswise, as GetUsedRange reads them back: StartColumn
                // holds the greatest end row and EndRow the least start column, so the resulting
                // area only ever grows to cover the range.
                bounds.StartColumn=Math.Max(bounds.StartColumn, range.EndRow);
                bounds.EndRow=Math.Min(bounds.EndRow, range.StartColumn);
                bounds.EndColumn=Math.Max(bounds.EndColumn, range.EndColumn);
            }
        }
        /// <summary>
        /// Created on first read and cached in the filters field, so every later read returns the
        /// same SheetHyperlinks instance.
        /// </summary>
        public IHyperlinks2 Names{
            get{
                if(filters==null){
                    filters=new SheetHyperlinks(this);
                }
                return filters;
            }
        }
        /// <summary>
        /// The CommentSheet is created once and cached in formatting. IDrawingAnchor.pq fills the
        /// same field, so whichever getter runs first creates the one instance both of them share.
        /// </summary>
        public LegacyCommentsSheet CellComments{
            get{
                if(this.formatting==null){
                    this.formatting=new CommentSheet(this);
                }
                return this.formatting;
            }
        }
        /// <summary>
        /// Caches a ThreadedCommentSheet in drawingLayer. CommentsThreaded reads its threads
        /// through this property.
        /// </summary>
        public CommentsSheet Sparklines{
            get{
                if(this.drawingLayer==null){
                    this.drawingLayer=new ThreadedCommentSheet(this);
                }
                return this.drawingLayer;
            }
        }
        /// <summary>
        /// Creates the WorksheetDrawingSheet on first use and keeps it in pictureCache.
        /// </summary>
        public IDrawingSheet Extents{
            get{
                if(this.pictureCache==null){
                    this.pictureCache=new WorksheetDrawingSheet(this);
                }
                return this.pictureCache;
            }
        }
        /// <summary>
        /// Creates the SheetDrawingHolder on first use and keeps it in gridCache.
        /// </summary>
        public IHasDrawingContext Pivots{
            get{
                if(this.gridCache==null){
                    this.gridCache=new SheetDrawingHolder(this);
                }
                return this.gridCache;
            }
        }
        IWorkbookDocument IWorksheet2.Workbook{
            get{
                return this.Book;
            }
        }
        /// <summary>
        /// Built on first use from the workbook's Protection object and this sheet, then cached in
        /// protection. Worksheet3.lc returns this same collection.
        /// </summary>
        public ValidationSet Filters{
            get{
                if(protection == null){
                    protection=new SparklineGroupCollection(this.Book.Protection, this);
                }

                return protection;
            }
        }
        /// <summary>
        /// The getter resolves the stored ThemeColor2 into a concrete color through the workbook
        /// context. It works for theme, indexed and RGB kinds alike.
        /// </summary>
        ColorValue IWorksheet2.TabColor{
            get{
                return this.Book.Events.GetColorValue(this.Protection.Sheet);
            }

            set{
                // When value.fh is set, the stored color is reset to default(ThemeColor2).
                // Otherwise it is stored as an RGB kind holding value.fl, with all components
                // flagged as present.
                if(value.fh){
                    this.Protection.Sheet=default(ThemeColor2);
                    return;
                }

                this.Protection.Sheet.Kind=ColorKind.RGB;
                this.Protection.Sheet.Value=value.fl;
                this.Protection.Sheet.Flags=ColorComponents.All;
            }
        }
        
        /// <summary>
        /// The first read creates the SortState2, points its DocumentBase.e back at this sheet and
        /// caches it. Later reads return that instance.
        /// </summary>
        public SortState2 PrintOptions{
            get{
                if(drawings==null) {
                    SortState2 options=new SortState2();
                    ((DocumentBase)options).e=this;
                    drawings=options;
                }

                return drawings;
            }
        }

        /// <summary>
        /// On the first call the object comes from Book.Protection.c for this sheet's Owner and has
        /// its Views linked back to this sheet. Later calls reuse the cached cellsHost and return
        /// its current Name.
        /// </summary>
        public string GetCodeName(){
            if(cellsHost==null){
                cellsHost=this.Book.Protection.c(this.Owner);
                cellsHost.Views=this;
            }

            return cellsHost.Name;
        }
        IWorkbook2 Worksheet3.Workbook{
            get {
                return this.Book;
            }
        }
        /// <summary>
        /// The explicit Worksheet3 members below return this sheet's existing collections as typed
        /// or object values, without copying or creating anything.
        /// </summary>
        IFormulaService Worksheet3.dl {
            get {
                return this.Formulas;
            }
        }
        object Worksheet3.kw {
            get {
                return this.PivotTables;
            }
        }
        object Worksheet3.ky {
            get {
                return this.Hyperlinks;
            }
        }
        object Worksheet3.kx {
            get {
                return this.DataValidations;
            }
        }
        object Worksheet3.ld {
            get {
                return this.Tables;
            }
        }
        object Worksheet3.kz {
            get {
                return this.Conditions;
            }
        }
        object Worksheet3.lc {
            get {
                return this.Filters;
            }
        }
        object Worksheet3.le {
            get {
                return this.Outlines;
            }
        }
        object Worksheet3.lf {
            get {
                return this.Merges;
            }
        }
        object Worksheet3.lg{
            get {
                return this;
            }
        }
        /// <summary>
        /// Looked up with IndexOf on every read, so the result follows any reordering of
        /// Worksheets2. The cost grows with the number of sheets.
        /// </summary>
        int Worksheet3.Index {
            get {
                return this.Book.Worksheets2.IndexOf(this);
            }
        }
        object Worksheet3.kh {
            get {
                return this.Charts;
            }
        }
        object Worksheet3.kd {
            get {
                return this.ChartObjects;
            }
        }
        object Worksheet3.la {
            get {
                return this.Columns;
            }
        }
        object Worksheet3.lb {
            get {
                return this.Rows;
            }
        }
        /// <summary>
        /// Parses through the calculator that ChartObjects owns, not through Formulas, and converts
        /// the resulting operand to a plain object value.
        /// </summary>
        object Worksheet3.Calculate(object formula, int row, int column, bool flag) {
            return ((IFormulaService)this.ChartObjects.Calculator).Parse(formula, row, column, flag).ToObjectValue();
        }
        /// <summary>
        /// Evaluates through Formulas with FormulaKind.General, passing no culture flag.
        /// </summary>
        object Worksheet3.si(string formula, int row, int column, bool flag) {
            return ((IFormulaService)this.Formulas).Evaluate(formula, row, column, null, false, FormulaKind.General, flag, false);
        }
        bool Worksheet3.sx(CellRange5 range, object value) {
            return this.ChartObjects.FindValue(range, value);
        }
        
        object Worksheet3.hz(int row, int column, bool flag1, bool flag2) {
            return this.GetCellValue(row, column, flag1, flag2);
        }
        
        string Worksheet3.ta(int row, int column) {
            return this.GetRangeText(row, column, 1, 1);
        }
        IEnumerable<double> Worksheet3.@in(IEnumerable<CellRange5> ranges) {
            return this.ChartObjects.GetNumericValues(ranges);
        }
        IEnumerable<object> Worksheet3.tc(IEnumerable<CellRange5> ranges, bool flag) {
            return this.GetValues(ranges, flag);
        }
        object Worksheet3.te(int row, int column) {
            return this.GetDisplayValue(row, column);
        }
        ITableFieldInfo[,] Worksheet3.tf(int row, int column, int rowCount, int columnCount) {
            ITableFieldInfo[,] formats=this.GetRangeFormats2(row, column, rowCount, columnCount);
            return formats;
        }

        object Worksheet3.to(CalcOperand ranges) {
            return this.EvaluateConditionalStyles(ranges);
        }
        SizeD Worksheet3.se() {
            return this.PrintSetup.GetPageMargins();
        }
        /// <summary>
        /// Returns -1 when Protection.Calc.Recalculate is set, before any page counting. Callers
        /// must treat -1 as a sentinel rather than a page count.
        /// </summary>
        int Worksheet3.sf() {
            if (this.Protection.Calc.Recalculate) {
                return -1;
            }
            return this.PrintSetup.GetPageCount();
        }
        CellRefSet Worksheet3.lj {
            get {
                return this.Rows.ao;
            }
        }
        CellRefSet Worksheet3.lk {
            get {
                return this.Columns.ao;
            }
        }
        /// <summary>
        /// Extends the autofilter range downward to take in stored cell runs that continue past its
        /// end row. Nothing happens unless FilterMode is on and the range is non-empty.
        /// </summary>
        public void ApplyFilterMode() {
            if (this.Hyperlinks.FilterMode) {
                if (!this.Hyperlinks.AutoFilter.Range.IsEmpty) {
                    int startColumn=this.Hyperlinks.AutoFilter.Range.Column;
                    int columnCount=this.Hyperlinks.AutoFilter.Range.ColumnCount;
                    int startRow=this.Hyperlinks.AutoFilter.Range.Row;
                    int endRow=this.Hyperlinks.AutoFilter.Range.EndRow;
                    // The loop covers columns from Column up to, but not including, EndColumn.
                    // endRow carries over between columns, so the furthest extension found in any
                    // column wins.
                    for (int endColumn=this.Hyperlinks.AutoFilter.Range.EndColumn, column=startColumn; column < endColumn; column++) {
                        System.Collections.Generic.List<CellValueStore> columns=this.ChartObjects.Columns;
                        // Columns with no entry in the ChartObjects store, or with no runs, cannot
                        // extend the range.
                        if (column < columns.Count) {
                            CellValueStore store=columns[column];
                            SpanList runs=store.EffectiveRuns;
                            if (runs.Count!=0) {
                                int index=runs.FindSegment(startRow);
                                // Runs a walk only when a segment covers startRow and the column's
                                // data ends beyond the current endRow.
                                if (index >= 0 && store.LastEnd > endRow) {
                                    int lastEnd=runs[index].e;
                                    // Follows runs while each one starts no later than the
                                    // previous end, stopping at a run whose iml is 0. For example,
                                    // runs (c 2, e 6), (c 6, e 10) and (c 12, e 20) give lastEnd
                                    // 10, because 12 > 10 breaks the walk.
                                    for (; index < runs.Count; index++) {
                                        SegmentInfo segment=runs[index];
                                        if (segment.iml == 0 || segment.c > lastEnd) {
                                            break;
                                        }

                                        lastEnd=segment.e;
                                    }

                                    endRow=Math.Max(endRow, lastEnd);
                                }
                            }
                        }
                    }

                    // Only the row extent changes. The range keeps its start row, start column and
                    // ColumnCount, and gets the new RowCount endRow - startRow.
                    this.Hyperlinks.AutoFilter.Range=new CellRange5(startRow, startColumn, endRow - startRow, columnCount);
                }
            }
        }
        public bool IsRowVisible(CellRange5 range) {
            return !this.Selection2.j && !range.ContainsRange(this.Selection2.k);
        }
        public double GetNumber(int index, out bool found) {
            return this.Rows.@as.GetValue(index, out found);
        }
        public void SetNumber(int index, double value) {
            this.Rows.@as.SetValue(index, 1, value);
        }
        public void SetRowNumber(int index, double value) {
            this.Rows.SetSize(index, 1, value);
        }
        public void SetRowInt(int index, int value) {
            this.Rows.SetOutlineLevels(index, 1, value);
        }
        public double GetColumnNumber(int index, out bool found) {
            return this.Columns.@as.GetValue(index, out found);
        }
        public void SetColumnNumber(int index, double value) {
            this.Columns.@as.SetValue(index, 1, value);
        }
        public void SetColumnRowNumber(int index, double value) {
            this.Columns.SetSize(index, 1, value);
        }
        public void SetColumnRowInt(int index, int value) {
            this.Columns.SetOutlineLevels(index, 1, value);
        }
        public bool IsRowFiltered(int index) {
            return this.Rows.ay.b(index);
        }
        public bool IsColumnFiltered(int index) {
            return this.Columns.ay.b(index);
        }
        public bool IsRowHidden2(int index) {
            return this.Rows.aw.b(index);
        }
        public bool IsColumnHidden2(int index) {
            return this.Columns.aw.b(index);
        }
        /// <summary>
        /// Hides one row or column through the same aw set that IsRowHidden2 and IsColumnHidden2
        /// query.
        /// </summary>
        public void HideRow(int index) {
            this.Rows.aw.p(index, 1);
        }
        public void HideColumn(int index) {
            this.Columns.aw.p(index, 1);
        }
        int Worksheet3.ii(CellRange5 range) {
            return this.GetRowHeight(range);
        }
        public void SetOutlineLevel(CellRange5 range, int level) {
            this.SetRowHeight(range, level);
        }
        /// <summary>
        /// Gathers all areas into one CalcOperand so that ChartObjects resolves them in a single
        /// call.
        /// </summary>
        public IList<CellRange2> GetRangeRows(IEnumerable<CellRange5> areas, bool flag) {
            CalcOperand ranges=new CalcOperand();
            foreach (CellRange5 area in areas) {
                ranges.o(area);
            }

            return this.ChartObjects.GetLinkedRanges(ranges, flag);
        }
        /// <summary>
        /// Builds the same kind of operand as GetRangeRows but resolves it through
        /// GetLinkedRangesEx, passing false as its middle argument.
        /// </summary>
        public IList<CellRange2> GetRangeColumns(IEnumerable<CellRange5> areas, bool flag) {
            CalcOperand ranges=new CalcOperand();
            foreach (CellRange5 area in areas) {
                ranges.o(area);
            }

            return this.ChartObjects.GetLinkedRangesEx(ranges, false, flag);
        }
        /// <summary>
        /// Turns a ThemeColor2 into an int color. Theme kinds are looked up in the workbook theme
        /// palette, RGB kinds are taken directly, and Index kinds go through the indexed palette,
        /// each with the color's tint applied. Auto picks a fixed foreground or background color
        /// according to isForeground. Any other object, or an unmatched kind, gives 0.
        /// </summary>
        public int ToIndex(object value, bool isForeground=true) {
            int result=0;
            if (value is ThemeColor2) {
                ThemeColor2 color=(ThemeColor2)value;
                if (color.Kind == ColorKind.Theme) {
                    result=this.Book.Events.WorkbookTheme.vh.m[(ThemeColor)color.Value].ApplyTint(color.Tint).j();
                } else if (color.Kind == ColorKind.RGB) {
                    result=ColorValue.b(color.Value).ApplyTint(color.Tint).j();
                } else if (color.Kind == ColorKind.Index) {
                    result=this.Book.Events.sr.ape(color.Value, color.Tint).j();
                } else if (color.Kind == ColorKind.Auto) {
                    result=isForeground ? AutoColors.a.k() : AutoColors.b.k();
                }
            }

            return result;
        }
        /// <summary>
        /// Every branch returns, so only the first range is considered, and an empty sequence gives
        /// null. When both a row answer and a column answer are needed, the result is their shared
        /// value if both exist and agree, and null otherwise.
        /// </summary>
        internal bool? CombineBooleanRanges(IEnumerable<CellRange5> ranges) {
            foreach (CellRange5 range in ranges) {
                if (range.IsEntireColumn) {
                    if (range.IsEntireRow) {
                        // A range that spans whole rows and whole columns queries both sides with
                        // the fixed start 0 and the counts shown.
                        bool? value=this.GetBooleanCell(0, 1048576);
                        if (value.HasValue) {
                            value=this.GetLogicalCell(0, 16384);
                            if (value.HasValue) {
                                return this.GetBooleanCell(0, 1048576) == this.GetLogicalCell(0, 16384)
                                    ? this.GetBooleanCell(0, 1048576)
                                    : ((bool?) null);
                            }
                        }

                        return null;
                    } else {
                        return this.GetLogicalCell(range.Column, range.ColumnCount);
                    }
                } else if (range.IsEntireRow) {
                    return this.GetBooleanCell(range.Row, range.RowCount);
                } else {
                    bool? value=this.GetBooleanCell(range.Row, range.RowCount);
                    if (value.HasValue) {
                        value=this.GetLogicalCell(range.Column, range.ColumnCount);
                        if (value.HasValue) {
                            return this.GetBooleanCell(range.Row, range.RowCount) == this.GetLogicalCell(range.Column, range.ColumnCount)
                                ? this.GetBooleanCell(range.Row, range.RowCount)
                                : ((bool?) null);
                        }
                    }

                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// A SheetIndex above 0 selects an external workbook, indexed from 1; for example,
        /// SheetIndex 2 reads ExternalReferences[1]. A SheetIndex of 0 or less looks the name up
        /// among this workbook's sheets.
        /// </summary>
        public IDrawingAnchor GetCellAt(CellReference reference) {
            if (reference.SheetIndex > 0) {
                return this.Book.ExternalReferences[reference.SheetIndex - 1].GetSheetByName(reference.SheetName);
            }

            return this.Book.Worksheets2[reference.SheetName];
        }
        public void ApplyFormula(ISelectionState state) {
            this.Formulas.Attach(state);
        }
        /// <summary>
        /// Formats through Formulas as General output. The caller's flag and strict values are
        /// passed through unchanged.
        /// </summary>
        public string FormatValue(object value, int row, int column, bool? flag=null, bool strict=false) {
            return ((IFormulaService)this.Formulas).ToText(value, row, column, flag, OutputFormat.General, true, false, strict);
        }
        public ISelectionState ParseFormula(string formula, int row, int column, bool flag, bool strict=false) {
            return ((IFormulaService)this.Formulas).CreateContext(formula, row, column, flag, strict);
        }
        public object EvaluateFormula(string formula, int row, int column, bool? flag=null, bool strict=false) {
            return ((IFormulaService)this.Formulas).Evaluate(formula, row, column, flag, strict, FormulaKind.General, true, false);
        }
        public CellReference ResolveReference(string name, TableArea area, string table, string column, out int row, out int columnIndex) {
            return this.Book.CellMap.ei.dy(name, area, table, column, out row, out columnIndex);
        }
        /// <summary>
        /// Parses at cell 0,0, as a dynamic-array formula when b is true. A Reference result is
        /// returned as a new list of its cells, and any other result as its object value.
        /// </summary>
        public object Evaluate(string a, bool b=true) {
            RangeReference result=((IFormulaService)this.Formulas).Parse(a, 0, 0, b ? FormulaKind.DynamicArray : FormulaKind.General);
            return result.Kind==OperandKind.Reference ? new List<CellReference>(result.Cells) : result.ToObjectValue();
        }
        /// <summary>
        /// Creates the SheetRangeProvider on first read and caches it.
        /// </summary>
        public IDrawingRangeProvider Range{
            get{
                if(rangeProvider==null) {
                    rangeProvider=new SheetRangeProvider(this);
                }

                return rangeProvider;
            }
        }
        public LegacyCommentsSheet Comments2 {
            get {
                return this.CellComments;
            }
        }
        /// <summary>
        /// Assigning null makes the next read create a new, empty ShapeCollection.
        /// BackgroundPictures below follows the same rule.
        /// </summary>
        public ShapeCollection Shapes {
            get {
                if (shapes == null){
                    shapes=new ShapeCollection(this);
                }

                return shapes;
            }

            set{
                shapes=value;
            }
        }
        public ShapeCollection BackgroundPictures {
            get {
                if (backgroundPictures == null){
                    backgroundPictures=new ShapeCollection(this);
                }

                return backgroundPictures;
            }

            set{
                backgroundPictures=value;
            }
        }
        object Worksheet3.Shapes{
            get{
                return Shapes;
            }
        }
        /// <summary>
        /// Combines data, style, axis, comment and merge usage into a single used range.
        /// </summary>
        public SheetRange UsedRange{
            get{
                return this.ds(UsedRangeType.Data|UsedRangeType.Style|UsedRangeType.Axis|UsedRangeType.Comment|UsedRangeType.Merge);
            }
        }
        public ILegacyCommentList Comments {
            get {
                return this.Comments2.bl;
            }
        }

        /// <summary>
        /// Shares the cached CommentSheet with CellComments. The as cast returns null instead of
        /// throwing if that object is not an IDrawingCommentHost.
        /// </summary>
        IDrawingCommentHost IDrawingAnchor.pq {
	        get {
                if(this.formatting==null){
                    this.formatting=new CommentSheet(this);
                }
                return this.formatting as IDrawingCommentHost;
	        }
        }
        /// <summary>
        /// Builds a new list on every read. Cast throws InvalidCastException if any thread entry is
        /// not a CommentThread.
        /// </summary>
        public List<CommentThread> CommentsThreaded {
            get {
                return this.Sparklines.bn.Cast<CommentThread>().ToList();
            }
        }
        /// <summary>
        /// This sheet supplies no such object, and every read throws.
        /// </summary>
        eyo IDrawingHost.po{
            get{
                throw new InvalidOperationException();
            }
        }
        public WorkbookContext Culture{
            get{
                return this.Book.Events;
            }
        }

        public double GetHeightInPoints(RenderTarget target, int index) {
            return this.GetColumnWidthInUnits(target, index, false);
        }
        public double GetHeightInPointsRange(RenderTarget target, int index, int count) {
            return this.GetColumnWidthInUnits(target, index, count, false);
        }
        /// <summary>
        /// Always measures for the Pdf render target, whatever the caller's output.
        /// </summary>
        public double GetDefaultRowHeight(int index) {
            return this.GetAverage(RenderTarget.Pdf, index, true);
        }
        public double GetRowHeightRange(int index, int count) {
            return this.GetRowSum(index, count, false);
        }
        /// <summary>
        /// Maps each edge through Rows or Columns GetHeightOffset and turns the mapped edges back
        /// into a start plus a count. For example, mapped rows 3 and 8 give Row 3 with a RowCount
        /// of 5.
        /// </summary>
        public CellRange5 ToRowColumnRange(CellRange5 range) {
            int startRow=this.Rows.GetHeightOffset(range.StartRow);
            int endRow=this.Rows.GetHeightOffset(range.EndRow);
            int startColumn=this.Columns.GetHeightOffset(range.StartColumn);
            int endColumn=this.Columns.GetHeightOffset(range.EndColumn);
            return new CellRange5(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }
        /// <summary>
        /// Same shape as ToRowColumnRange, but each edge goes through GetRowAtOffset.
        /// </summary>
        public CellRange5 ToPixelRange(CellRange5 range) {
            int startRow=this.Rows.GetRowAtOffset(range.StartRow);
            int endRow=this.Rows.GetRowAtOffset(range.EndRow);
            int startColumn=this.Columns.GetRowAtOffset(range.StartColumn);
            int endColumn=this.Columns.GetRowAtOffset(range.EndColumn);
            return new CellRange5(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }
        /// <summary>
        /// Produces one rectangle for every pairing of a row span with a column span. Two row spans
        /// and three column spans, for instance, give six ranges.
        /// </summary>
        public CalcOperand GetCellsInRange(int row, int column, int rowCount, int columnCount) {
            IList<IndexSpan> columnSpans=this.Columns.GetSpans(column, columnCount, true).ToList<IndexSpan>();
            IList<IndexSpan> rowSpans=this.Rows.GetSpans(row, rowCount, true).ToList<IndexSpan>();
            CalcOperand ranges=new CalcOperand();
            for (int i=0; i < rowSpans.Count; i++) {
                for (int j=0; j < columnSpans.Count; j++) {
                    ranges.o(new CellRange5(rowSpans[i].iux, columnSpans[j].iux, rowSpans[i].c, columnSpans[j].c));
                }
            }

            return ranges;
        }
        public string GetCellText(int row, int column, bool flag) {
            return this.FormatValue(row, column, 1, 1, flag);
        }
        public string GetAddress(int row, int column) {
            return this.GetRangeText(row, column, 1, 1);
        }
        /// <summary>
        /// isRow chooses between the row and column axes. This method looks forward for the next
        /// visible index, and GetColumnIndex below looks backward.
        /// </summary>
        public int GetRowIndex(int index, bool isRow) {
            if (isRow) {
                return this.Rows.GetNextVisibleRow(index);
            }

            return this.Columns.GetNextVisibleRow(index);
        }
        public int GetColumnIndex(int index, bool isRow) {
            if (isRow) {
                return this.Rows.GetPrevVisibleRow(index);
            }

            return this.Columns.GetPrevVisibleRow(index);
        }

        /// <summary>
        /// Opens the writer with a 1024-char buffer and leaveOpen set to true, so disposing it
        /// flushes the output but leaves the caller's stream open.
        /// </summary>
        public void SaveToStream(Stream stream, CsvReadOptions options) {
            using(StreamWriter writer=new StreamWriter(stream, options.Encoding, 1024, true)) {
                this.WriteToWriter(writer, options);
            }
        }

        public void WriteToWriter(StreamWriter writer, CsvReadOptions options) {
            string rowSeparator=options.RowSeparator;
            string columnSeparator=options.ColumnSeparator;
            char quoteChar=options.QuoteChar;
            CellRange5 usedRange=this.GetUsedRange(UsedRangeType.Data, null, ExportMode.Default, false);
            int startRow=usedRange.Row;
            int startColumn=usedRange.Column;
            int rowCount=usedRange.RowCount;
            int columnCount=usedRange.ColumnCount;
            // A sheet with no data produces a single row separator and no fields.
            if (rowCount == 0 || columnCount == 0) {
                writer.Write(rowSeparator);
                return;
            }

            // Without HasHeader the export starts at the first row and column, so leading empty
            // rows and columns are written too. A used range at row 2, column 1, three rows by
            // four columns, becomes five rows by five columns.
            if (!options.HasHeader) {
                startRow=0;
                startColumn=0;
                rowCount=usedRange.Row + usedRange.RowCount;
                columnCount=usedRange.Column + usedRange.ColumnCount;
            }

            // Format codes come from a map built over the used data range and are looked up per
            // cell as it is written.
            RangeMap<string> formats=this.GetCellFormatCodes(usedRange);
            FormatContext culture=this.Book.Culture;
            object[] values=new object[columnCount];
            // The last field of each row is written outside the inner loop, so it gets the row
            // separator instead of a trailing column separator.
            int lastColumn=columnCount - 1;
            ValueQuoteType quoteType=options.QuoteType;
            // When options.Columns is given, listed columns are always quoted and every other
            // column uses Normal quoting. Only when it is null does options.QuoteType apply to all
            // columns.
            HashSet<int> quotedColumns=options.Columns != null ? new HashSet<int>(options.Columns) : null;
            for (int i=0; i < rowCount; i++) {
                // Padding rows above the data are written as bare row separators, with no field
                // separators.
                if (!options.HasHeader && i < usedRange.Row) {
                    writer.Write(rowSeparator);
                } else {
                    int row=startRow + i;
                    // ReadRowValues fills the shared values array in place for this row, so each
                    // row overwrites the one before it.
                    this.ChartObjects.ReadRowValues(row, startColumn, columnCount, values);
                    object value;
                    string format;
                    for (int j=0; j < lastColumn; j++) {
                        value=values[j];
                        format=formats.c(row, startColumn + j);
                        this.WriteCsvValue(writer, quoteType, columnSeparator, quoteChar, format, culture, value, rowSeparator, quotedColumns?.Contains(startColumn + j));
                        writer.Write(columnSeparator);
                    }

                    format=formats.c(row, startColumn + lastColumn);
                    value=values[lastColumn];
                    this.WriteCsvValue(writer, quoteType, columnSeparator, quoteChar, format, culture, value, rowSeparator, quotedColumns?.Contains(startColumn + lastColumn));
                    writer.Write(rowSeparator);
                }
            }
        }
        /// <summary>
        /// A non-null forceQuote overrides the caller's quote type: true gives Always and false
        /// gives Normal.
        /// </summary>
        void WriteCsvValue(StreamWriter writer, ValueQuoteType quoteType, string columnSeparator, char quoteChar, string format, FormatContext culture, object value, string rowSeparator, bool? forceQuote) {
            ValueQuoteType effectiveQuoteType=quoteType;
            if (forceQuote.HasValue) {
                if (forceQuote.Value) {
                    effectiveQuoteType=ValueQuoteType.Always;
                } else {
                    effectiveQuoteType=ValueQuoteType.Normal;
                }
            }

            // A null cell gives an empty field. Under Always it is written as two quote
            // characters.
            if (value==null) {
                if (effectiveQuoteType==ValueQuoteType.Always) {
                    writer.Write(quoteChar);
                    writer.Write(quoteChar);
                }

                return;
            }

            string text;
            // Special values with text available for the culture skip number formatting and go
            // straight to quoting.
            if (CellTextFormatter.IsSpecialValue(value)) {
                if ((text=CellTextFormatter.GetSpecialText(value, culture))!=null) {
                    WriteQuotedText(writer, effectiveQuoteType, columnSeparator, quoteChar, rowSeparator, text);
                    return;
                }
            }

            // With no format or General, numbers are formatted with "." as the decimal and "," as
            // the group separator, whatever the culture. That text is never escaped and is quoted
            // only under Always. A null result falls through to culture formatting.
            if (format==null || format=="General") {
                if ((text=NumberFormatter2.FormatValue(value, ".", ","))!=null) {
                    if (effectiveQuoteType==ValueQuoteType.Always) {
                        writer.Write(quoteChar);
                        writer.Write(text);
                        writer.Write(quoteChar);
                    } else {
                        writer.Write(text);
                    }

                    return;
                }
            }

            // Wildcards are stripped from the format code before formatting with the workbook
            // culture, and the text then gets the full quoting rules.
            format=WildcardStripper.StripWildcards(format);
            text=this.FormatWithCulture(format, value, culture);
            WriteQuotedText(writer, effectiveQuoteType, columnSeparator, quoteChar, rowSeparator, text);
        }
        /// <summary>
        /// Each quoting mode escapes embedded quotes by doubling them; for example, He said "hi"
        /// becomes "He said ""hi""". An enum value not listed below writes nothing.
        /// </summary>
        static void WriteQuotedText(StreamWriter writer, ValueQuoteType quoteType, string columnSeparator, char quoteChar, string rowSeparator, string text) {
            string quote=quoteChar.ToString();
            switch (quoteType) {
            case ValueQuoteType.Normal:
                // Normal mode quotes when the text contains the quote, the column separator, the
                // row separator or a bare newline.
                if (text.Contains(quote) || text.Contains(columnSeparator) || text.Contains(rowSeparator) || text.Contains("\n")) {
                    writer.Write(quoteChar);
                    writer.Write(text.Replace(quote, quote + quote));
                    writer.Write(quoteChar);
                } else {
                    writer.Write(text);
                }
                break;
            case ValueQuoteType.Always:
                writer.Write(quoteChar);
                writer.Write(text.Replace(quote, quote + quote));
                writer.Write(quoteChar);
                break;
            case ValueQuoteType.Minimum:
                // Minimum mode quotes only text that starts with the quote or contains the column
                // separator. Embedded row separators are left unquoted.
                if (text.StartsWith(quote, StringComparison.Ordinal) || text.Contains(columnSeparator)) {
                    writer.Write(quoteChar);
                    writer.Write(text.Replace(quote, quote + quote));
                    writer.Write(quoteChar);
                } else {
                    writer.Write(text);
                }
                break;
            case ValueQuoteType.Never:
                writer.Write(text);
                break;
            }
        }
        /// <summary>
        /// Reads CSV from the stream into this sheet. A null stream and an unreadable stream both
        /// throw ArgumentNullException.
        /// </summary>
        public void WriteToStream(Stream stream, CsvWriteOptions options) {
            if (stream==null) {
                throw new ArgumentNullException(nameof(stream));
            }

            if (!stream.CanRead) {
                throw new ArgumentNullException(nameof(stream));
            }

            this.Charts.SetDepth(this.ChartObjects.ColumnCount);
            // The pool can return an array longer than 65536, and the parser uses its full Length.
            // The finally block returns the array even when parsing throws, but SetFlagState then
            // does not run.
            char[] buffer=ArrayPool<char>.Shared.Rent(65536);
            try {
                this.ParseCsvStream(new StreamReader(stream, options.Encoding), options, buffer);
            } finally {
                ArrayPool<char>.Shared.Return(buffer);
            }

            this.Charts.SetFlagState(false);
        }
        /// <summary>
        /// With keepPending set, the unconsumed characters from readOffset to rowOffset move to the
        /// buffer start so a field split across reads stays whole. For example, readOffset 65530
        /// and rowOffset 65536 copy 6 chars to index 0 and continue reading at index 6.
        /// </summary>
        bool FillReadBuffer(bool keepPending, StreamReader reader, char[] buffer) {
            if (keepPending) {
                int pending=this.rowOffset - this.readOffset;
                if (pending > 0) {
                    Array.Copy(buffer, this.readOffset, buffer, 0, pending);
                    this.readOffset=0;
                    this.rowOffset=pending;
                } else {
                    this.readOffset=0;
                    this.rowOffset=0;
                }
            } else {
                this.rowOffset=0;
            }

            // columnOffset ends up just after the last valid char. A read of 0 means the stream is
            // finished and makes the method return false.
            int read=reader.Read(buffer, this.rowOffset, buffer.Length - this.rowOffset);
            this.columnOffset=this.rowOffset + read;
            return read > 0;
        }
        private void ParseCsvStream(StreamReader reader, CsvWriteOptions options, char[] buffer) {
            int row=0;
            int column=0;
            bool inQuotes=false;
            char[] columnSeparator=options.ColumnSeparator.ToCharArray();
            char[] rowSeparator=options.RowSeparator.ToCharArray();
            char quoteChar=options.QuoteChar;
            bool isStandard=false;
            if (options.ColumnSeparator==",") {
                if (options.RowSeparator=="\r\n" || options.RowSeparator=="\n" || options.RowSeparator=="\n\r") {
                    isStandard=true;
                }
            }

            // An empty stream stores nothing and leaves the row count untouched.
            if (!this.FillReadBuffer(false, reader, buffer)) {
                return;
            }

            FormatContext culture=this.Book.Culture;
            Worksheet4 data=this.Data;
            while (true) {
                // The scan has reached the end of valid data, so more input is needed before the
                // next char.
                if (this.rowOffset==this.columnOffset) {
                    bool refilled=false;
                    // A buffer that is not full means the last read was short. If the next read
                    // finds no data, the field still open is stored and the row count is set
                    // before returning.
                    if (this.columnOffset < buffer.Length - 1) {
                        if (!this.FillReadBuffer(true, reader, buffer)) {
                            this.StoreCsvField(row, column, buffer, this.readOffset, this.rowOffset - 1, options, culture, data);
                            this.ChartObjects.RowCount=row + 1;
                            return;
                        }

                        refilled=true;
                    }

                    // When the buffer was full and no more data arrives, the row count is set
                    // without storing a further field.
                    if (!refilled && !this.FillReadBuffer(true, reader, buffer)) {
                        this.ChartObjects.RowCount=row + 1;
                        return;
                    }

                    // After any refill the scan restarts at index 0, so the carried-over
                    // characters of the current field are scanned again.
                    this.rowOffset=0;
                }

                char ch=buffer[this.rowOffset];
                // The two listed code points are skipped, and the field start moves past them so
                // they never become part of a value.
                if (ch==65533
                    || ch==65279) {
                    this.rowOffset++;
                    this.readOffset=this.rowOffset;
                } else if (ch!=quoteChar && !inQuotes) {
                    // The fast path handles comma-separated text. '\r' ends a field without
                    // changing the row and '\n' starts a new row, so "\r\n" stores the field and
                    // then an empty field, which StoreCsvField ignores.
                    if (isStandard) {
                        if (ch==','
                            || ch=='\r'
                            || ch=='\n') {
                            this.StoreCsvField(row, column, buffer, this.readOffset, this.rowOffset - 1, options, culture, data);
                            if (ch==',') {
                                column++;
                            } else if (ch=='\n') {
                                row++;
                                column=0;
                            }

                            this.rowOffset++;
                            this.readOffset=this.rowOffset;
                        } else {
                            this.rowOffset++;
                        }
                    } else {
                        // MatchDelimiter returns 1 for a column separator and 2 for a row
                        // separator. The scan jumps past the whole separator, however long it is.
                        int delimiter=this.MatchDelimiter(rowSeparator, columnSeparator, buffer);
                        if (delimiter!=0) {
                            this.StoreCsvField(row, column, buffer, this.readOffset, this.rowOffset - 1, options, culture, data);
                            if (delimiter==1) {
                                column++;
                                this.rowOffset += columnSeparator.Length;
                            } else {
                                row++;
                                column=0;
                                this.rowOffset += rowSeparator.Length;
                            }

                            this.readOffset=this.rowOffset;
                        } else {
                            this.rowOffset++;
                        }
                    }
                } else if (ch==quoteChar) {
                    // A quote opens a quoted field only as the first char of the field. The field
                    // start then moves past it, so the opening quote is not stored.
                    if (!inQuotes && this.readOffset==this.rowOffset) {
                        inQuotes=true;
                        this.rowOffset++;
                        this.readOffset=this.rowOffset;
                    } else {
                        this.rowOffset++;
                        // If input ends right after a quote, the field is stored without that
                        // final quote and the method returns without setting the row count.
                        if (this.rowOffset==this.columnOffset && !this.FillReadBuffer(true, reader, buffer)) {
                            this.StoreCsvField(row, column, buffer, this.readOffset, this.rowOffset - 2, options, culture, data);
                            return;
                        }

                        char next=buffer[this.rowOffset];
                        if (isStandard) {
                            // For a doubled quote, the second quote is overwritten with '\0' in
                            // the buffer and removed when the field is stored. For example, a""b
                            // becomes a"b.
                            if (next==quoteChar) {
                                buffer[this.rowOffset]='\0';
                            } else if (next==','
                                || next=='\r'
                                || next=='\n') {
                                // A quote followed by a separator ends the field, and the stored
                                // text stops before the quote. Separators inside quotes never
                                // reach this point, because quoted text goes to the final else
                                // branch.
                                inQuotes=false;
                                this.StoreCsvField(row, column, buffer, this.readOffset, this.rowOffset - 2, options, culture, data);
                                if (next==',') {
                                    column++;
                                } else if (next=='\n') {
                                    row++;
                                    column=0;
                                }

                                this.rowOffset++;
                                this.readOffset=this.rowOffset;
                            }
                        } else {
                            int nextDelimiter=this.MatchDelimiter(rowSeparator, columnSeparator, buffer);
                            if (next==quoteChar) {
                                buffer[this.rowOffset]='\0';
                            } else if (nextDelimiter!=0) {
                                // On this path a stray quote before a separator stays in the text
                                // when the field was not quoted, and is dropped when it was.
                                int end=inQuotes ? this.rowOffset - 2 : this.rowOffset - 1;
                                inQuotes=false;
                                this.StoreCsvField(row, column, buffer, this.readOffset, end, options, culture, data);
                                if (nextDelimiter==1) {
                                    column++;
                                    this.rowOffset += columnSeparator.Length;
                                } else if (nextDelimiter==2) {
                                    row++;
                                    column=0;
                                    this.rowOffset += rowSeparator.Length;
                                }

                                this.readOffset=this.rowOffset;
                            }
                        }
                    }
                } else {
                    // Quoted content, including separators and '\0' markers, is only stepped over.
                    this.rowOffset++;
                }
            }
        }
        /// <summary>
        /// A field with end before start is empty and leaves the cell untouched. The span runs from
        /// start to end inclusive.
        /// </summary>
        private void StoreCsvField(int row, int column, char[] buffer, int start, int end, CsvWriteOptions options, FormatContext culture, Worksheet4 data) {
            if (end - start < 0) {
                return;
            }

            ReadOnlySpan<char> text=new ReadOnlySpan<char>(buffer, start, end - start + 1);
            // With QuoteEmpty set, text beginning with '=' is tried as a formula. Any exception
            // falls back to storing it as a value.
            if (options.QuoteEmpty && text[0] == '=') {
                string formula=text.ToString();
                try {
                    formula=formula.Replace("\0", "");
                    data.SetFormulaFromText(row, column, formula, false, false);
                    return;
                } catch (Exception) {
                }
            }

            // Keeps the column count of the target store wide enough for this column before the
            // value is written.
            if (column >= data.ColumnCount) {
                data.ColumnCount=column + 1;
            }

            if (options.Parser != null) {
                this.StoreCustomParsedField(row, column, buffer, start, end, options, culture, data, text);
            } else {
                this.StoreParsedField(row, column, buffer, start, end, options, culture, data, text);
            }
        }
        /// <summary>
        /// Tries the two number parsers, each only when its option is enabled, then
        /// case-insensitive true and false text, then error text. Anything else is stored as text,
        /// with '\0' markers removed, through the index that data.Styles.i returns.
        /// </summary>
        private void StoreParsedField(int row, int column, char[] buffer, int start, int end, CsvWriteOptions options, FormatContext culture, Worksheet4 data, ReadOnlySpan<char> text) {
            string numberFormat=null;
            double number;
            if ((options.AlwaysQuote && this.Workbook2.b(buffer, start, end, out number, out numberFormat, culture)) || (options.IncludeHeader && this.formulaParser.TryParse(buffer, start, end, out number, out numberFormat, culture))) {
                if (column >= data.ColumnCount) {
                    data.ColumnCount=column + 1;
                }

                data.SetFormatDouble(row, column, number, 1);
            } else {
                bool boolean;
                if (TryParseBoolean(text, out boolean)) {
                    data.SetFormatBool(row, column, boolean, 1);
                } else {
                    CalcError error;
                    if (CalcErrors.TryParseErrorSpan(text, out error)) {
                        data.SetFormatError(row, column, error, 1);
                    } else {
                        string str=text.ToString().Replace("\0", string.Empty);
                        int index=data.Styles.i(str, false, false);
                        data.SetFormatNumber(row, column, index, 1);
                    }
                }
            }

            // A parsed number format is applied only when QuoteStrings is set and the format is
            // non-empty and differs from DefaultNumberFormat.
            if (!string.IsNullOrEmpty(numberFormat) && options.QuoteStrings && !numberFormat.Equals(DefaultNumberFormat)) {
                this.SetNumberFormat(row, column, numberFormat);
            }
        }
        /// <summary>
        /// The field is parsed the default way first. That value and format go to the custom parser
        /// along with the row, column and text. A null result Value falls back to the default
        /// value.
        /// </summary>
        private void StoreCustomParsedField(int row, int column, char[] buffer, int start, int end, CsvWriteOptions options, FormatContext culture, Worksheet4 data, ReadOnlySpan<char> text) {
            CsvParseContext context=new CsvParseContext(row, column, text.ToString().Replace("\0", string.Empty));
            object value;
            string numberFormat;
            value=this.ParseFieldValue(options, buffer, start, end, context.Text, culture, out numberFormat);
            CsvParseResult result=new CsvParseResult(value, numberFormat);
            options.Parser.Parse(result, context);
            object parsed=result.Value ?? value;
            // Every numeric CLR type listed is stored as a double. A value of any other type not
            // listed here writes no cell value.
            if (parsed is double || parsed is int || parsed is short || parsed is sbyte || parsed is long || parsed is uint || parsed is ushort || parsed is byte || parsed is ulong || parsed is float || parsed is decimal) {
                data.Columns[column].SetNumberCell(row, Convert.ToDouble(parsed), 1);
            } else if (parsed is bool) {
                data.SetFormatBool(row, column, (bool)parsed, 1);
            } else if (parsed is CalcError) {
                data.SetFormatError(row, column, (CalcError)parsed, 1);
            } else if (parsed is string) {
                int index=data.Styles.i((string)parsed, false, false);
                data.SetFormatNumber(row, column, index, 1);
            }

            if (options.QuoteStrings && !string.IsNullOrEmpty(result.NumberFormat) && result.NumberFormat!=DefaultNumberFormat) {
                this.SetNumberFormat(row, column, result.NumberFormat);
            }
        }

        /// <summary>
        /// Follows the same order as StoreParsedField. Every non-number result reports
        /// DefaultNumberFormat, so no number format gets applied for it.
        /// </summary>
        private object ParseFieldValue(CsvWriteOptions options, char[] buffer, int start, int end, string text, FormatContext culture, out string numberFormat) {
            double number;
            if (options.AlwaysQuote && this.Workbook2.b(buffer, start, end, out number, out numberFormat, culture)) {
                return number;
            }

            if (options.IncludeHeader && this.formulaParser.TryParse(buffer, start, end, out number, out numberFormat, culture)) {
                return number;
            }

            bool boolean;
            if (TryParseBoolean(text.AsSpan(), out boolean)) {
                numberFormat=DefaultNumberFormat;
                return boolean;
            }

            CalcError error;
            if (CalcErrors.TryParseErrorText(text, out error)) {
                numberFormat=DefaultNumberFormat;
                return error;
            }

            numberFormat=DefaultNumberFormat;
            return text;
        }
        /// <summary>
        /// Compares the whole text against TrueText and then FalseText, ignoring case. Text
        /// matching neither gives false, with value set to false.
        /// </summary>
        private static bool TryParseBoolean(ReadOnlySpan<char> text, out bool value) {
            if (IsTrueText(text)) {
                value=true;
                return true;
            }

            if (IsFalseText(text)) {
                value=false;
                return true;
            }

            value=false;
            return false;
        }

        private static bool IsTrueText(ReadOnlySpan<char> text) {
            return text.Equals(TrueText.AsSpan(), StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsFalseText(ReadOnlySpan<char> text) {
            return text.Equals(FalseText.AsSpan(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matches at rowOffset, checking the column separator first, so it wins when both
        /// separators match. A separator that would run past the buffer's Length does not match.
        /// </summary>
        private int MatchDelimiter(char[] rowSeparator, char[] columnSeparator, char[] buffer) {
            int i=0;
            for (; i < columnSeparator.Length; i++) {
                if (buffer.Length - this.rowOffset < columnSeparator.Length || columnSeparator[i] != buffer[this.rowOffset + i]) {
                    break;
                }
            }

            if (i == columnSeparator.Length) {
                return 1;
            }

            int j=0;
            for (; j < rowSeparator.Length; j++) {
                if (buffer.Length - this.rowOffset < rowSeparator.Length || rowSeparator[j] != buffer[this.rowOffset + j]) {
                    break;
                }
            }

            if (j == rowSeparator.Length) {
                return 2;
            }

            return 0;
        }
        /// <summary>
        /// The IDrawingHost members resolve theme colors and theme fonts through the workbook, and
        /// return the current application.
        /// </summary>
        ColorValue IDrawingHost.agy(ThemeColor2 color){
            return this.Book.GetResolvedStyle(color);
        }
        string IDrawingHost.agz(ThemeFont font){
            return this.Book.Events.WorkbookTheme.vh.n[font, this.Book.Workbook as Workbook];
        }
        IApplicationService IDrawingHost.aha() {
            return SpreadsheetDocument.CurrentApplication;
        }
    }
}
