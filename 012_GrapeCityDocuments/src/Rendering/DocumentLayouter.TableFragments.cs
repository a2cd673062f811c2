/*
 * Places table fragments on a page using layout rects: AttachToPage creates a rect for each table,
 * grid line, column, row, cell and cell content, each rect's edges are pinned to other rects with
 * offsets, and Page.PerformLayout resolves the positions. PositionFragmentRect computes an
 * absolute clip and body rectangle from the alignment and anchor settings, TrackTableRect records
 * that body rectangle among the page state's inline objects, and AppendTableFragment builds the
 * table at the computed position. LayoutTableSplit instead decides how many rows fit in the given
 * bounds and emits a fragment for that row range. Every path then runs the same sequence:
 * LayoutTableGrid, PerformLayout, LayoutCellBorders, PerformLayout, LayoutCellContents.
 * LayoutCellContents lays out paragraphs and recurses into nested tables, and the finished
 * fragment is added to a column's or a cell content's Blocks.
 */
namespace GrapeCity.Documents.Rendering
{
    internal partial class DocumentLayouter
    {
        /// <summary>
        /// Computes the table's absolute rectangle from its horizontal and vertical alignment and
        /// anchor, then stores it in ClipRect and an enlarged copy in BodyRect. Returns false only
        /// in the Near/Column vertical case, when the table would run past the column bottom; in
        /// that case ClipRect and BodyRect are left untouched. The other vertical branches set the
        /// BlockElement-level EndsNewPage flag, which AppendTableFragment later reads to choose
        /// absolute rather than flow-relative top placement.
        /// </summary>
        private bool PositionFragmentRect(GrapeCity.Documents.Word.Layout.TableFragment table, PageAnchorState state, GrapeCity.Documents.Layout.LayoutRect columnRect, GrapeCity.Documents.Layout.LayoutRect previousRect, GrapeCity.Documents.Word.Layout.TextFragment previousFragment)
        {
            var width = table.ActualWidth;
            var height = table.ActualHeight;
            var borderRect = state.BorderRect;
            var spacing = table.CellSpacing;
            // PageIndex is zero-based, so index 1 (the second page) is odd. Start and End resolve
            // to opposite sides on odd and even pages, which mirrors placement across facing
            // pages.
            bool isOddPage = (state.PageIndex & 1) != 0;
            GrapeCity.Documents.Text.ObjectRect rect = new GrapeCity.Documents.Text.ObjectRect();
            GrapeCity.Documents.Rendering.FragmentAlignment horizontal;
            // StartPadding holds the horizontal alignment. Start becomes Near on odd pages and Far
            // on even pages, and End does the reverse. Near, Far and Center pass through
            // unchanged.
            horizontal = table.StartPadding;
            if (horizontal == GrapeCity.Documents.Rendering.FragmentAlignment.Start)
            {
                horizontal = isOddPage ? GrapeCity.Documents.Rendering.FragmentAlignment.Near : GrapeCity.Documents.Rendering.FragmentAlignment.Far;
            }
            else if (horizontal == GrapeCity.Documents.Rendering.FragmentAlignment.End)
            {
                horizontal = isOddPage ? GrapeCity.Documents.Rendering.FragmentAlignment.Far : GrapeCity.Documents.Rendering.FragmentAlignment.Near;
            }

            GrapeCity.Documents.Rendering.AnchorReference nearAnchor, farAnchor, centerAnchor;
            // Each alignment first fixes one edge from the anchor selected by HorizontalTrack,
            // then derives the other edge from the table width. An anchor value outside the three
            // handled cases leaves that edge at the ObjectRect's initial value.
            switch (horizontal)
            {
                case GrapeCity.Documents.Rendering.FragmentAlignment.Near:
                {
                    nearAnchor = table.HorizontalTrack;
                    switch (nearAnchor)
                    {
                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        {
                            // BottomOffset is the horizontal offset from the anchor's left edge
                            // here. For example, a column starting at 72 with an offset of 10
                            // gives Left 82, and a 300-wide table then ends at 382.
                            rect.Left = columnRect.P0X + table.BottomOffset;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            rect.Left = borderRect.P0X + table.BottomOffset;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            // The page anchor starts at x = 0, so the offset alone is the left
                            // edge.
                            rect.Left = table.BottomOffset;
                            break;
                        }
                    }

                    rect.Right = rect.Left + width;
                    break;
                }

                case GrapeCity.Documents.Rendering.FragmentAlignment.Far:
                {
                    farAnchor = table.HorizontalTrack;
                    switch (farAnchor)
                    {
                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        {
                            // Far alignment pins the right edge to the anchor's right side and
                            // applies no BottomOffset.
                            rect.Right = columnRect.P1X;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            rect.Right = borderRect.P1X;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            rect.Right = state.Page.Width;
                            break;
                        }
                    }

                    rect.Left = rect.Right - width;
                    break;
                }

                case GrapeCity.Documents.Rendering.FragmentAlignment.Center:
                {
                    centerAnchor = table.HorizontalTrack;
                    switch (centerAnchor)
                    {
                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        {
                            // Centers within the anchor. For example, a column with P0X 50 and
                            // width 400 and a table 300 wide give Left = (400 - 300) * 0.5 + 50 =
                            // 100 and Right = 400. A table wider than the anchor gets a negative
                            // first term and hangs out equally on both sides.
                            rect.Left = (columnRect.Width - width) * 0.5f + columnRect.P0X;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            rect.Left = (borderRect.Width - width) * 0.5f + borderRect.P0X;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            rect.Left = (state.Page.Width - width) * 0.5f;
                            break;
                        }
                    }

                    rect.Right = rect.Left + width;
                    break;
                }
            }

            GrapeCity.Documents.Rendering.FragmentAlignment vertical;
            // EndPadding holds the vertical alignment and gets the same odd/even Start/End mapping
            // as the horizontal one.
            vertical = table.EndPadding;
            if (vertical == GrapeCity.Documents.Rendering.FragmentAlignment.Start)
            {
                vertical = isOddPage ? GrapeCity.Documents.Rendering.FragmentAlignment.Near : GrapeCity.Documents.Rendering.FragmentAlignment.Far;
            }
            else if (vertical == GrapeCity.Documents.Rendering.FragmentAlignment.End)
            {
                vertical = isOddPage ? GrapeCity.Documents.Rendering.FragmentAlignment.Far : GrapeCity.Documents.Rendering.FragmentAlignment.Near;
            }

            switch (vertical)
            {
                case GrapeCity.Documents.Rendering.FragmentAlignment.Near:
                {
                    GrapeCity.Documents.Rendering.AnchorReference topAnchor;
                    topAnchor = table.VerticalTrack;
                    float top;
                    switch (topAnchor)
                    {
                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        {
                            // In flow position, the table starts below the previous block's bottom
                            // plus the top cell spacing. With no previous block, it starts at the
                            // column top.
                            top = previousRect != null ? previousRect.P2Y + spacing.Top : columnRect.P0Y;
                            if (previousFragment != null)
                            {
                                // previousFragment's EndsNewPage value is added to the top as a
                                // vertical amount.
                                top += previousFragment.EndsNewPage;
                            }

                            rect.Top = top + table.TopOffset;
                            // The 0.1 tolerance keeps float rounding from rejecting a table that
                            // fits exactly. For example, a column bottom at 700 accepts a table
                            // bottom of 700.05 but rejects 700.2.
                            if (rect.Top + height > columnRect.P2Y + 0.1f)
                            {
                                return false;
                            }

                            // This branch sets StartsNewPage, not the BlockElement EndsNewPage
                            // flag that the remaining branches set, so AppendTableFragment
                            // positions the table relative to the previous block or the column.
                            table.StartsNewPage = true;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            // The Cell2 anchor uses the border rectangle's top, and the Page2
                            // anchor below uses y = 0. Neither is checked against the column
                            // height.
                            rect.Top = borderRect.P0Y + table.TopOffset;
                            ((GrapeCity.Documents.Word.Layout.BlockElement)table).EndsNewPage = true;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            rect.Top = table.TopOffset;
                            ((GrapeCity.Documents.Word.Layout.BlockElement)table).EndsNewPage = true;
                            break;
                        }
                    }

                    rect.Bottom = rect.Top + height;
                    break;
                }

                case GrapeCity.Documents.Rendering.FragmentAlignment.Far:
                {
                    GrapeCity.Documents.Rendering.AnchorReference bottomAnchor;
                    bottomAnchor = table.VerticalTrack;
                    switch (bottomAnchor)
                    {
                        // Far alignment pins the bottom edge. Only Page2 uses the page height;
                        // Column and Cell2 both use the border rectangle.
                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            rect.Bottom = state.Page.Height;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            rect.Bottom = borderRect.P2Y;
                            break;
                        }
                    }

                    rect.Top = rect.Bottom - height;
                    ((GrapeCity.Documents.Word.Layout.BlockElement)table).EndsNewPage = true;
                    break;
                }

                case GrapeCity.Documents.Rendering.FragmentAlignment.Center:
                {
                    GrapeCity.Documents.Rendering.AnchorReference middleAnchor;
                    middleAnchor = table.VerticalTrack;
                    switch (middleAnchor)
                    {
                        case GrapeCity.Documents.Rendering.AnchorReference.Page2:
                        {
                            // Page2 centers on the full page height. Column and Cell2 center
                            // inside the border rectangle, for example (600 - 200) * 0.5 + 40 =
                            // 240 for a 600-high border starting at 40 and a 200-high table.
                            rect.Top = (state.Page.Height - height) * 0.5f;
                            break;
                        }

                        case GrapeCity.Documents.Rendering.AnchorReference.Column:
                        case GrapeCity.Documents.Rendering.AnchorReference.Cell2:
                        {
                            rect.Top = (borderRect.Height - height) * 0.5f + borderRect.P0Y;
                            break;
                        }
                    }

                    rect.Bottom = rect.Top + height;
                    ((GrapeCity.Documents.Word.Layout.BlockElement)table).EndsNewPage = true;
                    break;
                }
            }

