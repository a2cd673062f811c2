/*
 * Computes a sheet's extent by folding the used ranges of many per-sheet stores into one
 * RangeBounds accumulator, and exposes lazily created helper objects plus interface members that
 * forward to them. It also maps row and column indexes between physical and logical positions
 * through RowSpans and ColumnSpans. CSV export asks for the used data range, reads each row into a
 * reused array, formats every value by cell number format and workbook culture, then quotes it by
 * the chosen ValueQuoteType. CSV import rents one char buffer and scans it in a character state
 * machine whose position lives in the shared fields rowOffset, bufferStart and bufferEnd. Each
 * field found is handed to ParseCell between Tables.BeginLoad and Tables.EndLoad.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet : 
        SheetBase, 
        IWorksheet2,
        IRangeHost,
        IWorksheetContext,
        Drawing.IDrawingHost,
        Drawing.IDrawingHost2,
        FilterContext
    {
        #region GetUsedRange

        /// <summary>
        /// In every ExtendBounds* method the RangeBounds fields act as edges, not sizes: bounds.Row
        /// keeps the smallest Top, bounds.Column the largest Bottom, bounds.RowSpan the smallest
        /// Left and bounds.ColumnSpan the largest Right. This method folds in two things. The first
        /// is the Tables used range. The second is the union of the CellFormats and Charts2 range
        /// bounds.
        /// </summary>
        private void ExtendBoundsByContent(RangeBounds bounds, CellRange? range, bool wholeSheet = false)
        {
            // There are three sources. wholeSheet scans the full 1048576 x 16384 grid with
            // GetDataRange and ignores range. Otherwise the query is limited to range, or falls
            // back to the store's overall UsedRange when range is null.
            var usedRange = wholeSheet
                ? this.Tables.GetDataRange(new CellRange(0, 0, 1048576, 16384))
                : range.HasValue
                    ? this.Tables.GetUsedRange(range.Value)
                    : this.Tables.UsedRange;
            // A Row of -1 raises the accumulated bottom edge to at least 1. A Column of -1 raises
            // the accumulated right edge to at least 1. These checks run before the
            // RowCount/ColumnCount tests.
            if (usedRange.Row == -1)
                bounds.Column = Math.Max(1, bounds.Column);

            if (usedRange.Column == -1)
                bounds.ColumnSpan = Math.Max(1, bounds.ColumnSpan);

            // Only a range with rows moves the vertical edges. A negative Top is kept out of the
            // minimum, but Bottom still raises the maximum.
            if (usedRange.RowCount > 0)
            {
                if (usedRange.Top >= 0)
                    bounds.Row = Math.Min(bounds.Row, usedRange.Top);
                bounds.Column = Math.Max(bounds.Column, usedRange.Bottom);
            }

            // This is the horizontal counterpart. A negative Left is kept out of the minimum,
            // while Right still raises the maximum.
            if (usedRange.ColumnCount > 0)
            {
                if (usedRange.Left >= 0)
                    bounds.RowSpan = Math.Min(bounds.RowSpan, usedRange.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, usedRange.Right);
            }

            // style begins empty and collects the union of the two stores' bounds. When range is
            // given, each store's bounds is first passed through Intersect with a copy of range.
            var style = CellRange.Empty;
            if (range.HasValue)
            {
                // CellRange is a value type because it is wrapped in Nullable. So sRange and
                // fRange are independent copies, and Intersect on them leaves range itself
                // unchanged.
                var sRange = range.Value;
                sRange.Intersect(this.CellFormats.Data.Ranges.Bounds);
                var fRange = range.Value;
                fRange.Intersect(this.Charts2.Data.Ranges.Bounds);
                style.Union(sRange);
                style.Union(fRange);
            }
            else
            {
                style.Union(this.CellFormats.Data.Ranges.Bounds);
                style.Union(this.Charts2.Data.Ranges.Bounds);
            }

            // Unlike the blocks above, this one has no -1 handling. An empty union leaves bounds
            // untouched.
            if (!style.IsEmpty)
            {
                bounds.Row = Math.Min(bounds.Row, style.Top);
                bounds.Column = Math.Max(bounds.Column, style.Bottom);
                bounds.RowSpan = Math.Min(bounds.RowSpan, style.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, style.Right);
            }
        }

        /// <summary>
        /// This repeats the fold pattern of ExtendBoundsByContent using CellFlags. The nullable
        /// range is passed straight through, so CellFlags decides what null means.
        /// </summary>
        private void ExtendBoundsByRowMetrics(RangeBounds bounds, CellRange? range)
        {
            // A Row or Column of -1 here forces the bottom or right edge to at least 1, exactly as
            // in ExtendBoundsByContent.
            var r = this.CellFlags.GetUsedRange(range);
            if (r.Row == -1)
                bounds.Column = Math.Max(1, bounds.Column);

            if (r.Column == -1)
                bounds.ColumnSpan = Math.Max(1, bounds.ColumnSpan);

            if (r.RowCount > 0)
            {
                if (r.Top >= 0)
                    bounds.Row = Math.Min(bounds.Row, r.Top);
                bounds.Column = Math.Max(bounds.Column, r.Bottom);
            }

            if (r.ColumnCount > 0)
            {
                if (r.Left >= 0)
                    bounds.RowSpan = Math.Min(bounds.RowSpan, r.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, r.Right);
            }
        }

        /// <summary>
        /// Same fold pattern, with the range taken from Pivots: GetFormulaRange clipped to range,
        /// or the overall FormulaRange when range is null.
        /// </summary>
        private void ExtendBoundsByFormulas(RangeBounds bounds, CellRange? range)
        {
            CellRange r = range.HasValue ? this.Pivots.GetFormulaRange(range.Value) : this.Pivots.FormulaRange;
            if (r.Row == -1)
                bounds.Column = Math.Max(1, bounds.Column);

            if (r.Column == -1)
                bounds.ColumnSpan = Math.Max(1, bounds.ColumnSpan);

            if (r.RowCount > 0)
            {
                if (r.Top >= 0)
                    bounds.Row = Math.Min(bounds.Row, r.Top);
                bounds.Column = Math.Max(bounds.Column, r.Bottom);
            }

            if (r.ColumnCount > 0)
            {
                if (r.Left >= 0)
                    bounds.RowSpan = Math.Min(bounds.RowSpan, r.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, r.Right);
            }
        }

        /// <summary>
        /// This and the similar methods below only pick a store's used range, clipped to range when
        /// one is given, and leave the folding to ExtendBounds. ExtendBounds ignores empty results.
        /// </summary>
        private void ExtendBoundsByCells(RangeBounds bounds, CellRange? range)
        {
            var usedRange = range.HasValue
                ? this.Cache2.GetUsedRange(range.Value)
                : this.Cache2.UsedRange;
            // Because ExtendBounds checks IsEmpty first, the -1 adjustments apply here only to
            // non-empty ranges. The inline versions above apply them before any emptiness test.
            this.ExtendBounds(usedRange, bounds);
        }

        /// <summary>
        /// The used range here comes from Charts.
        /// </summary>
        private void ExtendBoundsByFormats(RangeBounds bounds, CellRange? range)
        {
            var usedRange = range.HasValue
                ? this.Charts.GetUsedRange(range.Value)
                : this.Charts.UsedRange;
            this.ExtendBounds(usedRange, bounds);
        }

        /// <summary>
        /// The used range here comes from Pictures.
        /// </summary>
        private void ExtendBoundsByLists(RangeBounds bounds, CellRange? range)
        {
            var usedRange = range.HasValue
                ? this.Pictures.GetUsedRange(range.Value)
                : this.Pictures.UsedRange;
            this.ExtendBounds(usedRange, bounds);
        }

        /// <summary>
        /// The used range here comes from CellStore, which is the lazily created print setup object
        /// defined below.
        /// </summary>
        private void ExtendBoundsByPivots(RangeBounds bounds, CellRange? range)
        {
            var usedRange = range.HasValue
                ? this.CellStore.GetUsedRange(range.Value)
                : this.CellStore.UsedRange;
            this.ExtendBounds(usedRange, bounds);
        }

        /// <summary>
        /// The used range here comes from Hyperlinks.
        /// </summary>
        private void ExtendBoundsByTables(RangeBounds bounds, CellRange? range)
        {
            var usedRange = range.HasValue
                ? this.Hyperlinks.GetUsedRange(range.Value)
                : this.Hyperlinks.UsedRange;
            this.ExtendBounds(usedRange, bounds);
        }

        /// <summary>
        /// The two collections are queried only when type includes at least one drawing-related
        /// flag. Each collection receives the same type, range and mode, and each non-empty result
        /// is folded in separately.
        /// </summary>
        private void ExtendBoundsByShapes(UsedRangeType type, RangeBounds bounds, CellRange? range, ExportMode mode = ExportMode.Default)
        {
            var r1 = CellRange.Empty;
            var r2 = CellRange.Empty;

            // Each test checks one bit. For example, type = Data | Comment matches the Comment
            // test, so both collections are queried. type = Data alone leaves r1 and r2 empty and
            // bounds unchanged.
            if ((type & UsedRangeType.Chart) == UsedRangeType.Chart
                || (type & UsedRangeType.Comment) == UsedRangeType.Comment
                || (type & UsedRangeType.Picture) == UsedRangeType.Picture
                || (type & UsedRangeType.Slicer) == UsedRangeType.Slicer
                || (type & UsedRangeType.Shape) == UsedRangeType.Shape)
            {
                r1 = this.Shapes.GetUsedRange(type, range, mode);
                r2 = this.BackgroundPictures.GetUsedRange(type, range, mode);
            }
            if (!r1.IsEmpty)
            {
                bounds.Row = Math.Min(bounds.Row, r1.Top);
                bounds.Column = Math.Max(bounds.Column, r1.Bottom);
                bounds.RowSpan = Math.Min(bounds.RowSpan, r1.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, r1.Right);
            }
            if (!r2.IsEmpty)
            {
                bounds.Row = Math.Min(bounds.Row, r2.Top);
                bounds.Column = Math.Max(bounds.Column, r2.Bottom);
                bounds.RowSpan = Math.Min(bounds.RowSpan, r2.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, r2.Right);
            }
        }

        /// <summary>
        /// The used range here comes from Pictures2, the lazily created EditSession.
        /// </summary>
        private void ExtendBoundsByNotes(RangeBounds bounds, CellRange? range)
        {
            CellRange r = range.HasValue ? this.Pictures2.GetUsedRange(range.Value) : this.Pictures2.UsedRange;
            this.ExtendBounds(r, bounds);
        }

        /// <summary>
        /// The used range here comes from CommentStoreItems, whose LinkedNameStore is created on
        /// first access.
        /// </summary>
        private void ExtendBoundsByHyperlinks(RangeBounds bounds, CellRange? range)
        {
            var r = range.HasValue
                ? this.CommentStoreItems.GetUsedRange(range.Value)
                : this.CommentStoreItems.UsedRange;
            this.ExtendBounds(r, bounds);
        }

        /// <summary>
        /// The used range here comes from Drawings.
        /// </summary>
        private void ExtendBoundsByValidations(RangeBounds bounds, CellRange? range)
        {
            var r = range.HasValue
                ? this.Drawings.GetUsedRange(range.Value)
                : this.Drawings.UsedRange;
            this.ExtendBounds(r, bounds);
        }

        /// <summary>
        /// This is the shared fold step. Example: bounds Row=10, Column=20, RowSpan=3, ColumnSpan=8
        /// with range Top=5, Bottom=15, Left=4, Right=12 gives Row=5, Column=20, RowSpan=3,
        /// ColumnSpan=12.
        /// </summary>
        private void ExtendBounds(CellRange range, RangeBounds bounds)
        {
            if (!range.IsEmpty)
            {
                if (range.Row == -1)
                    bounds.Column = Math.Max(1, bounds.Column);

                if (range.Column == -1)
                    bounds.ColumnSpan = Math.Max(1, bounds.ColumnSpan);

                bounds.Row = Math.Min(bounds.Row, range.Top);
                bounds.Column = Math.Max(bounds.Column, range.Bottom);
                bounds.RowSpan = Math.Min(bounds.RowSpan, range.Left);
                bounds.ColumnSpan = Math.Max(bounds.ColumnSpan, range.Right);
            }
        }
        #endregion

        /// <summary>
        /// This is created on first get and cached in printSetup, so every later get returns the
        /// same WorksheetPrintSetup bound to this sheet.
        /// </summary>
        public PrintSetup CellStore
        {
            get
            {
                if (this.printSetup == null)
                {
                    this.printSetup = new WorksheetPrintSetup(this);
                }

                return this.printSetup;
            }
        }

        /// <summary>
        /// formulaSource is also filled by the IDrawingHost.CommentSource getter. Whichever runs
        /// first creates the ImportResult, and both then return that one instance.
        /// </summary>
        public IWorksheetCore Formulas2
        {
            get
            {
                if (this.formulaSource == null)
                {
                    this.formulaSource = new ImportResult(this);
                }

                return this.formulaSource;
            }
        }

        /// <summary>
        /// The ImportReport is created once and kept in drawingEvents. CommentsThreaded reads its
        /// CommentThreads through this getter.
        /// </summary>
        public IThreadedCommentHost Validations
        {
            get
            {
                if (this.drawingEvents == null)
                {
                    this.drawingEvents = new ImportReport(this);
                }

                return this.drawingEvents;
            }
        }

        /// <summary>
        /// The ShapeControlSyncer is created once and cached in nameSource.
        /// </summary>
        public ControlSyncBase DefinedNames
        {
            get
            {
                if (this.nameSource == null)
                {
                    this.nameSource = new ShapeControlSyncer(this);
                }

                return this.nameSource;
            }
        }

        /// <summary>
        /// The DrawingHolder is created once and cached in sheetFormat.
        /// </summary>
        public DrawingHolderBase Tables2
        {
            get
            {
                if (this.sheetFormat == null)
                {
                    this.sheetFormat = new DrawingHolder(this);
                }

                return this.sheetFormat;
            }
        }

        WorkbookData IRangeHost.Workbook
        {
            get { return this.Book; }
        }

        /// <summary>
        /// The LinkedNameStore is built from the workbook's Names and this sheet, then cached in
        /// filterSource.
        /// </summary>
        public CommentStore CommentStoreItems
        {
            get
            {
                if (this.filterSource == null)
                {
                    this.filterSource = new LinkedNameStore(this.Book.Names, this);
                }

                return this.filterSource;
            }
        }

        /// <summary>
        /// The getter resolves the stored ColorValue through the workbook formats.
        /// </summary>
        CellAddress IRangeHost.TabColor
        {
            get
            {
                return this.Book.Formats.ResolveColor(this.SheetSettings.TabColor);
            }
            set
            {
                // An empty color clears the tab color back to default(ColorValue) instead of
                // storing it.
                if (value.IsEmpty)
                {
                    this.SheetSettings.TabColor = default(ColorValue);
                    return;
                }

                // A non-empty color is always stored as an RGB-mode value holding the ARGB
                // integer, with every flag set.
                this.SheetSettings.TabColor.Mode = ColorMode.RGB;
                this.SheetSettings.TabColor.Value = value.Argb;
                this.SheetSettings.TabColor.Flags = ColorFlags.All;
            }
        }

        /// <summary>
        /// The session's Owner is set to this sheet before it is cached, so no caller ever sees an
        /// unowned EditSession.
        /// </summary>
        public EditSession Pictures2
        {
            get
            {
                if (this.editSession == null)
                {
                    var session = new EditSession();
                    ((SheetBase)session).Owner = this;
                    this.editSession = session;
                }

                return this.editSession;
            }
        }

        /// <summary>
        /// The engine is created on first call from the workbook Names using Host, and its Sheet is
        /// pointed at this sheet before Name is read. Later calls reuse it.
        /// </summary>
        public string GetSheetName()
        {
            if (this.formatWriter == null)
            {
                this.formatWriter = this.Book.Names.CreateEngine(this.Host);
                this.formatWriter.Sheet = this;
            }

            return this.formatWriter.Name;
        }

        #region IWorksheet2
        ICoreHost IWorksheet2.Workbook
        {
            get { return this.Book; }
        }

        FormulaFactory IWorksheet2.Layout
        {
            get { return this.Layout; }
        }

        object IWorksheet2.Comments2
        {
            get { return this.Cache2; }
        }

        object IWorksheet2.Pictures
        {
            get { return this.Pictures; }
        }

        object IWorksheet2.Charts
        {
            get { return this.Charts; }
        }

        object IWorksheet2.Drawings
        {
            get { return this.Drawings; }
        }

        object IWorksheet2.Hyperlinks
        {
            get { return this.Hyperlinks; }
        }

        object IWorksheet2.Sparklines
        {
            get { return this.CommentStoreItems; }
        }

        object IWorksheet2.Controls
        {
            get { return this.Controls; }
        }

        object IWorksheet2.Buttons
        {
            get { return this.Buttons; }
        }

        /// <summary>
        /// Notes returns the worksheet object itself, not a separate collection.
        /// </summary>
        object IWorksheet2.Notes
        {
            get { return this; }
        }

        /// <summary>
        /// The index is looked up in Book.Sheets on every access, so it follows any reordering of
        /// the sheet list.
        /// </summary>
        int IWorksheet2.Index
        {
            get { return this.Book.Sheets.IndexOf(this); }
        }

        object IWorksheet2.Tables
        {
            get { return this.Tables; }
        }

        object IWorksheet2.Pivots
        {
            get { return this.Pivots; }
        }

        object IWorksheet2.Slicers
        {
            get { return this.RowSpans; }
        }

        object IWorksheet2.Timelines
        {
            get { return this.ColumnSpans; }
        }

        /// <summary>
        /// The evaluation runs through Pivots.Layout, and the result is unwrapped with GetValue
        /// before it is returned.
        /// </summary>
        object IWorksheet2.Calculate(object formula, int row, int column, bool flag)
        {
            return this.Pivots.Layout.Evaluate(formula, row, column, flag).GetValue();
        }

        /// <summary>
        /// This matches EvaluateFormulaWithOptions with no format expression and ignoreFormat
        /// false. The one difference is that the caller's flag fills the slot where that method
        /// always passes true.
        /// </summary>
        object IWorksheet2.Evaluate3(string formula, int row, int column, bool flag)
        {
            return this.Layout.EvaluateFormula(formula, row, column, default, false, FormulaKind.General, flag, false);
        }

        bool IWorksheet2.TrySetValue(CellRange range, object value)
        {
            return this.Pivots.SetValue(range, value);
        }

        object IWorksheet2.GetCellValue(int row, int column, bool flag, bool directCalc)
        {
            return this.GetCellValue(row, column, flag, directCalc);
        }

        /// <summary>
        /// The note text is the display text of the single cell at row, column, a 1 x 1 region.
        /// </summary>
        string IWorksheet2.GetCellNote(int row, int column)
        {
            return this.GetDisplayText(row, column, 1, 1);
        }

        IEnumerable<double> IWorksheet2.GetNumbers(IEnumerable<CellRange> ranges)
        {
            return this.Pivots.GetNumbers(ranges);
        }

        IEnumerable<object> IWorksheet2.GetObjects(IEnumerable<CellRange> ranges, bool directCalc)
        {
            return this.GetObjects(ranges, directCalc);
        }

        object IWorksheet2.GetValueAt(int row, int column)
        {
            return this.GetValueAt(row, column);
        }

        CellData[,] IWorksheet2.GetCellArray(int row, int column, int rowCount, int columnCount)
        {
            var r = this.GetCellArray(row, column, rowCount, columnCount);
            return r;
        }

        object IWorksheet2.GetCellValue(CellRange3 ranges)
        {
            return this.GetFormatsForRegion(ranges);
        }

        TextMetrics IWorksheet2.GetCellRange()
        {
            return this.CellStoreAccess.GetTextMetrics();
        }

        /// <summary>
        /// A hidden sheet reports -1 without consulting the cell store.
        /// </summary>
        int IWorksheet2.GetLastRow()
        {
            if (this.SheetSettings.Visibility.Hidden)
                return -1;
            return this.CellStoreAccess.GetLastRow();
        }

        FilterRangeCollection IWorksheet2.RowHeights
        {
            get { return this.ColumnSpans.FilterRanges; }
        }

        FilterRangeCollection IWorksheet2.ColumnWidths
        {
            get { return this.RowSpans.FilterRanges; }
        }
        #endregion

        /// <summary>
        /// While filter mode is on and the AutoFilter range is non-empty, this can push the filter
        /// range's bottom row further down. It never moves it up. The range is rebuilt with the
        /// same top row and columns.
        /// </summary>
        public void Activate()
        {
            if (this.Pictures.FilterMode)
            {
                if (!this.Pictures.AutoFilter.Range.IsEmpty)
                {
                    var filterRange = this.Pictures.AutoFilter.Range;
                    int ef = filterRange.Column;
                    int eh = filterRange.ColumnCount;
                    int g = filterRange.Row;
                    int r = filterRange.Bottom;
                    // Each column of the filter range is checked, but only if it exists in
                    // Pivots.Columns.
                    for (int i = ef; i < filterRange.Right; i++)
                    {
                        var columns = this.Pivots.Columns;
                        if (i < columns.Count)
                        {
                            var column = columns[i];
                            var filter = column.Segments;
                            if (filter.Count != 0)
                            {
                                // k is the segment index IndexOf reports for the filter's first
                                // row g. The walk runs only when a segment was found and the
                                // column holds more than r entries.
                                int k = filter.IndexOf(g);
                                if (k >= 0 && column.Count > r)
                                {
                                    // The walk continues while segments have a non-zero Kind and
                                    // each one starts no later than the previous end. Example:
                                    // segments [2,12], [12,15], [20,30] with g=2 give prev 12,
                                    // then 15, and stop at the gap at 20.
                                    int prev = filter[k].End;
                                    for (; k < filter.Count; k++)
                                    {
                                        var item = filter[k];
                                        if (item.Kind == 0 || item.Start > prev)
                                            break;
                                        prev = item.End;
                                    }
                                    // r keeps the largest end over all columns. With the example
                                    // above and an original bottom of 10, r becomes 15.
                                    r = Math.Max(r, prev);
                                }
                            }
                        }
                    }
                    // The rebuilt range has row g, column ef, RowCount r - g and the original
                    // column count. In the example it covers rows 2 to 15, a RowCount of 13.
                    this.Pictures.AutoFilter.Range = new CellRange(g, ef, r - g, eh);
                }
            }
        }

        /// <summary>
        /// The result is true only when Selection2 is non-empty and range does not touch its
        /// bounds. An empty selection always gives false.
        /// </summary>
        public bool Contains2(CellRange range)
        {
            return !this.Selection2.IsEmpty && !range.Intersects(this.Selection2.Bounds);
        }

        /// <summary>
        /// The row height comes from ColumnSpans.Sizes. isDefault reports whether no explicit size
        /// is stored for that index.
        /// </summary>
        public double GetRowHeightValue(int index, out bool isDefault)
        {
            return this.ColumnSpans.Sizes.GetSize(index, out isDefault);
        }

        /// <summary>
        /// This writes exactly one entry (count 1) through Sizes.SetSize. SetColumnWidth below
        /// instead goes through ColumnSpans.SetSizes.
        /// </summary>
        public void SetRowHeight(int index, double value)
        {
            this.ColumnSpans.Sizes.SetSize(index, 1, value);
        }

        public void SetColumnWidth(int index, double value)
        {
            this.ColumnSpans.SetSizes(index, 1, value);
        }

        public void SetRowLevel(int index, int level)
        {
            this.ColumnSpans.SetLevel(index, level);
        }

        public double GetColumnWidthValue(int index, out bool isDefault)
        {
            return this.RowSpans.Sizes.GetSize(index, out isDefault);
        }

        /// <summary>
        /// This writes one entry through RowSpans.Sizes, the same store GetColumnWidthValue reads
        /// from.
        /// </summary>
        public void SetRowPixels(int index, double value)
        {
            this.RowSpans.Sizes.SetSize(index, 1, value);
        }

        public void SetColumnPixels(int index, double value)
        {
            this.RowSpans.SetSizes(index, 1, value);
        }

        public void SetOutlineLevel(int index, int level)
        {
            this.RowSpans.SetLevel(index, level);
        }

        /// <summary>
        /// The row and column visibility and collapse queries read the bit stores of ColumnSpans
        /// for rows and of RowSpans for columns.
        /// </summary>
        public bool IsRowVisible(int index)
        {
            return this.ColumnSpans.Visible.Get(index);
        }

        public bool IsColumnVisible(int index)
        {
            return this.RowSpans.Visible.Get(index);
        }

        public bool IsRowCollapsed(int index)
        {
            return this.ColumnSpans.Collapsed.Get(index);
        }

        public bool IsColumnCollapsed(int index)
        {
            return this.RowSpans.Collapsed.Get(index);
        }

        /// <summary>
        /// This only clears the collapsed bit for the one index. The Visible store is not touched.
        /// </summary>
        public void ShowRow(int index)
        {
            this.ColumnSpans.Collapsed.Reset(index, 1);
        }

        public void ShowColumn(int index)
        {
            this.RowSpans.Collapsed.Reset(index, 1);
        }

        int IWorksheet2.CountCells(CellRange range)
        {
            return this.Tables.CountCells(range);
        }

        public void SetWidth(CellRange range, int width)
        {
            this.Tables.SetWidth(range, width);
        }

        /// <summary>
        /// The ranges are gathered into a CellRange3 so Pivots can resolve them in one call.
        /// includeHidden decides whether hidden rows are returned.
        /// </summary>
        public IList<AxisItem> GetRowsForRanges(IEnumerable<CellRange> ranges, bool includeHidden)
        {
            var r = new CellRange3();
            foreach (var i in ranges)
            {
                r.Add(i);
            }
            return this.Pivots.GetRowItems(r, includeHidden);
        }

        public IList<AxisItem> GetColumnsForRanges(IEnumerable<CellRange> ranges, bool includeHidden)
        {
            var r = new CellRange3();
            foreach (var i in ranges)
            {
                r.Add(i);
            }
            // The column query passes false for its middle argument, which the row query has no
            // counterpart for.
            return this.Pivots.GetColumnItems(r, false, includeHidden);
        }

        /// <summary>
        /// The result is an ARGB integer. Theme and RGB colors have their Tint applied, indexed
        /// colors come from the palette with the tint, and Auto picks the default foreground or
        /// background. A non-ColorValue input, or any other mode, returns 0.
        /// </summary>
        public int FindIndex(object value, bool foreground = true)
        {
            int result = 0;
            if (value is ColorValue hc)
            {
                if (hc.Mode == ColorMode.Theme)
                {
                    // Theme mode treats hc.Value as a ThemeColor key into the current scheme.
                    result = ColorHelper.ApplyTint(this.Book.Formats.Theme.Scheme.Colors[(ThemeColor)hc.Value], hc.Tint).ToArgb();
                }
                else if (hc.Mode == ColorMode.RGB)
                {
                    result = ColorHelper.ApplyTint(CellAddress.FromArgb(hc.Value), hc.Tint).ToArgb();
                }
                else if (hc.Mode == ColorMode.Index)
                {
                    result = this.Book.Formats.Palette.GetColor(hc.Value, hc.Tint).ToArgb();
                }
                else if (hc.Mode == ColorMode.Auto)
                {
                    result = foreground ? DefaultColors.Foreground.ToArgb() : DefaultColors.Background.ToArgb();
                }
            }

            return result;
        }

        /// <summary>
        /// Every branch inside the loop returns, so only the first range is examined. An empty
        /// sequence returns null.
        /// </summary>
        internal bool? GetFilterState(IEnumerable<CellRange> ranges)
        {
            foreach (var i in ranges)
            {
                // IsEntireColumn is tested first, so a range that is both whole-row and
                // whole-column takes the whole-sheet branch.
                if (i.IsEntireColumn)
                {
                    if (i.IsEntireRow)
                    {
                        // For the whole sheet, the row flags over all 1048576 rows and the column
                        // flags over all 16384 columns must both have a value and agree. Example:
                        // rows true and columns true gives true. Rows true and columns false, or
                        // any null, gives null.
                        var cs1 = this.GetRowFlag(0, 1048576);
                        if (cs1.HasValue)
                        {
                            cs1 = this.GetColumnFlag(0, 16384);
                            if (cs1.HasValue)
                            {
                                cs1 = this.GetRowFlag(0, 1048576);
                                var cs2 = this.GetColumnFlag(0, 16384);
                                if (cs1 == cs2)
                                {
                                    cs2 = this.GetRowFlag(0, 1048576);
                                    return cs2;
                                }
                            }
                        }
                        return default(bool?);
                    }
                    // A range made of whole columns depends only on the column flags of those
                    // columns.
                    return this.GetColumnFlag(i.Column, i.ColumnCount);
                }
                if (i.IsEntireRow)
                {
                    // A range made of whole rows depends only on the row flags of those rows.
                    return this.GetRowFlag(i.Row, i.RowCount);
                }
                {
                    // For a plain block, the same agreement rule is applied over the block's rows
                    // and its columns.
                    var cs1 = this.GetRowFlag(i.Row, i.RowCount);
                    if (cs1.HasValue)
                    {
                        cs1 = this.GetColumnFlag(i.Column, i.ColumnCount);
                        if (cs1.HasValue)
                        {
                            cs1 = this.GetRowFlag(i.Row, i.RowCount);
                            var cs2 = this.GetColumnFlag(i.Column, i.ColumnCount);
                            if (cs1 == cs2)
                            {
                                cs2 = this.GetRowFlag(i.Row, i.RowCount);
                                return cs2;
                            }
                        }
                    }
                    return default(bool?);
                }
            }

            return default;
        }

        /// <summary>
        /// A positive SheetIndex selects an external workbook at SheetIndex - 1 and then asks it
        /// for SheetIndex. Example: 2 gives ExternalBooks[1].GetSheet(2). Index 0 selects the first
        /// local sheet.
        /// </summary>
        public Drawing.IDrawingHost GetShape(CellResult reference)
        {
            if (reference.SheetIndex > 0)
            {
                return this.Book.ExternalBooks[reference.SheetIndex - 1].GetSheet(reference.SheetIndex);
            }

            return this.Book.Sheets[reference.SheetIndex];
        }

        public void ApplyChange(CellItem item)
        {
            this.Layout.Apply(item);
        }

        public string EvaluateText(object value, int row, int column, bool? formatExpression = default(bool?), bool ignoreFormat = false)
        {
            return this.Layout.GetText(value, row, column, formatExpression, TextSourceKind.General, true, false, ignoreFormat);
        }

        public CellItem CreateCellFormula(string formula, int row, int column, bool isArray, bool force = false)
        {
            return this.Layout.CreateFormula(formula, row, column, isArray, force);
        }

        public object EvaluateFormulaWithOptions(string formula, int row, int column, bool? formatExpression = default(bool?), bool ignoreFormat = false)
        {
            return this.Layout.EvaluateFormula(formula, row, column, formatExpression, ignoreFormat, FormulaKind.General, true, false);
        }

        /// <summary>
        /// Resolution is delegated to the workbook's calculation references, which also fill row
        /// and column.
        /// </summary>
        public CellResult ResolveReference(string text, ReferenceStyle style, string bookName, string sheetName, out int row, out int column)
        {
            return this.Book.Calculation.References.Resolve(text, style, bookName, sheetName, out row, out column);
        }

        /// <summary>
        /// The formula is evaluated at cell 0,0. rowRelative selects FormulaKind.RowRelative
        /// instead of General.
        /// </summary>
        public Object Evaluate(String formula, Boolean rowRelative = true)
        {
            var res = this.Layout.Evaluate(formula, 0, 0, rowRelative ? FormulaKind.RowRelative : FormulaKind.General);
            // Non-reference results are unwrapped into a plain value. A reference result is
            // returned as a new List holding a copy of its References.
            if (res.Kind != ResultKind.Reference)
                return res.GetValue();
            return new System.Collections.Generic.List<CellResult>(res.References);
        }

        public double GetScaledHeight(RenderTarget kind, int index) => this.GetAxisSize(kind, index, false);

        public double GetScaledHeightRange(RenderTarget kind, int start, int end) => this.GetTextWidth(kind, start, end, false);

        /// <summary>
        /// This always measures for the PDF target, with the final flag true, unlike
        /// GetScaledHeight which passes false.
        /// </summary>
        public double GetPdfHeight(int index)
        {
            return this.GetRowSize(RenderTarget.Pdf, index, true);
        }

        public double GetColumnWidth(int index, int count) => this.GetColumnPixelWidth(index, count, false);

        /// <summary>
        /// range.Top and range.Bottom are mapped through ColumnSpans, and range.Left and
        /// range.Right through RowSpans. The first pair becomes the row start and row count, the
        /// second the column start and count. Example: Top 3 to 5 and Bottom 7 to 12 give row start
        /// 5 and row count 7.
        /// </summary>
        public CellRange ToPhysicalRange(CellRange range)
        {
            var left = this.ColumnSpans.ToPhysical(range.Top);
            var right = this.ColumnSpans.ToPhysical(range.Bottom);
            var top = this.RowSpans.ToPhysical(range.Left);
            var bottom = this.RowSpans.ToPhysical(range.Right);
            return new CellRange(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// This is the inverse of ToPhysicalRange, using ToLogical on the same two span stores and
        /// building the result the same way.
        /// </summary>
        public CellRange ToLogicalRange(CellRange range)
        {
            var left = this.ColumnSpans.ToLogical(range.Top);
            var right = this.ColumnSpans.ToLogical(range.Bottom);
            var top = this.RowSpans.ToLogical(range.Left);
            var bottom = this.RowSpans.ToLogical(range.Right);
            return new CellRange(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Each span is materialized with ToList so it is enumerated only once. One CellRange is
        /// then added for every pair of a ColumnSpans span and a RowSpans span. Example: 2 spans by
        /// 3 spans yields 6 ranges.
        /// </summary>
        public CellRange3 CrossProductRanges(int row, int column, int rowCount, int columnCount)
        {
            var r = this.RowSpans.GetSpans(column, columnCount, true).ToList();
            var c1 = this.ColumnSpans.GetSpans(row, rowCount, true).ToList();
            var usedRanges = new CellRange3();
            for (var i = 0; i < c1.Count; i++)
            {
                for (var j = 0; j < r.Count; j++)
                {
                    usedRanges.Add(new CellRange(c1[i].Start, r[j].Start, c1[i].Length, r[j].Length));
                }
            }

            return usedRanges;
        }

        /// <summary>
        /// The text is formatted for a 1 x 1 region at row, column, and flag is passed through
        /// unchanged.
        /// </summary>
        public string GetTextWithFlag(int row, int column, bool flag)
        {
            return this.GetFormattedText(row, column, 1, 1, flag);
        }

        public string GetCellNote(int row, int column) => this.GetDisplayText(row, column, 1, 1);

        /// <summary>
        /// rows = true uses ColumnSpans and false uses RowSpans. GetIndexFrom below follows the
        /// same split.
        /// </summary>
        public int GetIndexOf(int index, bool rows)
        {
            if (rows)
                return this.ColumnSpans.GetIndexOf(index);

            return this.RowSpans.GetIndexOf(index);
        }

        public int GetIndexFrom(int index, bool rows)
        {
            if (rows)
                return this.ColumnSpans.GetIndexFrom(index);
            return this.RowSpans.GetIndexFrom(index);
        }

        #region Drawing host

        CellAddress Drawing.IDrawingHost2.GetColor(ColorValue color)
        {
            return this.Book.ToColor(color);
        }

        string Drawing.IDrawingHost2.GetThemeFontName(ThemeFont font)
        {
            // The theme font name is read from the scheme's font table through an indexer that
            // also takes the workbook.
            return this.Book.Formats.Theme.Scheme.Fonts[font, this.Book];
        }

        IStreamProvider Drawing.IDrawingHost2.GetStreamProvider()
        {
            // This returns the static Workbook2.StreamProvider, so every sheet shares one
            // provider.
            return Workbook2.StreamProvider;
        }

        /// <summary>
        /// The HyperlinkStore is created once and cached in hyperlinks.
        /// </summary>
        public Drawing.IRangeSource Range
        {
            get
            {
                if (this.hyperlinks == null)
                {
                    this.hyperlinks = new HyperlinkStore(this);
                }

                return this.hyperlinks;
            }
        }

        /// <summary>
        /// FormulaSet is an alias of Formulas2, so reading it can trigger the same lazy creation of
        /// the ImportResult.
        /// </summary>
        public IWorksheetCore FormulaSet => Formulas2;

        /// <summary>
        /// The getter creates a ShapeCollection when none is held. The setter can replace it, and
        /// assigning null makes the next get build a fresh, empty collection.
        /// </summary>
        public Drawing.ShapeCollection Shapes
        {
            get
            {
                if (this.filterHost == null)
                {
                    filterHost = new Drawing.ShapeCollection(this);
                }

                return this.filterHost;
            }

            set => this.filterHost = value;
        }

        /// <summary>
        /// This behaves the same way as Shapes, with a separate field. ExtendBoundsByShapes reads
        /// both collections.
        /// </summary>
        public Drawing.ShapeCollection BackgroundPictures
        {
            get
            {
                if (this.backgroundSource == null)
                {
                    backgroundSource = new Drawing.ShapeCollection(this);
                }

                return backgroundSource;
            }

            set => this.backgroundSource = value;
        }

        object IWorksheet2.Shapes
        {
            get => Shapes;
        }

        /// <summary>
        /// A new view is requested on every get, with the Data, Style, Axis, Comment and Merge
        /// flags combined.
        /// </summary>
        public Drawing.IUsedRange UsedRange
        {
            get
            {
                return this.GetUsedRangeView(UsedRangeType.Data | UsedRangeType.Style | UsedRangeType.Axis | UsedRangeType.Comment | UsedRangeType.Merge);
            }
        }

        /// <summary>
        /// Reading Comments goes through FormulaSet and so may create the ImportResult.
        /// </summary>
        public Drawing.DrawingObject Comments => this.FormulaSet.Comments;

        Drawing.ICommentSource Drawing.IDrawingHost.CommentSource
        {
            get
            {
                if (this.formulaSource == null)
                {
                    this.formulaSource = new ImportResult(this);
                }

                // The cast uses as, so null is returned if the shared ImportResult does not
                // implement ICommentSource.
                return this.formulaSource as Drawing.ICommentSource;
            }
        }

        /// <summary>
        /// Each access builds a new list by casting every thread. Cast throws InvalidCastException
        /// if an element is not an IThreadedComment.
        /// </summary>
        public System.Collections.Generic.List<Drawing.IThreadedComment> CommentsThreaded
        {
            get
            {
                return
                    this.Validations.CommentThreads.Cast<Drawing.IThreadedComment>()
                        .ToList();
            }
        }

        /// <summary>
        /// Reading Category always throws InvalidOperationException.
        /// </summary>
        Drawing.ShapeCategory Drawing.IDrawingHost2.Category
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        #endregion

        public WorkbookFormats BookData => this.Book.Formats;

        /// <summary>
        /// The StreamWriter uses a 1024-char buffer and leaveOpen true. Disposing it flushes the
        /// text but leaves the caller's stream open.
        /// </summary>
        public void WriteCsv(Stream stream, CsvWriteOptions options)
        {
            using (var sw = new StreamWriter(stream, options.Encoding, 1024, true))
            {
                this.WriteCsvBody(sw, options);
            }
        }

        public void WriteCsvBody(StreamWriter writer, CsvWriteOptions options)
        {
            string rowSeparator = options.RowSeparator;
            string fieldSeparator = options.ColumnSeparator;
            char quote = options.QuoteChar;
            // Only UsedRangeType.Data counts, so formatting or drawings alone do not add rows or
            // columns to the output.
            var ur = GetUsedRange(UsedRangeType.Data, default(CellRange?), ExportMode.Default, false);
            int sr = ur.Row;
            int sc = ur.Column;
            int rowCount = ur.RowCount;
            int columnCount = ur.ColumnCount;
            // A sheet with no data writes a single row separator and nothing else.
            if (rowCount == 0 || columnCount == 0)
            {
                writer.Write(rowSeparator);
                return;
            }

            // Without trimming, output starts at row 0 and column 0 and runs to the used range's
            // far edges. Example: used Row 2 with RowCount 3 gives rowCount 5, where rows 0 and 1
            // become empty lines.
            if (!options.TrimLeadingBlankRowAndColumn)
            {
                sr = 0;
                sc = 0;
                rowCount = ur.Row + ur.RowCount;
                columnCount = ur.Column + ur.ColumnCount;
            }

            // helper provides the number format for each cell. It is built once from the used
            // range and queried per cell.
            var helper = this.GetNumberFormats(ur);
            var culture = this.Book.Culture;
            // values is reused for every row. ReadRow fills columnCount entries starting at column
            // sc.
            var values = new object[columnCount];
            // The last column is written separately, so fields are joined by the field separator
            // and each row ends with the row separator, with no trailing field separator.
            int last = columnCount - 1;
            var valueQuoteType = options.ValueQuoteType;
            bool escapeFormula = options.EscapeFormula;
            // The forced columns become a set of absolute sheet column numbers, matched against
            // fc. When no set exists, null is passed, so the option's own quote type applies.
            var forceQuote = options.ForceQuoteColumns != null
                ? new System.Collections.Generic.HashSet<int>(options.ForceQuoteColumns)
                : null;
            for (int r = 0; r < rowCount; r++)
            {
                // Leading rows above the used range produce only a row separator, without reading
                // any cells.
                if (!options.TrimLeadingBlankRowAndColumn && r < ur.Row)
                {
                    writer.Write(rowSeparator);
                    continue;
                }

                var row = sr + r;
                this.Pivots.ReadRow(row, sc, columnCount, values);

                var fc = sc;
                for (int i = 0; i < last; i++, fc++)
                {
                    var value = values[i];
                    var format = helper.Get(row, fc);
                    this.WriteValue(
                        writer,
                        valueQuoteType,
                        fieldSeparator,
                        quote,
                        format,
                        culture,
                        value,
                        rowSeparator,
                        escapeFormula,
                        forceQuote?.Contains(fc));
                    writer.Write(fieldSeparator);
                }
                {
                    var format = helper.Get(row, fc);
                    var value = values[last];
                    this.WriteValue(
                        writer,
                        valueQuoteType,
                        fieldSeparator,
                        quote,
                        format,
                        culture,
                        value,
                        rowSeparator,
                        escapeFormula,
                        forceQuote?.Contains(fc));
                    writer.Write(rowSeparator);
                }
            }
        }

        
        /// <summary>
        /// The value is formatted and written in priority order. The quote override comes first,
        /// then null, then numbers formatted for the culture, then General text, then the cell's
        /// own number format.
        /// </summary>
        private void WriteValue(
            StreamWriter writer,
            ValueQuoteType quoteMode,
            string fieldSeparator,
            char quote,
            string format,
            FormatContext culture,
            Object value,
            string rowSeparator,
            bool escapeFormula,
            bool? forceQuote)
        {
            var quoteType = quoteMode;
            // A per-column override wins over quoteMode: true forces Always and false forces
            // Normal.
            if (forceQuote != null)
            {
                if (forceQuote == true)
                {
                    quoteType = ValueQuoteType.Always;
                }
                else
                {
                    quoteType = ValueQuoteType.Normal;
                }
            }
            // A null value writes an empty field, or an empty quoted pair when the quote type is
            // Always.
            if (value == null)
            {
                if (quoteType == ValueQuoteType.Always)
                {
                    writer.Write(quote);
                    writer.Write(quote);
                }
                return;
            }
            if (ValueHelper.IsValueNumeric(value))
            {
                string r;
                // This path is used only when the culture formatting returns text. Otherwise the
                // value falls through to the General and format handling below.
                if ((r = ValueHelper.FormatValue(value, culture)) != null)
                {
                    r = EscapeCsvFormula(r, escapeFormula);
                    WriteQuoted(writer, quoteType, fieldSeparator, quote, rowSeparator, r);
                    return;
                }
            }
            // With no format, or General, NumberText output is written directly. Quote characters
            // inside it are not doubled, and EscapeCsvFormula is not applied on this path.
            if (format == null || format == "General")
            {
                string s;
                if ((s = NumberText.Format(value, ".", ",")) != null)
                {
                    if (quoteType == ValueQuoteType.Always)
                    {
                        writer.Write(quote);
                        writer.Write(s);
                        writer.Write(quote);
                    }
                    else
                    {
                        writer.Write(s);
                    }
                    return;
                }
            }
            // Any other format is normalized and applied with the culture, then escaped and quoted
            // like numeric text.
            format = FormatStringHelper.Normalize(format);
            string t = FormatWithCulture(format, value, culture);
            t = EscapeCsvFormula(t, escapeFormula);
            WriteQuoted(writer, quoteType, fieldSeparator, quote, rowSeparator, t);
        }

        /// <summary>
        /// Example: with escapeFormula, "=SUM(A1)" becomes "'=SUM(A1)". The numeric path passes
        /// through here too, so "-5" becomes "'-5".
        /// </summary>
        private static string EscapeCsvFormula(string text, bool escapeFormula)
        {
            if (!NeedsFormulaEscape(text, escapeFormula))
                return text;
            return PrefixWithQuote(text);
        }

        private static string PrefixWithQuote(string text)
        {
            return "'" + text;
        }

        private static bool NeedsFormulaEscape(string text, bool escapeFormula)
        {
            // Empty or null text is never prefixed, and nothing is prefixed when escapeFormula is
            // false.
            return escapeFormula && !string.IsNullOrEmpty(text) && IsFormulaPrefixChar(text[0]);
        }

        /// <summary>
        /// The prefix characters are tab, LF, CR and + - = @, plus the full-width forms of those
        /// four symbols.
        /// </summary>
        private static bool IsFormulaPrefixChar(Char ch)
        {
            switch (ch)
            {
                case '\t':
                case '\n':
                case '\r':
                case '+':
                case '-':
                case '=':
                case '@':
                case '＋':
                case '－':
                case '＝':
                case '＠':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every quoting branch doubles inner quote characters. A ValueQuoteType not listed below
        /// hits default and writes nothing at all.
        /// </summary>
        private static void WriteQuoted(StreamWriter writer, ValueQuoteType quoteType, string fieldSeparator, char quoteChar, string rowSeparator, string text)
        {
            var quote = quoteChar.ToString();
            switch (quoteType)
            {
                default:
                    return;
                case ValueQuoteType.Normal:
                    // Normal quotes the text only when it contains the quote character, the field
                    // separator, the row separator or LF. Example: a"b becomes "a""b".
                    if (text.Contains(quote) || text.Contains(fieldSeparator) || text.Contains(rowSeparator) || text.Contains('\n'))
                    {
                        writer.Write(quoteChar);
                        writer.Write(text.Replace(quote, quote + quote));
                        writer.Write(quoteChar);
                    }
                    else
                    {
                        writer.Write(text);
                    }
                    return;
                case ValueQuoteType.Always:
                    writer.Write(quoteChar);
                    writer.Write(text.Replace(quote, quote + quote));
                    writer.Write(quoteChar);
                    return;
                // Minimum quotes only text that starts with the quote character or contains the
                // field separator. Line breaks alone do not trigger quoting.
                case ValueQuoteType.Minimum:
                    if (text.StartsWith(quote, StringComparison.Ordinal) || text.Contains(fieldSeparator))
                    {
                        writer.Write(quoteChar);
                        writer.Write(text.Replace(quote, quote + quote));
                        writer.Write(quoteChar);
                    }
                    else
                    {
                        writer.Write(text);
                    }
                    return;
                case ValueQuoteType.Never:
                    writer.Write(text);
                    return;
            }
        }

        public void ReadCsv(Stream stream, ParseOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            // A non-readable stream is rejected with the same exception type as a null one.
            if (!stream.CanRead)
            {
                throw new ArgumentNullException("stream");
            }
            // Loading is bracketed by BeginLoad with the current column count and EndLoad(false).
            // EndLoad runs after parsing has returned.
            this.Tables.BeginLoad(this.Pivots.ColumnCount);
            // ArrayPool may hand back an array larger than 65536, and the reading code uses
            // buffer.Length, so any extra space is used. The array goes back to the pool in
            // finally, even when parsing throws.
            var buf = ArrayPool<char>.Shared.Rent(65536);
            try
            {
                this.ParseCsv(new StreamReader(stream, options.Encoding), options, buf);
            }
            finally
            {
                ArrayPool<char>.Shared.Return(buf);
            }
            this.Tables.EndLoad(false);
        }

        /// <summary>
        /// Three fields are shared with ParseCsv: rowOffset is the scan position, bufferStart the
        /// first char of the pending field, and bufferEnd one past the last valid char. The method
        /// returns false when the reader yields no more characters.
        /// </summary>
        private bool FillReadBuffer(bool keepPending, StreamReader reader, char[] buffer)
        {
            if (keepPending)
            {
                // keepPending moves the unfinished field to the front so it stays contiguous.
                // Example: bufferStart 60000 and rowOffset 65536 move 5536 chars, then reading
                // resumes at index 5536.
                var len = rowOffset - bufferStart;
                if (len > 0)
                {
                    Array.Copy(buffer, bufferStart, buffer, 0, len);
                    bufferStart = 0;
                    rowOffset = len;
                }
                else
                {
                    bufferStart = 0;
                    rowOffset = 0;
                }
            }
            else
            {
                // Without keepPending the buffer is simply overwritten from index 0, and
                // bufferStart is not reset.
                rowOffset = 0;
            }
            var readLen = reader.Read(buffer, rowOffset, buffer.Length - rowOffset);
            bufferEnd = rowOffset + readLen;
            if (readLen <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This is a character state machine. Each completed field is passed to ParseCell as the
        /// buffer slice from bufferStart to an inclusive end index, and the separators that follow
        /// advance column and row.
        /// </summary>
        private void ParseCsv(StreamReader reader, ParseOptions options, char[] buffer)
        {
            int row = 0;
            int column = 0;
            bool inQuote = false;
            var columnSeparator = options.ColumnSeparator.ToCharArray();
            var rowSeparator = options.RowSeparator.ToCharArray();
            char quote = options.QuoteChar;
            // isCsv turns on a single-character fast path, used only with a comma separator and
            // one of three newline row separators. Every other combination matches separators
            // through MatchPattern.
            bool isCsv = false;
            if (options.ColumnSeparator == ",")
            {
                if (options.RowSeparator == "\r\n" || options.RowSeparator == "\n" || options.RowSeparator == "\n\r")
                {
                    isCsv = true;
                }
            }
            // An empty stream returns at once, without calling ParseCell or setting RowCount.
            if (!this.FillReadBuffer(false, reader, buffer))
            {
                return;
            }
            var culture = this.Book.Culture;
            var engine = this.ActiveCellStore;
            while (true)
            {
                // When the scan reaches the end of the data, the buffer is refilled keeping the
                // pending field. At end of input the last field is flushed only in the first
                // branch. Pivots.RowCount becomes row + 1 in both branches.
                if (this.rowOffset == bufferEnd)
                {
                    bool refilled = false;
                    if (bufferEnd < buffer.Length - 1)
                    {
                        if (!this.FillReadBuffer(true, reader, buffer))
                        {
                            this.ParseCell(row, column, buffer, bufferStart, this.rowOffset - 1, options, culture, engine);
                            this.Pivots.RowCount = row + 1;
                            return;
                        }
                        refilled = true;
                    }
                    if (!refilled)
                    {
                        if (!this.FillReadBuffer(true, reader, buffer))
                        {
                            this.Pivots.RowCount = row + 1;
                            return;
                        }
                    }
                    // Scanning restarts at index 0, so the pending characters moved to the front
                    // are scanned again.
                    this.rowOffset = 0;
                }
                var ch = buffer[this.rowOffset];

                // The byte-order mark U+FEFF and the replacement char U+FFFD are skipped, and
                // bufferStart moves past them so they never enter a field.
                if (ch == '\ufeff' || ch == '\ufffd')
                {
                    this.rowOffset++;
                    bufferStart = this.rowOffset;
                }
                else if (ch != quote && inQuote == false)
                {
                    if (isCsv)
                    {
                        // A comma ends a field and moves to the next column. LF ends the row. CR
                        // ends the field without changing row or column, so CRLF also makes an
                        // empty-span ParseCell call at the same column before row advances.
                        if (ch == ',' || ch == '\r' || ch == '\n')
                        {
                            this.ParseCell(row, column, buffer, bufferStart, this.rowOffset - 1, options, culture, engine);
                            if (ch == ',')
                            {
                                column++;
                            }
                            else if (ch == '\n')
                            {
                                row++;
                                column = 0;
                            }
                            this.rowOffset++;
                            bufferStart = this.rowOffset;
                        }
                        else
                        {
                            this.rowOffset++;
                        }
                    }
                    else
                    {
                        // A MatchPattern result of 1 means the column separator was found. Any
                        // other non-zero result is treated as the row separator, and the scan
                        // skips the matched separator's length.
                        int match = this.MatchPattern(rowSeparator, columnSeparator, buffer);
                        if (match != 0)
                        {
                            this.ParseCell(row, column, buffer, bufferStart, this.rowOffset - 1, options, culture, engine);
                            if (match == 1)
                            {
                                column++;
                                this.rowOffset += columnSeparator.Length;
                            }
                            else
                            {
                                row++;
                                column = 0;
                                this.rowOffset += rowSeparator.Length;
                            }
                            bufferStart = this.rowOffset;
                        }
                        else
                        {
                            this.rowOffset++;
                        }
                    }
                }
                else if (ch == quote)
                {
                    // An opening quote counts only at the very start of a field. The field's text
                    // then begins just after it.
                    if (inQuote == false && bufferStart == this.rowOffset)
                    {
                        inQuote = true;
                        this.rowOffset++;
                        bufferStart = this.rowOffset;
                    }
                    else
                    {
                        // Any other quote is treated as a possible closing quote, and the next
                        // character decides. If the input ends right after it, the field is
                        // flushed without its final char, the quote, and loading stops.
                        this.rowOffset++;
                        if (this.rowOffset == bufferEnd)
                        {
                            if (!this.FillReadBuffer(true, reader, buffer))
                            {
                                this.ParseCell(row, column, buffer, bufferStart, this.rowOffset - 2, options, culture, engine);
                                this.Pivots.RowCount = row + 1;
                                return;
                            }
                        }
                        var next = buffer[this.rowOffset];
                        if (!isCsv)
                        {
                            int nextMatch = this.MatchPattern(rowSeparator, columnSeparator, buffer);
                            // A doubled quote is an escaped quote. The second one is overwritten
                            // with NUL, and that NUL stays inside the slice handed to ParseCell.
                            // Example: a""b is scanned as a, quote, NUL, b.
                            if (next == quote)
                            {
                                buffer[this.rowOffset] = '\u0000';
                            }
                            else if (nextMatch != 0)
                            {
                                // A quoted field ends before its closing quote. In an unquoted
                                // field the stray quote itself stays as the field's last char.
                                int end = inQuote ? this.rowOffset - 2 : this.rowOffset - 1;
                                inQuote = false;
                                this.ParseCell(row, column, buffer, bufferStart, end, options, culture, engine);
                                if (nextMatch == 1)
                                {
                                    column++;
                                    this.rowOffset += columnSeparator.Length;
                                }
                                else if (nextMatch == 2)
                                {
                                    row++;
                                    column = 0;
                                    this.rowOffset += rowSeparator.Length;
                                }
                                bufferStart = this.rowOffset;
                            }
                        }
                        else //csv
                        {
                            // The comma-and-newline handling here mirrors the unquoted fast path,
                            // but the end index is always rowOffset - 2, which drops the char just
                            // before the separator.
                            if (next == quote)
                            {
                                buffer[this.rowOffset] = '\u0000';
                            }
                            else if (next == ',' || next == '\r' || next == '\n')
                            {
                                inQuote = false;
                                this.ParseCell(row, column, buffer, bufferStart, this.rowOffset - 2, options, culture, engine);
                                if (next == ',')
                                {
                                    column++;
                                }
                                else if (next == '\n')
                                {
                                    row++;
                                    column = 0;
                                }
                                this.rowOffset++;
                                bufferStart = this.rowOffset;
                            }
                        }
                    }
                }
                else
                {
                    // Inside a quoted field, every character other than the quote is kept,
                    // including separators and line breaks.
                    this.rowOffset++;
                }
            }
        }
    }
}
