/*
 * Applies cell formats and borders, sets up frozen and split panes with one selection per pane
 * region, clears chosen parts of cell ranges, and computes a sheet's used range by merging extents
 * from many stores. The single-cell formatting methods create the layout engine on first use and
 * keep it in a field that the refresh path and number-format lookup also read. FreezePanes and
 * SplitPanes both replace the view's pane and rebuild its selection list, and calling either with
 * 0, 0 removes the pane and keeps the current selection. GetUsedRange starts from sentinel bounds,
 * lets each requested source widen them, and writes only the result fields that some source moved.
 * The explicit IWorksheet4 members answer lookups by table name, cell format index and hit-test
 * area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    partial class Worksheet2
    {

        /// <inheritdoc/>
        public void SetRowsOutline(int row, int column, CellFormat4 format, bool notify = true)
        {
            // Steps run in a fixed sequence: ChartObjects.Recalculate, then the layout-engine
            // write, then the font pass over rich text runs, then the picture notice.
            ChartObjects.Recalculate();

            // layoutEngine is created lazily from Book.kh and kept in the field; SetColumnsFormat
            // creates it the same way, and dn only refreshes it when it already exists.
            if (layoutEngine == null)
                layoutEngine = this.Book.kh.CreateFormatStore(this);
            layoutEngine.ApplyFormatRange(row, column, format, notify, false);

            // The font pass runs only when the format's appliedFlags include the Font bit, so a
            // format that carries no font skips it.
            if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font)
            {
                int stringId = ChartObjects.GetStringIdAt(row, column);
                // The string id read from ChartObjects decides the path: only when Book.Defaults.f
                // accepts it are the runs from Book.Defaults.d updated, so a cell without such an
                // id gets only the layout-engine change.
                if (Book.Defaults.f(stringId))
                {
                    foreach (RichTextRun item in Book.Defaults.d(stringId))
                    {
                        // Null entries in the run sequence are skipped; every other run receives
                        // format.Font through its nar member.
                        if (item != null)
                            item.nar.aqg(format.Font, true);
                    }

                    // GetCellFormat is called after the runs change, and its result is not used
                    // here.
                    layoutEngine.GetCellFormat(row, column);
                }
            }

            // Pictures are notified only when the FormatCode bit is set and
            // Pictures.FollowsNumberFormats is true; the notice wraps the cell in a one-row,
            // one-column range.
            if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && Pictures.FollowsNumberFormats)
                Pictures.OnCellsFormatted(new List<CellRange5> { new CellRange5(row, column, 1, 1) }, format);
        }

        /// <inheritdoc/>
        public void SetRangesOutline(IEnumerable<CellRange5> ranges, CellFormat4 format, bool notify = true)
        {
            // The format goes to Charts for all ranges in one call, and Pictures is then notified.
            // Unlike SetRowsOutline, this path does not check Pictures.FollowsNumberFormats before
            // the notice.
            Charts.ApplyStyle(ranges, format, notify);

            if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
            {
                Pictures.OnCellsFormatted(ranges, format);
            }
        }

        public void SetRangesFormat(IEnumerable<CellRange5> ranges, BorderCollection border, bool notify = true)
        {
            // Borders for several ranges go to Charts in one call, together with the workbook's
            // AutoSave value.
            Charts.ApplyBorder(ranges, border, notify, Book.AutoSave);
        }

        public void SetColumnsFormat(int row, int column, BorderCollection border, bool notify = true)
        {
            // Shares the lazily created layoutEngine with SetRowsOutline; the border is handed to
            // ApplyFontRange together with Book.AutoSave.
            if (layoutEngine == null)
                layoutEngine = this.Book.kh.CreateFormatStore(this);
            layoutEngine.ApplyFontRange(row, column, border, notify, Book.AutoSave);
        }

        #region ----XlSheet

        /// <inheritdoc/>
        public int FreezeRow
        {
            get
            {
                PaneSettings pane = SheetView.Pane;
                // Reports SheetView.ScrollTop only when a pane exists in Frozen or FrozenSplit
                // state; a null pane or a pane in any other state reads as 0. FreezePanes compares
                // its arguments with this value.
                return pane != null && (pane.State == PaneType.Frozen || pane.State == PaneType.FrozenSplit) ? SheetView.ScrollTop : 0;
            }
        }

        /// <inheritdoc/>
        public int FreezeColumn
        {
            get
            {
                PaneSettings pane = SheetView.Pane;
                // Mirrors FreezeRow using ScrollLeft, so both read 0 together whenever the pane is
                // missing or not frozen.
                return pane != null && (pane.State == PaneType.Frozen || pane.State == PaneType.FrozenSplit) ? SheetView.ScrollLeft : 0;
            }
        }

        /// <inheritdoc/>
        public void FreezePanes(int row, int column)
        {
            // The current values are read first, so a repeated call with the same row and column
            // returns without touching the view. Both read 0 when no frozen pane exists, so
            // FreezePanes(0, 0) does nothing in that state.
            int frozenRow = FreezeRow;
            int frozenColumn = FreezeColumn;

            if (row == frozenRow && column == frozenColumn)
                return;

            // Negative arguments are clamped only after the early-exit check. For example,
            // FreezePanes(-1, 0) on an unfrozen sheet passes the check and then continues as 0, 0
            // into the reset branch.
            if (row < 0) row = 0;
            if (column < 0) column = 0;

            var view = SheetView;
            // Any nonzero row or column builds a new frozen pane; when both are zero the pane is
            // removed instead.
            if (row != 0 || column != 0)
            {
                // All existing selections are dropped. The frozen branch does not keep the current
                // selection and instead adds one single-cell selection per pane region below.
                view.Selections.Clear();
                view.Pane = new PaneSettings();
                view.Pane.State = PaneType.Frozen;
                // FrozenRows is derived from the column argument minus Margins.Y, and
                // FrozenColumns from the row argument minus Margins.X, each floored at 0. With
                // margins (0, 0), FreezePanes(3, 2) gives FrozenRows 2 and FrozenColumns 3.
                view.Pane.FrozenRows = column - view.Margins.Y < 0 ? 0 : column - view.Margins.Y;
                view.Pane.FrozenColumns = row - view.Margins.X < 0 ? 0 : row - view.Margins.X;
                // FreezeOffset keeps the clamped arguments themselves, not the margin-adjusted
                // counts; the bottom and right selections below take their active cells from it.
                view.Pane.FreezeOffset = new IntPoint { X = row, Y = column };

                // Anchor and selection count follow the two counts. FrozenRows 0 with
                // FrozenColumns nonzero gives BottomLeft and two selections, and the reverse gives
                // TopRight and two selections. Every other case, including both counts 0 when the
                // arguments equal the margins, gives BottomRight and four selections.
                if (view.Pane.FrozenRows == 0 && view.Pane.FrozenColumns != 0)
                {
                    view.Pane.Anchor = PaneRegion.BottomLeft;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    // The top-left selection always starts at the margin cell (Margins.X,
                    // Margins.Y) as a 1 by 1 range.
                    topLeft.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Margins.Y };
                    topLeft.Ranges = new List<CellRange5> { new CellRange5(topLeft.ActiveCell.X, topLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topLeft);
                    Selection2 bottomLeft = new Selection2();
                    bottomLeft.Anchor = PaneRegion.BottomLeft;
                    // With margins (0, 0), FreezePanes(3, 0) gives FrozenColumns 3 and FrozenRows
                    // 0, so this BottomLeft selection becomes active at (3, 0).
                    bottomLeft.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Margins.Y };
                    bottomLeft.Ranges = new List<CellRange5> { new CellRange5(bottomLeft.ActiveCell.X, bottomLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomLeft);
                }
                else if (view.Pane.FrozenRows != 0 && view.Pane.FrozenColumns == 0)
                {
                    view.Pane.Anchor = PaneRegion.TopRight;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    topLeft.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Margins.Y };
                    topLeft.Ranges = new List<CellRange5> { new CellRange5(topLeft.ActiveCell.X, topLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topLeft);
                    Selection2 topRight = new Selection2();
                    topRight.Anchor = PaneRegion.TopRight;
                    // The TopRight selection takes its Y from FreezeOffset.Y and its X from
                    // Margins.X.
                    topRight.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Pane.FreezeOffset.Y };
                    topRight.Ranges = new List<CellRange5> { new CellRange5(topRight.ActiveCell.X, topRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topRight);
                }
                else
                {
                    view.Pane.Anchor = PaneRegion.BottomRight;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    topLeft.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Margins.Y };
                    topLeft.Ranges = new List<CellRange5> { new CellRange5(topLeft.ActiveCell.X, topLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topLeft);
                    Selection2 topRight = new Selection2();
                    topRight.Anchor = PaneRegion.TopRight;
                    topRight.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Pane.FreezeOffset.Y };
                    topRight.Ranges = new List<CellRange5> { new CellRange5(topRight.ActiveCell.X, topRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topRight);
                    Selection2 bottomLeft = new Selection2();
                    bottomLeft.Anchor = PaneRegion.BottomLeft;
                    bottomLeft.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Margins.Y };
                    bottomLeft.Ranges = new List<CellRange5> { new CellRange5(bottomLeft.ActiveCell.X, bottomLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomLeft);
                    Selection2 bottomRight = new Selection2();
                    bottomRight.Anchor = PaneRegion.BottomRight;
                    // The BottomRight selection is the only one placed at the full FreezeOffset.
                    bottomRight.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Pane.FreezeOffset.Y };
                    bottomRight.Ranges = new List<CellRange5> { new CellRange5(bottomRight.ActiveCell.X, bottomRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomRight);
                }
            }
            else
            {
                // The current ranges and active cell are captured before the pane and the
                // selection list are reset. They are then re-added as the only selection, so
                // unfreezing keeps the current selection.
                var list = Selection.Ranges;
                var activeCell = Selection.ActiveCell;

                view.Pane = null;
                view.Selections.Clear();
                Selection2 selection = new Selection2();
                selection.Ranges = list;
                selection.ActiveCell = activeCell;
                view.Selections.Add(selection);
            }
        }

        /// <inheritdoc/>
        public void UnfreezePanes()
        {
            // Delegates to FreezePanes(0, 0), which reaches the reset branch only when FreezeRow
            // or FreezeColumn currently reads nonzero.
            FreezePanes(0, 0);
        }

        /// <inheritdoc/>
        public int FreezeTrailingRow
        {
            get
            {
                // The trailing row count is kept in the view's ZoomScale field, which
                // FreezeTrailingPanes writes.
                ViewOptions view = SheetView;
                return view.ZoomScale;
            }
        }

        /// <inheritdoc/>
        public int FreezeTrailingColumn
        {
            get
            {
                // Reads ZoomScaleNormal, the field that FreezeTrailingPanes fills from the column
                // argument.
                ViewOptions view = SheetView;
                return view.ZoomScaleNormal;
            }
        }

        /// <inheritdoc/>
        public void FreezeTrailingPanes(int row, int column)
        {
            // Column goes into ZoomScaleNormal and row into ZoomScale, with no clamping or early
            // exit here; UnfreezeTrailingPanes clears both by passing 0, 0.
            var view = SheetView;
            view.ZoomScaleNormal = column;
            view.ZoomScale = row;
        }

        /// <inheritdoc/>
        public void UnfreezeTrailingPanes()
        {
            FreezeTrailingPanes(0, 0);
        }

        /// <inheritdoc/>
        public Color FrozenLineColor
        {
            // The color is kept in SheetView.Scaling as a ColorValue; the getter and setter
            // convert through explicit casts in each direction.
            get => (Color)SheetView.Scaling;
            set => SheetView.Scaling = (ColorValue)value;
        }

        /// <inheritdoc/>
        public int SplitRow
        {
            get
            {
                var pane = SheetView.Pane;
                // The split row is only reported while the pane state is Frozen. The stored extent
                // is divided by 20 (the twentieths of a point SplitPanes stores) and turned back into a row index on screen, minus one; any
                // other state reads as 0.
                return pane != null && pane.State == PaneType.Frozen ? this.GetRowIndexAt(pane.FrozenColumns / 20d, RenderTarget.Screen) - 1 : 0;
            }
        }

        /// <inheritdoc/>
        public int SplitColumn
        {
            get
            {
                var pane = SheetView.Pane;
                // Reads FrozenRows, the horizontal extent that SplitPanes stores in twentieths,
                // divides it by 20 and maps it to a screen column index. No minus one is applied
                // here, unlike SplitRow, and states other than Frozen read 0.
                return pane != null && pane.State == PaneType.Frozen ? GetColumnIndexAt(pane.FrozenRows / 20d, RenderTarget.Screen) : 0;
            }
        }

        /// <inheritdoc/>
        public void SplitPanes(int row, int column)
        {
            // SplitRow and SplitColumn are read first, so a call that matches them returns without
            // changes.
            var splitRow = SplitRow;
            var splitColumn = SplitColumn;

            if (row == splitRow && column == splitColumn)
                return;

            // Negative arguments become 0 only after that comparison.
            if (row < 0) row = 0;
            if (column < 0) column = 0;

            var view = SheetView;
            if (row != 0 || column != 0)
            {
                // Unlike FreezePanes, the split branch captures the current selection before
                // clearing, so the top-left pane keeps it.
                var list = Selection.Ranges;
                var activeCell = Selection.ActiveCell;
                view.Selections.Clear();
                view.Pane = new PaneSettings();
                view.Pane.State = PaneType.Split;
                // FrozenRows stores the width of the column span starting at Margins.Y, divided by
                // 96, multiplied by 72 and then by 20, truncated, plus 390. A width of 128 gives
                // 128 / 96 * 72 * 20 = 1920, stored as 2310. A zero column argument stores 0 and
                // skips the measurement.
                view.Pane.FrozenRows = column == 0 ? 0 : (int)(this.GetColumnWidthInUnits(RenderTarget.Screen, view.Margins.Y, column, false) / 96d * 72d * 20d) + 390;
                // FrozenColumns stores GetRowHeightRange(Margins.X, row + 1) times 20, truncated
                // to int, so a height of 30.0 is stored as 600. These are the twentieths that
                // SplitRow divides back out.
                view.Pane.FrozenColumns = row == 0 ? 0 : (int)(this.GetRowHeightRange(view.Margins.X, row + 1) * 20d);
                // Here FreezeOffset is the margins plus the arguments, whereas FreezePanes stores
                // the arguments alone.
                view.Pane.FreezeOffset = new IntPoint { X = view.Margins.X + row, Y = view.Margins.Y + column };
                // Anchor and selection layout follow the same three-way choice as FreezePanes,
                // except that the top-left selection reuses the captured ranges and active cell.
                if (view.Pane.FrozenRows == 0 && view.Pane.FrozenColumns != 0)
                {
                    view.Pane.Anchor = PaneRegion.BottomLeft;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    topLeft.ActiveCell = activeCell;
                    topLeft.Ranges = list;
                    view.Selections.Add(topLeft);
                    Selection2 bottomLeft = new Selection2();
                    bottomLeft.Anchor = PaneRegion.BottomLeft;
                    bottomLeft.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Margins.Y };
                    bottomLeft.Ranges = new List<CellRange5> { new CellRange5(bottomLeft.ActiveCell.X, bottomLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomLeft);
                }
                else if (view.Pane.FrozenRows != 0 && view.Pane.FrozenColumns == 0)
                {
                    view.Pane.Anchor = PaneRegion.TopRight;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    topLeft.ActiveCell = activeCell;
                    topLeft.Ranges = list;
                    view.Selections.Add(topLeft);
                    Selection2 topRight = new Selection2();
                    topRight.Anchor = PaneRegion.TopRight;
                    topRight.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Pane.FreezeOffset.Y };
                    topRight.Ranges = new List<CellRange5> { new CellRange5(topRight.ActiveCell.X, topRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topRight);
                }
                else
                {
                    view.Pane.Anchor = PaneRegion.BottomRight;
                    Selection2 topLeft = new Selection2();
                    topLeft.Anchor = PaneRegion.TopLeft;
                    topLeft.ActiveCell = activeCell;
                    topLeft.Ranges = list;
                    view.Selections.Add(topLeft);
                    Selection2 topRight = new Selection2();
                    topRight.Anchor = PaneRegion.TopRight;
                    topRight.ActiveCell = new IntPoint { X = view.Margins.X, Y = view.Pane.FreezeOffset.Y };
                    topRight.Ranges = new List<CellRange5> { new CellRange5(topRight.ActiveCell.X, topRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(topRight);
                    Selection2 bottomLeft = new Selection2();
                    bottomLeft.Anchor = PaneRegion.BottomLeft;
                    bottomLeft.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Margins.Y };
                    bottomLeft.Ranges = new List<CellRange5> { new CellRange5(bottomLeft.ActiveCell.X, bottomLeft.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomLeft);
                    Selection2 bottomRight = new Selection2();
                    bottomRight.Anchor = PaneRegion.BottomRight;
                    bottomRight.ActiveCell = new IntPoint { X = view.Pane.FreezeOffset.X, Y = view.Pane.FreezeOffset.Y };
                    bottomRight.Ranges = new List<CellRange5> { new CellRange5(bottomRight.ActiveCell.X, bottomRight.ActiveCell.Y, 1, 1) };
                    view.Selections.Add(bottomRight);
                }
            }
            else
            {
                // Removing the split keeps the current selection as the only one, as in
                // FreezePanes.
                var list = Selection.Ranges;
                var activeCell = Selection.ActiveCell;

                view.Pane = null;
                view.Selections.Clear();
                Selection2 selection = new Selection2();
                selection.Ranges = list;
                selection.ActiveCell = activeCell;
                view.Selections.Add(selection);
            }
        }

        /// <inheritdoc/>
        public void UnsplitPanes()
        {
            // Delegates to SplitPanes(0, 0), which returns early when SplitRow and SplitColumn
            // already read 0.
            SplitPanes(0, 0);
        }

        #endregion

        #region ----XlSheetOutlines

        /// <inheritdoc/>
        public bool IsRangesAll(IEnumerable<CellRange5> ranges, bool rows)
        {
            // Starts true and turns false at the first range whose rows, or columns when rows is
            // false, are not all hidden. GetValueOrDefault makes a null hidden flag count as not
            // hidden, and an empty sequence returns true.
            var collapsed = true;
            foreach (CellRange5 range in ranges)
            {
                if (rows)
                {
                    if (Rows.GetHiddenFlag(range.Row, range.RowCount).GetValueOrDefault())
                        continue;
                    else
                    {
                        collapsed = false;
                        break;
                    }
                }
                else
                {
                    if (Columns.GetHiddenFlag(range.Column, range.ColumnCount).GetValueOrDefault())
                        continue;
                    else
                    {
                        collapsed = false;
                        break;
                    }
                }
            }

            return collapsed;
        }

        /// <inheritdoc/>
        public void SetRangesBool(IEnumerable<CellRange5> ranges, bool rows)
        {
            // Each range has its sizes reset through ResetRowHeights, on Rows or on Columns
            // depending on rows; an empty sequence does nothing.
            foreach (CellRange5 range in ranges)
            {
                if (rows)
                    Rows.ResetRowHeights(range.Row, range.RowCount);
                else
                    Columns.ResetRowHeights(range.Column, range.ColumnCount);
            }
        }

        #endregion

        private void ClearConditionContents(IEnumerable<CellRange5> ranges, PartKinds kinds)
        {
            // Only the Content bit triggers Conditions.RemoveTablesIn; other kinds leave those
            // items alone.
            if ((kinds & PartKinds.Content) == PartKinds.Content)
            {
                Conditions.RemoveTablesIn(ranges);
            }
        }

        /// <inheritdoc/>
        public void st()
        {
            // Delegates straight to Charts.Normalize.
            Charts.Normalize();
        }

        /// <inheritdoc/>
        public void SetRangesValue(IEnumerable<CellRange5> ranges, PartKinds kinds = PartKinds.All, bool clearArrays = true)
        {
            // All clearing runs inside one CellMap batch, which the using block closes on exit,
            // including when a step throws.
            using (Book.CellMap.BeginBatch(true, true))
            {
                // Called with the original sequence, before it is materialized below.
                ClearConditionContents(ranges, kinds);

                // A sequence that is already an IList is reused; any other enumerable is copied
                // once with ToList, so the loops and calls below do not enumerate a lazy source
                // repeatedly.
                IEnumerable<CellRange5> li = ranges as IList<CellRange5> ?? ranges.ToList();

                if ((kinds & PartKinds.Content) == PartKinds.Content)
                {
                    // Each range is first cleared cell by cell through ApplyRangeFormat; then
                    // Tables, Conditions and Names receive the whole set.
                    foreach (CellRange5 item in li)
                        ApplyRangeFormat(item.Row, item.Column, item.RowCount, item.ColumnCount, clearArrays);

                    Tables.OnContentsCleared(ranges, clearArrays, false);
                    Conditions.ht(ranges);
                    Names.ht(ranges);
                }

                if ((kinds & PartKinds.Style) == PartKinds.Style)
                {
                    // The Style bit clears style data from Charts, CellTypes, RowStyles and
                    // CellStyles. conditionalFormats is skipped while the field is null.
                    Charts.ApplyItems(li);
                    CellTypes.arp(li);
                    RowStyles.arp(li);
                    CellStyles.arp(li);

                    if (conditionalFormats != null)
                        conditionalFormats.RemoveRanges(ranges);

                    Conditions.ClearOverlappingItems(li);
                }

                if ((kinds & PartKinds.Span) == PartKinds.Span)
                {
                    // The Span bit only updates ChartObjects for the ranges.
                    ChartObjects.SetRangesCache(li);
                }

                if ((kinds & PartKinds.Format) == PartKinds.Format ||
                    (kinds & PartKinds.Content) == PartKinds.Content)
                {
                    // Either the Format or the Content bit checks the sheet auto filter. Its
                    // header is taken as the one-row strip at the filter's start row, spanning its
                    // columns, and AutoFilterMode is turned off when any cleared range contains
                    // that whole strip. A filter at row 4, column 1 with 5 columns gives the strip
                    // (4, 1, 1, 5), and clearing (0, 0, 10, 10) contains it.
                    if (this.AutoFilterMode)
                    {
                        CellRange5 filterRange = new CellRange5(this.Hyperlinks.AutoFilter.Range.StartRow, this.Hyperlinks.AutoFilter.Range.StartColumn, 1, this.Hyperlinks.AutoFilter.Range.ColumnCount);
                        foreach (CellRange5 item in li)
                        {
                            if (item.ContainsRange(filterRange))
                            {
                                this.AutoFilterMode = false;
                            }
                        }
                    }

                    // CellIndexes is cleared for the same two bits, whether or not a filter
                    // exists.
                    CellIndexes.arp(li);
                }

                // This block runs only when kinds equals PartKinds.All.
                if (kinds == PartKinds.All)
                {
                    // dataValidations and protection are checked for null before use; the
                    // remaining stores are cleared unconditionally.
                    if (dataValidations != null)
                        dataValidations.xo(ranges);

                    if (protection != null)
                        protection.ClearRanges(ranges);

                    RowOptions.arp(li);

                    ColumnOptions.arp(li);

                    CellTypes.arp(li);

                    Alignments.arp(li);

                    CellStyles.arp(li);

                    RowStyles.arp(li);

                    Styles.RemoveCells(li);
                }
            }
        }

        /// <inheritdoc/>
        public void hv(IEnumerable<CellRange5> ranges)
        {
            // Removes only conditional formats, and does nothing while the conditionalFormats
            // field is null.
            if (conditionalFormats != null)
                conditionalFormats.RemoveRanges(ranges);
        }

        /// <inheritdoc/>
        public void vj(IEnumerable<CellRange5> ranges)
        {
            // Clears only the Charts items for the ranges; this is the same call that the Style
            // bit makes in SetRangesValue.
            Charts.ApplyItems(ranges);
        }

        public void ApplyRangeFormat(int row, int column, int rowCount, int columnCount, bool clearArrays = true)
        {
            // Clears ChartObjects data and then the cells in the block. RefreshCell for the same
            // block runs only when clearArrays is true, which SetRangesValue passes by default.
            ChartObjects.ClearRange(row, column, rowCount, columnCount);
            ClearCells(new CellRange5(row, column, rowCount, columnCount), null);

            if (clearArrays)
                RefreshCell(row, column, rowCount, columnCount);
        }

        public void AddPicture(Stream stream, string imageType, double left, double top, double width, double height)
        {
            // The type string must match one of the four lowercase names exactly, and jpg and jpeg
            // map to distinct enum values. Anything else, including uppercase names, throws
            // NotSupportedException with the lowercased name appended. A null string also reaches
            // the default branch, where the ToLowerInvariant call throws NullReferenceException.
            ImageType it = ImageType.PNG;
            switch (imageType)
            {
                case "png":
                    it = ImageType.PNG;
                    break;
                case "jpg":
                    it = ImageType.JPG;
                    break;
                case "jpeg":
                    it = ImageType.JPEG;
                    break;
                case "emf":
                    it = ImageType.EMF;
                    break;
                default:
                    throw new NotSupportedException(Resources.LocalizedMessages.ExceptionJsonInvalidImageFormat + imageType.ToLowerInvariant());
            }

            // Position and size are passed to Shapes unchanged once the type is resolved.
            Shapes.AddPictureFromStream(stream, it, left, top, width, height, false);
        }

        /// <inheritdoc/>
        public void ClearFormats()
        {
            // Delegates to ChartObjects.ResetCalculation; no range or style store is touched here.
            ChartObjects.ResetCalculation();
        }

        /// <inheritdoc/>
        public void Dirty(IEnumerable<CellRange5> ranges)
        {
            // Only the given ranges are recalculated, through ChartObjects.
            ChartObjects.RecalculateRanges(ranges);
        }

        /// <inheritdoc/>
        public void dn()
        {
            // ChartObjects is refreshed before Columns and Rows are cleared. layoutEngine is
            // refreshed only if an earlier format call created it, because this method never
            // creates it.
            ChartObjects.Refresh();
            Columns.ClearAll();
            Rows.ClearAll();

            if (layoutEngine != null)
                layoutEngine.Refresh();
        }

        /// <inheritdoc/>
        public Worksheet4 Data
        {
            get
            {
                // The host is created on the first read through Book.Protection.c and linked back
                // to this sheet through Views. Every read, first or later, calls Recalculate
                // before returning.
                if (cellsHost == null)
                {
                    cellsHost = this.Book.Protection.c(this.Owner);
                    cellsHost.Views = this;
                }

                cellsHost.Recalculate();
                return cellsHost;
            }
            set
            {
                // A null value is accepted and only skips the back link; the next get then creates
                // a fresh host.
                cellsHost = value;
                if (cellsHost != null)
                    cellsHost.Views = this;
            }
        }

        /// <inheritdoc/>
        public SheetLayoutEngine Outline2
        {
            get
            {
                // Created on the first read with this sheet; assigning null makes the next get
                // build a new one.
                if (formulaSet == null)
                    formulaSet = new SheetLayoutEngine(this);
                return formulaSet;
            }
            set { formulaSet = value; }
        }

        /// <inheritdoc/>
        public ConditionalFormat dp(int row, int column)
        {
            // The cell is wrapped as a 1 by 1 range and tested against every entry in
            // PivotTables.bv. Because of the break, an entry's index is added once, at its first
            // intersecting bu range. If entries 0 and 2 intersect, lst is {0, 2}.
            CellRange5 cell = new CellRange5(row, column, 1, 1);
            IList<int> lst = new List<int>();
            int count = this.PivotTables.bv.Count;
            int index = 0;
            while (index < count)
            {
                foreach (CellRange5 item in this.PivotTables.bv[index].bu)
                {
                    if (cell.Intersects(item))
                    {
                        lst.Add(index);
                        break;
                    }
                }
                index++;
            }
            // With no intersecting entry, null is returned without reading the cell value.
            if (lst.Count == 0)
            {
                return null;
            }
            // AddRule receives the matching indexes and the cell's value. A result whose Changes
            // is None is also returned as null, so callers only get formats that change something.
            var format = this.PivotTables.AddRule(lst, row, column, this.GetCellValue(row, column, false, true));
            if (format.Changes == ConditionalFormatKinds.None)
                return null;

            return format;
        }

        Worksheet4 IWorksheet4.GetRange(HitTestArea area)
        {
            // Each hit-test area maps to a different sheet's ChartObjects: the cell area to
            // ParentSheet, the row header to PreviousSheet and the column header to NextSheet. A
            // missing neighbor or any other area gives null.
            switch (area)
            {
                case HitTestArea.Cell:
                    return ParentSheet.ChartObjects;
                case HitTestArea.RowHeader:
                    return PreviousSheet != null ? PreviousSheet.ChartObjects : null;
                case HitTestArea.ColumnHeader:
                    return NextSheet != null ? NextSheet.ChartObjects : null;
                default:
                    return null;
            }
        }

        void IWorksheet4.SetPageSetup(CalcOperand operand)
        {
            // The operand is stored in Selection2 first, then marked and registered with Formulas.
            // After that, each range from Selection2.ac() is refreshed block by block.
            Selection2 = operand;
            var formulas = Formulas;
            formulas.Mark(operand);
            formulas.Register(operand, true);

            foreach (var range in Selection2.ac())
            {
                RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
            }
        }

        string IWorksheet4.GetText(int row, int column)
        {
            // Delegates to Tables for the header column name at the cell.
            return Tables.GetHeaderColumnName(row, column);
        }

        CellRange5 IWorksheet4.GetCellByAddress(string name)
        {
            // Every worksheet's tables are searched in order, and the first table whose Name
            // equals the string under case-sensitive ordinal == returns its DataRange. No match
            // returns CellRange5.Empty.
            foreach (Worksheet2 item in Book.Worksheets2)
            {
                foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in item.Tables.Tables)
                {
                    if (table.Name == name)
                        return table.DataRange;
                }
            }

            return CellRange5.Empty;
        }

        IList<CellRange5> IWorksheet4.GetMergedCells()
        {
            // Collects each table's Range in table order; an empty table list yields an empty
            // list.
            var lst = new List<CellRange5>();
            foreach (var table in Tables.Tables)
            {
                lst.Add(table.Range);
            }
            return lst;
        }

        IList<CellRange5> IWorksheet4.GetSelectedCells()
        {
            // Collects each table's TotalsRange in table order, one entry per table.
            var lst = new List<CellRange5>();
            foreach (var table in Tables.Tables)
            {
                lst.Add(table.TotalsRange);
            }
            return lst;
        }

        void IWorksheet4.SetStyle(int row, int column, string style)
        {
            // Delegates to Charts.SetCellText, passing the style string as the text.
            Charts.SetCellText(row, column, style);
        }

        string IWorksheet4.GetFormula(int row, int column)
        {
            // Uses Charts as the lookup source, whereas GetDisplayText uses GetCellsRange().
            return GetFormatName(Charts, row, column);
        }

        CalcOperand IWorksheet4.GetPageSetup()
        {
            // Returns null when flagCache is null, through the null-conditional access.
            return flagCache?.e.Model.av();
        }

        string IWorksheet4.GetDisplayText(int row, int column)
        {
            return GetFormatName(GetCellsRange(), row, column);
        }

        private static string GetFormatName(IWorksheetOperations sheet, int row, int column)
        {
            int index;
            // A SheetModel answers with its am index; any other source looks up the 1 by 1 cell
            // range through IndexOf.
            if (sheet is SheetModel)
            {
                index = (sheet as SheetModel).am(row, column);
            }
            else
            {
                var cell = new CellRange5(row, column, 1, 1);
                index = sheet.IndexOf(cell);
            }

            // An index of 0 or any negative index gives DefaultFormat; otherwise the name comes
            // from that entry in Layout.uc.
            if (index <= 0)
            {
                return DefaultFormat;
            }
            return sheet.Layout.uc[index].g;
        }

        //获取当前单元格应用的val数组，
        RangeMap<string> IWorksheet4.GetRangeNames(CellRange5 range)
        {
            return GetValueArray(GetCellsRange(), range);
        }

        //获取当前单元格应用的val数组，
        //存在并返回此数组，若单元格没有使用val数组，则返回 null
        private static RangeMap<string> GetValueArray(IWorksheetOperations sheet, CellRange5 range)
        {
            // Any source that is not a SheetModel yields null without looking at the range.
            if (sheet is SheetModel)
            {
                return (sheet as SheetModel).an(range);
            }
            return null;
        }

        ValueKind3 IWorksheet4.CreateNumberRef(string formatCode, double value)
        {
            // The formatter is built from the format code and the workbook culture through
            // layoutEngine.Options.aky, so layoutEngine must already exist when this runs.
            TextFormatter formatter = layoutEngine.Options.aky(formatCode, Book.Culture);
            // Time-span formats are checked before date-time ones. With a time-span format, 0.5
            // gives TimeSpan and 1.5 gives Double; date-time formats give DateTime, and all other
            // codes give Double.
            if (formatter.IsTimeSpanFormat(value))
            {
                if (value < 1)
                {
                    return ValueKind3.TimeSpan;
                }
                return ValueKind3.Double;
            }
            else if (formatter.IsDateTimeFormat(value))
            {
                return ValueKind3.DateTime;
            }

            return ValueKind3.Double;
        }

        RangeMap<int> IWorksheet4.GetColumnIndexes()
        {
            // Delegates to Charts.RowHeights.
            return Charts.RowHeights;
        }

        CellRefSet IWorksheet4.GetDataArea()
        {
            return Rows.ao;
        }

        /// <summary>
        /// Returns the active cell of the current Selection.
        /// </summary>
        IntPoint IWorksheet4.ActiveCell => Selection.ActiveCell;

        void IWorksheet4.SetFormula(string tableName, int column, string formula)
        {
            // Every table named tableName in every worksheet is updated, with no stop after the
            // first match. column is a sheet column, turned into a table column index by
            // subtracting the table's StartColumn: for a table starting at column 3, column 5
            // edits Columns[2], and its formula is parsed right after being set.
            foreach (Worksheet2 item in Book.Worksheets2)
            {
                foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in item.Tables.Tables)
                {
                    if (table.Name == tableName)
                    {
                        GrapeCity.Documents.Excel.Core.Table.TableColumn tableColumn = table.Columns[column - table.Range.StartColumn];
                        tableColumn.DataFormulaText = formula;
                        tableColumn.ParseFormulas();
                    }
                }
            }
        }

        /// <inheritdoc/>
        public bool HasCharts()
        {
            // Returns true as soon as the sheet-level filter or any table's auto filter is in
            // filter mode; a sheet with neither returns false.
            if (Hyperlinks.FilterMode)
                return true;

            foreach (var table in Tables.Tables)
            {
                if (table.AutoFilter.FilterMode)
                    return true;
            }

            return false;
        }

        #region ----UsedRange

        /// <inheritdoc/>
        public SheetRange ds(UsedRangeType type)
        {
            // Computes the used range over the whole sheet in default export mode and wraps it as
            // a cell-scoped SheetRange; passing default for within means no limit.
            return new SheetRange(this, GetUsedRange(type, default, ExportMode.Default, false), SelectionScope.Cell);
        }



        /// <inheritdoc/>
        public CellRange5 GetUsedRange(UsedRangeType type, CellRange5? within, ExportMode mode = ExportMode.Default, bool exact = false)
        {
            // bounds starts at sentinels: StartRow and EndRow at int.MaxValue so that Min lowers
            // them, and StartColumn and EndColumn at int.MinValue so that Max raises them. The
            // expanders use StartRow for the first row, StartColumn for the last row, EndRow for
            // the first column and EndColumn for the last column.
            CellRange5 range = CellRange5.Empty;
            var bounds = new CellBounds() { StartRow = int.MaxValue, StartColumn = int.MinValue, EndRow = int.MaxValue, EndColumn = int.MinValue };
            // Axis sizes are skipped in Json export mode; exact is used only by this step.
            if (mode != ExportMode.Json && (type & UsedRangeType.Axis) == UsedRangeType.Axis)
                ExpandByAxes(bounds, within, exact);

            if ((type & UsedRangeType.Data) == UsedRangeType.Data)
                ExpandByData(bounds, within);

            if ((type & UsedRangeType.Comment) == UsedRangeType.Comment)
                ExpandByComments(bounds, within);

            if ((type & UsedRangeType.Style) == UsedRangeType.Style)
            {
                // The Style bit runs two passes, cell styles and then style ranges; Json mode
                // makes the first pass scan the whole grid.
                ExpandByStyles(bounds, within, mode == ExportMode.Json);
                ExpandByStyleRanges(bounds, within);
            }

            if ((type & UsedRangeType.Merge) == UsedRangeType.Merge)
                ExpandByMerges(bounds, within);

            if ((type & UsedRangeType.ConditionalFormatting) == UsedRangeType.ConditionalFormatting)
                ExpandByConditionalFormatting(bounds, within);

            if ((type & UsedRangeType.DataValidation) == UsedRangeType.DataValidation)
                ExpandByDataValidation(bounds, within);

            if ((type & UsedRangeType.Filter) == UsedRangeType.Filter)
                ExpandByFilter(bounds, within);

            if ((type & UsedRangeType.Hyperlink) == UsedRangeType.Hyperlink)
                ExpandByHyperlinks(bounds, within);

            if ((type & UsedRangeType.PivotTable) == UsedRangeType.PivotTable)
                ExpandByPivotTables(bounds, within);

            // Drawings are checked on every call, because ExpandByDrawings tests the
            // drawing-related flags itself.
            ExpandByDrawings(type, bounds, within, mode);

            if ((type & UsedRangeType.Sort) == UsedRangeType.Sort)
                ExpandBySort(bounds, within);

            if ((type & UsedRangeType.Sparkline) == UsedRangeType.Sparkline)
                ExpandBySparklines(bounds, within);

            if ((type & UsedRangeType.Table) == UsedRangeType.Table)
                ApplyUsedRange(bounds, within);

            // Only fields whose bound moved off its sentinel are written, so when the requested
            // sources hold nothing, CellRange5.Empty is returned unchanged. Counts are differences
            // of the merged bounds: a first row of 2 and a last row of 7 give Row 2 and RowCount
            // 5.
            if (bounds.StartRow != int.MaxValue)
                range.Row = bounds.StartRow;
            if (bounds.StartColumn != int.MinValue)
                range.RowCount = bounds.StartColumn - range.Row;
            if (bounds.EndRow != int.MaxValue)
                range.Column = bounds.EndRow;
            if (bounds.EndColumn != int.MinValue)
                range.ColumnCount = bounds.EndColumn - range.Column;

            return range;
        }

        /// <inheritdoc/>
        public SheetRange dt(UsedRangeType type, CellRange5? within)
        {
            // Like ds, but limited to within and computed in Json export mode, which skips the
            // axis step and scans styles across the whole grid.
            return new SheetRange(this, GetUsedRange(type, within, ExportMode.Json, false), SelectionScope.Cell);
        }

        private void ExpandByAxes(CellBounds bounds, CellRange5? within, bool exact)
        {
            // Row extents come from Rows, limited to within when given. A StartRow below 0 leaves
            // the first-row bound alone, while EndRow still raises the last-row bound.
            var range = within.HasValue ? Rows.GetUsedRange(within.Value) : Rows.UsedRange;
            if (range.RowCount > 0)
            {
                if (range.StartRow >= 0)
                    bounds.StartRow = Math.Min(bounds.StartRow, range.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, range.EndRow);
            }

            CellRange5 columnRange;
            // With exact set, Columns is cast to RowModel to reach its exact range methods; the
            // cast throws InvalidCastException if Columns is another type.
            if (exact)
            {
                var columns = (RowModel) Columns;
                if (within.HasValue)
                    columnRange = columns.ComputeRange(within.Value, exact);
                else
                    columnRange = columns.GetUsedRangeFor(exact);
            }
            else
            {
                columnRange = within.HasValue ? Columns.GetUsedRange(within.Value) : Columns.UsedRange;
            }

            // Column extents move the first-column bound, held in EndRow, and the last-column
            // bound only when ColumnCount is positive.
            if (columnRange.ColumnCount > 0)
            {
                if (columnRange.StartColumn >= 0)
                    bounds.EndRow = Math.Min(bounds.EndRow, columnRange.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, columnRange.EndColumn);
            }
        }

        private void ExpandByData(CellBounds bounds, CellRange5? within)
        {
            // Cell data extents come from ChartObjects and are merged through ExpandBounds.
            var usedRange = within.HasValue ? ChartObjects.GetUsedRange(within.Value) : ChartObjects.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByComments(CellBounds bounds, CellRange5? within)
        {
            var usedRange = within.HasValue ? CellComments.GetUsedRange(within.Value) : CellComments.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByStyles(CellBounds bounds, CellRange5? within, bool isJson = false)
        {
            CellRange5 range;
            if (isJson)
            {
                // Json mode asks Charts for the item range over the full grid of 1048576 rows by
                // 16384 columns, ignoring within.
                range = Charts.FindItem(new CellRange5(0, 0, 1048576, 16384));
            }
            else
            {
                range = within.HasValue ? Charts.GetUsedRange(within.Value) : Charts.UsedRange;
            }
            // A Row of -1 forces the last-row bound to at least 1, and a Column of -1 does the
            // same for the last-column bound; both happen before the normal count-based merge.
            if (range.Row == -1)
            {
                bounds.StartColumn = Math.Max(1, bounds.StartColumn);
            }
            if (range.Column == -1)
            {
                bounds.EndColumn = Math.Max(1, bounds.EndColumn);
            }
            if (range.RowCount > 0)
            {
                if (range.StartRow >= 0)
                    bounds.StartRow = Math.Min(bounds.StartRow, range.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, range.EndRow);
            }
            if (range.ColumnCount > 0)
            {
                if (range.StartColumn >= 0)
                    bounds.EndRow = Math.Min(bounds.EndRow, range.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, range.EndColumn);
            }

            // Extents from CellTypes and CellStyles are unioned into extra. With within given, its
            // value is copied into locals and intersected there, so within itself stays unchanged.
            var extra = CellRange5.Empty;
            if (within.HasValue)
            {
                var value = within.Value;
                value.Intersect(CellTypes.e.Model.n);
                var value2 = within.Value;
                value2.Intersect(CellStyles.e.Model.n);
                extra.ExpandTo(value);
                extra.ExpandTo(value2);
            }
            else
            {
                extra.ExpandTo(CellTypes.e.Model.n);
                extra.ExpandTo(CellStyles.e.Model.n);
            }
            // An empty union leaves bounds as they are.
            if (!extra.IsEmpty)
            {
                bounds.StartRow = Math.Min(bounds.StartRow, extra.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, extra.EndRow);
                bounds.EndRow = Math.Min(bounds.EndRow, extra.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, extra.EndColumn);
            }
        }

        private void ExpandByStyleRanges(CellBounds bounds, CellRange5? within)
        {
            // Style ranges come from Styles.GetCellOrNull, which receives within as is; the merge
            // follows the same -1 and count rules as ExpandByStyles.
            var range = Styles.GetCellOrNull(within);
            if (range.Row == -1)
            {
                bounds.StartColumn = Math.Max(1, bounds.StartColumn);
            }
            if (range.Column == -1)
            {
                bounds.EndColumn = Math.Max(1, bounds.EndColumn);
            }
            if (range.RowCount > 0)
            {
                if (range.StartRow >= 0)
                    bounds.StartRow = Math.Min(bounds.StartRow, range.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, range.EndRow);
            }
            if (range.ColumnCount > 0)
            {
                if (range.StartColumn >= 0)
                    bounds.EndRow = Math.Min(bounds.EndRow, range.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, range.EndColumn);
            }
        }

        private void ExpandByMerges(CellBounds bounds, CellRange5? within)
        {
            // Merge extents come from ChartObjects, through GetUsedRangeOf when a limit is given
            // and UsedArea otherwise, and follow the same -1 and count rules.
            var range = within.HasValue ? ChartObjects.GetUsedRangeOf(within.Value) : ChartObjects.UsedArea;
            if (range.Row == -1)
            {
                bounds.StartColumn = Math.Max(1, bounds.StartColumn);
            }
            if (range.Column == -1)
            {
                bounds.EndColumn = Math.Max(1, bounds.EndColumn);
            }
            if (range.RowCount > 0)
            {
                if (range.StartRow >= 0)
                    bounds.StartRow = Math.Min(bounds.StartRow, range.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, range.EndRow);
            }
            if (range.ColumnCount > 0)
            {
                if (range.StartColumn >= 0)
                    bounds.EndRow = Math.Min(bounds.EndRow, range.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, range.EndColumn);
            }
        }

        private void ExpandByConditionalFormatting(CellBounds bounds, CellRange5? within)
        {
            // Each one-line expander from here picks its source's limited or whole-sheet used
            // range and hands it to ExpandBounds.
            var usedRange = within.HasValue ? PivotTables.GetUsedRange(within.Value) : PivotTables.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByDataValidation(CellBounds bounds, CellRange5? within)
        {
            var usedRange = within.HasValue ? DataValidations.GetUsedRange(within.Value) : DataValidations.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByFilter(CellBounds bounds, CellRange5? within)
        {
            var usedRange = within.HasValue ? Hyperlinks.GetUsedRange(within.Value) : Hyperlinks.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByHyperlinks(CellBounds bounds, CellRange5? within)
        {
            var usedRange = within.HasValue ? Names.GetUsedRange(within.Value) : Names.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByPivotTables(CellBounds bounds, CellRange5? within)
        {
            var usedRange = within.HasValue ? Conditions.GetUsedRange(within.Value) : Conditions.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandByDrawings(UsedRangeType type, CellBounds bounds, CellRange5? within, ExportMode mode = ExportMode.Default)
        {
            var shapesRange = CellRange5.Empty;
            var picturesRange = CellRange5.Empty;
            // Shapes and background pictures are queried only when type has at least one of the
            // Chart, Comment, Picture, Slicer or Shape bits; otherwise both ranges stay Empty and
            // bounds are unchanged. The Comment bit reaches this step as well as ExpandByComments.
            if ((type & UsedRangeType.Chart) == UsedRangeType.Chart ||
                (type & UsedRangeType.Comment) == UsedRangeType.Comment ||
                (type & UsedRangeType.Picture) == UsedRangeType.Picture ||
                (type & UsedRangeType.Slicer) == UsedRangeType.Slicer ||
                (type & UsedRangeType.Shape) == UsedRangeType.Shape)
            {
                shapesRange = Shapes.GetUsedRange(type, within, mode);
                picturesRange = BackgroundPictures.GetUsedRange(type, within, mode);
            }
            // Each non-empty drawing range widens all four bounds, using the same field mapping as
            // the other expanders.
            if (!shapesRange.IsEmpty)
            {
                bounds.StartRow = Math.Min(bounds.StartRow, shapesRange.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, shapesRange.EndRow);
                bounds.EndRow = Math.Min(bounds.EndRow, shapesRange.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, shapesRange.EndColumn);
            }
            if (!picturesRange.IsEmpty)
            {
                bounds.StartRow = Math.Min(bounds.StartRow, picturesRange.StartRow);
                bounds.StartColumn = Math.Max(bounds.StartColumn, picturesRange.EndRow);
                bounds.EndRow = Math.Min(bounds.EndRow, picturesRange.StartColumn);
                bounds.EndColumn = Math.Max(bounds.EndColumn, picturesRange.EndColumn);
            }
        }

        private void ExpandBySort(CellBounds bounds, CellRange5? within)
        {
            // For the Sort bit, the extents are read from PrintOptions.
            var usedRange = within.HasValue ? PrintOptions.GetUsedRange(within.Value) : PrintOptions.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        private void ExpandBySparklines(CellBounds bounds, CellRange5? within)
        {
            // For the Sparkline bit, the extents are read from Filters.
            var usedRange = within.HasValue ? Filters.GetUsedRange(within.Value) : Filters.UsedRange;
            ExpandBounds(usedRange, bounds);
        }

        #endregion ----UsedRange
    }
}