            // BodyRect grows the clip rect by the cell spacing. Left and Top subtract spacing.Left
            // and spacing.Top, while Right and Bottom add spacing.Width and spacing.Height, which
            // act as the right and bottom amounts. For example, Left 100 with spacing.Left 5 gives
            // a body left of 95.
            table.ClipRect = rect;
            table.BodyRect = new GrapeCity.Documents.Text.ObjectRect()
            {
                Left = rect.Left - spacing.Left,
                Right = rect.Right + spacing.Width,
                Top = rect.Top - spacing.Top,
                Bottom = rect.Bottom + spacing.Height,
            };
            return true;
        }

        /// <summary>
        /// Registers the table's body rectangle in the current page state's inline objects, keyed
        /// by the item through Tag. cursor.IsLocked ends true only in two cases: an
        /// already-registered rectangle moved by more than 0.5 on any edge while checkOverlap is
        /// set, or a newly added rectangle intersects a plain block already placed in the section's
        /// columns.
        /// </summary>
        private static void TrackTableRect(PageCursor cursor, TableFragmentItem item, bool checkOverlap)
        {
            // Cleared first, so a false value after return means nothing moved or overlapped.
            cursor.IsLocked = false;
            var table = item.Fragment;
            var state = cursor.CurrentPage;
            // A copy of BodyRect, so later changes to the stored rect do not alter the fragment's
            // own BodyRect.
            var rect = new GrapeCity.Documents.Text.ObjectRect(table.BodyRect)
            {
                Tag = item,
            };
            item.IsRepeated = true;
            // A negative index means this item has not been registered on the page yet.
            var index = state.IndexOfInlineObject(item);
            if (index >= 0)
            {
                // Without checkOverlap, an existing entry is kept as is, even if the table has
                // since moved.
                if (!checkOverlap)
                {
                    return;
                }

                var existing = state.InlineObjects[index];
                // Compares each edge with a 0.5 tolerance. For example, an old left of 100 against
                // a new 100.3 counts as unchanged, but against 100.6 it updates all four edges and
                // locks the cursor.
                if (System.Math.Abs(existing.Left - rect.Left) > 0.5f || System.Math.Abs(existing.Top - rect.Top) > 0.5f || System.Math.Abs(existing.Right - rect.Right) > 0.5f || System.Math.Abs(existing.Bottom - rect.Bottom) > 0.5f)
                {
                    existing.Left = rect.Left;
                    existing.Right = rect.Right;
                    existing.Top = rect.Top;
                    existing.Bottom = rect.Bottom;
                    cursor.IsLocked = true;
                    return;
                }
            }
            else
            {
                // A first registration is always added. The overlap scan below only decides
                // whether to lock the cursor.
                state.AddInlineObject(rect);
                if (checkOverlap)
                {
                    // Scans every block of every column in the cursor's section. Only blocks with
                    // IsPlain set are tested: text fragments by ContentRect and table fragments by
                    // ClipRect. The first hit stops the scan.
                    var columns = cursor.Section.Columns;
                    for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                    {
                        var blocks = columns[columnIndex].Blocks;
                        for (int blockIndex = 0; blockIndex < blocks.Count; blockIndex++)
                        {
                            var block = blocks[blockIndex];
                            if (block.IsPlain)
                            {
                                var textFragment = block as GrapeCity.Documents.Word.Layout.TextFragment;
                                if (textFragment != null)
                                {
                                    if (rect.IntersectsWith(textFragment.ContentRect))
                                    {
                                        cursor.IsLocked = true;
                                        return;
                                    }
                                }
                                else
                                {
                                    var tableFragment = block as GrapeCity.Documents.Word.Layout.TableFragment;
                                    if (tableFragment != null && rect.IntersectsWith(tableFragment.ClipRect))
                                    {
                                        cursor.IsLocked = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the table at the cursor's current column and page, anchoring to the cursor's last
        /// fragment rect when one exists.
        /// </summary>
        private void LayoutTableFragment(GrapeCity.Documents.Word.Layout.TableFragment table, PageCursor cursor)
        {
            this.AppendTableFragment(table, cursor.CurrentColumn, cursor.CurrentPage, cursor.FragmentRect);
        }

        /// <summary>
        /// Lays out a copy of source using its precomputed ClipRect, so the source fragment itself
        /// is not attached to the page. The layout order matters: LayoutCellBorders anchors to the
        /// row and column rects that LayoutTableGrid creates, and LayoutCellContent reads the
        /// content rect's resolved width and height. That is why PerformLayout runs after each of
        /// the first two steps.
        /// </summary>
        private void AppendTableFragment(GrapeCity.Documents.Word.Layout.TableFragment source, GrapeCity.Documents.Word.Layout.PageColumn column, PageAnchorState state, GrapeCity.Documents.Layout.LayoutRect previousRect)
        {
            var table = new GrapeCity.Documents.Word.Layout.TableFragment(source);
            var page = state.Page;
            var rect = table.AttachToPage(page);
            rect.SetWidth(table.ActualWidth);
            rect.SetHeight(table.ActualHeight);
            // The null anchor places the left edge directly at ClipRect.Left, with no reference
            // rect.
            rect.SetLeft(null, GrapeCity.Documents.Layout.AnchorParam.Left, table.ClipRect.Left);
            // The BlockElement-level flag, set by PositionFragmentRect for every placement except
            // Near/Column, selects a fixed top at ClipRect.Top.
            if (((GrapeCity.Documents.Word.Layout.BlockElement)table).EndsNewPage)
            {
                rect.SetTop(null, GrapeCity.Documents.Layout.AnchorParam.Top, table.ClipRect.Top);
            }
            else
            {
                var columnRect = column.Rect;
                if (previousRect != null)
                {
                    // The offset is chosen so that, at the anchor's current position, the top
                    // lands exactly on ClipRect.Top while still being expressed relative to the
                    // previous block's bottom. For example, a ClipRect.Top of 250 and a previous
                    // bottom of 240 give an offset of 10.
                    rect.SetTop(previousRect, GrapeCity.Documents.Layout.AnchorParam.Bottom, table.ClipRect.Top - previousRect.P2Y);
                }
                else
                {
                    rect.SetTop(columnRect, GrapeCity.Documents.Layout.AnchorParam.Top, table.ClipRect.Top - columnRect.P0Y);
                }
            }

            LayoutTableGrid(table, rect);
            page.PerformLayout();
            LayoutCellBorders(table);
            page.PerformLayout();
            this.LayoutCellContents(table);
            column.Blocks.Add(table);
        }

        /// <summary>
        /// Passes the cursor's FragmentRect and Fragment by reference, so LayoutTableSplit updates
        /// the cursor's last-block state directly.
        /// </summary>
        private bool TryLayoutTable(TableCellItem item, RectangleBounds bounds, PageCursor cursor)
        {
            return this.LayoutTableSplit(item, bounds, cursor.CurrentPage.Page, cursor.CurrentColumn, ref cursor.FragmentRect, ref cursor.Fragment);
        }

        /// <summary>
        /// Decides how many rows of the item's table fit in bounds.Height, builds a fragment
        /// covering those rows, lays it out below previousRect or at the column top, and adds it to
        /// the column. Returns true when the whole remaining table fits. On false, item.Kind and
        /// item.LastRowIndex hold the first row still to be placed.
        /// </summary>
        private bool LayoutTableSplit(TableCellItem item, RectangleBounds bounds, GrapeCity.Documents.Word.Layout.Page page, GrapeCity.Documents.Word.Layout.PageColumn column, ref GrapeCity.Documents.Layout.LayoutRect previousRect, ref GrapeCity.Documents.Word.Layout.TextFragment previousFragment)
        {
            var table = item.Fragment;
            var rows = table.Rows;
            var gridRows = table.GridRows;
            float available = bounds.Height;
            int endRow = rows.Count;
            int columnCount = table.Columns.Count;
            bool includeTail = false;
            bool fitsAll = false;
            // Each height threshold has 0.1 of tolerance. Meeting LeftOffset places everything,
            // including the tail part. Meeting RightOffset places every row but leaves includeTail
            // false.
            if (available >= item.LeftOffset - 0.1f)
            {
                includeTail = true;
                fitsAll = true;
            }
            else if (available >= item.RightOffset - 0.1f)
            {
                fitsAll = true;
            }
            else
            {
                // For a partial fit, either the IsPinned amount is reserved and the tail is
                // included, or the smaller-case KeepWithNext amount is reserved. The remaining
                // height is then spent on rows.
                if (available >= item.IsPinned - 0.1f)
                {
                    includeTail = true;
                    available -= item.IsPinned;
                }
                else
                {
                    available -= item.KeepWithNext;
                }

                // Row placement resumes at item.Kind, the first row not yet placed.
                endRow = item.Kind;
                // Each pass takes the smallest group of rows starting at endRow that no vertically
                // merged cell crosses. The group is accepted only if its heights still fit, so a
                // row span is never cut between fragments.
                while (true)
                {
                    int nextRow = endRow;
                    bool done;
                    // Repeats until stable, because a row pulled in by one span can hold a cell
                    // that spans further. For example, row 3 spans to 4 and row 4 holds a cell
                    // spanning to 6, so the group becomes rows 3 to 6.
                    do
                    {
                        done = true;
                        var cells = table.Rows[nextRow].Cells;
                        var lastRow = nextRow;
                        for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                        {
                            var cell = cells[columnIndex];
                            lastRow = System.Math.Max(lastRow, cell.RowIndex + cell.RowSpan - 1);
                        }

                        if (nextRow < lastRow)
                        {
                            nextRow = lastRow;
                            done = false;
                        }
                    }
                    while (!(done));
                    // Turns the inclusive last row into an exclusive end.
                    nextRow++;
                    // Each row costs its own height plus the grid line below it. gridRows has one
                    // more entry than rows, and entry i + 1 is the line under row i.
                    for (int rowIndex = endRow; rowIndex < nextRow; rowIndex++)
                    {
                        available -= rows[rowIndex].ActualHeight;
                        available -= gridRows[rowIndex + 1].Height;
                    }

                    // For example, with 60 left and groups costing 31 and then 41, the first group
                    // is accepted (29 remains) and the second overflows. item.Kind is then set to
                    // the second group's start row, and endRow stops there.
                    if (available < 0f)
                    {
                        item.Kind = endRow;
                        break;
                    }

                    endRow = nextRow;
                }
            }

            GrapeCity.Documents.Word.Layout.TableFragment fragment;
            // The plain copy is made only for a table that was never split and fits entirely. Any
            // continuation or partial fit gets a row-range fragment from LastRowIndex up to
            // endRow, and that end is stored as the next starting row.
            if (item.LastRowIndex == 0 & fitsAll)
            {
                fragment = new GrapeCity.Documents.Word.Layout.TableFragment(table);
            }
            else
            {
                fragment = new GrapeCity.Documents.Word.Layout.TableFragment(table, item.LastRowIndex, endRow, includeTail);
                item.LastRowIndex = endRow;
            }

            // Positioning happens before LayoutTableGrid, because the grid anchors to this rect.
            // The two PerformLayout calls resolve positions before borders and then before cell
            // contents read them.
            var rect = fragment.AttachToPage(page);
            PositionTableFragment(fragment, rect, bounds, column, previousRect);
            LayoutTableGrid(fragment, rect);
            page.PerformLayout();
            LayoutCellBorders(fragment);
            page.PerformLayout();
            this.LayoutCellContents(fragment);
            // The new rect becomes the anchor for the next block, and previousFragment is cleared
            // because the last block is now a table, not text.
            previousRect = rect;
            previousFragment = null;
            // ClipRect is taken from the resolved layout rect, after PerformLayout, so it reflects
            // the final page position.
            fragment.ClipRect = new GrapeCity.Documents.Text.ObjectRect()
            {
                Left = rect.P0X,
                Right = rect.P1X,
                Top = rect.P0Y,
                Bottom = rect.P2Y,
            };
            column.Blocks.Add(fragment);
            return fitsAll;
        }

        /// <summary>
        /// Sizes the rect to the table and pins its top so that it lands at bounds.top, measured
        /// from the previous block's bottom or from the column top. The horizontal edge follows
        /// FragmentState. Any other FragmentState value leaves horizontal placement unset here.
        /// </summary>
        private static void PositionTableFragment(GrapeCity.Documents.Word.Layout.TableFragment table, GrapeCity.Documents.Layout.LayoutRect rect, RectangleBounds bounds, GrapeCity.Documents.Word.Layout.PageColumn column, GrapeCity.Documents.Layout.LayoutRect previousRect)
        {
            var columnRect = column.Rect;
            rect.SetWidth(table.ActualWidth);
            rect.SetHeight(table.ActualHeight);
            if (previousRect != null)
            {
                // The offset is bounds.top minus the anchor's current bottom. For example,
                // bounds.top 300 and a previous bottom of 288 give an offset of 12 below that
                // block.
                rect.SetTop(previousRect, GrapeCity.Documents.Layout.AnchorParam.Bottom, bounds.top - previousRect.P2Y);
            }
            else
            {
                rect.SetTop(columnRect, GrapeCity.Documents.Layout.AnchorParam.Top, bounds.top - columnRect.P0Y);
            }

            // Left applies ContentOffset inward from the column's left edge. Right applies it
            // inward from the right edge, which is why the value is negated. Center ignores
            // ContentOffset.
            switch (table.FragmentState)
            {
                case GrapeCity.Documents.Rendering.ColumnWidthMode.Left:
                {
                    rect.SetLeft(columnRect, GrapeCity.Documents.Layout.AnchorParam.Left, table.ContentOffset);
                    break;
                }

                case GrapeCity.Documents.Rendering.ColumnWidthMode.Right:
                {
                    rect.SetRight(columnRect, GrapeCity.Documents.Layout.AnchorParam.Right, -table.ContentOffset);
                    break;
                }

                case GrapeCity.Documents.Rendering.ColumnWidthMode.Center:
                {
                    rect.SetHorizontalCenter(columnRect, GrapeCity.Documents.Layout.AnchorParam.HorizontalCenter, 0f);
                    break;
                }
            }
        }

        private static void LayoutTableGrid(GrapeCity.Documents.Word.Layout.TableFragment table, GrapeCity.Documents.Layout.LayoutRect rect)
        {
            var gridColumns = table.GridColumns;
            var columns = table.Columns;
            var gridRows = table.GridRows;
            var rows = table.Rows;
            var page = table.Page;
            int columnCount = columns.Count, rowCount = rows.Count;
            float left = 0, right = 0, top = 0, bottom = 0;
            // The frame border insets every element from the table rect. Width and Height serve as
            // the right and bottom insets, so they are negated for the Right and Bottom anchors.
            var frame = table.FrameBorder;
            if (frame != null)
            {
                left = frame.Left;
                right = -frame.Width;
                top = frame.Top;
                bottom = -frame.Height;
            }

            // When reversed, the column chain runs right to left from the table's right edge, each
            // element pinned by its right side to the previous element's left.
            bool reversed = table.IsReversed;
            var gridColumn = gridColumns[0];
            var lineRect = gridColumn.AttachToPage(page);
            lineRect.SetWidth(gridColumn.Width);
            if (!reversed)
            {
                lineRect.SetLeft(rect, GrapeCity.Documents.Layout.AnchorParam.Left, left);
            }
            else
            {
                lineRect.SetRight(rect, GrapeCity.Documents.Layout.AnchorParam.Right, right);
            }

            lineRect.SetTop(rect, GrapeCity.Documents.Layout.AnchorParam.Top, top);
            lineRect.SetBottom(rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, bottom);
            bool hasBorders = table.HasBorders;
            // Each column sits between two grid lines and stretches to the frame-inset top and
            // bottom of the table.
            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                var column = columns[columnIndex];
                var columnRect = column.AttachToPage(page);
                float columnWidth = column.ActualWidth;
                if (!hasBorders)
                {
                    columnWidth -= gridColumn.Width * 0.5f;
                }

                if (!reversed)
                {
                    columnRect.SetLeft(lineRect, GrapeCity.Documents.Layout.AnchorParam.Right, 0f);
                }
                else
                {
                    columnRect.SetRight(lineRect, GrapeCity.Documents.Layout.AnchorParam.Left, 0f);
                }

                columnRect.SetTop(rect, GrapeCity.Documents.Layout.AnchorParam.Top, top);
                columnRect.SetBottom(rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, bottom);
                // The grid line after this column becomes the anchor for the next column, and its
                // half-width is subtracted here.
                gridColumn = gridColumns[columnIndex + 1];
                if (!hasBorders)
                {
                    columnWidth -= gridColumn.Width * 0.5f;
                }

                columnRect.SetWidth(columnWidth);
                lineRect = gridColumn.AttachToPage(page);
                lineRect.SetWidth(gridColumn.Width);
                if (!reversed)
                {
                    lineRect.SetLeft(columnRect, GrapeCity.Documents.Layout.AnchorParam.Right, 0f);
                }
                else
                {
                    lineRect.SetRight(columnRect, GrapeCity.Documents.Layout.AnchorParam.Left, 0f);
                }

                lineRect.SetTop(rect, GrapeCity.Documents.Layout.AnchorParam.Top, top);
                lineRect.SetBottom(rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, bottom);
            }

            // Rows chain vertically from the table top, each taking its ActualHeight below the
            // previous grid row, and span the full frame-inset width.
            var gridRow = gridRows[0];
            lineRect = gridRow.AttachToPage(page);
            lineRect.SetHeight(gridRow.Height);
            lineRect.SetTop(rect, GrapeCity.Documents.Layout.AnchorParam.Top, top);
            lineRect.SetLeft(rect, GrapeCity.Documents.Layout.AnchorParam.Left, left);
            lineRect.SetRight(rect, GrapeCity.Documents.Layout.AnchorParam.Right, right);
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = rows[rowIndex];
                var rowRect = row.AttachToPage(page);
                rowRect.SetHeight(row.ActualHeight);
                rowRect.SetTop(lineRect, GrapeCity.Documents.Layout.AnchorParam.Bottom, 0f);
                rowRect.SetLeft(rect, GrapeCity.Documents.Layout.AnchorParam.Left, left);
                rowRect.SetRight(rect, GrapeCity.Documents.Layout.AnchorParam.Right, right);
                gridRow = gridRows[rowIndex + 1];
                lineRect = gridRow.AttachToPage(page);
                lineRect.SetHeight(gridRow.Height);
                lineRect.SetTop(rowRect, GrapeCity.Documents.Layout.AnchorParam.Bottom, 0f);
                lineRect.SetLeft(rect, GrapeCity.Documents.Layout.AnchorParam.Left, left);
                lineRect.SetRight(rect, GrapeCity.Documents.Layout.AnchorParam.Right, right);
            }
        }

        /// <summary>
        /// Positions each cell and its content box against the row and column rects that
        /// LayoutTableGrid made. It therefore needs PerformLayout to have run on the grid first.
        /// Spanning cells reach from their first row and column to their last.
        /// </summary>
        private static void LayoutCellBorders(GrapeCity.Documents.Word.Layout.TableFragment table)
        {
            var page = table.Page;
            var columns = table.Columns;
            var rows = table.Rows;
            var gridColumns = table.GridColumns;
            int columnCount = columns.Count, rowCount = rows.Count;
            bool reversed = table.IsReversed;
            bool hasBorders = table.HasBorders;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = rows[rowIndex];
                float topMargin = row.TopMargin;
                var cells = row.Cells;
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    var cell = cells[columnIndex];
                    // Every slot a merged cell covers refers to the same cell, so only the origin
                    // slot, where the cell's own indexes match the loop, is processed. This lays
                    // out each cell once.
                    if (cell.ColumnIndex == columnIndex && cell.RowIndex == rowIndex)
                    {
                        var lastRow = rows[rowIndex + cell.RowSpan - 1];
                        var lastColumn = columns[columnIndex + cell.ColumnSpan - 1];
                        var firstColumn = columns[columnIndex];
                        var cellRect = cell.AttachToPage(page);
                        var content = cell.Content;
                        var contentRect = content.AttachToPage(page);
                        // The cell's LeftEdge supplies the margins. When it is null, the table's
                        // CaptionSpacing is used instead.
                        var margins = cell.LeftEdge ?? table.CaptionSpacing;
                        float bottomMargin = lastRow.BottomMargin;
                        // Content is inset vertically by the first row's TopMargin and the last
                        // spanned row's BottomMargin, whatever the border mode.
                        contentRect.SetTop(row.Rect, GrapeCity.Documents.Layout.AnchorParam.Top, topMargin);
                        contentRect.SetBottom(lastRow.Rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, -bottomMargin);
                        // The row margins are stored on the content through these two members,
                        // with no further conversion.
                        content.IsVisible = topMargin;
                        content.HasMinimumSize = bottomMargin;
                        GrapeCity.Documents.Word.Layout.TableColumn startColumn, endColumn;
                        if (hasBorders)
                        {
                            var edge = cell.RightEdge;
                            if (!reversed)
                            {
                                startColumn = firstColumn;
                                endColumn = lastColumn;
                            }
                            else
                            {
                                startColumn = lastColumn;
                                endColumn = firstColumn;
                            }

                            // The cell's top is moved up from the content top by the larger of the
                            // margin and the edge amount. For example, a topMargin of 6 with
                            // margins.Top 4 and edge.Top 1 gives min(2, 5) = 2 below the row top.
                            cellRect.SetTop(row.Rect, GrapeCity.Documents.Layout.AnchorParam.Top, System.Math.Min(topMargin - margins.Top, topMargin - edge.Top));
                            cellRect.SetBottom(lastRow.Rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, -System.Math.Min(bottomMargin - margins.Height, bottomMargin - edge.Height));
                            content.LeftInset = margins.Left;
                            content.RightInset = margins.Width;
                            // With borders, content is inset from the spanned column edges by the
                            // margin plus the cell edge width on each side. The cell itself fills
                            // the columns exactly.
                            contentRect.SetLeft(startColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Left, margins.Left + edge.Left);
                            contentRect.SetRight(endColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Right, -margins.Width - edge.Width);
                            cellRect.SetLeft(startColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Left, 0f);
                            cellRect.SetRight(endColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Right, 0f);
                        }
                        else
                        {
                            cellRect.SetTop(row.Rect, GrapeCity.Documents.Layout.AnchorParam.Top, 0f);
                            cellRect.SetBottom(lastRow.Rect, GrapeCity.Documents.Layout.AnchorParam.Bottom, 0f);
                            // Without borders, the boundary grid lines are
                            // gridColumns[columnIndex] and gridColumns[columnIndex + ColumnSpan].
                            // They are swapped along with the columns when reversed.
                            var firstGrid = gridColumns[columnIndex];
                            var lastGrid = gridColumns[columnIndex + cell.ColumnSpan];
                            GrapeCity.Documents.Word.Layout.TableGridColumn startGrid, endGrid;
                            if (!reversed)
                            {
                                startGrid = firstGrid;
                                endGrid = lastGrid;
                                startColumn = firstColumn;
                                endColumn = lastColumn;
                            }
                            else
                            {
                                startGrid = lastGrid;
                                endGrid = firstGrid;
                                startColumn = lastColumn;
                                endColumn = firstColumn;
                            }

                            // The content inset is measured from each grid line's center and is at
                            // least half the line width, so text never overlaps the line. For
                            // example, a margin of 5 against a 4-wide line gives an inset of 5 and
                            // a LeftInset of 3. A margin of 1 gives an inset of 2 and a LeftInset
                            // of 0.
                            float startHalf = startGrid.Width * 0.5f;
                            float endHalf = endGrid.Width * 0.5f;
                            float leftInset = System.Math.Max(margins.Left, startHalf);
                            float rightInset = System.Math.Max(margins.Width, endHalf);
                            content.LeftInset = leftInset - startHalf;
                            content.RightInset = rightInset - endHalf;
                            contentRect.SetLeft(startGrid.Rect, GrapeCity.Documents.Layout.AnchorParam.HorizontalCenter, leftInset);
                            contentRect.SetRight(endGrid.Rect, GrapeCity.Documents.Layout.AnchorParam.HorizontalCenter, -rightInset);
                            cellRect.SetLeft(startColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Left, 0f);
                            cellRect.SetRight(endColumn.Rect, GrapeCity.Documents.Layout.AnchorParam.Right, 0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the content of each origin cell in row-major order. It needs the content rects
        /// resolved by the PerformLayout that follows LayoutCellBorders.
        /// </summary>
        private void LayoutCellContents(GrapeCity.Documents.Word.Layout.TableFragment table)
        {
            var page = table.Page;
            int columnCount = table.Columns.Count;
            var rows = table.Rows;
            for (int rowCount = rows.Count, rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var cells = rows[rowIndex].Cells;
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    var cell = cells[columnIndex];
                    if (cell.ColumnIndex == columnIndex && cell.RowIndex == rowIndex)
                    {
                        this.LayoutCellContent(cell, page);
                    }
                }
            }
        }

        /// <summary>
        /// Builds fragments for a cell's paragraphs and nested tables inside its resolved content
        /// rect. One vertical offset, computed from the cell's alignment, is added to every item's
        /// top.
        /// </summary>
        private void LayoutCellContent(GrapeCity.Documents.Word.Layout.TableCell cell, GrapeCity.Documents.Word.Layout.Page page)
        {
            var content = cell.Content;
            var contentRect = content.Rect;
            var items = cell.CellItems;
            int count = items.Count;
            // An empty cell produces no fragments and needs no offset.
            if (count == 0)
            {
                return;
            }

            // Padding holds the vertical alignment. The offset comes only from the last item's
            // height: TopOffset plus ActualHeight for a table, LineHeight for a paragraph. For
            // example, a content height of 50 and a LineHeight of 20 give 30 for Bottom and 15 for
            // Middle. Any other alignment keeps 0.
            float offset = 0f;
            if (cell.Padding == GrapeCity.Documents.Rendering.CellVerticalAlign.Bottom)
            {
                var lastItem = items[count - 1];
                var lastTable = lastItem as TableCellItem;
                if (lastTable != null)
                {
                    var lastFragment = lastTable.Fragment;
                    offset = contentRect.Height - lastFragment.TopOffset - lastFragment.ActualHeight;
                }
                else
                {
                    var lastParagraph = lastItem as ParagraphLayoutItem;
                    if (lastParagraph != null)
                    {
                        offset = contentRect.Height - lastParagraph.LineHeight;
                    }
                }
            }
            else
            {
                if (cell.Padding == GrapeCity.Documents.Rendering.CellVerticalAlign.Middle)
                {
                    var lastItem = items[count - 1];
                    var lastTable = lastItem as TableCellItem;
                    if (lastTable != null)
                    {
                        var lastFragment = lastTable.Fragment;
                        offset = (contentRect.Height - lastFragment.TopOffset - lastFragment.ActualHeight) * 0.5f;
                    }
                    else
                    {
                        var lastParagraph = lastItem as ParagraphLayoutItem;
                        if (lastParagraph != null)
                        {
                            offset = (contentRect.Height - lastParagraph.LineHeight) * 0.5f;
                        }
                    }
                }
            }

            // Items that are neither paragraphs nor tables are skipped.
            for (int itemIndex = 0; itemIndex < count; itemIndex++)
            {
                var item = items[itemIndex];
                var paragraph = item as ParagraphLayoutItem;
                if (paragraph != null)
                {
                    var textLayout = paragraph.TextLayout;
                    var fragment = new GrapeCity.Documents.Word.Layout.TextFragment(textLayout, paragraph);
                    var fragmentRect = fragment.AttachToPage(page);
                    // Each paragraph fragment is as wide as the content box and LineHeight tall.
                    // Its top is pinned at the shared offset from the content top, not below the
                    // previous item.
                    fragmentRect.SetWidth(contentRect.Width);
                    fragmentRect.SetHeight(paragraph.LineHeight);
                    fragmentRect.SetLeft(contentRect, GrapeCity.Documents.Layout.AnchorParam.Left, 0f);
                    fragmentRect.SetTop(contentRect, GrapeCity.Documents.Layout.AnchorParam.Top, offset);
                    var inlineObjects = textLayout.InlineObjects;
                    int inlineCount = inlineObjects.Count;
                    if (inlineCount > 0)
                    {
                        var inlineFragments = fragment.EnsureInlines(inlineCount);
                        for (int inlineIndex = 0; inlineIndex < inlineCount; inlineIndex++)
                        {
                            var inlineObject = inlineObjects[inlineIndex];
                            var objectRect = inlineObject.ObjectRect;
                            // Only inline objects with an ObjectRect are placed, at that rect's
                            // position relative to the content box shifted by the alignment
                            // offset. Objects whose kind is not Group, Picture2 or Shape2 are
                            // skipped.
                            if (objectRect != null)
                            {
                                GrapeCity.Documents.Word.Layout.ObjectFragment objectFragment = null;
                                var sharedObject = (GrapeCity.Documents.Word.Layout.SharedObject)inlineObject.Object;
                                switch (sharedObject.Kind)
                                {
                                    case GrapeCity.Documents.Rendering.ShapeKind.Group:
                                    {
                                        objectFragment = new GrapeCity.Documents.Word.Layout.GroupShapeFragment((GrapeCity.Documents.Word.Layout.SharedGroupShape)sharedObject);
                                        break;
                                    }

                                    case GrapeCity.Documents.Rendering.ShapeKind.Picture2:
                                    {
                                        objectFragment = new GrapeCity.Documents.Word.Layout.PictureFragment((GrapeCity.Documents.Word.Layout.SharedPicture)sharedObject);
                                        break;
                                    }

                                    case GrapeCity.Documents.Rendering.ShapeKind.Shape2:
                                    {
                                        objectFragment = new GrapeCity.Documents.Word.Layout.ShapeFragment((GrapeCity.Documents.Word.Layout.SharedShape)sharedObject);
                                        break;
                                    }
                                }

                                if (objectFragment != null)
                                {
                                    var objectLayoutRect = objectFragment.AttachToPage(page);
                                    objectLayoutRect.SetWidth(objectRect.Width);
                                    objectLayoutRect.SetHeight(objectRect.Height);
                                    objectLayoutRect.SetLeft(contentRect, GrapeCity.Documents.Layout.AnchorParam.Left, objectRect.Left);
                                    objectLayoutRect.SetTop(contentRect, GrapeCity.Documents.Layout.AnchorParam.Top, objectRect.Top + offset);
                                    inlineFragments.Add(objectFragment);
                                    objectFragment.PrepareRender(this);
                                }
                            }
                        }
                    }

                    // Anchored objects use ContentObjectRect the same way. They are also added to
                    // one of the page's object lists: BelowText is checked first and wins if both
                    // flags are set, and objects with neither flag go to the inline list.
                    var anchoredObjects = textLayout.AnchoredObjects;
                    int anchoredCount = anchoredObjects.Count;
                    if (anchoredCount > 0)
                    {
                        var anchoredFragments = fragment.EnsureObjects(anchoredCount);
                        for (int anchoredIndex = 0; anchoredIndex < anchoredCount; anchoredIndex++)
                        {
                            var anchoredObject = anchoredObjects[anchoredIndex];
                            var anchoredRect = anchoredObject.ContentObjectRect;
                            if (anchoredRect != null)
                            {
                                GrapeCity.Documents.Word.Layout.ObjectFragment anchoredFragment = null;
                                var anchoredShared = (GrapeCity.Documents.Word.Layout.SharedObject)anchoredObject.Object;
                                switch (anchoredShared.Kind)
                                {
                                    case GrapeCity.Documents.Rendering.ShapeKind.Group:
                                    {
                                        anchoredFragment = new GrapeCity.Documents.Word.Layout.GroupShapeFragment((GrapeCity.Documents.Word.Layout.SharedGroupShape)anchoredShared);
                                        break;
                                    }

                                    case GrapeCity.Documents.Rendering.ShapeKind.Picture2:
                                    {
                                        anchoredFragment = new GrapeCity.Documents.Word.Layout.PictureFragment((GrapeCity.Documents.Word.Layout.SharedPicture)anchoredShared);
                                        break;
                                    }

                                    case GrapeCity.Documents.Rendering.ShapeKind.Shape2:
                                    {
                                        anchoredFragment = new GrapeCity.Documents.Word.Layout.ShapeFragment((GrapeCity.Documents.Word.Layout.SharedShape)anchoredShared);
                                        break;
                                    }
                                }

                                if (anchoredFragment != null)
                                {
                                    var anchoredLayoutRect = anchoredFragment.AttachToPage(page);
                                    anchoredLayoutRect.SetWidth(anchoredRect.Width);
                                    anchoredLayoutRect.SetHeight(anchoredRect.Height);
                                    anchoredLayoutRect.SetLeft(contentRect, GrapeCity.Documents.Layout.AnchorParam.Left, anchoredRect.Left);
                                    anchoredLayoutRect.SetTop(contentRect, GrapeCity.Documents.Layout.AnchorParam.Top, anchoredRect.Top + offset);
                                    if (anchoredShared.BelowText)
                                    {
                                        page.EnsureBelowTextObjects().Add(anchoredFragment);
                                    }
                                    else if (anchoredShared.AboveText)
                                    {
                                        page.EnsureAboveTextObjects().Add(anchoredFragment);
                                    }
                                    else
                                    {
                                        page.EnsureInlineObjects().Add(anchoredFragment);
                                    }

                                    anchoredFragments.Add(anchoredFragment);
                                    anchoredFragment.PrepareRender(this);
                                }
                            }
                        }
                    }

                    // Resolves the new paragraph's rects before the fragment is added to the
                    // content's blocks.
                    page.PerformLayout();
                    content.Blocks.Add(fragment);
                    continue;
                }

                var tableItem = item as TableCellItem;
                if (tableItem == null)
                {
                    continue;
                }

                var source = tableItem.Fragment;
                // A nested table is copied, placed at its TopOffset plus the alignment offset, and
                // aligned horizontally within the content box by FragmentState, as
                // PositionTableFragment does for a column.
                var table = new GrapeCity.Documents.Word.Layout.TableFragment(source);
                var tableRect = table.AttachToPage(page);
                tableRect.SetWidth(table.ActualWidth);
                tableRect.SetHeight(table.ActualHeight);
                tableRect.SetTop(contentRect, GrapeCity.Documents.Layout.AnchorParam.Top, table.TopOffset + offset);
                switch (table.FragmentState)
                {
                    case GrapeCity.Documents.Rendering.ColumnWidthMode.Left:
                    {
                        tableRect.SetLeft(contentRect, GrapeCity.Documents.Layout.AnchorParam.Left, table.ContentOffset);
                        break;
                    }

                    case GrapeCity.Documents.Rendering.ColumnWidthMode.Right:
                    {
                        tableRect.SetRight(contentRect, GrapeCity.Documents.Layout.AnchorParam.Right, -table.ContentOffset);
                        break;
                    }

                    case GrapeCity.Documents.Rendering.ColumnWidthMode.Center:
                    {
                        tableRect.SetHorizontalCenter(contentRect, GrapeCity.Documents.Layout.AnchorParam.HorizontalCenter, 0f);
                        break;
                    }
                }

                // The same grid, borders and contents sequence recurses into the nested table's
                // cells, so tables nested at any depth are laid out before the parent cell's block
                // list gets them.
                LayoutTableGrid(table, tableRect);
                page.PerformLayout();
                LayoutCellBorders(table);
                page.PerformLayout();
                this.LayoutCellContents(table);
                content.Blocks.Add(table);
            }
        }
    }
}
