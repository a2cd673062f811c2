/*
 * Turns a pivot Condition into sheet cell ranges inside the layout held by a PivotTableModel.
 * ResolveRanges first asks GetSpecialConditions, which handles conditions without items by mode
 * (origin, top-right, buttons, whole area), and returns any non-null answer it gives. Otherwise
 * GetLocationsCore sorts each item onto the row axis, the column axis or the page fields, collects
 * indexes of matching rendered row and column labels through IsMatchedDiagItem, and adds absolute
 * positions for page-field items. GetAllLocations then picks one placement routine from the
 * Negated, Wildcard, Enabled and CaseSensitive flags and turns those indexes into ranges. The only
 * state is the model given to the constructor; each call builds its own sets and lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class PivotConditionResolver
    {
        /// <summary>
        /// Layout and axis data read by every method; readonly, so it is never replaced after
        /// construction.
        /// </summary>
        private readonly PivotTableModel model;

        public PivotConditionResolver(PivotTableModel pivotModel)
        {
            this.model = pivotModel;
        }

        /// <summary>
        /// A null filter gives an empty list. A non-null result from GetSpecialConditions, even an
        /// empty one, ends resolution, so Button mode with nothing to show returns no cells rather
        /// than falling through to field matching.
        /// </summary>
        public List<CellRange5> ResolveRanges(Condition filter)
        {
            List<CellRange5> result = new List<CellRange5>();
            if (filter == null)
                return result;

            List<CellRange5> specialCondtions = GetSpecialConditions(filter);
            if (specialCondtions != null)
            {
                return specialCondtions;
            }

            // These sets hold either indexes into model.RowLabels and model.ColLabels or, for
            // page-field items, absolute sheet rows and columns.
            HashSet<int> rows = new HashSet<int>();
            HashSet<int> cols = new HashSet<int>();

            // The flags let GetAllLocations tell "no items on this axis" apart from "items given
            // but none matched".
            bool bRowFields = false;
            bool bColFields = false;
            GetLocationsCore(filter, ref bRowFields, rows, ref bColFields, cols);

            result = GetAllLocations(filter, rows, cols, bRowFields, bColFields);

            return result;
        }

        /// <summary>
        /// When any item fits no axis and no page field, it returns before touching the sets or
        /// flags, so GetAllLocations sees both sets empty and both flags false.
        /// </summary>
        private void GetLocationsCore(Condition filter, ref bool bRowFields, HashSet<int> rows, ref bool bColFields, HashSet<int> cols)
        {
            List<ConditionItem> rowFields = new List<ConditionItem>();
            List<ConditionItem> colFields = new List<ConditionItem>();
            List<ConditionItem> dataFields = new List<ConditionItem>();

            bool bOK = FillFilterMemberSets(filter, rowFields, colFields, dataFields);
            if (!bOK)
                return;

            if (rowFields.Count > 0)
            {
                bRowFields = true;
                AggregateSpec settings = CreateSettings(rowFields, filter, true);
                // Only the row side uses the dominant field, which lets MatchMemberInstance check
                // that field on the head of the label's chain alone; compact matching is dropped
                // when the model has a single data field.
                settings.UseDominantField = true;
                settings.IsCompact = settings.IsCompact && !model.isSingleData;
                List<PivotFieldSettings> renderedRows = model.RowLabels;
                for (int i = 0; i < renderedRows.Count; i++)
                {
                    // i is an index into model.RowLabels; GetAllLocations later adds the sheet
                    // offsets.
                    if (IsMatchedDiagItem(renderedRows[i], settings))
                        rows.Add(i);
                }
            }
            if (colFields.Count > 0)
            {
                bColFields = true;
                AggregateSpec settings = CreateSettings(colFields, filter, false);
                List<PivotFieldSettings> renderedColumns = model.ColLabels;
                for (int i = 0; i < renderedColumns.Count; i++)
                {
                    if (IsMatchedDiagItem(renderedColumns[i], settings))
                        cols.Add(i);
                }
            }

            if (dataFields.Count > 0)
            {
                // Each page-field item becomes one absolute cell: GetDataOffset splits its page
                // position into a row and a slot, each slot three columns wide, and the cell is
                // one column right of the slot start. Example: grid lines shown with GridDepth 2,
                // position 5 gives row 2 and slot 1, so the cell is PageRange.Row + 2,
                // PageRange.Column + 4.
                CellRange5 valuePosition = model.PageRange;
                int dataColumn = valuePosition.Column;
                foreach (ConditionItem fit in dataFields)
                {
                    int dataFieldIndex = fit.Index;

                    int idx = FindPageFieldIndex(dataFieldIndex);
                    if (idx >= 0)
                    {
                        int row;
                        int col;
                        GetDataOffset(idx, out row, out col);
                        rows.Add(valuePosition.Row + row);
                        cols.Add(dataColumn + col * 3 + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Flags are checked in a fixed precedence: Negated with Wildcard, Negated alone, Wildcard
        /// alone, the page-field-only cross product, then Enabled, CaseSensitive and the combined
        /// default. Rows are offset by TopRow + RowLabelWidth and columns by LeftCol +
        /// ColLabelHeight as these values are passed on.
        /// </summary>
        private List<CellRange5> GetAllLocations(Condition filter, HashSet<int> rows, HashSet<int> cols, bool bRowFields, bool bColFields)
        {
            List<CellRange5> result = new List<CellRange5>();

            int AreaBegin = model.TopRow;                    // AreaBeginRow
            int AreaBegin2 = model.LeftCol;            // AreaBeginCol
            int topDataOffset = model.RowLabelWidth;
            int leftDataOffset = model.ColLabelHeight;

            if (filter.IsNegated && filter.IsWildcard)
            {
                GetCellsInLowerRightArea(filter, AreaBegin, AreaBegin2, topDataOffset, leftDataOffset, result);
                return result;
            }
            if (filter.IsNegated)
            {
                GetCellsInLowerLeftArea(filter, cols, AreaBegin, topDataOffset, leftDataOffset, AreaBegin2, result);
                return result;
            }
            if (filter.IsWildcard)
            {
                GetCellsInUpperRightArea(filter, rows, result);
                return result;
            }

            // Reached only when neither row nor column items were given, so both sets hold
            // absolute positions from page-field items and are paired directly without offsets.
            if (!bRowFields && !bColFields && rows.Count > 0 && cols.Count > 0)
            {
                foreach (int row in rows)
                {
                    foreach (int col in cols)
                    {
                        result.Add(new CellRange5(row, col, 1, 1));
                    }
                }
                return result;
            }

            if (filter.IsEnabled)
            {
                this.GetColRowAreLocations(rows, cols, bRowFields, bColFields,
                    AreaBegin, topDataOffset, AreaBegin2, leftDataOffset, result);
            }
            else if (filter.IsCaseSensitive)
            {
                this.GetRowAreaLocations(filter, rows, cols, bRowFields, bColFields, result,
                    AreaBegin, AreaBegin2, topDataOffset, leftDataOffset);
            }
            else
            {
                // Without Enabled or CaseSensitive the body cross product is followed by the
                // matching row-label cells and column-label cells.
                this.GetColRowAreLocations(rows, cols, bRowFields, bColFields, AreaBegin, topDataOffset, AreaBegin2, leftDataOffset, result);

                result.AddRange(GetContentCells(filter, rows, AreaBegin, AreaBegin2, topDataOffset));
                result.AddRange(GetLabelCells(filter, cols, AreaBegin, AreaBegin2, leftDataOffset));
            }

            return result;
        }

        /// <summary>
        /// Picks one label side: rows when the operator is AxisRow or row items were given,
        /// otherwise columns for AxisCol or column items; with neither, nothing is added.
        /// </summary>
        private void GetRowAreaLocations(Condition filter, HashSet<int> rows, HashSet<int> cols, bool bRowFields, bool bColFields,
            List<CellRange5> result, int AreaBegin, int AreaBegin2, int topDataOffset, int leftDataOffset)
        {
            if (filter.Operator == PivotFieldPlacement.AxisRow || bRowFields)
            {
                result.AddRange(GetContentCells(filter, rows, AreaBegin, AreaBegin2, topDataOffset));
                return;
            }
            
            if (filter.Operator == PivotFieldPlacement.AxisCol || bColFields)
            {
                result.AddRange(GetLabelCells(filter, cols, AreaBegin, AreaBegin2, leftDataOffset));
                return;
            }
        }

        /// <summary>
        /// Builds the cross product of body rows and columns. An empty set widens to every body row
        /// or data column only when that axis had no items; if it had items that all failed to
        /// match, nothing is added. Example: TopRow 3, RowLabelWidth 2 and row index 4 give sheet
        /// row 9.
        /// </summary>
        private void GetColRowAreLocations(HashSet<int> rows, HashSet<int> cols, bool bRowFields, bool bColFields, int AreaBegin, int topDataOffset, int AreaBegin2, int leftDataOffset, List<CellRange5> result)
        {
            if (rows.Count == 0 && cols.Count == 0)
                return;

            IEnumerable<int> finalRows = rows;
            IEnumerable<int> finalCols = cols;
            if (rows.Count == 0)
            {
                if (bRowFields)
                    return;
                finalRows = this.EnumerateBodyRows();
            }
            if (cols.Count == 0)
            {
                if (bColFields)
                    return;
                finalCols = this.EnumerateDataColumns();
            }

            foreach (int row in finalRows)
            {
                foreach (int col in finalCols)
                {
                    int nRow = AreaBegin + topDataOffset + row;
                    int nCol = AreaBegin2 + leftDataOffset + col;
                    result.Add(new CellRange5(nRow, nCol, 1, 1));
                }
            }
        }

        private IEnumerable<int> EnumerateBodyRows()
        {
            // Body rows are the data bounds' rows less the row-label bounds' rows; a zero or
            // negative difference yields no rows.
            int nRows = model.CachedDataBounds.RowCount - model.CachedRowLabelBounds.RowCount;
            if (nRows <= 0)
                return Enumerable.Empty<int>();
            return Enumerable.Range(0, nRows);
        }

        private IEnumerable<int> EnumerateDataRows()
        {
            int nRows = model.CachedDataBounds.RowCount;
            if (nRows <= 0)
                return Enumerable.Empty<int>();
            return Enumerable.Range(0, nRows);
        }

        private IEnumerable<int> EnumerateDataColumns()
        {
            int nCols = model.CachedDataBounds.ColumnCount;
            if (nCols <= 0)
                return Enumerable.Empty<int>();
            return Enumerable.Range(0, nCols);
        }

        /// <summary>
        /// Places cells in the column given by CachedColLabelBounds.Column, shifted right by each
        /// detail level from -2 items when colAxis holds -2. With CaseSensitive one extra cell
        /// comes from the reference in Expression.
        /// </summary>
        private void GetCellsInUpperRightArea(Condition filter, HashSet<int> rows, List<CellRange5> result)
        {
            int topGrandRow;
            bool hasGrandRowDim;
            List<int> detailLevels;

            // topGrandRow holds the bounds' column, the left edge for every cell added here.
            CellRange5 bound = model.CachedColLabelBounds;
            topGrandRow = bound.Column;
            hasGrandRowDim = model.colAxis.Contains(-2);
            detailLevels = GetGrandDetailLevels(filter);
            if (filter.IsCaseSensitive)
            {
                CellReference queryTableInfo = this.FindReference(filter.Expression);
                int startRow = queryTableInfo.StartRow;
                // A StartRow of 255 is replaced by the last row of the column-label bounds.
                if (startRow == 255)
                {
                    bound = model.CachedColLabelBounds;
                    startRow = bound.RowCount - 1;
                }

                if (hasGrandRowDim && detailLevels.Count > 0)
                {
                    foreach (int detailLevel in detailLevels)
                    {
                        bound = model.CachedColLabelBounds;
                        result.Add(new CellRange5(bound.Row + startRow, topGrandRow + detailLevel, 1, 1));
                    }
                }
                else
                {
                    // endRow is a column offset: the reference's StartColumn, or the last column
                    // of the bounds when it is 255.
                    int endRow = queryTableInfo.StartColumn != 255 ? queryTableInfo.StartColumn : model.CachedColLabelBounds.ColumnCount - 1;
                    bound = model.CachedColLabelBounds;
                    result.Add(new CellRange5(bound.Row + startRow, topGrandRow + endRow, 1, 1));
                }
            }

            IEnumerable<int> rowsCnt = rows;
            // Rows widen to all data rows only when none matched, the filter is not case-sensitive
            // and it has no items at all.
            if (rows.Count == 0 && !filter.IsCaseSensitive && HasNoItems(filter))
            {
                rowsCnt = this.EnumerateDataRows();
            }

            foreach (int row in rowsCnt)
            {
                bound = model.CachedColLabelBounds;
                // Rows start below the column-axis entries: bounds row 4, two colAxis entries and
                // row 1 give sheet row 7.
                int nRow = bound.Row + model.colAxis.Count + row;
                if (hasGrandRowDim && detailLevels.Count > 0)
                {
                    foreach (int detailLevel in detailLevels)
                    {
                        int nCol = topGrandRow + detailLevel;
                        result.Add(new CellRange5(nRow, nCol, 1, 1));
                    }
                }
                else
                {
                    result.Add(new CellRange5(nRow, topGrandRow, 1, 1));
                }
            }
        }

        /// <summary>
        /// collapsedColumn is used as a sheet row, TopRow + RowLabelWidth + RowLabels.Count - 1,
        /// the row of the last rendered row label under GetAllLocations' offsets.
        /// </summary>
        private void GetCellsInLowerLeftArea(Condition filter, HashSet<int> cols, int AreaBegin, int topLabelOffset, int leftLabelOffset,
    int AreaBegin2, List<CellRange5> result)
        {
            int collapsedColumn = AreaBegin + topLabelOffset + model.RowLabels.Count - 1;
            if (filter.IsCaseSensitive)
            {
                CellReference queryTableInfo = this.FindReference(filter.Expression);
                int dataColOffset = queryTableInfo.StartColumn;
                // A StartColumn of 255 is replaced by the last column of the grand-row bounds.
                if (dataColOffset == 255)
                    dataColOffset = model.CachedGrandRowBounds.ColumnCount - 1;

                result.Add(new CellRange5(collapsedColumn, AreaBegin2 + dataColOffset, 1, 1));
            }

            // Only when rowAxis holds -2 and -2 items carry targets do detail levels move cells
            // off collapsedColumn.
            bool hasGrandColDim = model.rowAxis.Contains(-2);
            List<int> detailLevels = GetGrandDetailLevels(filter);

            IEnumerable<int> colsCnt = cols;
            if (cols.Count == 0 && !filter.IsCaseSensitive && HasNoItems(filter))
            {
                colsCnt = this.EnumerateDataColumns();
            }

            foreach (int col in colsCnt)
            {
                int nCol = AreaBegin2 + leftLabelOffset + col;
                if (hasGrandColDim && detailLevels.Count > 0)
                {
                    foreach (int detailLevel in detailLevels)
                    {
                        // Levels count from the first of the last dataFields.Count rows:
                        // collapsedColumn 20 with three data fields puts level 0 on row 18 and
                        // level 2 on row 20.
                        int nRow = collapsedColumn - model.dataFields.Count + 1 + detailLevel;
                        result.Add(new CellRange5(nRow, nCol, 1, 1));
                    }
                }
                else
                {
                    result.Add(new CellRange5(collapsedColumn, nCol, 1, 1));
                }
            }
        }

        /// <summary>
        /// An empty expression, a null list or any count other than one from model.Host.dl.jk gives
        /// default(CellReference), whose start and end fields callers then read.
        /// </summary>
        private CellReference FindReference(string reference)
        {
            if (!string.IsNullOrEmpty(reference))
            {
                List<CellReference> lst = model.Host.dl.jk(reference);
                if (lst == null || lst.Count != 1)
                    return default(CellReference);
                return lst[0];
            }
            return default(CellReference);
        }

        private static bool HasNoItems(Condition filter)
        {
            return filter.Items == null || filter.Items.Count == 0;
        }

        /// <summary>
        /// Concatenates the Targets of every item with Index -2, keeping order and duplicates; null
        /// Items give an empty list, which callers treat as no detail levels.
        /// </summary>
        private static List<int> GetGrandDetailLevels(Condition filter)
        {
            List<int> result = new List<int>();
            if (filter.Items == null)
            {
                return result;
            }

            foreach (ConditionItem field in filter.Items)
            {
                if (field.Index == -2)
                {
                    result.AddRange(field.Targets);
                }
            }

            return result;
        }

        /// <summary>
        /// topRow and leftCol are one past the last row-label and column-label index under
        /// GetAllLocations' offsets, so the -1 steps land on the final row or column. Items other
        /// than -2 are skipped. Each target gives one cell: along the last row when colAxis holds
        /// -2, along the last column when only rowAxis does, else at the corner. Example: leftCol
        /// 10, three data fields, level 1 gives column 8.
        /// </summary>
        private void GetCellsInLowerRightArea(Condition filter, int AreaBegin, int AreaBegin2, int topDataOffset, int leftDataOffset, List<CellRange5> result)
        {
            int topRow = AreaBegin + topDataOffset + model.RowLabels.Count;
            int leftCol = AreaBegin2 + leftDataOffset + model.ColLabels.Count;
            bool hasGrandRowDim = model.rowAxis.Contains(-2);
            bool hasGrandColDim = model.colAxis.Contains(-2);

            // With no items the result is the row-label bounds intersected with the button-row
            // bounds.
            if (filter.Items.Count == 0)
            {
                CellRange5 bound = model.CachedRowLabelBounds;
                bound.Intersect(model.CachedButtonRowBounds);
                result.Add(bound);
                return;
            }

            foreach (ConditionItem field in filter.Items)
            {
                if (field.Index != -2)
                {
                    continue;
                }
                foreach (int detailLevel in field.Targets)
                {
                    if (hasGrandColDim)
                    {
                        result.Add(new CellRange5(topRow - 1, leftCol - model.dataFields.Count + detailLevel, 1, 1));
                    }
                    else if (hasGrandRowDim)
                    {
                        result.Add(new CellRange5(topRow - model.dataFields.Count + detailLevel, leftCol - 1, 1, 1));
                    }
                    else
                    {
                        result.Add(new CellRange5(topRow - 1, leftCol - 1, 1, 1));
                    }
                }
            }
        }

        /// <summary>
        /// With an Expression the range starts at the reference's start inside bound, a 255 start
        /// being replaced by the last row or column of bound; its height and width are EndRow -
        /// StartRow + 1 and EndColumn - StartColumn + 1 taken from the reference itself. Without
        /// one, the top-left cell of bound is used.
        /// </summary>
        private void GetSomeArea(Condition filter, CellRange5 bound, List<CellRange5> result)
        {
            if (!string.IsNullOrEmpty(filter.Expression))
            {
                CellReference queryTableInfo = this.FindReference(filter.Expression);
                int startRow = queryTableInfo.StartRow;
                int startCol = queryTableInfo.StartColumn;
                if (startRow == 255)
                    startRow = bound.RowCount - 1;
                if (startCol == 255)
                    startCol = bound.ColumnCount - 1;
                int rows = queryTableInfo.EndRow - queryTableInfo.StartRow + 1;
                int cols = queryTableInfo.EndColumn - queryTableInfo.StartColumn + 1;

                result.Add(new CellRange5(bound.Row + startRow, bound.Column + startCol, rows, cols));
            }
            else
            {
                result.Add(new CellRange5(bound.Row, bound.Column, 1, 1));
            }
        }

        /// <summary>
        /// Maps matched row-label indexes to cells in the row-label block; the caller's row offset
        /// arrives in leftDataOffset.
        /// </summary>
        private List<CellRange5> GetContentCells(Condition filter, HashSet<int> rows, int AreaBegin, int AreaBegin2, int leftDataOffset)
        {
            List<CellRange5> result = new List<CellRange5>();

            if (rows.Count == 0)
            {
                return result;
            }
            if (model.RowLabels == null) // it isn't possible
            {
                return result;
            }

            int startLabelOffset = 0;
            // The column offset is the rowAxis position of the deepest filter item; with a single
            // data field it stays 0.
            if (!model.isSingleData)
            {
                int dimIdx = FindDeepestFieldIndex(filter, model.rowAxis);
                startLabelOffset = model.rowAxis.IndexOf(dimIdx);
            }

            if (!string.IsNullOrEmpty(filter.Expression))
            {
                CellReference queryTableInfo = this.FindReference(filter.Expression);

                int startRow = queryTableInfo.StartRow;
                // A start row of 255 selects the last matched row. A start row at or past the end
                // returns nothing, and a span longer than the remaining rows stops at the last
                // matched row.
                if (startRow == 255)
                    startRow = rows.Count - 1;
                int count = queryTableInfo.EndRow - queryTableInfo.StartRow + 1;
                if (startRow >= rows.Count)
                {
                    return result;
                }

                // A StartColumn of 255 with a strict canonical item moves to column offset
                // ColLabelHeight - 1, where the strict spans in the else branch also end.
                if (queryTableInfo.StartColumn == 255)
                {
                    ConditionItem la = FindCanonicalItem(filter);
                    if (la != null && la.IsStrict)
                    {
                        startLabelOffset = model.ColLabelHeight - 1;
                    }
                }
                // Sorting lets StartRow and the count pick matched rows in sheet order: matched
                // {9, 2, 5} with StartRow 1 and count 2 give rows 5 and 9.
                List<int> rowsList = rows.ToList();
                rowsList.Sort();
                for (int rowOffset = 0; rowOffset < count && startRow + rowOffset < rowsList.Count; rowOffset++)
                {
                    int idx = startRow + rowOffset;
                    int renderRow = rowsList[idx];
                    int nRow = AreaBegin + leftDataOffset + renderRow;
                    int nCol = AreaBegin2 + startLabelOffset;
                    result.Add(new CellRange5(nRow, nCol, 1, 1));
                }
            }
            else
            {
                // Without an Expression every matched row is used in set order; a strict canonical
                // item stretches each cell right to end at column LeftCol + ColLabelHeight - 1.
                // Example: LeftCol 2, ColLabelHeight 4 and nCol 3 give width 3, columns 3 to 5.
                bool lowerRight = false;
                ConditionItem la = FindCanonicalItem(filter);
                if (la != null && la.IsStrict)
                {
                    lowerRight = true;
                }

                foreach (int row in rows)
                {
                    int nRow = AreaBegin + leftDataOffset + row;
                    int nCol = AreaBegin2 + startLabelOffset;
                    int nCount = 1;
                    if (lowerRight)
                    {
                        nCount = model.LeftCol + model.ColLabelHeight - nCol;
                    }
                    result.Add(new CellRange5(nRow, nCol, 1, nCount));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the Index of the item placed furthest along dimIndexes; the first of equal
        /// positions wins, and -1 comes back when no item is on the axis.
        /// </summary>
        private static int FindDeepestFieldIndex(Condition filter, List<int> dimIndexes)
        {
            int result = -1;
            foreach (ConditionItem field in filter.Items)
            {
                if (dimIndexes.IndexOf(field.Index) > dimIndexes.IndexOf(result))
                {
                    result = field.Index;
                }
            }
            return result;
        }

        /// <summary>
        /// First item flagged IsCanonical, or null; callers read only its IsStrict flag.
        /// </summary>
        private static ConditionItem FindCanonicalItem(Condition filter)
        {
            foreach (ConditionItem field in filter.Items)
            {
                if (field.IsCanonical)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetContentCells for matched column-label indexes with rows and columns swapped;
        /// the caller's column offset arrives in topDataOffset.
        /// </summary>
        private List<CellRange5> GetLabelCells(Condition filter, HashSet<int> cols, int AreaBegin, int AreaBegin2, int topDataOffset)
        {
            List<CellRange5> result = new List<CellRange5>();

            if (cols.Count == 0)
            {
                return result;
            }
            if (model.ColLabels == null) // it isn't possible
            {
                return result;
            }

            int dimIdx = FindDeepestFieldIndex(filter, model.colAxis);
            // The row offset is one past the colAxis position of the deepest filter item.
            int startLabelOffset = model.colAxis.IndexOf(dimIdx) + 1;

            if (!string.IsNullOrEmpty(filter.Expression))
            {
                CellReference queryTableInfo = this.FindReference(filter.Expression);
                int startCol = queryTableInfo.StartColumn;
                if (startCol == 255)
                    startCol = cols.Count - 1;
                // A start past the last matched column gives nothing, and the loop below stops at
                // the last matched column.
                if (startCol >= cols.Count)
                {
                    return result;
                }

                // A StartRow of 255 with a strict canonical item moves to row offset RowLabelWidth
                // - 1, where the strict spans in the else branch also end.
                if (queryTableInfo.StartRow == 255)
                {
                    ConditionItem la = FindCanonicalItem(filter);
                    if (la != null && la.IsStrict)
                    {
                        startLabelOffset = model.RowLabelWidth - 1;
                    }
                }
                int count = queryTableInfo.EndColumn - queryTableInfo.StartColumn + 1;
                List<int> colsList = cols.ToList();
                colsList.Sort();
                for (int colOffset = 0; colOffset < count && startCol + colOffset < colsList.Count; colOffset++)
                {
                    int idx = startCol + colOffset;
                    int renderCol = colsList[idx];
                    int nCol = AreaBegin2 + topDataOffset + renderCol;
                    int nRow = AreaBegin + startLabelOffset;
                    result.Add(new CellRange5(nRow, nCol, 1, 1));
                }
            }
            else
            {
                // A strict canonical item stretches each cell down to end at row TopRow +
                // RowLabelWidth - 1.
                bool lowerLeft = false;
                ConditionItem la = FindCanonicalItem(filter);
                if (la != null && la.IsStrict)
                {
                    lowerLeft = true;
                }

                foreach (int col in cols)
                {
                    int nCol = AreaBegin2 + topDataOffset + col;
                    int nRow = AreaBegin + startLabelOffset;
                    int nCount = 1;
                    if (lowerLeft)
                    {
                        nCount = model.TopRow + model.RowLabelWidth - nRow;
                    }
                    result.Add(new CellRange5(nRow, nCol, nCount, 1));
                }
            }

            return result;
        }

        /// <summary>
        /// Null means "not special", covering any condition with items and Normal mode; any list,
        /// even empty, is final for ResolveRanges.
        /// </summary>
        private List<CellRange5> GetSpecialConditions(Condition filter)
        {
            if (filter.Items != null && filter.Items.Count > 0)
            {
                return null;
            }

            List<CellRange5> result = new List<CellRange5>();
            // A case-sensitive AxisValues condition with an empty column axis resolves to the
            // cached grand column section whatever its mode.
            if (filter.IsCaseSensitive && filter.Operator == PivotFieldPlacement.AxisValues && model.colAxis.Count == 0)
            {
                result.Add(model.CachedGrandColSection);
                return result;
            }

            switch (filter.Mode)
            {
                case FieldButtonMode.Origin:
                    CellRange5 pnarrayldiag = model.CachedOrigin;
                    GetSomeArea(filter, pnarrayldiag, result);
                    return result;
                case FieldButtonMode.TopRight:
                    CellRange5 pnLabelsInfo = model.CachedTopRight;
                    GetSomeArea(filter, pnLabelsInfo, result);
                    return result;
                case FieldButtonMode.Button:
                    return this.GetButtonCells(filter);
                case FieldButtonMode.All:
                    return this.GetAllAreaCells();
                case FieldButtonMode.Normal:
                default:
                    break;

            }
            return null;
        }

        /// <summary>
        /// Checks Priority against the row axis, then the column axis, then the page fields, and
        /// adds at most one cell; Weight offsets the cell along the label row or column, or picks
        /// the page slot.
        /// </summary>
        private List<CellRange5> GetButtonCells(Condition filter)
        {
            List<CellRange5> result = new List<CellRange5>();
            int pageStart = model.TopRow;         // FirstPageRow
            int pageCol = model.LeftCol;       // FirstPageCol
            // Hidden buttons give no cells except for AxisPage conditions.
            if (!model.ShowButtons && filter.Operator != PivotFieldPlacement.AxisPage)
            {
                return result;
            }

            if (model.rowAxis.Count > 0 && model.rowAxis.Contains(filter.Priority))
            {
                int nRow = pageStart + model.RowLabelWidth - 1;
                int nCol = pageCol + filter.Weight;
                result.Add(new CellRange5(nRow, nCol, 1, 1));
            }
            else if (model.colAxis.Count > 0 && model.colAxis.Contains(filter.Priority))
            {
                // nRow holds a column here: the cell sits on TopRow at LeftCol + ColLabelHeight +
                // Weight.
                int nRow = pageCol + model.ColLabelHeight + filter.Weight;
                result.Add(new CellRange5(pageStart, nRow, 1, 1));
            }
            else if (model.pageFields.Count > 0 && filter.Weight >= 0)
            {
                if (this.FindPageFieldIndex(filter.Priority) >= 0)
                {
                    CellRange5 pnValues = model.PageRange;
                    int offsetRow;
                    int offsetCol;
                    GetDataOffset(filter.Weight, out offsetRow, out offsetCol);
                    // Page buttons sit at the start of their three-column slot, one column left of
                    // the cell GetLocationsCore adds for the same offset.
                    result.Add(new CellRange5(pnValues.Row + offsetRow, pnValues.Column + offsetCol * 3, 1, 1));
                }
            }

            return result;
        }

        /// <summary>
        /// Fills RowLabelCount rows by ColLabelCount columns from TopRow, LeftCol with single
        /// cells; a zero count gives an empty list.
        /// </summary>
        private List<CellRange5> GetAllAreaCells()
        {
            List<CellRange5> result = new List<CellRange5>();

            int pageStart = model.TopRow;         // FirstPageRow
            int baseCol = model.LeftCol;       // FirstPageCol
            int AreaRows = model.RowLabelCount;
            int AreaCols = model.ColLabelCount;

            for (int i = 0; i < AreaRows; i++)
            {
                for (int j = 0; j < AreaCols; j++)
                {
                    result.Add(new CellRange5(pageStart + i, baseCol + j, 1, 1));
                }
            }
            return result;
        }

        private bool IsRowField(ConditionItem field)
        {
            int fieldIndex = field.Index;
            return model.rowAxis.Contains(fieldIndex);        // 统一使用的rowFileds, 包括grandRow特殊处理
        }

        private bool IsColField(ConditionItem field)
        {
            int fieldIndex = field.Index;
            return model.colAxis.Contains(fieldIndex);        // 统一使用的colFileds, 包括grandCol特殊处理
        }

        /// <summary>
        /// An item counts as a page field when some page field's RowIndex equals its Index.
        /// </summary>
        private bool IsDataField(ConditionItem field)
        {
            return FindPageFieldIndex(field.Index) >= 0;
        }

        /// <summary>
        /// First matching position in model.pageFields, or -1.
        /// </summary>
        private int FindPageFieldIndex(int fieldIndex)
        {
            List<PivotItemSettings> lst = model.pageFields;
            for (int ni = 0; ni < lst.Count; ni++)
            {
                if (lst[ni].RowIndex == fieldIndex)
                    return ni;
            }
            return -1;
        }

        /// <summary>
        /// With grid lines shown, positions fill GridDepth slots across before moving down a row;
        /// otherwise they fill RowNestingDepth rows before moving to the next slot. A depth of zero
        /// or less puts everything at 0, 0. Example: RowNestingDepth 3 without grid lines, position
        /// 7 gives row 1, slot 2.
        /// </summary>
        private void GetDataOffset(int dataIndex, out int row, out int column)
        {
            int nMeasureCounts = model.RowNestingDepth;
            int nMeasureCounts2 = model.GridDepth;
            if (model.ShowGridLines)
            {
                row = nMeasureCounts2 > 0 ? dataIndex / nMeasureCounts2 : 0;
                column = nMeasureCounts2 > 0 ? dataIndex % nMeasureCounts2 : 0;
            }
            else
            {
                row = nMeasureCounts > 0 ? dataIndex % nMeasureCounts : 0;
                column = nMeasureCounts > 0 ? dataIndex / nMeasureCounts : 0;
            }
        }

        /// <summary>
        /// Each item goes to the first list it fits, row axis before column axis before page
        /// fields. The first item that fits none stops the loop with false, leaving the lists
        /// partly filled.
        /// </summary>
        private bool FillFilterMemberSets(Condition filterMembers, List<ConditionItem> aMembers, List<ConditionItem> bMembers, List<ConditionItem> cMembers)
        {
            foreach (ConditionItem field in filterMembers.Items)
            {
                if (IsRowField(field))
                {
                    aMembers.Add(field);
                }
                else if (IsColField(field))
                {
                    bMembers.Add(field);
                }
                else if (IsDataField(field))
                {
                    cMembers.Add(field);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matching rules built by CreateSettings for one axis and read by IsMatchedDiagItem and
        /// MatchMemberInstance. Function stays Index unless an item flag chose an aggregate, and
        /// HasAggregate tests exactly that.
        /// </summary>
        private class AggregateSpec
        {
            public bool HasAggregate()
            {
                return this.Function != PivotSummaryFunction.Index;
            }

            public List<ConditionItem> Fields;
            public bool IsTotalOnly;
            public bool IsCrossAxis;
            public bool HasSingleField;
            public bool IsCompact;
            public ConditionItem DominantField;
            public bool UseDominantField;
            public PivotSummaryFunction Function = PivotSummaryFunction.Index;
        }

        /// <summary>
        /// The first item carrying any checked flag sets Function and ends the loop, so later items
        /// are ignored; within an item flags are tried in the order shown, so IsHidden with
        /// IsStrict gives Max. Rows take total-only from Negated and cross-axis from Wildcard with
        /// AxisRow; columns use the reverse pair.
        /// </summary>
        private AggregateSpec CreateSettings(List<ConditionItem> fields, Condition filter, bool row)
        {
            AggregateSpec result = new AggregateSpec();
            result.Fields = fields;
            foreach (ConditionItem field in fields)
            {
                if (field.IsSorted)
                {
                    result.Function = PivotSummaryFunction.Sum;
                    break;
                }
                if (field.IsLocal)
                {
                    result.Function = PivotSummaryFunction.CountA;
                    break;
                }
                if (field.IsInverse)
                {
                    result.Function = PivotSummaryFunction.Avg;
                    break;
                }
                if (field.IsHidden)
                {
                    result.Function = PivotSummaryFunction.Max;
                    break;
                }
                if (field.IsLocked2)
                {
                    result.Function = PivotSummaryFunction.Min;
                    break;
                }
                if (field.IsBlank)
                {
                    result.Function = PivotSummaryFunction.Product;
                    break;
                }
                if (field.IsRelative)
                {
                    result.Function = PivotSummaryFunction.Count;
                    break;
                }
                if (field.IsGrouped)
                {
                    result.Function = PivotSummaryFunction.StdDev;
                    break;
                }
                if (field.IsTerminal)
                {
                    result.Function = PivotSummaryFunction.StdDevP;
                    break;
                }
                if (field.IsFallback)
                {
                    result.Function = PivotSummaryFunction.Var;
                    break;
                }
                if (field.IsPrimary)
                {
                    result.Function = PivotSummaryFunction.VarP;
                    break;
                }
                if (field.IsStrict)
                {
                    result.Function = PivotSummaryFunction.Default;
                    break;
                }
            }
            result.IsTotalOnly = row ? filter.IsNegated : filter.IsWildcard;
            result.IsCrossAxis = row ? filter.IsWildcard && filter.Operator == PivotFieldPlacement.AxisRow : filter.IsNegated && filter.Operator == PivotFieldPlacement.AxisCol;
            result.HasSingleField = fields.Count == 1;
            result.IsCompact = filter.IsCaseSensitive;
            result.DominantField = FindAllGroupField(fields, row);
            return result;
        }

        /// <summary>
        /// 返回字段中在轴上层级最深的字段
        /// </summary>
        private ConditionItem FindAllGroupField(List<ConditionItem> fields, bool row)
        {
            // A single item is returned without checking the axis; with more, an item off the axis
            // never wins, ties keep the first, and null comes back when none is on the axis.
            if (fields.Count == 0)
                return null;
            if (fields.Count == 1)
                return fields[0];

            List<int> dimIndexes = row ? model.rowAxis : model.colAxis;
            ConditionItem fRet = null;
            int nLastLevel = -1;
            foreach (ConditionItem field in fields)
            {
                int iFieldIndex = field.Index;
                if (field.Index == -2)
                {
                    iFieldIndex = -2;
                }

                int nLevel = dimIndexes.IndexOf(iFieldIndex);
                if (nLevel > nLastLevel)
                {
                    nLastLevel = nLevel;
                    fRet = field;
                }
            }
            return fRet;
        }

        /// <summary>
        /// A label without a Source chain never matches.
        /// </summary>
        private bool IsMatchedDiagItem(PivotFieldSettings rdi, AggregateSpec settings)
        {
            CellAddress itemPath = rdi.Source;
            if (itemPath == null)
                return false;

            // 合计位置一定是汇总方式
            if (settings.IsTotalOnly && rdi.SortMode != PivotSummaryFunction.Grand)
                return false;

            // With an aggregate Function the label's SortMode must equal it exactly.
            if (settings.HasAggregate() && rdi.SortMode != settings.Function)
                return false;

            // 各项必须都要匹配到
            foreach (ConditionItem field in settings.Fields) // field.Index is dimension index
            {
                if (!MatchMemberInstance(rdi, field, settings))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Matches in two steps: find the item's node in the label's Source chain and test its
        /// target, then test the head node against the spec's mode. Empty Targets accept any
        /// member.
        /// </summary>
        private bool MatchMemberInstance(PivotFieldSettings rdi, ConditionItem field, AggregateSpec settings)
        {
            int index = field.Index;
            bool bGrandField = index == -2;
            CellAddress path = rdi.Source;

            bool bTargetField = false;

            bool bCheckGrandField = (field == settings.DominantField && settings.UseDominantField);
            // In compact mode, or for any field other than a dominant field in use, the chain is
            // walked through cf to the first node that concerns the item; otherwise only the head
            // node is examined.
            if (settings.IsCompact || !bCheckGrandField)
            {
                while (path != null)
                {
                    if (bGrandField)
                    {
                        // For a -2 item the target is the position of lrx in model.dataFields;
                        // other items compare lrv with their Targets.
                        if (path.lrx != null)
                        {
                            int i = model.dataFields.IndexOf(path.lrx);
                            bTargetField = field.Targets.Count == 0 ? true : field.Targets.Contains(i);
                            break;
                        }
                    }
                    else if (path.lrw != null && path.lrw.FieldIndex == index)
                    {
                        bTargetField = field.Targets.Count == 0 ? true : field.Targets.Contains(path.lrv);
                        break;
                    }
                    path = path.cf;
                }
            }
            else
            {
                if (bGrandField)
                {
                    if (path.lrx != null)
                    {
                        int i = model.dataFields.IndexOf(path.lrx);
                        bTargetField = field.Targets.Count == 0 ? true : field.Targets.Contains(i);
                    }
                }
                else if (path.lrw != null && path.lrw.FieldIndex == index)
                {
                    bTargetField = field.Targets.Count == 0 ? true : field.Targets.Contains(path.lrv);
                }
            }

            if (!bTargetField)
                return false;

            // Both checks test whether the head node belongs to this item with SortMode Index: a
            // plain spec (no aggregate, total-only or cross-axis) rejects such labels, while a
            // cross-axis spec without an aggregate requires them.
            if (!(settings.HasAggregate() || settings.IsTotalOnly || settings.IsCrossAxis) && rdi.Source != null && rdi.Source.lrw != null && rdi.Source.lrw.FieldIndex == index
                && rdi.SortMode == PivotSummaryFunction.Index)
            {
                return false;
            }
            if (settings.IsCrossAxis && !settings.HasAggregate() && !(rdi.Source != null && rdi.Source.lrw != null && rdi.Source.lrw.FieldIndex == index && rdi.SortMode == PivotSummaryFunction.Index))
            {
                return false;
            }

            return true;
        }
    }
}
