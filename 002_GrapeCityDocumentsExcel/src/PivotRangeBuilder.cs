/*
 * Turns a pivot Condition into worksheet cell ranges inside the table described by a
 * PivotTableModel. BuildRanges first tries anchor selections that need no items: origin, top-right
 * corner, a field button or the whole grid. Otherwise SplitItems sorts the condition's items into
 * row, column and page fields. CollectItemIndexes turns them into row-label and column-label
 * positions, found by matching each shown label against an AggregateInfo, plus absolute
 * page-filter cell coordinates. BuildItemRanges then uses the IsNegated, IsWildcard, IsEnabled and
 * IsCaseSensitive flags to decide which data and label cells to emit. A condition's Expression is
 * resolved through the host worksheet's named ranges and narrows a selection to a sub-block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class PivotRangeBuilder
    {
        private readonly PivotTableModel _pt;

        public PivotRangeBuilder(PivotTableModel pt)
        {
            _pt = pt;
        }

        /// <summary>
        /// A null condition gives an empty list.
        /// </summary>
        public List<CellRange5> BuildRanges(Condition options)
        {
            var range = new List<CellRange5>();
            if (options == null) return range;

            var buttonRange = GetAnchorRanges(options);
            // GetAnchorRanges returns null only when the condition has items or its mode is
            // Normal. A non-null list, even an empty one, ends the build here.
            if (buttonRange != null) return buttonRange;

            var rowFieldItemIndex = new HashSet<int>();
            var colFieldItemIndex = new HashSet<int>();
            var hasRowData = false;
            var hasColData = false;
            // The flags become true whenever an axis has items, even if no label matched. This
            // lets AddDataRanges tell "no row items" apart from "row items that matched nothing".
            CollectItemIndexes(options, ref hasRowData, rowFieldItemIndex, ref hasColData, colFieldItemIndex);
            return BuildItemRanges(options, rowFieldItemIndex, colFieldItemIndex, hasRowData, hasColData);
        }

        private void CollectItemIndexes(Condition options, ref bool hasRowData, HashSet<int> rowFieldItemIndex, ref bool hasColData, HashSet<int> colFieldItemIndex)
        {
            var rowDataPoints = new List<ConditionItem>();
            var colDataPoints = new List<ConditionItem>();
            var pageDataPoints = new List<ConditionItem>();
            // If any item is not a row, column or page field, nothing is collected, and both sets
            // stay empty and both flags false.
            if (!SplitItems(options, rowDataPoints, colDataPoints, pageDataPoints)) return;

            if (rowDataPoints.Count > 0)
            {
                hasRowData = true;
                var info = CreateAggregateInfo(rowDataPoints, options, true);
                info.IsCustomTotal = true;
                // Only the row side clears IsExpanded, which comes from IsCaseSensitive, when the
                // table has isSingleData set. The column info keeps it.
                info.IsExpanded &= !_pt.isSingleData;
                var rowShowedItems = _pt.RowLabels;
                for (var iter = 0; iter < rowShowedItems.Count; iter++)
                {
                    if (!MatchesHeader(rowShowedItems[iter], info)) continue;

                    // Stores the position in RowLabels, not a sheet row. The sheet offsets are
                    // added later.
                    rowFieldItemIndex.Add(iter);
                }
            }

            if (colDataPoints.Count > 0)
            {
                hasColData = true;
                var info = CreateAggregateInfo(colDataPoints, options, false);
                var colShowedItems = _pt.ColLabels;
                for (var iter = 0; iter < colShowedItems.Count; iter++)
                {
                    if (!MatchesHeader(colShowedItems[iter], info)) continue;

                    colFieldItemIndex.Add(iter);
                }
            }

            if (pageDataPoints.Count > 0)
            {
                var rf = _pt.PageRange;
                foreach (var pageDataPoint in pageDataPoints)
                {
                    var itemIndex = pageDataPoint.Index;
                    var filterIndex = GetPageFieldIndex(itemIndex);
                    // Items whose field is not a page field are skipped.
                    if (filterIndex < 0) continue;

                    GetPageFieldPosition(filterIndex, out var filterRow, out var filterCol);
                    // Page items are stored as absolute sheet coordinates. With PageRange at
                    // (0,0), filterRow 1 and filterCol 2, this gives row 1 and column 0+2*3+1 = 7.
                    rowFieldItemIndex.Add(rf.Row + filterRow);
                    colFieldItemIndex.Add(rf.Column + filterCol * 3 + 1);
                }
            }
        }

        private List<CellRange5> BuildItemRanges(Condition options, HashSet<int> rowFieldItemIndex, HashSet<int> colFieldItemIndex, bool hasRowData, bool hasColData)
        {
            var range = new List<CellRange5>();

            // Rows are placed at TopRow + RowLabelWidth + index and columns at LeftCol +
            // ColLabelHeight + index throughout the helpers below.
            var dataStartRowIsColumnFields = _pt.TopRow;
            var dataStartColIsColumnFields = _pt.LeftCol;
            var rowAreaRowOffset = _pt.RowLabelWidth;
            var colAreaColOffset = _pt.ColLabelHeight;
            // The checks run in order, so negated with wildcard wins over negated alone, and both
            // win over wildcard alone.
            if (options.IsNegated && options.IsWildcard)
            {
                AddNegatedTopRanges(options, dataStartRowIsColumnFields, dataStartColIsColumnFields, rowAreaRowOffset, colAreaColOffset, range);
                return range;
            }

            if (options.IsNegated)
            {
                AddNegatedRanges(options, colFieldItemIndex, dataStartRowIsColumnFields, rowAreaRowOffset, colAreaColOffset, dataStartColIsColumnFields, range);
                return range;
            }

            if (options.IsWildcard)
            {
                AddTopRanges(options, rowFieldItemIndex, range);
                return range;
            }

            // This branch handles page items only. Since their coordinates are already absolute,
            // each row is paired with each column, so 2 rows and 2 columns give 4 single cells.
            if (!hasRowData && !hasColData && rowFieldItemIndex.Count > 0 && colFieldItemIndex.Count > 0)
            {
                foreach (var rowIndex in rowFieldItemIndex)
                {
                    foreach (var colIndex in colFieldItemIndex)
                    {
                        range.Add(new CellRange5(rowIndex, colIndex, 1, 1));
                    }
                }
                return range;
            }

            // IsEnabled selects data cells only, IsCaseSensitive selects label cells only, and
            // otherwise both are emitted.
            if (options.IsEnabled)
            {
                AddDataRanges(rowFieldItemIndex,
                    colFieldItemIndex, hasRowData, hasColData,
                    dataStartRowIsColumnFields,
                    rowAreaRowOffset, dataStartColIsColumnFields, colAreaColOffset,
                    range);
            }
            else if (options.IsCaseSensitive)
            {
                AddLabelRanges(options, rowFieldItemIndex, colFieldItemIndex, hasRowData, hasColData, range, dataStartRowIsColumnFields, dataStartColIsColumnFields, rowAreaRowOffset, colAreaColOffset);
            }
            else
            {
                AddDataRanges(rowFieldItemIndex,
                    colFieldItemIndex, hasRowData, hasColData,
                    dataStartRowIsColumnFields,
                    rowAreaRowOffset, dataStartColIsColumnFields, colAreaColOffset,
                    range);
                // Row labels are appended after the data cells, then column labels.
                range.AddRange(GetRowLabelRanges(options, rowFieldItemIndex, dataStartRowIsColumnFields, dataStartColIsColumnFields,
                    rowAreaRowOffset));
                range.AddRange(GetColumnLabelRanges(options, colFieldItemIndex, dataStartRowIsColumnFields, dataStartColIsColumnFields,
                    colAreaColOffset));
            }

            return range;
        }

        /// <summary>
        /// The row axis takes precedence, so the two axes are never both emitted. Neither is
        /// emitted when the operator and data flags point to no axis.
        /// </summary>
        private void AddLabelRanges(Condition options, HashSet<int> rowFieldItemIndex, HashSet<int> colFieldItemIndex, bool hasRowData, bool hasColData,
            List<CellRange5> range, int dataStartRowIsColumnFields, int dataStartColIsColumnFields, int rowAreaRowOffset, int colAreaColOffset)
        {
            if (options.Operator == AxisType2.AxisRow || hasRowData)
            {
                range.AddRange(GetRowLabelRanges(options, rowFieldItemIndex,
                    dataStartRowIsColumnFields,
                    dataStartColIsColumnFields, rowAreaRowOffset));
            }
            else if (options.Operator == AxisType2.AxisCol || hasColData)
            {
                range.AddRange(GetColumnLabelRanges(options, colFieldItemIndex,
                    dataStartRowIsColumnFields,
                    dataStartColIsColumnFields, colAreaColOffset));
            }
        }

        /// <summary>
        /// Every row index is paired with every column index. With TopRow 3, RowLabelWidth 2 and
        /// row index 4, the cell lands on row 9.
        /// </summary>
        private void AddDataRanges(HashSet<int> rowFieldItemIndex, HashSet<int> colFieldItemIndex, bool hasRowData, bool hasColData,
            int dataStartRow, int rowAreaRowOffset, int dataStartCol, int colAreaColumnOffset,
            List<CellRange5> range)
        {
            // Nothing is emitted unless at least one axis has matched indexes.
            if (rowFieldItemIndex.Count == 0 && colFieldItemIndex.Count == 0) return;

            IEnumerable<int> rowIndexes = rowFieldItemIndex;
            IEnumerable<int> colIndexes = colFieldItemIndex;
            // An axis with no items expands to all its positions. An axis whose items matched
            // nothing cancels the whole selection.
            if (rowFieldItemIndex.Count == 0)
            {
                if (hasRowData) return;

                rowIndexes = GetRowIndexes();
            }
            if (colFieldItemIndex.Count == 0)
            {
                if (hasColData) return;

                colIndexes = GetColumnIndexes();
            }

            foreach (var rowIndex in rowIndexes)
            {
                foreach (var colIndex in colIndexes)
                {
                    var row = dataStartRow + rowAreaRowOffset + rowIndex;
                    var col = dataStartCol + colAreaColumnOffset + colIndex;
                    range.Add(new CellRange5(row, col, 1, 1));
                }
            }
        }

        private IEnumerable<int> GetRowIndexes()
        {
            // Data row count minus the row-label block's row count. A result of zero or less gives
            // no rows.
            var range = _pt.CachedDataBounds.RowCount - _pt.CachedRowLabelBounds.RowCount;
            return range <= 0 ? Enumerable.Empty<int>() : Enumerable.Range(0, range);
        }

        private IEnumerable<int> GetAllRowIndexes()
        {
            var range = _pt.CachedDataBounds.RowCount;
            return range <= 0 ? Enumerable.Empty<int>() : Enumerable.Range(0, range);
        }

        private IEnumerable<int> GetColumnIndexes()
        {
            var range = _pt.CachedDataBounds.ColumnCount;
            return range <= 0 ? Enumerable.Empty<int>() : Enumerable.Range(0, range);
        }

        /// <summary>
        /// Positions here are relative to CachedColLabelBounds. hasColData is true when the column
        /// axis holds the data-field entry -2, so data-field targets pick the columns.
        /// </summary>
        private void AddTopRanges(Condition options, HashSet<int> rowFieldItemIndex, List<CellRange5> range)
        {
            var rowAreaRange = _pt.CachedColLabelBounds;
            var dataStartCol = rowAreaRange.Column;
            var hasColData = _pt.colAxis.Contains(-2);
            var colDataPointIndex = GetDataFieldTargets(options);
            if (options.IsCaseSensitive)
            {
                // m from the named range gives the row offset. A value of 255 is replaced by the
                // area's last row offset.
                var colOffset = GetCellResult(options.Expression).m;
                if (colOffset == 255) colOffset = rowAreaRange.RowCount - 1;
                if (hasColData && colDataPointIndex.Count > 0)
                {
                    foreach (var datapointIndex in colDataPointIndex)
                    {
                        range.Add(new CellRange5(rowAreaRange.Row + colOffset, dataStartCol + datapointIndex, 1, 1));
                    }
                }
                else
                {
                    int rowOffset;
                    // n gives the column offset, with 255 replaced by the last column offset.
                    var indexes = GetCellResult(options.Expression).n;
                    if (indexes != 255)
                        rowOffset = indexes;
                    else
                        rowOffset = rowAreaRange.ColumnCount - 1;

                    range.Add(new CellRange5(rowAreaRange.Row + colOffset, dataStartCol + rowOffset, 1, 1));
                }
            }

            IEnumerable<int> rowIndexes = rowFieldItemIndex;
            // Expands to every data row only when the condition has no items at all and is not
            // case-sensitive.
            if (rowFieldItemIndex.Count == 0 && !options.IsCaseSensitive && HasNoItems(options))
            {
                rowIndexes = GetAllRowIndexes();
            }
            foreach (var rowIndex in rowIndexes)
            {
                // Rows start below colAxis.Count header rows of the area.
                var row = rowAreaRange.Row + _pt.colAxis.Count + rowIndex;
                if (hasColData && colDataPointIndex.Count > 0)
                {
                    foreach (var dpIndex in colDataPointIndex)
                    {
                        var col = dataStartCol + dpIndex;
                        range.Add(new CellRange5(row, col, 1, 1));
                    }
                }
                else
                {
                    range.Add(new CellRange5(row, dataStartCol, 1, 1));
                }
            }
        }

        private void AddNegatedTopRanges(Condition options, int dataStartRowIsColumnFields, int dataStartColIsColumnFields, int rowAreaRowOffset, int colAreaColOffset, List<CellRange5> range)
        {
            // Both values point one past the label blocks, so the cells below land on the last row
            // or column, or count back from it.
            var datapointRow = dataStartRowIsColumnFields + rowAreaRowOffset + _pt.RowLabels.Count;
            var datapointCol = dataStartColIsColumnFields + colAreaColOffset + _pt.ColLabels.Count;
            var hasRowField = _pt.rowAxis.Contains(-2);
            var hasColField = _pt.colAxis.Contains(-2);
            // With no items, the result is the single range CachedRowTotalsAreaValue after Intersect has
            // been called on it with CachedColumnTotalsAreaValue.
            if (options.Items.Count == 0)
            {
                var bdr = _pt.CachedRowLabelBounds;
                bdr.Intersect(_pt.CachedButtonRowBounds);
                range.Add(bdr);
                return;
            }

            // Only data-field items (index -2) produce cells, one for each target.
            foreach (ConditionItem dataPoint in options.Items)
            {
                if (dataPoint.Index != -2)
                    continue;

                foreach (var rowItemIndex in dataPoint.Targets)
                {
                    if (hasColField)
                    {
                        // With datapointCol 10, 3 data fields and target 1, the cell goes in
                        // column 8.
                        range.Add(new CellRange5(datapointRow - 1, datapointCol - _pt.dataFields.Count + rowItemIndex, 1, 1));
                    }
                    else if (hasRowField)
                    {
                        range.Add(new CellRange5(datapointRow - _pt.dataFields.Count + rowItemIndex, datapointCol - 1, 1, 1));
                    }
                    else
                    {
                        range.Add(new CellRange5(datapointRow - 1, datapointCol - 1, 1, 1));
                    }
                }
            }
        }

        private void AddNegatedRanges(Condition options, HashSet<int> colFieldItemIndex, int dataStartRow, int rowAreaRowOffset,
            int colAreaColumnOffset, int dataStartCol, List<CellRange5> range)
        {
            // The last row of the row-label block.
            var datapointRow = dataStartRow + rowAreaRowOffset + _pt.RowLabels.Count - 1;

            if (options.IsCaseSensitive)
            {
                // n gives the column offset. A value of 255 becomes the last column of
                // CachedGrandRowBounds.
                var colOffset = GetCellResult(options.Expression).n;
                if (colOffset == 255) colOffset = _pt.CachedGrandRowBounds.ColumnCount - 1;
                range.Add(new CellRange5(datapointRow, dataStartCol + colOffset, 1, 1));
            }

            var hasRowData = _pt.rowAxis.Contains(-2);
            var rowDataPointIndex = GetDataFieldTargets(options);
            IEnumerable<int> colIndexes = colFieldItemIndex;
            // Expands to every data column only when the condition has no items and is not
            // case-sensitive.
            if (colFieldItemIndex.Count == 0 && !options.IsCaseSensitive && HasNoItems(options))
            {
                colIndexes = GetColumnIndexes();
            }
            foreach (var colIndex in colIndexes)
            {
                var col = dataStartCol + colAreaColumnOffset + colIndex;
                if (hasRowData && rowDataPointIndex.Count > 0)
                {
                    foreach (var dpIndex in rowDataPointIndex)
                    {
                        // Counts back from datapointRow: with 3 data fields, targets 0 to 2 map to
                        // datapointRow-2 through datapointRow.
                        var row = datapointRow - _pt.dataFields.Count + 1 + dpIndex;
                        range.Add(new CellRange5(row, col, 1, 1));
                    }
                }
                else
                {
                    range.Add(new CellRange5(datapointRow, col, 1, 1));
                }
            }
        }

        /// <summary>
        /// A null or empty expression, or one that resolves to no named range or to more than one,
        /// gives default(CellResult). Host must be a Worksheet2 or the cast throws.
        /// </summary>
        private CellResult GetCellResult(string cellRegion)
        {
            if (string.IsNullOrEmpty(cellRegion)) return default(CellResult);

            var list = ((Worksheet2)_pt.Host).GetNamedRanges(cellRegion);
            if (list == null || list.Count != 1) return default(CellResult);

            return list[0];
        }

        private static bool HasNoItems(Condition options)
        {
            return options.Items == null || options.Items.Count == 0;
        }

        /// <summary>
        /// Concatenates the Targets of every data-field item in order, keeping duplicates. Null
        /// Items gives an empty list.
        /// </summary>
        private static List<int> GetDataFieldTargets(Condition options)
        {
            var list = new List<int>();
            if (options.Items == null) return list;

            foreach (var point in options.Items)
            {
                if (point.Index != -2) continue;

                list.AddRange(point.Targets);
            }
            return list;
        }

        /// <summary>
        /// An empty area adds nothing. Without an Expression the area's top-left cell is added.
        /// </summary>
        private void AddAreaRange(Condition options, List<CellRange5> range, CellRange5 areaRange)
        {
            if (areaRange.IsEmpty) return;

            if (!string.IsNullOrEmpty(options.Expression))
            {
                var cellRangePart = GetCellResult(options.Expression);
                var cellFromRow = cellRangePart.m;
                var cellFromCol = cellRangePart.n;
                if (cellFromRow == 255) cellFromRow = areaRange.RowCount - 1;
                if (cellFromCol == 255) cellFromCol = areaRange.ColumnCount - 1;
                var cellRowCount = cellRangePart.o - cellRangePart.m + 1;
                var cellColCount = cellRangePart.p - cellRangePart.n + 1;
                // With the area at (5,2) and m=1, n=0, o=2, p=1, this adds a 2x2 block at (6,2).
                range.Add(new CellRange5(areaRange.Row + cellFromRow, areaRange.Column + cellFromCol, cellRowCount, cellColCount));
                return;
            }

            range.Add(new CellRange5(areaRange.Row, areaRange.Column, 1, 1));
        }

        private List<CellRange5> GetRowLabelRanges(Condition options, HashSet<int> itemsIndex, int dataStartRow, int dataStartCol, int rowAreaRowOffset)
        {
            var range = new List<CellRange5>();
            if (itemsIndex.Count == 0) return range;
            if (_pt.RowLabels == null) return range;

            // The column is the position in rowAxis of the deepest row field among the items, or 0
            // for single-data tables. rowAxis [4,7,-2] with items on 4 and 7 gives 1.
            var colOffset = 0;
            if (!_pt.isSingleData)
            {
                var lastRowFieldId = GetLastFieldId(options, _pt.rowAxis);
                colOffset = _pt.rowAxis.IndexOf(lastRowFieldId);
            }

            if (!string.IsNullOrEmpty(options.Expression))
            {
                var regionPart = GetCellResult(options.Expression);

                // Picks a run of matched labels in ascending order, starting at position m and
                // taking o-m+1 of them. Items {9,3,5} with m=1 and o=2 sort to [3,5,9] and select
                // 5 and 9.
                var fromItemIndex = regionPart.m;
                if (fromItemIndex == 255)
                    fromItemIndex = itemsIndex.Count - 1;

                var rowCount = regionPart.o - regionPart.m + 1;
                // A start past the matched labels yields nothing, and the loop stops early when
                // the run overruns.
                if (fromItemIndex >= itemsIndex.Count)
                {
                    return range;
                }

                if (regionPart.n == 255)
                {
                    var pageFieldPoint = FindActiveItem(options);
                    if (pageFieldPoint != null && pageFieldPoint.IsStrict)
                    {
                        // Only the first canonical item is checked. If it is strict, the column
                        // moves to the last column of the ColLabelHeight block.
                        colOffset = _pt.ColLabelHeight - 1;
                    }
                }

                var orderedItemIndexList = itemsIndex.ToList();
                orderedItemIndexList.Sort();

                for (var i = 0; i < rowCount; i++)
                {
                    var itemIndex = fromItemIndex + i;
                    if (itemIndex >= orderedItemIndexList.Count) break;
                    var datapointIndex = orderedItemIndexList[itemIndex];
                    var row = dataStartRow + rowAreaRowOffset + datapointIndex;
                    var col = dataStartCol + colOffset;
                    range.Add(new CellRange5(row, col, 1, 1));
                }
            }
            else
            {
                var isCompactForm = false;
                var pageFieldPoint = FindActiveItem(options);
                if (pageFieldPoint != null && pageFieldPoint.IsStrict)
                {
                    isCompactForm = true;
                }

                foreach (var point in itemsIndex)
                {
                    var row = dataStartRow + rowAreaRowOffset + point;
                    var col = dataStartCol + colOffset;
                    var height = 1;

                    // For an active IsEqual item, the range widens to stop before column
                    // FirstColumn + DataColumnOffset. FirstColumn 2, DataColumnOffset 3 and col 3
                    // give 2 columns, passed as the fourth CellRange5 argument.
                    if (isCompactForm)
                    {
                        height = _pt.LeftCol + _pt.ColLabelHeight - col;
                    }

                    range.Add(new CellRange5(row, col, 1, height));
                }
            }
            return range;
        }

        /// <summary>
        /// Returns the item index that sits latest in list. Items absent from list never win, and
        /// with no qualifying item the result is -1. For list [4,7] and items 7 and 4, the result
        /// is 7.
        /// </summary>
        private static int GetLastFieldId(Condition options, List<int> list)
        {
            var lastFieldId = -1;
            foreach (var dp in options.Items)
            {
                if (list.IndexOf(dp.Index) > list.IndexOf(lastFieldId))
                {
                    lastFieldId = dp.Index;
                }
            }
            return lastFieldId;
        }

        /// <summary>
        /// Returns the first IsCanonical item, or null. Callers then test IsStrict on it.
        /// </summary>
        private static ConditionItem FindActiveItem(Condition options)
        {
            foreach (ConditionItem fp in options.Items)
            {
                if (fp.IsCanonical) return fp;
            }
            return null;
        }

        private List<CellRange5> GetColumnLabelRanges(Condition options, HashSet<int> itemsIndex, int dataStartRow, int dataStartCol, int colAreaColOffset)
        {
            var range = new List<CellRange5>();
            if (itemsIndex.Count == 0) return range;
            if (_pt.ColLabels == null) return range;

            var lastColPointFieldId = GetLastFieldId(options, _pt.colAxis);
            // The row is one below the deepest column field's position. When no item is on the
            // column axis, IndexOf returns -1, so the offset is 0.
            var rowOffset = _pt.colAxis.IndexOf(lastColPointFieldId) + 1;
            if (!string.IsNullOrEmpty(options.Expression))
            {
                var desPart = GetCellResult(options.Expression);
                // Mirrors the row case across columns: start at n, take p-n+1 matched labels in
                // ascending order, with 255 meaning the last one.
                var fromItemIndex = desPart.n;
                if (fromItemIndex == 255)
                    fromItemIndex = itemsIndex.Count - 1;
                if (fromItemIndex >= itemsIndex.Count)
                {
                    return range;
                }

                if (desPart.m == 255)
                {
                    var pageFieldPoint = FindActiveItem(options);
                    if (pageFieldPoint != null && pageFieldPoint.IsStrict)
                    {
                        // A strict first canonical item moves the row to the last row of the
                        // RowLabelWidth block.
                        rowOffset = _pt.RowLabelWidth - 1;
                    }
                }

                var colCount = desPart.p - desPart.n + 1;
                var orderedItemIndexList = itemsIndex.ToList();
                orderedItemIndexList.Sort();
                for (int i = 0; i < colCount; i++)
                {
                    var itemIndex = fromItemIndex + i;
                    if (itemIndex >= orderedItemIndexList.Count) break;
                    var datapointIndex = orderedItemIndexList[itemIndex];
                    var col = dataStartCol + colAreaColOffset + datapointIndex;
                    var row = dataStartRow + rowOffset;
                    range.Add(new CellRange5(row, col, 1, 1));
                }
            }
            else
            {
                var isCompactForm = false;
                var pageFieldPoint = FindActiveItem(options);
                if (pageFieldPoint != null &&
                    pageFieldPoint.IsStrict)
                {
                    isCompactForm = true;
                }

                foreach (var point in itemsIndex)
                {
                    var col = dataStartCol + colAreaColOffset + point;
                    var row = dataStartRow + rowOffset;
                    var width = 1;
                    if (isCompactForm)
                    {
                        // A row count reaching down to FirstRow + LabelRowCount. It is passed as
                        // the third CellRange5 argument, so width counts rows here.
                        width = _pt.TopRow + _pt.RowLabelWidth - row;
                    }

                    range.Add(new CellRange5(row, col, width, 1));
                }
            }

            return range;
        }

        private List<CellRange5> GetAnchorRanges(Condition options)
        {
            // Anchor selections apply only to conditions with no items.
            if (options.Items != null && options.Items.Count > 0) return null;

            var range = new List<CellRange5>();
            // A case-sensitive AxisValues condition on a table with no column fields selects the
            // cached grand column section.
            if (options.IsCaseSensitive && options.Operator == AxisType2.AxisValues && _pt.colAxis.Count == 0)
            {
                range.Add(_pt.CachedGrandColSection);
                return range;
            }

            switch (options.Mode)
            {
                case FieldButtonMode.Origin:
                    {
                        var original = _pt.CachedOrigin;
                        AddAreaRange(options, range, original);
                        return range;
                    }
                case FieldButtonMode.TopRight:
                    {
                        var original = _pt.CachedTopRight;
                        AddAreaRange(options, range, original);
                        return range;
                    }
                case FieldButtonMode.Button:
                    return GetButtonRanges(options);
                case FieldButtonMode.All:
                    return GetAllRanges();
                case FieldButtonMode.Normal:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Priority is matched as a field id against the axes, and Weight is used as the button's
        /// position. With buttons hidden, only page-operator conditions continue.
        /// </summary>
        private List<CellRange5> GetButtonRanges(Condition options)
        {
            var range = new List<CellRange5>();
            var dataStartRow = _pt.TopRow;
            var dataStartCol = _pt.LeftCol;
            if (!_pt.ShowButtons && options.Operator != AxisType2.AxisPage)
            {
                return range;
            }

            if (_pt.rowAxis.Count > 0 && _pt.rowAxis.Contains(options.Priority))
            {
                // Row-field buttons sit on the last row of the row-label block, one column per
                // Weight.
                var row = dataStartRow + _pt.RowLabelWidth - 1;
                var col = dataStartCol + options.Weight;
                range.Add(new CellRange5(row, col, 1, 1));
            }
            else if (_pt.colAxis.Count > 0 && _pt.colAxis.Contains(options.Priority))
            {
                var row = dataStartRow;
                // Column-field buttons sit on TopRow, shifted past the ColLabelHeight columns.
                var col = dataStartCol + _pt.ColLabelHeight + options.Weight;
                range.Add(new CellRange5(row, col, 1, 1));
            }
            else if (_pt.pageFields.Count > 0 && options.Weight >= 0 && GetPageFieldIndex(options.Priority) >= 0)
            {
                var range3 = _pt.PageRange;
                GetPageFieldPosition(options.Weight, out var row3Offset, out var col3Offset);
                // Page positions use a stride of 3 columns. CollectItemIndexes places page item
                // cells one column to the right of this.
                range.Add(new CellRange5(range3.Row + row3Offset, range3.Column + col3Offset * 3, 1, 1));
            }

            return range;
        }

        /// <summary>
        /// Returns one single-cell range for every cell of the RowLabelCount by ColLabelCount block
        /// at TopRow, LeftCol, so a 3 by 4 block gives 12 ranges.
        /// </summary>
        private List<CellRange5> GetAllRanges()
        {
            var range = new List<CellRange5>();
            var startDataRow = _pt.TopRow;
            var startDataCol = _pt.LeftCol;
            var startRowOffest = _pt.RowLabelCount;
            var startColOffset = _pt.ColLabelCount;
            for (var i = 0; i < startRowOffest; i++)
            {
                for (var j = 0; j < startColOffset; j++)
                {
                    range.Add(new CellRange5(startDataRow + i, startDataCol + j, 1, 1));
                }
            }

            return range;
        }

        private bool IsRowField(ConditionItem fp)
        {
            var fieldId = fp.Index;
            return _pt.rowAxis.Contains(fieldId);
        }

        private bool IsColumnField(ConditionItem fp)
        {
            var fieldId = fp.Index;
            return _pt.colAxis.Contains(fieldId);
        }

        private bool IsPageField(ConditionItem dp)
        {
            return GetPageFieldIndex(dp.Index) >= 0;
        }

        /// <summary>
        /// Returns the position of the first page field whose RowIndex equals fieldId, or -1.
        /// </summary>
        private int GetPageFieldIndex(int fieldId)
        {
            var dataFields = _pt.pageFields;
            for (var iter = 0; iter < dataFields.Count; iter++)
            {
                if (dataFields[iter].RowIndex == fieldId)
                {
                    return iter;
                }
            }
            return -1;
        }

        private void GetPageFieldPosition(int point, out int row, out int col)
        {
            var dataFieldRowCount = _pt.RowNestingDepth;
            var dataFieldColCount = _pt.GridDepth;

            // With ShowGridLines, positions fill GridDepth columns and then wrap, so point 5 with
            // depth 2 gives row 2, column 1. Otherwise they fill RowNestingDepth rows downward, so
            // point 5 with depth 2 gives row 1, column 2. A depth of zero gives (0,0).
            if (_pt.ShowGridLines)
            {
                row = dataFieldColCount > 0 ? (point / dataFieldColCount) : 0;
                col = dataFieldColCount > 0 ? (point % dataFieldColCount) : 0;
            }
            else
            {
                row = dataFieldRowCount > 0 ? (point % dataFieldRowCount) : 0;
                col = dataFieldRowCount > 0 ? (point / dataFieldRowCount) : 0;
            }
        }

        /// <summary>
        /// Row fields win over column fields, and column fields over page fields. The first
        /// unclassified item returns false, leaving the lists partly filled.
        /// </summary>
        private bool SplitItems(Condition options, List<ConditionItem> rowDataPoints, List<ConditionItem> colDataPoints, List<ConditionItem> pageDataPoints)
        {
            foreach (ConditionItem dp in options.Items)
            {
                if (IsRowField(dp))
                {
                    rowDataPoints.Add(dp);
                    continue;
                }

                if (IsColumnField(dp))
                {
                    colDataPoints.Add(dp);
                    continue;
                }

                if (IsPageField(dp))
                {
                    pageDataPoints.Add(dp);
                    continue;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// The aggregate comes from the first item with any flag set, tested in the fixed order
        /// below. Items with no flags are passed over. If nothing matches, Aggregate stays Index,
        /// which HasAggregate reads as no aggregate.
        /// </summary>
        private AggregateInfo CreateAggregateInfo(List<ConditionItem> dataPoints, Condition options, bool isRow)
        {
            var info = new AggregateInfo();
            info.Fields = dataPoints;
            foreach (var dataPoint in dataPoints)
            {
                if (dataPoint.IsSorted)
                {
                    info.Aggregate = PivotSummaryFunction.Sum;
                    break;
                }

                if (dataPoint.IsLocal)
                {
                    info.Aggregate = PivotSummaryFunction.CountA;
                    break;
                }

                if (dataPoint.IsInverse)
                {
                    info.Aggregate = PivotSummaryFunction.Avg;
                    break;
                }

                if (dataPoint.IsHidden)
                {
                    info.Aggregate = PivotSummaryFunction.Max;
                    break;
                }

                if (dataPoint.IsLocked2)
                {
                    info.Aggregate = PivotSummaryFunction.Min;
                    break;
                }

                if (dataPoint.IsBlank)
                {
                    info.Aggregate = PivotSummaryFunction.Product;
                    break;
                }

                if (dataPoint.IsRelative)
                {
                    info.Aggregate = PivotSummaryFunction.Count;
                    break;
                }

                if (dataPoint.IsGrouped)
                {
                    info.Aggregate = PivotSummaryFunction.StdDev;
                    break;
                }

                if (dataPoint.IsTerminal)
                {
                    info.Aggregate = PivotSummaryFunction.StdDevP;
                    break;
                }

                if (dataPoint.IsFallback)
                {
                    info.Aggregate = PivotSummaryFunction.Var;
                    break;
                }

                if (dataPoint.IsPrimary)
                {
                    info.Aggregate = PivotSummaryFunction.VarP;
                    break;
                }

                if (dataPoint.IsStrict)
                {
                    info.Aggregate = PivotSummaryFunction.Default;
                    break;
                }
            }

            // The two axes swap roles: rows take IsGrandTotal from IsNegated, columns from
            // IsWildcard.
            info.IsGrandTotal = isRow ? options.IsNegated : options.IsWildcard;
            info.IsAxisTotal = isRow ? options.IsWildcard && options.Operator == AxisType2.AxisRow : options.IsNegated && options.Operator == AxisType2.AxisCol;
            info.IsSingleField = dataPoints.Count == 1;
            info.IsExpanded = options.IsCaseSensitive;
            info.TotalField = FindClosestItem(dataPoints, isRow);
            return info;
        }

        /// <summary>
        /// With several items, returns the one whose field sits latest in the axis list, keeping
        /// the earlier item on ties. If none is on the axis, the result is null.
        /// </summary>
        private ConditionItem FindClosestItem(List<ConditionItem> dataPoints, bool isRowField)
        {
            if (dataPoints.Count == 0) return null;

            if (dataPoints.Count == 1) return dataPoints[0];

            // find the closest axis field item to the data area
            // check the multi-datapoints
            var fields = isRowField ? _pt.rowAxis : _pt.colAxis;
            ConditionItem closestPoint = null;
            var bigestOrder = -1;
            foreach (var dp in dataPoints)
            {
                int fieldId;
                if (dp.Index == -2)
                {
                    fieldId = -2;
                }
                else
                {
                    fieldId = dp.Index;
                }

                var order = fields.IndexOf(fieldId);
                if (order > bigestOrder)
                {
                    bigestOrder = order;
                    closestPoint = dp;
                }
            }

            return closestPoint;
        }

        private class AggregateInfo
        {
            public List<ConditionItem> Fields;
            public bool IsGrandTotal;
            public bool IsAxisTotal;
            public bool IsSingleField;
            public bool IsExpanded;
            public ConditionItem TotalField;
            public bool IsCustomTotal;

            /// <summary>
            /// Index serves as the "no aggregate" value tested by HasAggregate.
            /// </summary>
            public PivotSummaryFunction Aggregate = PivotSummaryFunction.Index;

            public bool HasAggregate()
            {
                return Aggregate != PivotSummaryFunction.Index;
            }
        }

        /// <summary>
        /// A label matches only if it has a Source, agrees with the grand-total and aggregate
        /// settings, and matches every item.
        /// </summary>
        private bool MatchesHeader(PivotFieldSettings ds, AggregateInfo info)
        {
            if (ds.Source == null) return false;
            if (info.IsGrandTotal && ds.SortMode != PivotSummaryFunction.Grand) return false;
            if (info.HasAggregate() && ds.SortMode != info.Aggregate) return false;
            foreach (var dp in info.Fields)
            {
                if (!MatchesItem(ds, dp, info)) return false;
            }
            return true;
        }

        private bool MatchesItem(PivotFieldSettings ds, ConditionItem dp, AggregateInfo info)
        {
            var fieldId = dp.Index;
            var isDataField = fieldId == -2;
            var itemInfo = ds.Source;

            var hasMatch = false;
            // For the row side's custom-total item, when the info is not expanded, only the
            // label's own Source node is checked. Every other case walks up the cf chain.
            if (!info.IsExpanded && (ReferenceEquals(dp, info.TotalField) && info.IsCustomTotal))
            {
                if (isDataField)
                {
                    if (itemInfo.mea != null)
                    {
                        var index = _pt.dataFields.IndexOf(itemInfo.mea);
                        // An item with no Targets accepts any data field.
                        hasMatch = dp.Targets.Count == 0 ||
                                   dp.Targets.Contains(index);
                    }
                }
                else if (itemInfo.mdz != null &&
                         itemInfo.mdz.FieldIndex == fieldId)
                {
                    hasMatch = dp.Targets.Count == 0 ||
                               dp.Targets.Contains(itemInfo.mdy);
                }
            }
            else
            {
                // A data-field item stops at the first node with mea set. Other items stop at the
                // node whose mdz.FieldIndex equals the field. Reaching null leaves hasMatch false.
                while (itemInfo != null)
                {
                    if (isDataField)
                    {
                        if (itemInfo.mea != null)
                        {
                            var index = _pt.dataFields.IndexOf(itemInfo.mea);
                            hasMatch = dp.Targets.Count == 0 ||
                                       dp.Targets.Contains(index);
                            break;
                        }

                        itemInfo = itemInfo.cf;
                        continue;
                    }

                    if (itemInfo.mdz != null &&
                        itemInfo.mdz.FieldIndex == fieldId)
                    {
                        hasMatch = dp.Targets.Count == 0 ||
                                   dp.Targets.Contains(itemInfo.mdy);
                        break;
                    }

                    itemInfo = itemInfo.cf;
                }
            }

            if (!hasMatch) return false;

            // When there is no aggregate and no grand or axis total, a label whose own Source
            // belongs to this field with SortMode 0 is rejected.
            if (!info.HasAggregate() && !info.IsGrandTotal && !info.IsAxisTotal && ds.Source != null && ds.Source.mdz != null &&
                ds.Source.mdz.FieldIndex == fieldId &&
                ds.SortMode == 0)
            {
                return false;
            }

            // For axis totals without an aggregate, that same kind of label is rejected. Every
            // other matched label is accepted.
            return !info.IsAxisTotal || info.HasAggregate() ||
                   (ds.Source == null ||
                    ds.Source.mdz == null ||
                    ds.Source.mdz.FieldIndex != fieldId ||
                    ds.SortMode != 0);
        }
    }
}
