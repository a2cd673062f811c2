/*
 * Keeps one sheet's auto filter (its range, whether its first row is a header, the per-column
 * criteria and the filter-mode flag) and keeps that state in step as rows, columns and cells are
 * inserted, deleted or moved. ApplyFilter fixes the range on the first call and sets one column's
 * criteria. ClearColumnFilter, ShowAllRows and Remove take criteria away and hand row spans to
 * sheet.um. The structural methods reshape the range and renumber the FilterColumn items, and
 * several of them pass on or return spans of rows for the sheet to act on. Reading the AutoFilter
 * property creates an empty filter on first use, and switching AutoFilterMode off throws the
 * filter away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal class AutoFilterSheet : DocumentBase, ISheetModel, IFilterSheet
    {
        /// <summary>
        /// Created lazily by the AutoFilter getter and set to null whenever AutoFilterMode is
        /// switched off. FilterMode, Remove and CloneFor test this field rather than the property,
        /// so asking about the filter does not create one.
        /// </summary>
        private AutoFilterColumn autoFilter;

        private bool autoFilterMode;

        public bool AutoFilterMode
        {
            get
            {
                return this.autoFilterMode;
            }
            set
            {
                // Switching off drops the whole filter, range and criteria included, so the next
                // read of AutoFilter starts from an empty one; switching on keeps whatever already
                // exists.
                this.autoFilterMode = value;
                if (!value)
                {
                    this.autoFilter = null;
                }
            }
        }

        public bool FilterMode
        {
            get
            {
                // True as soon as one column carries criteria. A filter that has a range but no
                // criteria reports false, and so does a sheet with no filter object.
                bool filtered = false;
                if (this.autoFilter != null)
                {
                    foreach (FilterColumn column in this.autoFilter.Items)
                    {
                        if (column.Filter != null)
                        {
                            filtered = true;
                            break;
                        }
                    }
                }
                return filtered;
            }
        }

        public AutoFilterColumn AutoFilter
        {
            get
            {
                // Reading the property always yields a filter: an empty one is made on first use
                // and its e is set to this object.
                if (this.autoFilter == null)
                {
                    this.autoFilter = new AutoFilterColumn();
                    ((DocumentBase)this.autoFilter).e = this;
                }
                return this.autoFilter;
            }
            private set
            {
                this.autoFilter = value;
            }
        }

        public CellRange5 UsedRange
        {
            get
            {
                // Reading this creates an empty filter when none exists.
                return this.AutoFilter.Range;
            }
        }

        public CellRange5 GetUsedRange(CellRange5 range)
        {
            // Narrows the given range to the part that lies inside the filter range.
            range.Intersect(this.AutoFilter.Range);
            return range;
        }

        public void ApplyFilter(Worksheet3 sheet, CellRange5 range, int columnOffset, FilterCriteria criteria, bool hideButton, out IEnumerable<IndexSpan> rowRanges, out IEnumerable<IndexSpan> columnRanges, bool expandToHeader)
        {
            // An empty range is rejected even when the filter already has a range.
            if (range.IsEmpty)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionRangeEmpty);
            }
            // The range argument only counts on the first call; once the filter has a range, later
            // calls keep it and only set criteria.
            if (this.AutoFilter.Range.IsEmpty)
            {
                // Grows the range downward so it takes in the whole of every piece
                // sheet.SplitRange returns: a piece that ends below the range sets RowCount to
                // reach that piece's EndRow. For example, Row 2 with RowCount 3 and a piece ending
                // at 8 gives RowCount 6.
                foreach (CellRange5 spanRange in sheet.SplitRange(range))
                {
                    if (spanRange.EndRow > range.EndRow)
                    {
                        range.RowCount = spanRange.EndRow - range.StartRow;
                    }
                }
                // With expandToHeader the row above becomes the header, so Row 5 with RowCount 5
                // turns into Row 4 with RowCount 6. At row 0 there is no row above; the range
                // stays as it is, and IsDirty marks its first row as data, which ShowAllRows,
                // ShiftRange and RemoveRows rely on.
                if (expandToHeader)
                {
                    if (range.Row == 0)
                    {
                        AutoFilter.IsDirty = true;
                    }
                    else
                    {
                        range.Row--;
                        range.RowCount++;
                    }
                }
                this.AutoFilter.Range = range;
                // Clears any items left from an earlier range before the criteria are assigned
                // below.
                this.AutoFilter.Items = null;
            }
            // columnOffset counts from the filter range's first column, not from the sheet's first
            // column, so a filter starting at column 3 filters sheet column 5 with offset 2.
            if (columnOffset < 0 || columnOffset >= this.AutoFilter.Range.ColumnCount)
            {
                throw new ArgumentOutOfRangeException("columnOffset", LocalizedMessages.ExceptionFilterColumnIsOutOfRange);
            }
            autoFilterMode = true;
            // Only the item whose ColumnIndex equals columnOffset takes the criteria; when no item
            // has that index, nothing is set. hideButton is stored inverted, as ShowButton.
            foreach (FilterColumn column in this.AutoFilter.Items)
            {
                if (column.ColumnIndex != columnOffset)
                {
                    continue;
                }
                column.Filter = criteria;
                column.ShowButton = !hideButton;
                break;
            }
            // Recomputes rowRanges and columnRanges for the whole filter with the new criteria in
            // place, and hands them back through the out parameters.
            this.AutoFilter.CalculateRanges(sheet, out rowRanges, out columnRanges, expandToHeader);
        }

        public HashSet<object> GetFilterableValues(int colId, Worksheet3 sheet, bool useText = false)
        {
            if (colId < 0 || colId >= this.AutoFilter.Range.ColumnCount)
            {
                throw new ArgumentOutOfRangeException("colId", LocalizedMessages.ExceptionFilterColumnIsOutOfRange);
            }
            // The column's own criteria are lifted while visibility is computed, so the values
            // offered come from the rows the other columns let through. With filters on offsets 0
            // and 2, asking for offset 2 lists column 2's values in the rows that offset 0 keeps.
            FilterCriteria savedFilter = null;
            FilterColumn savedColumn = null;
            foreach (FilterColumn column in this.AutoFilter.Items)
            {
                if (column.ColumnIndex == colId)
                {
                    savedColumn = column;
                    savedFilter = column.Filter;
                    column.Filter = null;
                    break;
                }
            }
            this.AutoFilter.CalculateVisibleRanges(sheet, out IEnumerable<IndexSpan> rowRanges, out IEnumerable<IndexSpan> columnRanges);
            // The criteria are put back before any value is read, so the filter ends up as it was.
            if (savedColumn != null)
            {
                savedColumn.Filter = savedFilter;
            }
            // With no visible rows the set comes back empty.
            HashSet<object> values = new HashSet<object>();
            if (rowRanges != null && rowRanges.Any())
            {
                List<CellRange5> ranges = new List<CellRange5>();
                foreach (IndexSpan span in rowRanges)
                {
                    // Each visible span becomes a one-column range at sheet column Range.Column +
                    // colId.
                    ranges.Add(new CellRange5(span.iux, this.AutoFilter.Range.Column + colId, span.c, 1));
                }
                // With useText, special values go in as their culture text from CellTextFormatter
                // and every other cell goes in as sheet.GetAddress(row, column); without it, the
                // sheet's values for all the ranges are added. Duplicates collapse in the set.
                if (useText)
                {
                    foreach (CellRange5 range in ranges)
                    {
                        for (int column = range.StartColumn; column < range.EndColumn; column++)
                        {
                            for (int row = range.StartRow; row < range.EndRow; row++)
                            {
                                object value = sheet.GetCellValue(row, column, false, true);
                                if (CellTextFormatter.IsSpecialValue(value))
                                {
                                    values.Add(CellTextFormatter.GetSpecialText(value, sheet.Workbook.Culture));
                                }
                                else
                                {
                                    values.Add(sheet.GetAddress(row, column));
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (object value in sheet.GetValues(ranges, false))
                    {
                        values.Add(value);
                    }
                }
            }
            return values;
        }

        public void ClearColumnFilter(int colId, Worksheet3 sheet)
        {
            // Offsets outside the filter's columns throw before any criteria are touched.
            if (colId < 0 || colId >= this.AutoFilter.Range.ColumnCount)
            {
                throw new ArgumentOutOfRangeException("colId", LocalizedMessages.ExceptionFilterColumnIsOutOfRange);
            }
            foreach (FilterColumn column in this.AutoFilter.Items)
            {
                if (column.ColumnIndex == colId)
                {
                    column.Filter = null;
                    break;
                }
            }
            IEnumerable<IndexSpan> rowRanges = null;
            IEnumerable<IndexSpan> columnRanges = null;
            // Visibility is recomputed for the whole filter because the other columns' criteria
            // still apply. Row spans go to sheet.um with false and column spans with true.
            this.AutoFilter.CalculateVisibleRanges(sheet, out rowRanges, out columnRanges);
            sheet.um(rowRanges, false);
            sheet.um(columnRanges, true);
        }

        /// <summary>A column's criteria cleared (ClearColumnFilter), under the letter the sheet model calls it by.</summary>
        public void uv(int colId, Worksheet3 sheet)
        {
            this.ClearColumnFilter(colId, sheet);
        }

        /// <summary>Every row the filter hid shown again (ShowAllRows), under the letter the sheet model calls it by.</summary>
        public void uv(Worksheet3 sheet)
        {
            this.ShowAllRows(sheet);
        }

        /// <summary>A filter applied to a range (ApplyFilter), under the letter the sheet model calls it by.</summary>
        public void uu(Worksheet3 sheet, CellRange5 range, int columnOffset, FilterCriteria criteria, bool hideButton, out IEnumerable<IndexSpan> rowRanges, out IEnumerable<IndexSpan> columnRanges, bool expandToHeader)
        {
            this.ApplyFilter(sheet, range, columnOffset, criteria, hideButton, out rowRanges, out columnRanges, expandToHeader);
        }

        public void ShowAllRows(Worksheet3 sheet)
        {
            // The AutoFilter read here creates an empty filter when none exists, which is why
            // this.autoFilter can be used directly below.
            if (AutoFilter.Range.IsEmpty)
            {
                return;
            }

            IndexSpan rows = default(IndexSpan);
            // The span starts below the header row, or at the range's first row when IsDirty marks
            // that row as data. For example, Row 4 with a header starts the span at 5, and the
            // span ends at EndRow.
            rows.iux = AutoFilter.Range.Row + ((!AutoFilter.IsDirty) ? 1 : 0);
            rows.iuy = AutoFilter.Range.EndRow;

            // Every column's criteria are cleared, but the range and the mode stay, so the filter
            // remains in place with no criteria.
            foreach (FilterColumn column in this.autoFilter.Items)
            {
                column.Filter = null;
            }
            sheet.um(new IndexSpan[] { rows }, false);
            // The data used range within those rows, across all columns, is passed to
            // sheet.Formulas.jr; when those rows hold no data, nothing is passed.
            CellRange5 dataRange = sheet.GetUsedRange(UsedRangeType.Data, new CellRange5(rows.iux, 0, rows.c, CalcOperand.MaxColumns), ExportMode.Default, false);
            if (!dataRange.IsEmpty)
            {
                sheet.Formulas.jr(dataRange);
            }
        }

        /// <summary>
        /// Removes the filter (its table or sheet drops it): the rows it hid are shown again and
        /// the filter with its buttons is gone.
        /// </summary>
        public void Remove(Worksheet3 sheet)
        {
            // Nothing is restored when there is no sheet or no filter object, so removing an
            // absent filter does not create one just to clear it.
            if (sheet != null && this.autoFilter != null)
            {
                this.ShowAllRows(sheet);
            }
            // Turning the mode off also sets the filter to null.
            this.AutoFilterMode = false;
        }

        /// <summary>
        /// Adjusts the range for count rows inserted at row. An insert at or below EndRow leaves
        /// the range unchanged.
        /// </summary>
        public void ShiftRange(int row, int count)
        {
            CellRange5 range = AutoFilter.Range;
            // An insert at or above the first row moves the whole range down, so Row 10 with 3
            // rows inserted at 8 becomes Row 13. When IsDirty is set and the insert lands exactly
            // on the first row, there is no header to keep on top, so the range grows instead of
            // moving.
            if (row <= range.StartRow)
            {
                if (AutoFilter.IsDirty && row == range.StartRow)
                {
                    range.RowCount += count;
                }
                else
                {
                    range.Row += count;
                }
            }
            else if (row < range.EndRow)
            {
                // An insert strictly inside the range grows it by count.
                range.RowCount += count;
            }
            AutoFilter.Range = range;
        }

        /// <summary>
        /// Adjusts the range for count rows deleted from row. The first branch handles deletions
        /// that take the range's first row, which is the header unless IsDirty is set.
        /// </summary>
        public void RemoveRows(int row, int count, Worksheet3 sheet)
        {
            CellRange5 range = AutoFilter.Range;
            if (range.StartRow >= row && range.StartRow < row + count)
            {
                bool isDirty = AutoFilter.IsDirty;
                bool removesToEnd = row + count >= range.EndRow;
                // A deletion that runs from the first row to EndRow or beyond leaves nothing of a
                // headerless range, so the filter is dropped.
                if (isDirty && removesToEnd)
                {
                    AutoFilterMode = false;
                    return;
                }
                if (isDirty)
                {
                    // With no header to lose, the range keeps the rows below the deletion and
                    // starts at row.
                    range.RowCount = range.EndRow - (row + count);
                    range.Row = row;
                    AutoFilter.Range = range;
                    return;
                }
                // Losing the header drops the filter. When rows remain below, the span from row to
                // EndRow - count, where those rows now sit, goes to sheet.um. For example, range
                // 10..20 with 5 rows deleted at 8 gives the span 8 to 15.
                AutoFilterMode = false;
                if (!removesToEnd)
                {
                    sheet.um(new IndexSpan[1]
                    {
                        new IndexSpan
                        {
                            iux = row,
                            iuy = range.EndRow - count
                        }
                    }, false);
                }
            }
            else
            {
                // The first row lies outside the deletion, so a deletion that starts above it ends
                // at or before it, and the range only moves up by count.
                if (row < range.StartRow)
                {
                    range.Row -= count;
                }
                else if (row < range.EndRow)
                {
                    // A deletion that starts inside the range shrinks it by count, or cuts it off
                    // at row when the deletion runs past EndRow. For example, range 10..20 with 10
                    // rows deleted at 15 keeps RowCount 5. A deletion at or below EndRow changes
                    // nothing.
                    if (row + count <= range.EndRow)
                    {
                        range.RowCount -= count;
                    }
                    else
                    {
                        range.RowCount = row - range.StartRow;
                    }
                }
                AutoFilter.Range = range;
            }
        }

        public void InsertColumns(int column, int count)
        {
            CellRange5 range = AutoFilter.Range;
            // An insert at or left of the first column moves the range right; an insert at or past
            // EndColumn leaves it alone.
            if (column <= range.StartColumn)
            {
                range.Column += count;
            }
            else if (column < range.EndColumn)
            {
                range.ColumnCount += count;
                // Items at or after the insert offset are renumbered first, then blank
                // FilterColumn items fill the new offsets. For example, a filter starting at
                // column 3 with 2 columns inserted at 5 shifts offsets 2 and up by 2 and adds
                // items for offsets 2 and 3.
                foreach (FilterColumn filterColumn in this.AutoFilter.Items)
                {
                    if (filterColumn.ColumnIndex >= column - range.StartColumn)
                    {
                        filterColumn.ColumnIndex += count;
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    int index = column - range.StartColumn + i;
                    // Each new item goes in at the list position equal to its ColumnIndex. This
                    // keeps Items in ColumnIndex order when they were already in that order with
                    // no gaps.
                    this.AutoFilter.Items.Insert(index, new FilterColumn
                    {
                        ColumnIndex = index
                    });
                }
            }
            AutoFilter.Range = range;
        }

        /// <summary>
        /// Adjusts the filter for count columns deleted from column and passes the resulting row
        /// and column spans to sheet.um.
        /// </summary>
        public void DeleteColumns(int column, int count, Worksheet3 sheet)
        {
            IEnumerable<IndexSpan> rowRanges = null;
            IEnumerable<IndexSpan> columnRanges = null;
            CellRange5 range = AutoFilter.Range;
            // A deletion wholly right of the range changes nothing and makes no sheet.um calls.
            if (column < range.EndColumn)
            {
                // A deletion wholly left of the range moves it left by count.
                if (column + count <= range.StartColumn)
                {
                    range.Column -= count;
                    AutoFilter.Range = range;
                }
                else if (column <= range.StartColumn && column + count >= range.EndColumn)
                {
                    // The deletion covers every filter column, so the filter is dropped and the
                    // span of all its rows, header included, goes to sheet.um.
                    AutoFilterMode = false;
                    rowRanges = new IndexSpan[1]
                    {
                        new IndexSpan
                        {
                            iux = range.StartRow,
                            iuy = range.EndRow
                        }
                    };
                }
                else
                {
                    // firstIndex and lastIndex are the filter offsets being deleted, and the range
                    // is cut down to what remains. For example, columns 4 to 9 (Column 4,
                    // ColumnCount 6) with 4 columns deleted from 2 lose offsets 0 to 1, and the
                    // range becomes Column 2 with ColumnCount 4.
                    int firstIndex = -1;
                    int lastIndex = -1;
                    if (column < range.StartColumn)
                    {
                        firstIndex = 0;
                        lastIndex = column + count - range.StartColumn - 1;
                        range.ColumnCount = range.EndColumn - (column + count);
                        range.Column = column;
                    }
                    else if (column + count > range.EndColumn)
                    {
                        // When the deletion runs past the right edge, every offset from column -
                        // StartColumn to the last one goes.
                        firstIndex = column - range.StartColumn;
                        lastIndex = range.ColumnCount - 1;
                        range.ColumnCount = column - range.StartColumn;
                    }
                    else
                    {
                        // A deletion wholly inside the range narrows it by count.
                        firstIndex = column - range.StartColumn;
                        lastIndex = column + count - range.StartColumn - 1;
                        range.ColumnCount -= count;
                    }
                    bool removed = false;
                    // Walks backward so RemoveAt does not shift items that are still to be
                    // visited. Items after the deleted offsets move down by the number of offsets
                    // deleted.
                    for (int i = this.autoFilter.Items.Count - 1; i >= 0; i--)
                    {
                        FilterColumn filterColumn = this.autoFilter.Items[i];
                        if (firstIndex <= filterColumn.ColumnIndex && filterColumn.ColumnIndex <= lastIndex)
                        {
                            this.autoFilter.Items.RemoveAt(i);
                            removed = true;
                        }
                        else if (filterColumn.ColumnIndex > lastIndex)
                        {
                            filterColumn.ColumnIndex -= lastIndex - firstIndex + 1;
                        }
                    }
                    if (this.autoFilter.Range.ColumnCount == 0)
                    {
                        AutoFilterMode = false;
                        rowRanges = new IndexSpan[1]
                        {
                            new IndexSpan
                            {
                                iux = range.StartRow,
                                iuy = range.EndRow
                            }
                        };
                    }
                    else
                    {
                        AutoFilter.Range = range;
                        // Visibility is recomputed only when an item was removed, since dropping a
                        // column's criteria can change which rows pass. Otherwise both spans stay
                        // null when they reach sheet.um.
                        if (removed)
                        {
                            AutoFilter.CalculateVisibleRanges(sheet, out rowRanges, out columnRanges);
                        }
                    }
                }
                sheet.um(rowRanges, false);
                sheet.um(columnRanges, true);
            }
        }

        public bool CanInsertCells(CellRange5 cells, bool shiftColumns)
        {
            CellRange5 range = this.AutoFilter.Range;
            // When cells shift right, a block ending at or before StartColumn + 1 is refused if
            // its top or bottom edge lies inside the filter's rows.
            if (shiftColumns)
            {
                if (cells.EndColumn <= range.StartColumn + 1 && ((cells.StartRow > range.StartRow && cells.StartRow < range.EndRow - 1) || (cells.EndRow > range.StartRow && cells.EndRow < range.EndRow)))
                {
                    return false;
                }
            }
            else if ((cells.EndRow <= range.StartRow || cells.StartRow == range.StartRow) && ((cells.StartColumn > range.StartColumn && cells.StartColumn < range.EndColumn) || (cells.EndColumn > range.StartColumn && cells.EndColumn < range.EndColumn)))
            {
                // Reached when cells shift down and a block lying above the range, or starting on
                // its first row, has its left or right edge strictly inside the filter's columns.
                return false;
            }
            return true;
        }

        public bool CanDeleteCells(CellRange5 cells, bool shiftColumns)
        {
            CellRange5 range = this.AutoFilter.Range;
            // Only a shift-up deletion that lies wholly above the range and has an edge strictly
            // inside its columns is refused; every other deletion is allowed and handled by
            // DeleteCells.
            if (!shiftColumns && cells.EndRow <= range.StartRow && ((cells.StartColumn > range.StartColumn && cells.StartColumn < range.EndColumn) || (cells.EndColumn > range.StartColumn && cells.EndColumn < range.EndColumn)))
            {
                return false;
            }
            return true;
        }

        public void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftColumns)
        {
            CellRange5 cells = new CellRange5
            {
                Row = row,
                RowCount = rowCount,
                Column = column,
                ColumnCount = columnCount
            };
            // A refused insert leaves the filter untouched and raises no error.
            if (!this.CanInsertCells(cells, shiftColumns))
            {
                return;
            }
            CellRange5 range = this.AutoFilter.Range;
            if (shiftColumns)
            {
                // A right shift affects the filter only when the block spans all its rows. At or
                // left of the first column, the range moves right by the block's width (Offset
                // takes the column change first); inside the range, it widens and renumbers items
                // the same way InsertColumns does.
                if (cells.StartRow <= range.StartRow && cells.EndRow >= range.EndRow)
                {
                    if (cells.StartColumn <= range.StartColumn)
                    {
                        range.Offset(cells.ColumnCount, 0);
                    }
                    else if (cells.StartColumn < range.EndColumn)
                    {
                        range.ColumnCount += cells.ColumnCount;
                        foreach (FilterColumn filterColumn in this.AutoFilter.Items)
                        {
                            if (filterColumn.ColumnIndex >= cells.StartColumn - range.StartColumn)
                            {
                                filterColumn.ColumnIndex += cells.ColumnCount;
                            }
                        }
                        for (int i = 0; i < cells.ColumnCount; i++)
                        {
                            int index = cells.StartColumn - range.StartColumn + i;
                            this.AutoFilter.Items.Insert(index, new FilterColumn
                            {
                                ColumnIndex = index
                            });
                        }
                    }
                }
            }
            else if (cells.StartColumn <= range.StartColumn && cells.EndColumn >= range.EndColumn)
            {
                // A down shift affects the filter only when the block spans all its columns. At or
                // above the first row, the range moves down; inside the range, it grows by the
                // block's height.
                if (cells.StartRow <= range.StartRow)
                {
                    range.Offset(0, cells.RowCount);
                }
                else if (cells.StartRow < range.EndRow)
                {
                    range.RowCount += cells.RowCount;
                }
            }
            AutoFilter.Range = range;
        }

        public IEnumerable<IndexSpan> DeleteCells(int row, int column, int rowCount, int columnCount, bool shiftColumns)
        {
            CellRange5 cells = new CellRange5
            {
                Row = row,
                RowCount = rowCount,
                Column = column,
                ColumnCount = columnCount
            };
            // A refused deletion returns null and changes nothing, the same null that is returned
            // at the end.
            if (!this.CanDeleteCells(cells, shiftColumns))
            {
                return null;
            }
            CellRange5 range = this.AutoFilter.Range;
            // headerRow is the range's first row, whatever the shift direction or IsDirty says,
            // and a block containing it drops the filter. The span returned runs from the block's
            // first row to EndRow - RowCount, so range 10..20 with rows 8 to 11 deleted gives 8 to
            // 16; a block reaching EndRow returns null.
            CellRange5 headerRow = range;
            headerRow.RowCount = 1;
            if (cells.ContainsRange(headerRow))
            {
                AutoFilterMode = false;
                if (cells.EndRow >= range.EndRow)
                {
                    return null;
                }
                return new IndexSpan[1]
                {
                    new IndexSpan
                    {
                        iux = cells.StartRow,
                        iuy = range.EndRow - cells.RowCount
                    }
                };
            }
            if (shiftColumns)
            {
                // A left shift moves the range only when the block spans all filter rows and lies
                // wholly left of it.
                if (cells.StartRow <= range.StartRow && cells.EndRow >= range.EndRow && cells.EndColumn <= range.StartColumn)
                {
                    range.Offset(-cells.ColumnCount, 0);
                }
            }
            else if (cells.StartColumn <= range.StartColumn && cells.EndColumn >= range.EndColumn)
            {
                // A block that starts above the range and reaches into it would contain the header
                // row and was handled above, so only a block wholly above the range moves it up.
                if (cells.StartRow < range.StartRow)
                {
                    if (cells.EndRow <= range.StartRow)
                    {
                        range.Offset(0, -cells.RowCount);
                    }
                }
                else if (cells.StartRow < range.EndRow)
                {
                    // The range shrinks by the overlap, so range 10..20 with rows 18 to 24 deleted
                    // loses 2 rows.
                    int removedRows = Math.Min(cells.EndRow, range.EndRow) - cells.StartRow;
                    range.RowCount -= removedRows;
                }
            }
            AutoFilter.Range = range;
            return null;
        }

        public void Copy(CellRange5 source, CellRange5 target, ISheetModel targetSheet)
        {
        }

        public void Copy(CellRange5 source, int row, int column, ISheetModel targetSheet)
        {
        }

        public void MoveRange(CellRange5 source, int row, int column, Worksheet3 sourceSheet, Worksheet3 targetSheet)
        {
            int rowOffset = row - source.Row;
            int columnOffset = column - source.Column;
            CellRange5 range = AutoFilter.Range;
            // A move that covers only part of the filter range leaves the filter alone; a move
            // that covers the range whole carries the filter along.
            if (source.Intersects(range))
            {
                if (!source.ContainsRange(range))
                {
                    return;
                }
                if (sourceSheet == targetSheet)
                {
                    // Within one sheet, a real move clears the criteria first and then shifts the
                    // range by the offsets. A move to another sheet clears the criteria and drops
                    // the filter here.
                    if (rowOffset != 0 || columnOffset != 0)
                    {
                        this.ShowAllRows(sourceSheet);
                        range.Offset(columnOffset, rowOffset);
                        AutoFilter.Range = range;
                    }
                }
                else
                {
                    this.ShowAllRows(sourceSheet);
                    AutoFilterMode = false;
                }
                return;
            }
            // The source does not touch this filter, but the destination may: a target filter that
            // lies wholly inside the moved block at its new position is cleared and dropped.
            ISheetModel targetModel = (ISheetModel)targetSheet.ky;
            CellRange5 targetRange = targetModel.AutoFilter.Range;
            CellRange5 movedRange = source;
            movedRange.Row = row;
            movedRange.Column = column;
            if (!targetRange.IsEmpty && movedRange.ContainsRange(targetRange))
            {
                ((AutoFilterSheet)targetModel).ShowAllRows(targetSheet);
                targetModel.AutoFilterMode = false;
            }
        }

        public AutoFilterSheet CloneFor(DocumentBase parent)
        {
            // The clone gets parent as its e and the same mode, plus a Clone of the filter whose e
            // points back at the clone. With no filter, the clone's filter stays null and is
            // created lazily.
            AutoFilterSheet clone = new AutoFilterSheet();
            clone.e = parent;
            clone.autoFilterMode = autoFilterMode;
            if (autoFilter != null)
            {
                clone.autoFilter = autoFilter.Clone();
                ((DocumentBase)clone.autoFilter).e = clone;
            }
            return clone;
        }
    }
}
