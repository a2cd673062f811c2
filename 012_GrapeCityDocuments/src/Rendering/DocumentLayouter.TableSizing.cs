/*
 * Sizes tables in two phases: it first measures each cell's content to find each column's minimum,
 * preferred and unwrapped widths and settle its ActualWidth, then pushes the final widths into
 * cells and nested tables and lays out rows to get their heights. LayoutTableColumns calls
 * LayoutCell on each cell. LayoutCell measures paragraphs through LayoutTextContent and recurses
 * into nested tables, storing its results in the cell's HasMinimumSize adjustments, which the
 * column code then reads. ApplyColumnWidths and ApplyCellWidth hand the settled widths back down,
 * shrinking nested tables that come out too wide. LayoutTableRows then lays out cell content at
 * those widths through LayoutCellContent, so the width phase has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
namespace GrapeCity.Documents.Rendering
{
    internal partial class DocumentLayouter
    {
        /// <summary>
        /// Measures table cell content and determines column widths.
        /// </summary>
        /// <param name="tbl">The table fragment.</param>
        /// <param name="availableWidth">The available width.</param>
        /// <param name="measureInfo">The measure info.</param>
        private static void LayoutTableColumns(TableFragment tbl, float availableWidth, ShapeAdjustments measureInfo)
        {
            var cols = tbl.Columns;
            var rows = tbl.Rows;
            int colCount = cols.Count;
            int rowCount = rows.Count;
            var gridColumns = tbl.GridColumns;

            // gridCellsWidth is the horizontal space taken by grid lines rather than cells, so
            // GridColumns is indexed from 0 to colCount, one entry per vertical line. Without
            // borders only half of the first and last line widths count, e.g. 2 and 4 give 3. With
            // borders every line width is summed, plus the right frame border.
            float gridCellsWidth = 0;
            if (!tbl.HasBorders)
                gridCellsWidth = (gridColumns[0].Width + gridColumns[colCount].Width) * 0.5f;
            else
            {
                gridCellsWidth = gridColumns[colCount].Width + tbl.FrameBorder.Right;
                for (int i = 0; i < colCount; i++)
                    gridCellsWidth += gridColumns[i].Width;
            }
            // minCellWidth stays -1 when the table has no specified width; otherwise it becomes
            // the target width for the cell area. SpecifiedWidth is used as an absolute width for
            // a table that is not continued, and as a percentage otherwise. For example, 50 with
            // availableWidth 400 and ContentOffset 0 gives 200, before grid line space is
            // subtracted.
            float minCellWidth = -1;
            if (tbl.IsWidthSpecified)
            {
                if (!tbl.IsContinued)
                    minCellWidth = tbl.SpecifiedWidth;
                else if (!tbl.HasOverflow)
                    minCellWidth = (availableWidth - tbl.ContentOffset) * tbl.SpecifiedWidth * 0.01f;
                else
                    minCellWidth = availableWidth * tbl.SpecifiedWidth * 0.01f;
                minCellWidth -= gridCellsWidth;
            }

            // From here on availableWidth excludes grid line space, so it can be compared with
            // summed column widths.
            availableWidth -= gridCellsWidth;

            for (int colIndex = 0; colIndex < colCount; colIndex++)
            {
                // Preferred widths of single-column cells feed two column values, chosen by
                // IsHidden. Non-hidden cells give the largest absolute width, stored as
                // HasMinimumSize. Hidden cells give the largest value stored as PreferredWidth,
                // which later code scales as a percentage. -1 means nothing was found.
                float min = -1, pref = -1;

                for (int row = 0; row < rowCount; row++)
                {
                    var cell = rows[row].Cells[colIndex];
                    // A cell whose RowIndex differs from the current row belongs to a span that
                    // started in an earlier row, so it is skipped and counted only once.
                    if (cell.ColumnSpan == 1 && cell.RowIndex == row && cell.HasPreferredWidth)
                    {
                        if (cell.IsHidden)
                            pref = Math.Max(pref, cell.PreferredWidth);
                        else
                            min = Math.Max(min, cell.PreferredWidth);
                    }
                }

                var col = cols[colIndex];
                // A non-positive result clears the matching Is...Set flag, so the later passes
                // ignore that column value.
                if (min > 0)
                    col.HasMinimumSize = min;
                else
                    col.IsRequestedWidthSet = false;
                if (pref > 0)
                    col.PreferredWidth = pref;
                else
                    col.IsPreferredWidthSet = false;

                float minWidth = -1, maxPrefWidth = -1;
                for (int row = 0; row < rowCount; row++)
                {
                    var cell = rows[row].Cells[colIndex];
                    if (cell.ColumnIndex == colIndex && cell.RowIndex == row)
                    {
                        // Width offered to the cell while it is measured: the table target if one
                        // is known, else the remaining available width. A non-hidden preferred
                        // width replaces it, and a hidden one scales it as a percentage, e.g. 400
                        // with PreferredWidth 25 gives 100.
                        float availWidth = minCellWidth > 0 ? minCellWidth : availableWidth;
                        if (cell.HasPreferredWidth)
                        {
                            if (!cell.IsHidden)
                                availWidth = cell.PreferredWidth;
                            else
                                availWidth *= (cell.PreferredWidth * 0.01f);
                        }

                        // After this call cell.HasMinimumSize holds Adjustment4, the narrowest
                        // content width, and Adjustment5, the unwrapped content width, both
                        // including padding.
                        LayoutCell(cell, availWidth);
                        // Spanning cells wait for the second pass. Here single-column cells raise
                        // the column's Spacing (largest minimum) and MaxWidth (largest unwrapped
                        // width). Cells with a preferred width do not add to MaxWidth, and neither
                        // do horizontally merged cells in visible columns.
                        if (cell.ColumnSpan == 1)
                        {
                            minWidth = Math.Max(minWidth, cell.HasMinimumSize.Adjustment4);
                            if (!cell.HasPreferredWidth &&
                                (!cell.IsHorizontallyMerged || !col.IsVisible))
                            {
                                maxPrefWidth = Math.Max(maxPrefWidth, cell.HasMinimumSize.Adjustment5);
                            }
                        }
                    }
                }

                if (minWidth > 0)
                    col.Spacing = minWidth;
                else
                    col.IsSpacingSet = false;
                if (maxPrefWidth > 0)
                    col.MaxWidth = maxPrefWidth;
                else
                    col.IsMaxWidthSet = false;
            }

            // Second pass: spanning cells contribute whatever they need beyond the columns they
            // cover. For each kind of width, the amounts the spanned columns already have are
            // subtracted, along with the interior grid lines when the table has borders. Any
            // positive remainder is split evenly, added to columns that already have a value and
            // set on those that don't.
            for (int colIndex = 0; colIndex < colCount; colIndex++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    var cell = rows[row].Cells[colIndex];
                    int colSpan = cell.ColumnSpan;
                    if (colSpan > 1 && cell.ColumnIndex == colIndex && cell.RowIndex == row)
                    {
                        float val;
                        if (cell.HasPreferredWidth)
                        {
                            val = cell.PreferredWidth;
                            if (!cell.IsHidden)
                            {
                                // Example: a non-hidden PreferredWidth of 300 spans two columns,
                                // where the first has HasMinimumSize 100 and the second has none,
                                // and the bordered table has an interior line of 2. That leaves
                                // 300 - 100 - 2 = 198, or 99 each, so the columns become 199 and
                                // 99.
                                for (int i = 0; i < colSpan; i++)
                                {
                                    var col = cols[colIndex + i];
                                    if (col.IsRequestedWidthSet)
                                        val -= col.HasMinimumSize;
                                }

                                if (tbl.HasBorders)
                                {
                                    for (int i = 1; i < colSpan; i++)
                                        val -= gridColumns[colIndex + i].Width;
                                }

                                if (val > 0)
                                {
                                    val /= colSpan;
                                    for (int i = 0; i < colSpan; i++)
                                    {
                                        var col = cols[colIndex + i];
                                        if (col.IsRequestedWidthSet)
                                            col.HasMinimumSize += val;
                                        else
                                            col.HasMinimumSize = val;
                                    }
                                }
                            }
                            else
                            {
                                // Hidden preferred widths are later scaled as percentages of
                                // minCellWidth, so no grid line space is subtracted from them.
                                for (int i = 0; i < colSpan; i++)
                                {
                                    var col = cols[colIndex + i];
                                    if (col.IsPreferredWidthSet)
                                        val -= col.PreferredWidth;
                                }

                                if (val > 0)
                                {
                                    val /= colSpan;
                                    for (int i = 0; i < colSpan; i++)
                                    {
                                        var col = cols[colIndex + i];
                                        if (col.IsPreferredWidthSet)
                                            col.PreferredWidth += val;
                                        else
                                            col.PreferredWidth = val;
                                    }
                                }
                            }
                        }

                        // The spanning cell's minimum content width is distributed into the
                        // columns' Spacing in the same way.
                        val = cell.HasMinimumSize.Adjustment4;
                        if (val > 0)
                        {
                            for (int i = 0; i < colSpan; i++)
                            {
                                var col = cols[colIndex + i];
                                if (col.IsSpacingSet)
                                    val -= col.Spacing;
                            }

                            if (tbl.HasBorders)
                            {
                                for (int i = 1; i < colSpan; i++)
                                    val -= gridColumns[colIndex + i].Width;
                            }

                            if (val > 0)
                            {
                                val /= colSpan;
                                for (int i = 0; i < colSpan; i++)
                                {
                                    var col = cols[colIndex + i];
                                    if (col.IsSpacingSet)
                                        col.Spacing += val;
                                    else
                                        col.Spacing = val;
                                }
                            }
                        }

                        // Unwrapped width is distributed only when the cell has no preferred
                        // width. For a horizontally merged cell, visible columns without a
                        // MaxWidth subtract their HasMinimumSize instead. They are also dropped
                        // from colCnt, so they receive no share.
                        val = cell.HasMinimumSize.Adjustment5;
                        if (val > 0 && !cell.HasPreferredWidth)
                        {
                            int colCnt = colSpan;
                            for (int i = 0; i < colSpan; i++)
                            {
                                var col = cols[colIndex + i];
                                if (col.IsMaxWidthSet)
                                    val -= col.MaxWidth;
                                else if (cell.IsHorizontallyMerged && col.IsVisible)
                                {
                                    if (col.IsRequestedWidthSet)
                                        val -= col.HasMinimumSize;
                                    colCnt--;
                                }
                            }

                            if (tbl.HasBorders)
                            {
                                for (int i = 1; i < colSpan; i++)
                                    val -= gridColumns[colIndex + i].Width;
                            }

                            // colCnt > 0 keeps the division from running when every spanned column
                            // was excluded from the split.
                            if (val > 0 && colCnt > 0)
                            {
                                val /= colCnt;
                                for (int i = 0; i < colSpan; i++)
                                {
                                    var col = cols[colIndex + i];
                                    if (col.IsMaxWidthSet)
                                        col.MaxWidth += val;
                                    else if (!cell.IsHorizontallyMerged || !col.IsVisible)
                                        col.MaxWidth = val;
                                }
                            }
                        }
                    }
                }
            }

            // With no table width specified, one is derived from columns that have both a
            // percentage PreferredWidth and a MaxWidth: the table must be wide enough for each
            // such percentage to hold its content. For example, MaxWidth 150 at 30 needs 150 * 100
            // / 30 = 500. Percentages of 4 or less are skipped, and the result is capped at
            // availableWidth.
            if (minCellWidth < 0)
            {
                for (int colIndex = 0; colIndex < colCount; colIndex++)
                {
                    var col = cols[colIndex];
                    if (col.IsPreferredWidthSet && col.IsMaxWidthSet)
                    {
                        float maxWidth = col.PreferredWidth;
                        if (maxWidth > 4)
                        {
                            float _width = col.MaxWidth * 100 / maxWidth;
                            if (minCellWidth < _width)
                                minCellWidth = _width;
                        }
                    }
                }

                if (minCellWidth > availableWidth)
                    minCellWidth = availableWidth;
            }

            // Each ActualWidth is the largest of three values. The first is MaxWidth, or else
            // Spacing, used only in fixed-layout tables and for columns whose IsVisible is false.
            // The others are HasMinimumSize and the column's percentage of minCellWidth.
            // Separately, actualCellsWidth sums grid lines and every Spacing.
            float width = 0, actualCellsWidth = gridCellsWidth;
            int flexColumnsCount = 0;
            for (int colIndex = 0; colIndex < colCount; colIndex++)
            {
                var col = cols[colIndex];
                if (!col.IsVisible)
                    flexColumnsCount++;
                if (col.IsSpacingSet)
                    actualCellsWidth += col.Spacing;

                float actWidth = 0;

                if (tbl.IsFixedLayout || !col.IsVisible)
                {
                    if (col.IsMaxWidthSet)
                        actWidth = col.MaxWidth;
                    else if (col.IsSpacingSet)
                        actWidth = col.Spacing;
                }

                if (col.IsRequestedWidthSet && actWidth < col.HasMinimumSize)
                    actWidth = col.HasMinimumSize;

                if (col.IsPreferredWidthSet && minCellWidth > 0)
                {
                    float prefWidth = minCellWidth * col.PreferredWidth * 0.01f;
                    if (actWidth < prefWidth)
                        actWidth = prefWidth;
                }

                col.ActualWidth = actWidth;
                width += actWidth;
            }


            // When the columns fall short of the target width, the shortfall is spread evenly over
            // columns whose IsVisible is false, or over all columns if there are none. For
            // example, 60 over 3 columns adds 20 to each. width then equals the target.
            if (width < minCellWidth)
            {
                if (flexColumnsCount > 0)
                {
                    float add = (minCellWidth - width) / flexColumnsCount;
                    for (int i = 0; i < colCount; i++)
                    {
                        var col = cols[i];
                        if (!col.IsVisible)
                            col.ActualWidth += add;
                    }
                }
                else
                {
                    float add = (minCellWidth - width) / colCount;
                    for (int i = 0; i < colCount; i++)
                        cols[i].ActualWidth += add;
                }

                width = minCellWidth;
            }

            // Grid line space is added back to give the table's outer width.
            width += gridCellsWidth;
            tbl.ActualWidth = width;

            // For a table nested in a cell, the enclosing cell's measurements are raised so they
            // can hold it. Adjustment4 and Adjustment6 rise to actualCellsWidth, and Adjustment5
            // rises to the full table width.
            if (measureInfo != null)
            {
                measureInfo.Adjustment4 = Math.Max(measureInfo.Adjustment4, actualCellsWidth);
                measureInfo.Adjustment6 = Math.Max(measureInfo.Adjustment6, actualCellsWidth);
                measureInfo.Adjustment5 = Math.Max(
                    measureInfo.Adjustment5,
                    width);
            }
        }

        /// <summary>
        /// Returns a cell's left and right padding. The cell's LeftEdge, or the table's
        /// CaptionSpacing when the cell has none, supplies Left and Width, and a RightEdge adds to
        /// both when present. Without a RightEdge, each side becomes at least half the width of the
        /// adjacent grid line, with the sides swapped when the table IsReversed. For example,
        /// padding 3 next to a line of width 8 becomes 4.
        /// </summary>
        private static void GetCellPadding(TableCell cell, out float leftMargin, out float rightMargin)
        {
            var tbl = cell.Table;
            var gridColumns = tbl.GridColumns;

            var margin = cell.LeftEdge ?? tbl.CaptionSpacing;
            leftMargin = margin.Left;
            rightMargin = margin.Width;

            var spacing = cell.RightEdge;
            if (spacing != null)
            {
                leftMargin += spacing.Left;
                rightMargin += spacing.Width;
            }
            else if (!tbl.IsReversed)
            {
                leftMargin = Math.Max(leftMargin, gridColumns[cell.ColumnIndex].Width * 0.5f);
                rightMargin = Math.Max(rightMargin, gridColumns[cell.ColumnIndex + cell.ColumnSpan].Width * 0.5f);
            }
            else
            {
                leftMargin = Math.Max(leftMargin, gridColumns[cell.ColumnIndex + cell.ColumnSpan].Width * 0.5f);
                rightMargin = Math.Max(rightMargin, gridColumns[cell.ColumnIndex].Width * 0.5f);
            }
        }

        /// <summary>
        /// Measures one cell at a given outer width. Padding is removed first. Adjustment1 gets the
        /// inner width and Adjustment2 a height bound of 20000 times that width. The width
        /// measurements are reset to -1, so the Math.Max calls in LayoutTextContent and in nested
        /// LayoutTableColumns take the first real value. Text is measured only when the cell is not
        /// vertically merged. Afterwards padding is added back. A cell with no measured content
        /// gets padding alone as its minimum, and an unmeasured Adjustment5 falls back to that
        /// minimum.
        /// </summary>
        private static void LayoutCell(TableCell cell, float availableWidth)
        {
            GetCellPadding(cell, out var leftMargin, out var rightMargin);
            float horizontalMargin = leftMargin + rightMargin;

            availableWidth -= horizontalMargin;
            var cms = cell.HasMinimumSize;
            cms.Adjustment1 = availableWidth;
            cms.Adjustment2 = availableWidth * 20000;
            cms.Adjustment5 = -1;
            cms.Adjustment4 = -1;
            cms.Adjustment6 = -1;

            var contents = cell.CellItems;
            for (int i = 0; i < contents.Count; i++)
            {
                var content = contents[i];
                if (content.Kind == LayoutItemKind.Text2 && !cell.IsVerticallyMerged)
                    LayoutTextContent((ParagraphLayoutItem)content, cell, cms);
                else if (content.Kind == LayoutItemKind.Table2)
                {
                    // Nested tables are sized recursively against the cell's inner width and
                    // report their widths into cms.
                    LayoutTableColumns(((TableCellItem)content).Fragment, availableWidth, cms);
                }
            }

            if (cms.Adjustment4 > 0)
            {
                cms.Adjustment4 += horizontalMargin;
                cms.Adjustment6 += horizontalMargin;
            }
            else
            {
                cms.Adjustment4 = horizontalMargin;
                cms.Adjustment6 = horizontalMargin;
            }

            if (cms.Adjustment5 > 0)
                cms.Adjustment5 += horizontalMargin;
            else
                cms.Adjustment5 = cms.Adjustment4;
        }

        /// <summary>
        /// Measures a paragraph in a cell and raises measureInfo's widths. Anchored objects that
        /// wrap text first set a floor under all three widths. The text is laid out with MaxWidth
        /// 0.1 and overhanging words allowed, so ContentWidth gives the narrowest width,
        /// Adjustment4. It is laid out again with no width limit, giving the unwrapped width,
        /// Adjustment5. Indents are added to each width.
        /// </summary>
        private static void LayoutTextContent(ParagraphLayoutItem tf, TableCell cell, ShapeAdjustments measureInfo)
        {
            List<AnchoredObject> ragObjs = tf.AnchoredObjects;
            int objCnt = ragObjs == null ? 0 : ragObjs.Count;
            float objWidth = -1;
            for (int i = 0; i < objCnt; i++)
            {
                var ao = ragObjs[i];
                if (ao.WrapWithText)
                    objWidth = Math.Max(objWidth, ao.ObjectRect.Width);
            }

            if (objWidth > 0)
            {
                measureInfo.Adjustment4 = Math.Max(measureInfo.Adjustment4, objWidth);
                measureInfo.Adjustment6 =
                    Math.Max(measureInfo.Adjustment6, objWidth);
                measureInfo.Adjustment5 = Math.Max(measureInfo.Adjustment5, objWidth);
            }

            var fmt = tf.Formatting;
            var textLayout = tf.TextLayout;
            // A negative first-line indent reduces the width added for indents; a positive one
            // adds nothing.
            float startNegativeIndent = Math.Min(textLayout.FirstLineIndent, 0); //negative indentation
            float horizontalObjectWidth =
                fmt.Indentation.LeftIndent +
                fmt.Indentation.RightIndent +
                startNegativeIndent;

            textLayout.AllowOverhangingWords = true;
            textLayout.MaxWidth = new float?(0.1f);
            textLayout.MaxHeight = null;
            textLayout.MarginLeft = 0;
            textLayout.MarginRight = 0;
            textLayout.ObjectRects = null;
            var inlines = textLayout.Inlines;
            List<Inline> removedInlines = null;
            if (objCnt == 0)
            {
                textLayout.PerformLayout(false);
            }
            else
            {
                // removedInlines keeps the full list, anchored objects included and in order, so
                // it can be restored after measurement.
                removedInlines = new List<Inline>(inlines);
                for (int i = inlines.Count - 1; i >= 0; i--)
                {
                    if (inlines[i] is AnchoredObject)
                        inlines.RemoveAt(i);
                }

                textLayout.PerformLayout(true);
            }

            float minContentWidth = textLayout.ContentWidth + horizontalObjectWidth;
            measureInfo.Adjustment4 = Math.Max(measureInfo.Adjustment4, minContentWidth);
            // If even the narrowest word layout is wider than a horizontally merged cell's inner
            // width, the text is measured again with character wrapping, so Adjustment6 can come
            // out below Adjustment4. Word wrapping is restored afterwards.
            if (minContentWidth > measureInfo.Adjustment1 && cell.IsHorizontallyMerged)
            {
                textLayout.WrapMode = WrapMode.CharWrap;
                textLayout.PerformLayout(false);
                minContentWidth = textLayout.ContentWidth + horizontalObjectWidth;
                textLayout.WrapMode = WrapMode.WordWrap;
            }

            measureInfo.Adjustment6 =
                Math.Max(measureInfo.Adjustment6, minContentWidth);

            // Clearing overhang and the width limit lets lines break only where the text itself
            // forces them, which gives the unwrapped width.
            textLayout.AllowOverhangingWords = false;
            textLayout.MaxWidth = null;
            textLayout.PerformLayout(false);
            measureInfo.Adjustment5 = Math.Max(
                measureInfo.Adjustment5, textLayout.ContentWidth + horizontalObjectWidth);
            // The original inlines, anchored objects included, are put back once measurement is
            // done.
            if (objCnt > 0)
            {
                inlines.Clear();
                inlines.AddRange(removedInlines);
            }
        }

        #region AdjustWidths

        //-----------------------------------------------------------------------------------------------
        private static void ShrinkColumnsToWidth(TableFragment fragment, float adjustment)
        {
            var columns = fragment.Columns;
            int columnCount = columns.Count;
            // Shrinks the table to width adjustment by removing desiredAdjustment from the columns
            // in rounds. Each round splits what remains evenly among the columns still in play,
            // never taking a column below its Spacing. Example: take 90 from widths 100, 40 and
            // 100 with Spacing 0, 30 and 0. Round one takes 30, 10 and 30, and the middle column
            // stops at 30 and drops out. Round two takes 10 from each of the other two, and the
            // loop ends once a round drops nobody.
            float desiredAdjustment = fragment.ActualWidth - adjustment;
            fragment.ActualWidth = adjustment;
            //use a bit set to track columns that we remove from consideration to avoid overhead in rescanning them
            BitArray kickedOut = new BitArray(columnCount, false);
            int remainingColumnCount = columnCount;
            int kickedOutCount;
            // The loop stops once a round drops no column or every column has dropped out.
            do
            {
                kickedOutCount = 0;
                float ratio = desiredAdjustment / remainingColumnCount;
                for (int i = 0; i < columnCount; i++)
                {
                    if (!kickedOut[i])
                    {
                        var col = columns[i];
                        float actualWidth = col.ActualWidth;
                        float min = col.IsSpacingSet ? col.Spacing : 0;

                        //remove fully from consideration columns already below their minimum width
                        if (actualWidth < min)
                        {
                            ++kickedOutCount;
                            kickedOut.Set(i, true);
                        }
                        //remove from consideration columns that reach their minimum width
                        else if ((actualWidth - ratio) < min)
                        {
                            desiredAdjustment -= actualWidth - min;
                            col.ActualWidth = min;
                            ++kickedOutCount;
                            kickedOut.Set(i, true);
                        }
                        //update column width by its portion of the adjustment
                        else
                        {
                            col.ActualWidth = actualWidth - ratio;
                            desiredAdjustment -= ratio;
                        }
                    }
                }

                remainingColumnCount -= kickedOutCount;
            } while (kickedOutCount != 0 && remainingColumnCount != 0);

            // When every column has reached its minimum, the leftover is taken from the columns
            // that have a Spacing, in proportion to it, so they go below their minimum. For
            // example, 20 over Spacing 30 and 10 takes 15 and 5.
            if (remainingColumnCount == 0)
            {
                float totalPreferredWidth = 0;
                for (int i = 0; i < columnCount; i++)
                {
                    var col = columns[i];
                    if (col.IsSpacingSet)
                        totalPreferredWidth += col.Spacing;
                }

                float a = desiredAdjustment;
                float t = totalPreferredWidth;
                for (int i = 0; i < columnCount; i++)
                {
                    var col = columns[i];
                    if (col.IsSpacingSet)
                        col.ActualWidth -= a * col.Spacing / t;
                }
            }
        } //ShrinkColumnsToWidth

        /// <summary>
        /// Pushes settled column ActualWidth values into cells, once per cell at its starting row.
        /// A cell spanning columns gets the sum of its column widths plus the interior grid lines,
        /// e.g. columns 100 and 80 with a line of 2 give 182. ApplyCellWidth then carries the
        /// widths into nested tables.
        /// </summary>
        private static void ApplyColumnWidths(TableFragment fragment)
        {
            var columns = fragment.Columns;
            var gridCols = fragment.GridColumns;
            var rows = fragment.Rows;
            int columnCount = columns.Count;
            int rowCount = rows.Count;
            for (int col = 0; col < columnCount; col++)
            {
                var width = columns[col].ActualWidth;

                for (int row = 0; row < rowCount; row++)
                {
                    var cell = rows[row].Cells[col];
                    if (cell.RowIndex == row)
                    {
                        if (cell.ColumnSpan == 1)
                            ApplyCellWidth(cell, width);
                        else if (cell.ColumnIndex == col)
                        {
                            float cellWidth = width;
                            for (int k = 1; k < cell.ColumnSpan; k++)
                            {
                                cellWidth += gridCols[col + k].Width;
                                cellWidth += columns[col + k].ActualWidth;
                            }

                            ApplyCellWidth(cell, cellWidth);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets a cell's inner width (width minus padding) and its height bound in HasMinimumSize,
        /// the same way LayoutCell does during measurement. Each nested table that is more than 0.1
        /// wider than the inner width is shrunk first. Every nested table then passes widths down
        /// to its own cells.
        /// </summary>
        private static void ApplyCellWidth(TableCell cell, float width)
        {
            GetCellPadding(cell, out var leftMargin, out var rightMargin);
            float hMargin = leftMargin + rightMargin;

            width -= hMargin;
            var cms = cell.HasMinimumSize;
            cms.Adjustment1 = width;
            cms.Adjustment2 = width * 20000;
            var content = cell.CellItems;
            for (int i = 0; i < content.Count; i++)
            {
                var item = content[i];
                if (item.Kind == LayoutItemKind.Table2)
                {
                    var subTbl = ((TableCellItem)item).Fragment;
                    if (subTbl.ActualWidth > width + 0.1f)
                        ShrinkColumnsToWidth(subTbl, width);
                    ApplyColumnWidths(subTbl);
                }
            }
        } //ApplyCellWidth


        #endregion

        //----------------------------------------------------------------------------------
        private static void ApplyCellHeightToRows(TableCell cell)
        {
            var tbl = cell.Table;
            var preferredHeight = cell.LeftEdge ?? tbl.CaptionSpacing;
            float minHeight = preferredHeight.Top;
            float maxHeight = preferredHeight.Height;
            var cellHeight = cell.RightEdge;
            if (cellHeight != null)
            {
                minHeight = Math.Max(minHeight, cellHeight.Top);
                maxHeight = Math.Max(maxHeight, cellHeight.Height);
            }

            var rows = tbl.Rows;
            var row = rows[cell.RowIndex];
            row.TopMargin = Math.Max(row.TopMargin, minHeight);
            row = rows[cell.RowIndex + cell.RowSpan - 1];
            row.BottomMargin = Math.Max(row.BottomMargin, maxHeight);
        }

        /// <summary>
        /// Computes row heights in three passes, after widths have been applied. First, paddings
        /// are reset and each cell is laid out at its starting row; single-row cells raise
        /// SpecifiedHeight, and HasMinimumSize marks that a value exists. Next, each row's
        /// ActualHeight becomes content plus padding, or MinimumHeight when HasMinimumHeight is
        /// set, with continuation rows still growing to fit. Last, cells spanning rows add any
        /// shortfall to one row.
        /// </summary>
        private static void LayoutTableRows(TableFragment tbl)
        {
            var gridRows = tbl.GridRows;
            var rows = tbl.Rows;
            var rowCount = rows.Count;
            var colCount = tbl.Columns.Count;
            for (int i = 0; i < rowCount; i++)
            {
                var row = rows[i];
                // Paddings must start at zero because ApplyCellHeightToRows only ever raises them.
                row.TopMargin = 0;
                row.BottomMargin = 0;
            }

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = rows[rowIndex];
                row.HasMinimumSize = false;
                var cells = row.Cells;
                for (int colIndex = 0; colIndex < colCount; colIndex++)
                {
                    var cell = cells[colIndex];
                    if (cell.ColumnIndex == colIndex && cell.RowIndex == rowIndex)
                    {
                        LayoutCellContent(cell);
                        ApplyCellHeightToRows(cell);

                        if (cell.RowSpan == 1)
                        {
                            float maxHeight = cell.HasMinimumSize.Adjustment3;
                            if (maxHeight > 0)
                            {
                                if (row.HasMinimumSize)
                                    row.SpecifiedHeight = Math.Max(row.SpecifiedHeight, maxHeight);
                                else
                                    row.SpecifiedHeight = maxHeight;
                            }
                        }
                    }
                }
            }

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = rows[rowIndex];
                float preferredRowPadding = row.TopMargin + row.BottomMargin;
                if (!row.HasMinimumHeight)
                    row.ActualHeight = row.HasMinimumSize ? row.SpecifiedHeight + preferredRowPadding : preferredRowPadding;
                else if (row.IsContinuation && row.HasMinimumSize)
                    row.ActualHeight = Math.Max(row.MinimumHeight, row.SpecifiedHeight + preferredRowPadding);
                else
                    row.ActualHeight = row.MinimumHeight;
            }

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = rows[rowIndex];
                var cells = row.Cells;
                for (int colIndex = 0; colIndex < colCount; colIndex++)
                {
                    var cell = cells[colIndex];
                    if (cell.RowSpan > 1 && cell.ColumnIndex == colIndex &&
                        cell.RowIndex + cell.RowSpan - 1 == rowIndex)
                    {
                        float maxHeight = cell.HasMinimumSize.Adjustment3;
                        if (maxHeight > 0)
                        {
                            // The needed height includes the first row's top padding and the last
                            // row's bottom padding. The available height sums the spanned rows and
                            // the grid rows between them. Example: content 120 with paddings 5 and
                            // 5 needs 130, while rows of 40 and 50 with a grid row of 2 give 92,
                            // so one row grows by 38.
                            maxHeight += rows[cell.RowIndex].TopMargin + row.BottomMargin;
                            float total = rows[cell.RowIndex].ActualHeight;
                            for (int k = cell.RowIndex + 1; k <= rowIndex; k++)
                            {
                                total += gridRows[k].Height;
                                total += rows[k].ActualHeight;
                            }

                            if (maxHeight > total)
                            {
                                // The search runs from the bottom row upward and stops at the
                                // first row without a minimum height or marked as a continuation.
                                // If no row qualifies, heights stay unchanged.
                                for (int k = rowIndex; k >= cell.RowIndex; k--)
                                {
                                    var candidate = rows[k];
                                    if (!candidate.HasMinimumHeight || candidate.IsContinuation)
                                    {
                                        candidate.ActualHeight += maxHeight - total;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out cell content.
        /// It's assumed that the content width is already measured.
        /// </summary>
        /// <param name="cell"></param>
        private static void LayoutCellContent(TableCell cell)
        {
            // Lays out items top to bottom. bottom tracks where the previous item ended, and
            // cms.Adjustment3 holds the lowest extent reached, which becomes the cell's content
            // height.
            var cms = cell.HasMinimumSize;
            var contents = cell.CellItems;
            List<ObjectRect> objectRects = null;
            float bottom = 0;
            cms.Adjustment3 = 0;
            ParagraphLayoutItem prevItem = null;

            for (int i = 0; i < contents.Count; i++)
            {
                var content = contents[i];
                if (content.Kind == LayoutItemKind.Text2)
                {
                    var tf = (ParagraphLayoutItem)content;
                    // Gap above a paragraph. After a paragraph with IsSpaced it is that
                    // paragraph's Ascent; after any other paragraph it is that paragraph's LineGap
                    // plus this one's Descent. A paragraph following a non-paragraph item gets
                    // only its Descent, and the first item gets none.
                    float space = 0;
                    if (prevItem != null)
                    {
                        if (prevItem.IsSpaced)
                            space = prevItem.Ascent;
                        else
                            space = prevItem.LineGap + tf.Descent;
                    }
                    else if (i > 0)
                        space = tf.Descent;
                    var tl = tf.TextLayout;
                    // The width measured earlier is saved as a fallback for content that overflows
                    // the height bound.
                    float maxWidth = tl.ContentWidth;
                    tl.MaxWidth = cms.Adjustment1;
                    tl.MaxHeight = cms.Adjustment2;
                    var fmt = tf.Formatting;
                    var ind = fmt.Indentation;
                    float spaceBefore = bottom;
                    // Space before is applied only when the layout starts a paragraph.
                    if (tl.FirstLineIsStartOfParagraph)
                        spaceBefore += ModelConverter.GetSpaceBefore(fmt.Spacing, tf.SourceParagraph, i > 0);
                    tl.MarginTop = spaceBefore + space;
                    float marginLeft = ind.LeftIndent, marginRight = ind.RightIndent;
                    // Indents swap sides for right-to-left text, and a negative first-line indent
                    // reduces the margin on the starting side.
                    if (!tl.RightToLeft)
                    {
                        tl.MarginLeft = marginLeft;
                        tl.MarginRight = marginRight;
                    }
                    else
                    {
                        tl.MarginLeft = marginRight;
                        tl.MarginRight = marginLeft;
                    }

                    float startNegativeIndent = Math.Min(tl.FirstLineIndent, 0); //negative indentation
                    if (!tl.RightToLeft)
                        tl.MarginLeft += startNegativeIndent;
                    else
                        tl.MarginRight += startNegativeIndent;

                    // Rectangles of wrapping objects from earlier paragraphs in this cell act as
                    // obstacles; when there are none, Licensing.objectRects is used.
                    tl.ObjectRects = objectRects ?? Licensing.objectRects;
                    ApplyAnchoredPositions(tf);
                    var ragObjs = tf.AnchoredObjects;
                    tl.PerformLayout(ragObjs != null);
                    // On overflow, character wrapping is tried when Adjustment6 is below
                    // Adjustment4, which LayoutTextContent's character-wrapped measurement can
                    // produce. If that retry is not made, or the text still overflows, it is laid
                    // out at the saved width plus margins.
                    if (!tl.ContentHeightFitsInBounds)
                    {
                        bool performLayout = true;
                        if (cms.Adjustment6 < cms.Adjustment4)
                        {
                            tl.WrapMode = WrapMode.CharWrap;
                            tl.PerformLayout(ragObjs != null);
                            performLayout = false;
                        }

                        if (performLayout || !tl.ContentHeightFitsInBounds)
                        {
                            tl.MaxWidth = maxWidth + tl.MarginLeft + tl.MarginRight;
                            tl.PerformLayout(ragObjs != null);
                        }
                    }

                    var rc = tl.ContentRectangle;
                    bottom = rc.Bottom;
                    cms.Adjustment3 =
                        Math.Max(cms.Adjustment3, bottom);

                    // Anchored shared objects extend the cell height to their bottom, and those
                    // that wrap text are collected so later paragraphs flow around them.
                    if (ragObjs != null)
                    {
                        for (int j = 0; j < ragObjs.Count; j++)
                        {
                            AnchoredObject ao = ragObjs[j];
                            var r = ao.ObjectRect;
                            if (r != null && ao.Object is SharedObject)
                            {
                                cms.Adjustment3 = Math.Max(cms.Adjustment3, r.Bottom);
                                if (ao.WrapWithText)
                                {
                                    objectRects ??= new List<ObjectRect>();
                                    objectRects.Add(r);
                                }
                            }
                        }
                    }

                    // LineHeight receives the height the cell has reached so far, not just this
                    // paragraph's height.
                    tf.LineHeight = cms.Adjustment3;
                    prevItem = tf;
                }
                else if (content.Kind == LayoutItemKind.Table2)
                {
                    // A nested table starts at the lowest extent reached so far, is laid out
                    // recursively and moves bottom down by its height. prevItem is cleared, so the
                    // next paragraph's gap is only its own Descent.
                    var subTable = ((TableCellItem)content).Fragment;
                    bottom = cms.Adjustment3;
                    subTable.TopOffset = bottom;
                    LayoutTableRows(subTable);
                    subTable.UpdateActualHeight();
                    bottom += subTable.ActualHeight;
                    cms.Adjustment3 = bottom;
                    prevItem = null;
                }
            }
        }

        /// <summary>
        /// Sets the horizontal and vertical positions of each anchored object in a paragraph from
        /// its SharedObject; it runs before each paragraph is laid out in a cell. IsAnchored forces
        /// a horizontal MarginCenter and IsHidden a vertical MarginCenter. Otherwise the Set
        /// methods map the object's alignment kinds.
        /// </summary>
        private static void ApplyAnchoredPositions(ParagraphLayoutItem tf)
        {
            var ragObjs = tf.AnchoredObjects;
            if (ragObjs != null)
            {
                for (int i = 0; i < ragObjs.Count; i++)
                {
                    AnchoredObject ao = ragObjs[i];
                    var so = (SharedObject)ao.Object;
                    if (so.IsAnchored)
                        ao.HorizontalPosition = HorizontalPosition.MarginCenter;
                    else
                        SetHorizontalPosition(ao, so);

                    if (so.IsHidden)
                        ao.VerticalPosition = VerticalPosition.MarginCenter;
                    else
                        SetVerticalPosition(ao, so);
                }
            }
        }

        /// <summary>
        /// Copies OffsetX, then maps Outline to a horizontal position. When HeadEnd has its default
        /// value, the left-aligned variant is used, relative to margin, page, paragraph, line
        /// content or character; otherwise the centered variant is used. Outline values not listed
        /// leave HorizontalPosition unchanged.
        /// </summary>
        private static void SetHorizontalPosition(AnchoredObject ao, SharedObject so)
        {
            ao.HorizontalOffset = so.OffsetX;
            if (so.HeadEnd == default)
            {
                switch (so.Outline)
                {
                    case AlignmentKind.Margin:
                    case AlignmentKind.MarginAlias:
                        ao.HorizontalPosition = HorizontalPosition.MarginLeftIn;
                        break;
                    case AlignmentKind.Page2:
                        ao.HorizontalPosition = HorizontalPosition.FixedLeft;
                        break;
                    case AlignmentKind.Paragraph2:
                    case AlignmentKind.ParagraphAlias:
                        ao.HorizontalPosition = HorizontalPosition.ParagraphLeftIn;
                        break;
                    case AlignmentKind.Line:
                        ao.HorizontalPosition = HorizontalPosition.ContentLeftIn;
                        break;
                    case AlignmentKind.Character:
                        ao.HorizontalPosition = HorizontalPosition.CharLeftIn;
                        break;
                }
            }
            else
            {
                switch (so.Outline)
                {
                    case AlignmentKind.Margin:
                    case AlignmentKind.MarginAlias:
                        ao.HorizontalPosition = HorizontalPosition.MarginCenter;
                        break;
                    case AlignmentKind.Page2:
                        ao.HorizontalPosition = HorizontalPosition.FixedCenter;
                        break;
                    case AlignmentKind.Paragraph2:
                    case AlignmentKind.ParagraphAlias:
                        ao.HorizontalPosition = HorizontalPosition.ParagraphCenter;
                        break;
                    case AlignmentKind.Line:
                        ao.HorizontalPosition = HorizontalPosition.ContentCenter;
                        break;
                    case AlignmentKind.Character:
                        ao.HorizontalPosition = HorizontalPosition.CharCenter;
                        break;
                }
            }
        }

        /// <summary>
        /// Copies OffsetY and starts from MarginCenter. Only when TailEnd has its default value is
        /// Shadow mapped to a top-aligned variant, with Line and Character both giving LineTopIn.
        /// Every other case keeps MarginCenter.
        /// </summary>
        private static void SetVerticalPosition(AnchoredObject ao, SharedObject so)
        {
            ao.VerticalOffset = so.OffsetY;
            ao.VerticalPosition = VerticalPosition.MarginCenter;
            if (so.TailEnd == default)
            {
                switch (so.Shadow)
                {
                    case AlignmentKind.Margin:
                    case AlignmentKind.MarginAlias:
                        ao.VerticalPosition = VerticalPosition.MarginTopIn;
                        break;
                    case AlignmentKind.Page2:
                        ao.VerticalPosition = VerticalPosition.FixedTop;
                        break;
                    case AlignmentKind.Paragraph2:
                    case AlignmentKind.ParagraphAlias:
                        ao.VerticalPosition = VerticalPosition.ParagraphTopIn;
                        break;
                    case AlignmentKind.Line:
                        ao.VerticalPosition = VerticalPosition.LineTopIn;
                        break;
                    case AlignmentKind.Character:
                        ao.VerticalPosition = VerticalPosition.LineTopIn;
                        break;
                }
            }
        }

        /// <summary>
        /// Checks a table fragment against the cursor's current page, current column rectangle,
        /// fragment rectangle and fragment by delegating to PositionFragmentRect and returning its
        /// result.
        /// </summary>
        private bool TestFragmentBounds(TableFragment frag, PageCursor cursor)
        {
            return PositionFragmentRect(frag, cursor.CurrentPage, cursor.CurrentColumn.Rect, cursor.FragmentRect,
                cursor.Fragment);
        }
    }
}
