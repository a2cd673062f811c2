/*
 * Keeps the worksheet's stores in step when whole rows, whole columns or blocks of cells are
 * inserted or deleted, and copies ranges within a workbook or into another one. Insert and Delete
 * check that a selection is all cells, all rows or all columns with no overlap. They then pass it
 * to handlers that sort the ranges and apply them from the last one back, inside a single
 * Book.CellMap.jf(true, true) scope. Each per-span method passes the same start and count to a
 * long fixed sequence of stores, adjusts frozen panes, forwards to a linked sheet where shown, and
 * ends with Book.ClearState. The Copy overloads check that a paste is allowed and pause
 * calculation when no values are pasted. They copy the parts chosen by PasteType and register
 * pasted formulas, using RowIndexMap, ColumnMap, NameMap and ColumnIndexMap as per-copy state that
 * is reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor,
            IDrawingHost, ICalcHost
    {

        /// <summary>
        /// Called by DeleteRows with each range's Row and RowCount. It passes that start and count
        /// to each store below in a fixed order, shrinks frozen panes, repeats on PreviousSheet and
        /// clears book state. With skipCheck false, CanClearCell must accept the span or
        /// InvalidOperationException is thrown.
        /// </summary>
        public void HideColumns(int row, int count, bool skipCheck = false)
        {
            // The check runs before any store is touched, so a rejected call leaves the sheet
            // unchanged; skipCheck is passed on unchanged to PreviousSheet.
            if (!skipCheck && !CanClearCell(row, count))
                throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperation);

            this.ChartObjects.DeleteRows(row, count);
            this.PageSetup.DeleteRows(row, count);
            this.BoolCells.arm(row, count);
            this.Charts.InsertCells(row, count);
            this.Styles.SelectColumn(row, count);
            this.RowOptions.arm(row, count);
            this.ColumnOptions.arm(row, count);
            this.CellTypes.arm(row, count);
            this.CellStyles.arm(row, count);
            this.CellIndexes.arm(row, count);
            this.Alignments.arm(row, count);
            this.Comments4.ExtendDown(row, count);
            this.RowStyles.arm(row, count);
            this.CellTexts.arm(row, count);
            this.DataValidations.OffsetColumns(row, count);
            this.PivotTables.MoveRuleDown(row, count);
            this.Rows.DeleteRows(row, count);
            this.Tables.DeleteRows(row, count);
            this.Names.OffsetColumns(row, count);
            this.CellComments.cg(row, count);
            this.Sparklines.DeleteRows(row, count);
            this.Conditions.DeleteRows(row, count);
            this.PrintSetup.SetPrintTitleColumn(row, count);
            this.Outline.RemoveWithinRows(row, count);
            // The book-level store also receives this sheet, since it lives on Book rather than on
            // the sheet.
            this.Book.Styles.DeleteRows(row, count, this);
            // The drawings field may be null. After the update it is set to null when
            // drawings.ex.s is true, so later calls skip it.
            if (drawings != null)
            {
                drawings.DeleteRows(row, count);
                if (drawings.ex.s)
                    drawings = null;
            }
            this.Hyperlinks.RemoveRows(row, count, this);
            // Each view in Columns2.Items that has a pane loses the part of the span that lay
            // inside its frozen count and freeze offset.
            foreach (ViewOptions view in Columns2.Items)
            {
                if (view.Pane != null)
                {
                    if (row < view.Pane.FrozenColumns)
                    {
                        // Only the overlap between the span and the frozen part is removed.
                        // Example: FrozenColumns 5, row 3, count 4 gives Math.Min(5, 7) - 3 = 2,
                        // leaving 3. With row 0 and count 10, all 5 are removed and the value is
                        // then raised to 1.
                        int removed = Math.Min(view.Pane.FrozenColumns, row + count) - row;
                        view.Pane.FrozenColumns -= removed;
                        if (view.Pane.FrozenColumns <= 0)
                            view.Pane.FrozenColumns = 1;
                    }

                    if (row < view.Pane.FreezeOffset.X)
                    {
                        // The offset follows the same overlap rule, with Math.Max keeping X at 1
                        // or more; Y is carried over because IntPoint is rebuilt whole. Example: X
                        // 4, row 2, count 5 gives a shift of 2 and X 2.
                        int shift = Math.Min(view.Pane.FreezeOffset.X, row + count) - row;
                        view.Pane.FreezeOffset = new IntPoint { X = Math.Max(view.Pane.FreezeOffset.X - shift, 1), Y = view.Pane.FreezeOffset.Y };
                    }
                }
            }

            // Forwarded with the same arguments, so the linked sheet is changed before this sheet
            // clears book state.
            if (this.PreviousSheet != null)
                this.PreviousSheet.HideColumns(row, count, skipCheck);

            // Runs last, after all stores and the linked sheet have been updated.
            this.Book.ClearState();
        }

        /// <summary>
        /// Forwards the value unchanged to LimitSelectionColumns.
        /// </summary>
        public void ApplyRowHeight(int value)
        {
            this.LimitSelectionColumns(value);
        }

        /// <summary>
        /// Called by InsertColumns with each range's Column and ColumnCount. It sends them through
        /// its own store sequence, which also includes CellFormats (HideColumns does not touch it),
        /// then grows frozen panes and forwards to NextSheet. CanMoveCell must accept the span
        /// unless skipCheck is true.
        /// </summary>
        public void ShowRows(int column, int count, bool skipCheck = false)
        {
            if (!skipCheck && !CanMoveCell(column, count))
                throw new InvalidOperationException(LocalizedMessages.PrimaryText);

            this.ChartObjects.InsertColumns(column, count);
            this.PageSetup.InsertColumns(column, count);
            this.BoolCells.ale(column, count);
            this.Charts.ShiftColumns(column, count);
            this.Styles.SelectRow(column, count);
            this.RowOptions.ale(column, count);
            this.ColumnOptions.ale(column, count);
            this.CellTypes.ale(column, count);
            this.CellStyles.ale(column, count);
            this.CellIndexes.ale(column, count);
            this.Alignments.ale(column, count);
            this.Comments4.ExtendLeft(column, count);
            this.RowStyles.ale(column, count);
            this.CellTexts.ale(column, count);
            this.CellFormats.ale(column, count);
            this.DataValidations.ResizeRows(column, count);
            this.PivotTables.ClearRule(column, count);
            this.Columns.InsertRows(column, count);
            this.Hyperlinks.InsertColumns(column, count);
            this.Tables.InsertColumns(column, count);
            this.Names.ResizeRows(column, count);
            this.CellComments.cf(column, count);
            this.Sparklines.InsertColumns(column, count);
            this.Filters.InsertColumns(column, count);
            this.Conditions.InsertColumns(column, count);
            this.PrintSetup.SetPageBreakRow(column, count);
            this.Outline.ApplyColumnOffset(column, count);
            this.Book.Styles.InsertColumns(column, count, this);
            if (drawings != null)
            {
                drawings.InsertColumns(column, count);
                if (drawings.ex.s)
                    drawings = null;
            }
            foreach (ViewOptions view in Columns2.Items)
            {
                if (view.Pane != null)
                {
                    // A span starting before the frozen boundary moves the whole boundary by
                    // count. Example: FrozenRows 3, column 1, count 4 gives 7.
                    if (column < view.Pane.FrozenRows)
                        view.Pane.FrozenRows += count;

                    // The offset grows the same way but is capped at 16383. Example: Y 16380 with
                    // count 10 ends at 16383.
                    if (column < view.Pane.FreezeOffset.Y)
                        view.Pane.FreezeOffset = new IntPoint { X = view.Pane.FreezeOffset.X, Y = Math.Min(view.Pane.FreezeOffset.Y + count, 16383) };
                }
            }

            // Here the call is forwarded to NextSheet, not PreviousSheet.
            if (this.NextSheet != null)
                this.NextSheet.ShowRows(column, count, skipCheck);

            this.Book.ClearState();
        }

        /// <summary>
        /// Called by DeleteColumns with each range's Column and ColumnCount; CanDeleteCell must
        /// accept the span unless skipCheck is true. It follows the HideColumns pattern, but
        /// shrinks FrozenRows and FreezeOffset.Y, forwards to NextSheet, then calls
        /// LimitSelectionRows.
        /// </summary>
        public void ShowColumns(int column, int count, bool skipCheck = false)
        {
            if (!skipCheck && !CanDeleteCell(column, count))
                throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperation);

            this.ChartObjects.DeleteColumns(column, count);
            this.PageSetup.DeleteColumns(column, count);
            this.BoolCells.arl(column, count);
            this.Charts.DeleteCells(column, count);
            this.Styles.ClearSelection(column, count);
            this.RowOptions.arl(column, count);
            this.ColumnOptions.arl(column, count);
            this.CellTypes.arl(column, count);
            this.CellStyles.arl(column, count);
            this.CellIndexes.arl(column, count);
            this.Alignments.arl(column, count);
            this.Comments4.ExtendUp(column, count);
            this.RowStyles.arl(column, count);
            this.CellTexts.arl(column, count);
            this.CellFormats.arl(column, count);
            this.DataValidations.ResizeColumns(column, count);
            this.PivotTables.ResetRule(column, count);
            this.Columns.DeleteRows(column, count);
            this.Tables.DeleteColumns(column, count);
            this.Names.ResizeColumns(column, count);
            this.CellComments.ch(column, count);
            this.Sparklines.DeleteColumns(column, count);
            this.Conditions.DeleteColumns(column, count);
            this.PrintSetup.SetPageBreakColumn(column, count);
            this.Outline.RemoveWithinColumns(column, count);
            this.Book.Styles.DeleteColumns(column, count, this);
            if (drawings != null)
            {
                drawings.DeleteColumns(column, count);
                if (drawings.ex.s)
                    drawings = null;
            }
            this.Hyperlinks.DeleteColumns(column, count, this);
            foreach (ViewOptions view in Columns2.Items)
            {
                if (view.Pane != null)
                {
                    if (column < view.Pane.FrozenRows)
                    {
                        // Only the overlap with the frozen part is removed, and the result is held
                        // at 1 or more. Example: FrozenRows 6, column 4, count 5 gives Math.Min(6,
                        // 9) - 4 = 2, leaving 4.
                        int removed = Math.Min(view.Pane.FrozenRows, column + count) - column;
                        view.Pane.FrozenRows -= removed;
                        if (view.Pane.FrozenRows <= 0)
                            view.Pane.FrozenRows = 1;
                    }

                    if (column < view.Pane.FreezeOffset.Y)
                    {
                        int shift = Math.Min(view.Pane.FreezeOffset.Y, column + count) - column;
                        // Y may not fall below 1; X is kept as it was.
                        view.Pane.FreezeOffset = new IntPoint { X = view.Pane.FreezeOffset.X, Y = Math.Max(view.Pane.FreezeOffset.Y - shift, 1) };
                    }
                }
            }

            if (this.NextSheet != null)
                this.NextSheet.ShowColumns(column, count, skipCheck);

            // GetValueOrDefault yields 0 when DefaultRowHeight2 has no value, and
            // LimitSelectionRows then receives 0. This runs after NextSheet is updated and before
            // ClearState.
            LimitSelectionRows(DefaultRowHeight2.GetValueOrDefault());

            this.Book.ClearState();
        }

        /// <summary>
        /// Makes the same call that ShowColumns makes with DefaultRowHeight2, but with a
        /// caller-given value.
        /// </summary>
        public void ApplyColumnWidth(int value)
        {
            this.LimitSelectionRows(value);
        }

        #region ShiftInsertCells
        /// <summary>
        /// Delegates to Tables.GetShiftBlock. ShiftInsertCells and ShiftDeleteCells both replace
        /// their four position arguments with the returned range before any store is changed.
        /// </summary>
        public CellRange5 ResolveShiftRange(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            return this.Tables.GetShiftBlock(row, column, rowCount, columnCount, shiftRight);
        }

        /// <summary>
        /// Called by InsertCellsShifted for each range, with shiftRight true for
        /// InsertShiftDirection.Right. Some format and validation ranges at a table's edge are
        /// recorded first. Then the stores are shifted, and the recorded ranges are applied last.
        /// </summary>
        public void ShiftInsertCells(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            // The resolved range may differ from the arguments, and every later call, including
            // the table comparison below, uses its values.
            CellRange5 range = ResolveShiftRange(row, column, rowCount, columnCount, shiftRight);
            row = range.Row;
            column = range.Column;
            rowCount = range.RowCount;
            columnCount = range.ColumnCount;
            List<Tuple<ConditionalFormat2, CellRange5>> formatRanges = null;
            List<Tuple<DataValidationRule, CellRange5>> validationRanges = null;

            // Only for a downward insert, and only when the pivotTables field is set. The ranges
            // are recorded before the stores move, so they are compared against the table range as
            // it was before the insert.
            if (!shiftRight && pivotTables != null)
            {
                foreach (TableDefinition table in Tables.Tables)
                {
                    var tableRange = table.DataRange;
                    // A table matches when the block starts on its first or last data row and
                    // spans exactly its columns. Only the first matching table is used, because
                    // the final break ends the search.
                    if ((range.StartRow == tableRange.StartRow || range.StartRow == tableRange.EndRow)
                        && (range.StartColumn == tableRange.StartColumn && range.EndColumn == tableRange.EndColumn))
                    {
                        // When the block starts on the table's first data row, only ranges that
                        // also start on that row are considered.
                        bool atTop = range.StartRow == tableRange.StartRow;
                        if (conditionalFormats != null)
                            foreach (ConditionalFormat2 format in this.PivotTables.Rules)
                                foreach (CellRange5 formatRange in format.by.ac())
                                {
                                    if (atTop && formatRange.StartRow != tableRange.StartRow)
                                        continue;
                                    // By De Morgan this holds when the range ends on the table's
                                    // last row and overlaps its columns. Example: table rows 5-10,
                                    // columns 2-4, block at row 10 over columns 2-4, format rows
                                    // 3-10, columns 1-3: EndRow 10 equals 10, 3 > 2 and 1 < 4, so
                                    // it is recorded.
                                    if (!((formatRange.EndRow != tableRange.EndRow) || !(formatRange.EndColumn > tableRange.StartColumn) || !(formatRange.StartColumn < tableRange.EndColumn)))
                                    {
                                        // The copy is intersected with the table range and then
                                        // given the block's start row and row count.
                                        CellRange5 adjusted = formatRange;
                                        adjusted.Intersect(tableRange);
                                        adjusted.RowCount = range.RowCount;
                                        adjusted.Row = range.StartRow;

                                        if (formatRanges == null)
                                            formatRanges = new List<Tuple<ConditionalFormat2, CellRange5>>();

                                        formatRanges.Add(
                                            new Tuple<ConditionalFormat2, CellRange5>(format, adjusted));
                                        // At most one range is recorded per format; the break
                                        // moves on to the next format.
                                        break;
                                    }
                                }
                        // Validation rules go through the same test, using the ranges of rule.k
                        // converted by ToGrid.
                        if (dataValidations != null)
                            foreach (DataValidationRule rule in this.DataValidations.Rules)
                                foreach (CellRange5 ruleRange in rule.k.ToGrid().ac())
                                {
                                    if (atTop && ruleRange.StartRow != tableRange.StartRow)
                                        continue;
                                    if (!((ruleRange.EndRow != tableRange.EndRow) || !(ruleRange.EndColumn > tableRange.StartColumn) || !(ruleRange.StartColumn < tableRange.EndColumn)))
                                    {
                                        CellRange5 adjusted = ruleRange;
                                        adjusted.Intersect(tableRange);
                                        adjusted.RowCount = range.RowCount;
                                        adjusted.Row = range.StartRow;

                                        if (validationRanges == null)
                                            validationRanges = new List<Tuple<DataValidationRule, CellRange5>>();

                                        validationRanges.Add(
                                            new Tuple<DataValidationRule, CellRange5>(rule, adjusted));
                                        break;
                                    }
                                }
                        break;
                    }
                }
            }

            // Each store below receives the resolved block and direction in this fixed order.
            this.PivotTables.SetRuleRange(row, column, rowCount, columnCount, shiftRight);
            this.DataValidations.IsInRange(row, column, rowCount, columnCount, shiftRight);
            // This result alone decides whether Book.ClearState runs at the end.
            bool cellsChanged = this.ChartObjects.InsertCellBlock(row, column, rowCount, columnCount, shiftRight);
            this.PageSetup.InsertCells(row, column, rowCount, columnCount, shiftRight);
            this.BoolCells.arn(row, column, rowCount, columnCount, shiftRight);
            this.Charts.TryMergeRange(row, column, rowCount, columnCount, shiftRight);
            this.Styles.TrySelect(row, column, rowCount, columnCount, shiftRight);
            this.RowOptions.arn(row, column, rowCount, columnCount, shiftRight);
            this.ColumnOptions.arn(row, column, rowCount, columnCount, shiftRight);
            this.CellTypes.arn(row, column, rowCount, columnCount, shiftRight);
            this.CellStyles.arn(row, column, rowCount, columnCount, shiftRight);
            this.CellIndexes.arn(row, column, rowCount, columnCount, shiftRight);
            this.Alignments.arn(row, column, rowCount, columnCount, shiftRight);
            this.RowStyles.arn(row, column, rowCount, columnCount, shiftRight);
            this.CellTexts.arn(row, column, rowCount, columnCount, shiftRight);
            this.Tables.InsertCells(row, column, rowCount, columnCount, shiftRight);
            this.CellComments.ci(row, column, rowCount, columnCount, shiftRight);
            this.Sparklines.InsertCells(row, column, rowCount, columnCount, shiftRight);
            this.Names.IsInRange(row, column, rowCount, columnCount, shiftRight);
            this.Filters.InsertCells(row, column, rowCount, columnCount, shiftRight);
            this.Conditions.ShiftTablesIntoRange(row, column, rowCount, columnCount, shiftRight);
            this.PrintSetup.SetPrintArea(row, column, rowCount, columnCount, shiftRight);
            this.Outline.ApplyRangeShift(row, column, rowCount, columnCount, shiftRight);
            this.Book.Styles.InsertCells(row, column, rowCount, columnCount, shiftRight, this);
            if (drawings != null)
            {
                // drawings receives the block as one CellRange5 and is set to null afterwards when
                // drawings.ex.s is true.
                drawings.InsertCells(new CellRange5(row, column, rowCount, columnCount), shiftRight);
                if (drawings.ex.s)
                    drawings = null;
            }
            this.Hyperlinks.InsertCells(row, column, rowCount, columnCount, shiftRight);
            // The final true marks an insert; ShiftDeleteCells passes false to the same call.
            this.Pictures.OnCellsInsertedOrDeleted(new CellRange5(row, column, rowCount, columnCount), shiftRight, true);

            // Once the stores have moved, each recorded range is passed to o on its rule's grid,
            // and the rule's list is rebuilt with CellRangeList.FromGrid. This way the recorded
            // ranges reach the rule after its own ranges were shifted.
            if (formatRanges != null)
                foreach (var tuple in formatRanges)
                {
                    var grid = tuple.Item1.by;
                    grid.o(tuple.Item2);
                    tuple.Item1.bu = CellRangeList.FromGrid(grid);
                }
            if (validationRanges != null)
                foreach (var tuple in validationRanges)
                {
                    var grid = tuple.Item1.k.ToGrid();
                    grid.o(tuple.Item2);
                    tuple.Item1.k = CellRangeList.FromGrid(grid);
                }
            if (cellsChanged)
                this.Book.ClearState();
        }
        #endregion

        #region ShiftDeleteCells
        /// <summary>
        /// Passes a 1048576 by 1048576 range at 0, 0 to map.ah. It then replaces the caller's
        /// reference with null when map.l is true; a null map is left alone.
        /// </summary>
        static void TrimSpan(ref RangeMap<int> map)
        {
            if (map != null)
            {
                map.ah(new CellRange5(0, 0, 1048576, 1048576));
                if (map.l)
                    map = null;
            }
        }

        /// <summary>
        /// Counterpart of ShiftInsertCells for removing a block. DeleteCellsShifted calls it with
        /// shiftLeft true for DeleteShiftDirection.Left. It records no format or validation ranges.
        /// </summary>
        public void ShiftDeleteCells(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            CellRange5 range = ResolveShiftRange(row, column, rowCount, columnCount, shiftLeft);
            row = range.Row;
            column = range.Column;
            rowCount = range.RowCount;
            columnCount = range.ColumnCount;

            this.PivotTables.SetRuleRangeStyle(row, column, rowCount, columnCount, shiftLeft);
            this.DataValidations.IsOverlapping(row, column, rowCount, columnCount, shiftLeft);
            // This returned flag alone decides whether Book.ClearState runs at the end.
            bool cellsChanged = this.ChartObjects.DeleteCellBlock(row, column, rowCount, columnCount, shiftLeft);
            this.PageSetup.DeleteCells(row, column, rowCount, columnCount, shiftLeft);
            this.BoolCells.ark(row, column, rowCount, columnCount, shiftLeft);
            this.Charts.TrySplitRange(row, column, rowCount, columnCount, shiftLeft);
            this.Styles.TrySelect2(row, column, rowCount, columnCount, shiftLeft);
            this.RowOptions.ark(row, column, rowCount, columnCount, shiftLeft);
            this.ColumnOptions.ark(row, column, rowCount, columnCount, shiftLeft);
            this.CellTypes.ark(row, column, rowCount, columnCount, shiftLeft);
            this.CellStyles.ark(row, column, rowCount, columnCount, shiftLeft);
            this.CellIndexes.ark(row, column, rowCount, columnCount, shiftLeft);
            this.Alignments.ark(row, column, rowCount, columnCount, shiftLeft);
            this.RowStyles.ark(row, column, rowCount, columnCount, shiftLeft);
            this.CellTexts.ark(row, column, rowCount, columnCount, shiftLeft);
            this.Tables.DeleteCells(row, column, rowCount, columnCount, shiftLeft);
            this.CellComments.cj(row, column, rowCount, columnCount, shiftLeft);
            this.Sparklines.DeleteCells(row, column, rowCount, columnCount, shiftLeft);
            this.Names.IsOverlapping(row, column, rowCount, columnCount, shiftLeft);
            this.Conditions.PullTablesIntoRange(row, column, rowCount, columnCount, shiftLeft);
            this.PrintSetup.SetPrintRegion(row, column, rowCount, columnCount, shiftLeft);
            this.Outline.RemoveWithinRange(row, column, rowCount, columnCount, shiftLeft);
            this.Book.Styles.DeleteCells(row, column, rowCount, columnCount, shiftLeft, this);
            if (drawings != null)
            {
                drawings.DeleteCells(new CellRange5(row, column, rowCount, columnCount), shiftLeft);
                if (drawings.ex.s)
                    drawings = null;
            }
            // Hyperlinks.DeleteCells returns index spans or null; non-null spans are passed to
            // Rows.SetHidden with false.
            IEnumerable<IndexSpan> spans = this.Hyperlinks.DeleteCells(row, column, rowCount, columnCount, shiftLeft);
            if (spans != null)
                this.Rows.SetHidden(spans, false);
            this.Pictures.OnCellsInsertedOrDeleted(new CellRange5(row, column, rowCount, columnCount), shiftLeft, false);
            if (cellsChanged)
                this.Book.ClearState();
        }
        #endregion

        #region method Insert
        /// <summary>
        /// Returns false without changes when ranges is null or empty, and true after dispatching.
        /// The selection must be all cells, all rows or all columns with no overlapping ranges, or
        /// InvalidOperationException is thrown. Direction is used only for cell selections.
        /// </summary>
        public bool Insert(IEnumerable<CellRange5> ranges, InsertShiftDirection direction = InsertShiftDirection.Auto)
        {
            if (ranges != null && ranges.Any())
            {
                SelectionKinds kinds = RangeHelper.GetKinds(ranges);

                // Every kind other than exactly Cell, Row or Column is rejected here, including
                // combinations of them, Sheet and None.
                switch (kinds)
                {
                    case SelectionKinds.Cell:
                    case SelectionKinds.Row:
                    case SelectionKinds.Column:
                        break;
                    default:
                        throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperationSelectionMixed);
                }

                // Overlap is checked after the kind, so a mixed selection reports the
                // mixed-selection message even when its ranges also overlap.
                if (RangeHelper.Overlaps(ranges))
                    throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperationSelectionOverlapping);

                switch (kinds)
                {
                    case SelectionKinds.None:
                    case SelectionKinds.Cell | SelectionKinds.Column:
                    case SelectionKinds.Row | SelectionKinds.Column:
                    case SelectionKinds.Cell | SelectionKinds.Row | SelectionKinds.Column:
                    case SelectionKinds.Sheet:
                        break;
                    case SelectionKinds.Cell: InsertCellsShifted(ranges, direction); return true;
                    case SelectionKinds.Row: InsertRows(ranges); return true;
                    case SelectionKinds.Column: InsertColumns(ranges); return true;
                }
            }
            return false;
        }
        #endregion

        #region method Delete
        /// <summary>
        /// Same contract as Insert, except that invalid selections raise NotSupportedException
        /// instead of InvalidOperationException.
        /// </summary>
        public bool Delete(IEnumerable<CellRange5> ranges, DeleteShiftDirection direction = DeleteShiftDirection.Auto)
        {
            if (ranges != null && ranges.Any())
            {
                // This runs before validation, so shapes are notified even for a selection that is
                // then rejected.
                if (shapes != null)
                    shapes.NotifyCellsChanged(ranges);

                SelectionKinds kinds = RangeHelper.GetKinds(ranges);

                switch (kinds)
                {
                    case SelectionKinds.Cell:
                    case SelectionKinds.Row:
                    case SelectionKinds.Column: break;
                    default:
                        throw new NotSupportedException(LocalizedMessages.ExceptionInvalidOperationSelectionMixed);
                }

                if (RangeHelper.Overlaps(ranges))
                    throw new NotSupportedException(LocalizedMessages.ExceptionInvalidOperationSelectionOverlapping);

                switch (kinds)
                {
                    case SelectionKinds.None:
                    case SelectionKinds.Cell | SelectionKinds.Column:
                    case SelectionKinds.Row | SelectionKinds.Column:
                    case SelectionKinds.Cell | SelectionKinds.Row | SelectionKinds.Column:
                    case SelectionKinds.Sheet:
                        break;
                    case SelectionKinds.Cell: DeleteCellsShifted(ranges, direction); return true;
                    case SelectionKinds.Row: DeleteRows(ranges); return true;
                    case SelectionKinds.Column: DeleteColumns(ranges); return true;
                }
            }
            return false;
        }
        #endregion

        #region Row and column operations
        /// <summary>
        /// Ranges sorted by Row are handled from the highest start down, all inside one jf scope,
        /// with HideRows receiving each Row and RowCount and skipCheck false. A change at a higher
        /// range then leaves the start rows of the lower, still pending ranges where they were.
        /// </summary>
        private void InsertRows(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> sorted = ranges.OrderBy(range => range.Row).ToList();

            using (Book.CellMap.jf(true, true))
                for (int i = sorted.Count - 1; i >= 0; --i)
                    HideRows(sorted[i].Row, sorted[i].RowCount, false);
        }

        /// <summary>
        /// Example: deleting one row at 2 and one at 5 runs HideColumns(5, 1) and then
        /// HideColumns(2, 1). In ascending order, the original row 5 would already have become row
        /// 4 by its turn.
        /// </summary>
        private void DeleteRows(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> sorted = ranges.OrderBy(range => range.Row).ToList();

            using (Book.CellMap.jf(true, true))
                for (int i = sorted.Count - 1; i >= 0; --i)
                    HideColumns(sorted[i].Row, sorted[i].RowCount, false);
        }

        /// <summary>
        /// Same scheme by Column: ShowRows receives each range's Column and ColumnCount, highest
        /// first.
        /// </summary>
        private void InsertColumns(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> sorted = ranges.OrderBy(range => range.Column).ToList();

            using (Book.CellMap.jf(true, true))
                for (int i = sorted.Count - 1; i >= 0; --i)
                    ShowRows(sorted[i].Column, sorted[i].ColumnCount, false);
        }

        /// <summary>
        /// ShowColumns receives each range's Column and ColumnCount, highest first, inside one jf
        /// scope.
        /// </summary>
        private void DeleteColumns(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> sorted = ranges.OrderBy(range => range.Column).ToList();

            using (Book.CellMap.jf(true, true))
                for (int i = sorted.Count - 1; i >= 0; --i)
                    ShowColumns(sorted[i].Column, sorted[i].ColumnCount, false);
        }
        #endregion

        #region InsertCellsShifted
        /// <summary>
        /// Auto is resolved from the first range only: taller than wide shifts right, otherwise
        /// down, so a square or a single cell shifts down. Example: a first range of 3 rows by 2
        /// columns gives Right.
        /// </summary>
        private void InsertCellsShifted(IEnumerable<CellRange5> ranges, InsertShiftDirection direction)
        {
            if (direction == InsertShiftDirection.Auto)
            {
                CellRange5 first = ranges.First();
                if (first.RowCount > first.ColumnCount)
                    direction = InsertShiftDirection.Right;
                else
                    direction = InsertShiftDirection.Down;
            }

            // Every range is checked before any is inserted, so one failing range leaves the sheet
            // unchanged. When CanWriteRange refuses, the checks below pick the message in order:
            // Tables, Conditions, Hyperlinks, ChartObjects, and a general one if none refuses.
            foreach (CellRange5 range in ranges)
            {
                if (!CanWriteRange(range, direction == InsertShiftDirection.Right))
                {
                    if (!this.Tables.CanInsertOrDeleteArea(range, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(WorkbookMessages.InsertInTable);

                    if (!this.Conditions.CanInsertOrDeleteArea(range, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(WorkbookMessages.InsertInPivotTable);

                    if (!this.Hyperlinks.CanInsertCells(range, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(WorkbookMessages.InsertInFilterRange);

                    if (!this.ChartObjects.CanInsertCells(range, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(WorkbookMessages.InsertInMergedOrFormulaRange);

                    throw new InvalidOperationException(LocalizedMessages.PrimaryText);
                }
            }

            // Ranges are sorted along the shift axis and inserted from the last back to the first,
            // for the same reason as in InsertRows.
            List<CellRange5> sorted = null;
            if (direction == InsertShiftDirection.Right)
                sorted = ranges.OrderBy(range => range.Column).ToList();
            else
                sorted = ranges.OrderBy(range => range.Row).ToList();

            using (Book.CellMap.jf(true, true))
            {
                for (int i = sorted.Count - 1; i >= 0; --i)
                {
                    CellRange5 range = sorted[i];
                    ShiftInsertCells(range.Row, range.Column, range.RowCount, range.ColumnCount, direction == InsertShiftDirection.Right);
                }
            }
        }
        #endregion

        /// <summary>
        /// Mirror of InsertCellsShifted: Auto becomes Left for a first range taller than wide and
        /// Up otherwise. Every range must pass CanClearRange before any is removed. Ranges are then
        /// removed from the last along the shift axis back to the first.
        /// </summary>
        private void DeleteCellsShifted(IEnumerable<CellRange5> ranges, DeleteShiftDirection direction)
        {
            if (direction == DeleteShiftDirection.Auto)
            {
                CellRange5 first = ranges.First();
                if (first.RowCount > first.ColumnCount)
                    direction = DeleteShiftDirection.Left;
                else
                    direction = DeleteShiftDirection.Up;
            }

            foreach (CellRange5 range in ranges)
            {
                // When CanClearRange refuses, Tables, Conditions, Hyperlinks and ChartObjects are
                // asked in that order to pick the exception message.
                if (!CanClearRange(range, direction == DeleteShiftDirection.Left))
                {
                    if (!this.Tables.CanInsertOrDeleteCells(range, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(WorkbookMessages.DeleteInTable);

                    if (!this.Conditions.CanInsertOrDeleteCells(range, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(WorkbookMessages.DeleteInPivotTable);

                    if (!this.Hyperlinks.CanDeleteCells(range, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(WorkbookMessages.DeleteInFilterRange);

                    if (!this.ChartObjects.CanDeleteCells(range, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(WorkbookMessages.DeleteInMergedOrFormulaRange);

                    throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperation);
                }
            }

            List<CellRange5> sorted = null;
            if (direction == DeleteShiftDirection.Left)
                sorted = ranges.OrderBy(range => range.Column).ToList();
            else
                sorted = ranges.OrderBy(range => range.Row).ToList();

            using (Book.CellMap.jf(true, true))
            {
                for (int i = sorted.Count - 1; i >= 0; --i)
                {
                    CellRange5 range = sorted[i];
                    ShiftDeleteCells(range.Row, range.Column, range.RowCount, range.ColumnCount, direction == DeleteShiftDirection.Left);
                }
            }
        }

        /// <summary>
        /// ChartObjects.ao and Conditions.CanCopyTo must both accept the copy into target's stores;
        /// the first refusal returns false. Used by the range-to-range Copy.
        /// </summary>
        private bool CanCopy(CellRange5 source, CellRange5 destination, Worksheet2 target)
        {
            if (!this.ChartObjects.ao(source, destination, target.ChartObjects))
                return false;

            if (!this.Conditions.CanCopyTo(source, destination, target.Conditions))
                return false;

            return true;
        }

        /// <summary>
        /// The same pair of checks for a paste whose top-left corner is at row, column.
        /// </summary>
        private bool CanPasteAt(CellRange5 source, int row, int column, Worksheet2 target)
        {
            if (!ChartObjects.ap(source, row, column, target.ChartObjects))
                return false;

            if (!Conditions.CanCopyTo(source, row, column, target.Conditions))
                return false;

            return true;
        }

        /// <summary>
        /// Like CanPasteAt, but asks Conditions.CanMoveTo instead of CanCopyTo.
        /// </summary>
        private bool CanPasteRange(CellRange5 source, int row, int column, Worksheet2 target)
        {
            if (!ChartObjects.aq(source, row, column, target.ChartObjects))
                return false;

            if (!Conditions.CanMoveTo(source, row, column, target.Conditions))
                return false;
            return true;
        }

        /// <summary>
        /// target must be a Worksheet2 or the cast throws InvalidCastException. Only formats and
        /// column widths are pasted, and the result is that of Copy, which returns true or throws.
        /// </summary>
        public bool PasteFormatsAndWidths(CellRange5 source, int row, int column, object target)
        {
            return Copy(source, row, column, (Worksheet2)target, PasteType.Formats | PasteType.ColumnWidths);
        }

        /// <summary>
        /// Same as PasteFormatsAndWidths, with row heights in place of column widths.
        /// </summary>
        public bool PasteFormatsAndHeights(CellRange5 source, int row, int column, object target)
        {
            return Copy(source, row, column, (Worksheet2)target, PasteType.Formats | PasteType.RowHeights);
        }

        /// <summary>
        /// Reshapes destination to fit the source. Example with a 2 by 3 source: destination 1 by 6
        /// becomes 2 by 6, 4 by 1 becomes 4 by 3, and anything else, such as 3 by 5, becomes 2 by
        /// 3.
        /// </summary>
        private void AdjustPasteTarget(CellRange5 source, ref CellRange5 destination)
        {
            if (destination.RowCount == 1 && destination.ColumnCount % source.ColumnCount == 0)
            { //basic range but aligned on the column: paste the same number of rows if easy.
                destination.RowCount = source.RowCount;
                return;
            }
            else if (destination.ColumnCount == 1 && destination.RowCount % source.RowCount == 0)
            {
                destination.ColumnCount = source.ColumnCount;
                return;
            }
            //not the case: paste lining up the top-left corner
            destination.RowCount = source.RowCount;
            destination.ColumnCount = source.ColumnCount;
        }

        /// <summary>
        /// Pastes source onto destination in target, where destination may be larger than source;
        /// pasteType decides which parts are copied. For a cross-book copy, index and name maps are
        /// created and then cleared at the end.
        /// </summary>
        public void Copy(CellRange5 source, CellRange5 destination, Worksheet2 target, PasteType pasteType = PasteType.Default)
        {
            // Destination is kept as given only when it is more than one cell and a whole multiple
            // of the source in both directions. Example with a 2 by 2 source: 4 by 6 stays, while
            // 1 by 1 or 3 by 4 goes to AdjustPasteTarget.
            if ((destination.RowCount == 1 && destination.ColumnCount == 1) || (destination.RowCount % source.RowCount != 0 || destination.ColumnCount % source.ColumnCount != 0))
                AdjustPasteTarget(source, ref destination);

            // Checked after reshaping, so CanCopy judges the final destination.
            if (!CanCopy(source, destination, target))
                throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperation);

            // Calculation is switched off only when no values are pasted and it was on, and is
            // switched back on later; when values are pasted it stays as it was.
            bool pasteValues = (pasteType & PasteType.Values) == PasteType.Values;
            bool suspendCalculation = !pasteValues && target.Book.EnableCalculation;
            if (suspendCalculation)
                target.Book.EnableCalculation = false;

            // The cast to object makes this a reference comparison of the two books.
            bool sameBook = (object)this.Book == target.Book;
            bool pasteFormulas = (pasteType & PasteType.Formulas) == PasteType.Formulas;

            // For another book, the three maps are created for this copy only. When formulas are
            // pasted, LogInvalidReferences is called on the source first.
            if (!sameBook)
            {
                RowIndexMap = new Dictionary<int, int>();
                ColumnMap = new Dictionary<int, int>();
                NameMap = new Dictionary<string, string>();
                if (pasteFormulas)
                    LogInvalidReferences(this, target.Book, source);
            }

            // ColumnIndexMap is cleared at both start and end, so no entries carry over between
            // copies.
            this.ColumnIndexMap.Clear();

            // Collects names from the copies below; CopyDefinedNames hands them to target after
            // all parts are copied.
            NameRegistry names = new NameRegistry();

            bool pasteFormats = (pasteType & PasteType.Formats) == PasteType.Formats;

            if (pasteFormats)
            {
                this.PivotTables.CopyRule(names, source, destination, target.PivotTables);
                this.DataValidations.CopyTo(names, source, destination, target.DataValidations);

                this.CellComments.ck(source, destination, target.CellComments);
                this.Sparklines.FillRangeBlocks(source, destination, target.Sparklines);
                this.Names.CopyTo(source, destination, target.Names);
            }

            bool cellsCopied = false;

            // Range addresses from the source formulas are added to names before cells are filled.
            if (pasteFormulas)
                foreach (string name in Formulas.GetRangeAddresses(source))
                    names.Names.Add(name);

            // The returned flag later decides whether destination is registered with Formulas.
            if (pasteValues || pasteFormulas)
                cellsCopied = this.ChartObjects.FillCellsRepeated(source, destination, target.ChartObjects, pasteValues, pasteFormulas);

            // With Formats set, all style stores are copied; NumberFormats is checked only when
            // Formats is not set.
            if (pasteFormats)
            {
                this.Charts.Copy(source, destination, target.Charts);
                this.Styles.TryCopy(source, destination, target.Styles);

                this.RowOptions.ari(source, destination, target.RowOptions);
                this.ColumnOptions.ari(source, destination, target.ColumnOptions);
                this.CellTypes.ari(source, destination, target.CellTypes);
                this.CellStyles.ari(source, destination, target.CellStyles);
                this.RowStyles.ari(source, destination, target.RowStyles);
                this.CellTexts.ari(source, destination, target.CellTexts);
                this.CellFormats.ari(source, destination, target.CellFormats);

                this.Conditions.Copy(source, destination, target.Conditions);
                this.Book.Styles.InvalidatePasted(source, destination, this);
                this.Tables.CopyTo(source, destination, target.Tables);
                this.Hyperlinks.Copy(source, destination, target.Hyperlinks);
                this.Filters.Copy(source, destination, target.Filters);
                this.ChartObjects.at(source, destination, target.ChartObjects);
                this.Alignments.ari(source, destination, target.Alignments);
            }
            else if ((pasteType & PasteType.NumberFormats) == PasteType.NumberFormats)
            {
                // Across books Charts is copied first; within one book only the format codes below
                // are set.
                if (!sameBook)
                    this.Charts.Copy(source, destination, target.Charts);

                // Source format codes are read into items, moved by x into shifted for
                // destination, and set as target's Charts items.
                RangeMap<string> items = this.GetCellFormatCodes(source);
                RangeMap<string> shifted = new RangeMap<string>();

                items.x(source, destination, shifted);
                target.Charts.SetItems(shifted);
            }

            // Row sizes are copied for entire-row sources when formats are pasted, or whenever
            // RowHeights is set, with both source and destination counts.
            if ((pasteFormats && source.IsEntireRow) || (pasteType & PasteType.RowHeights) == PasteType.RowHeights)
                this.Rows.Copy(source.StartRow, source.RowCount, destination.Row, destination.RowCount, target.Rows);

            // Column sizes follow the same rule, with IsEntireColumn and ColumnWidths.
            if ((pasteFormats && source.IsEntireColumn) || (pasteType & PasteType.ColumnWidths) == PasteType.ColumnWidths)
                this.Columns.Copy(source.StartColumn, source.ColumnCount, destination.Column, destination.ColumnCount, target.Columns);

            this.CopyDefinedNames(target, names);

            // Restored after all parts are copied and before formulas are registered.
            if (suspendCalculation)
                target.Book.EnableCalculation = true;

            if (cellsCopied)
            {
                // Registration uses this sheet's Formulas within one book and target's otherwise,
                // always for destination.
                if (sameBook)
                    this.Formulas.Register(destination);
                else
                    target.Formulas.Register(destination);
            }

            // The non-short-circuit & is still true only when shapes exist and formats are pasted;
            // background pictures follow the same rule.
            if ((shapes != null) & pasteFormats)
                shapes.CopyShapesToRange(source, destination, target, false);

            if ((backgroundPictures != null) & pasteFormats)
                backgroundPictures.CopyShapesToRange(source, destination, target, false);

            // Only the cross-book path created the maps, so only it sets them back to null.
            if (!sameBook)
            {
                this.RowIndexMap = null;
                this.NameMap = null;
                this.ColumnMap = null;
            }
            this.ColumnIndexMap.Clear();
        }

        /// <summary>
        /// Pastes source with its top-left corner at row, column on target, keeping the source
        /// size, and returns true or throws. Unlike the range overload, it creates the three maps
        /// on every call and clears them at the end.
        /// </summary>
        public bool Copy(CellRange5 source, int row, int column, Worksheet2 target, PasteType pasteType = PasteType.Default)
        {
            if (!CanPasteAt(source, row, column, target))
                throw new InvalidOperationException(LocalizedMessages.ExceptionInvalidOperation);

            bool pasteValues = (pasteType & PasteType.Values) == PasteType.Values;
            bool suspendCalculation = !pasteValues && target.Book.EnableCalculation;
            if (suspendCalculation)
                target.Book.EnableCalculation = false;

            // Has the source's size and is used for the value fill and formula registration, while
            // the format copies take row and column directly.
            CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);

            bool sameBook = (object)this.Book == target.Book;
            bool pasteFormulas = (pasteType & PasteType.Formulas) == PasteType.Formulas;

            // Both operands are evaluated, but the result is true only when formulas are pasted
            // into another book.
            if (!sameBook & pasteFormulas)
                LogInvalidReferences(this, target.Book, source);
            // Created even for a same-book paste, and set to null at the end.
            RowIndexMap = new Dictionary<int, int>();
            ColumnMap = new Dictionary<int, int>();
            NameMap = new Dictionary<string, string>();

            this.ColumnIndexMap.Clear();

            NameRegistry names = new NameRegistry();

            bool pasteFormats = (pasteType & PasteType.Formats) == PasteType.Formats;

            if (pasteFormats)
            {
                this.PivotTables.CopyRuleTo(names, source, row, column, target.PivotTables);
                this.DataValidations.CopyTo(names, source, row, column, target.DataValidations);

                this.CellComments.ck(source, row, column, target.CellComments);
                this.Sparklines.FillRangeAt(source, row, column, target.Sparklines);
                this.Names.CopyTo(source, row, column, target.Names);
            }

            bool cellsCopied = false;

            if (pasteFormulas)
                foreach (string name in Formulas.GetRangeAddresses(source))
                    names.Names.Add(name);

            if (pasteValues || pasteFormulas)
                cellsCopied = this.ChartObjects.FillCellsRepeated(source, destination, target.ChartObjects, pasteValues, pasteFormulas);

            if (pasteFormats)
            {
                this.Charts.Copy(source, row, column, target.Charts);
                this.Styles.TryCopy2(source, row, column, target.Styles);

                this.RowOptions.ari(source, row, column, target.RowOptions);
                this.ColumnOptions.ari(source, row, column, target.ColumnOptions);
                this.CellTypes.ari(source, row, column, target.CellTypes);
                this.CellStyles.ari(source, row, column, target.CellStyles);
                this.RowStyles.ari(source, row, column, target.RowStyles);
                this.CellTexts.ari(source, row, column, target.CellTexts);
                this.CellFormats.ari(source, row, column, target.CellFormats);

                this.Tables.CopyTo(source, row, column, target.Tables);
                this.Conditions.Copy(source, row, column, target.Conditions);

                this.Book.Styles.InvalidatePasted(source, row, column, this);
                this.Hyperlinks.Copy(source, row, column, target.Hyperlinks);
                this.Filters.Copy(source, row, column, target.Filters);
                this.ChartObjects.au(source, row, column, target.ChartObjects);
                this.Alignments.ari(source, row, column, target.Alignments);
            }
            else if ((pasteType & PasteType.NumberFormats) == PasteType.NumberFormats)
            {
                // Unlike the range overload, Charts is copied here for both same-book and
                // cross-book pastes.
                this.Charts.Copy(source, row, column, target.Charts);
                RangeMap<string> items = this.GetCellFormatCodes(source);
                // The offset is the move from the source corner to the paste corner. Example:
                // source at row 3, column 1 pasted at row 10, column 4 gives ar(7, 3).
                items.ar(row - source.Row, column - source.Column);
                target.Charts.SetItems(items);
            }

            // Only the destination start row is passed here, not a destination count.
            if ((pasteFormats && source.IsEntireRow) || (pasteType & PasteType.RowHeights) == PasteType.RowHeights)
                this.Rows.Copy(source.StartRow, source.RowCount, row, target.Rows);

            if ((pasteFormats && source.IsEntireColumn) || (pasteType & PasteType.ColumnWidths) == PasteType.ColumnWidths)
                this.Columns.Copy(source.StartColumn, source.ColumnCount, column, target.Columns);

            this.CopyDefinedNames(target, names);

            if (suspendCalculation)
                target.Book.EnableCalculation = true;

            // Same registration rule as the range overload.
            if (cellsCopied)
            {
                if (sameBook)
                    this.Formulas.Register(destination);
                else
                    target.Formulas.Register(destination);
            }

            if ((shapes != null) & pasteFormats)
                shapes.CopyShapesToCell(source, row, column, target, false);

            if ((backgroundPictures != null) & pasteFormats)
                backgroundPictures.CopyShapesToCell(source, row, column, target, false);

            // Maps are dropped and ColumnIndexMap is cleared, so the next copy starts from empty
            // state.
            this.RowIndexMap = null;
            this.NameMap = null;
            this.ColumnMap = null;
            this.ColumnIndexMap.Clear();

            return true;
        }
    }
}
