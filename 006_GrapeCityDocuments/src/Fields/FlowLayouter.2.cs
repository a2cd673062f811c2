/*
 * Lays out a queue of pending flow items (breaks, paragraphs, table rows and table cells) into the
 * columns of the current page section, splitting paragraph text layouts wherever a column runs
 * out. A trial pass reports whether every pending item fits inside the section's columns, and
 * column balancing wraps that pass in a binary search over the section's height (or width in
 * vertical flow). A retrying pass does the final placement: it restarts whenever a wrap-with-text
 * anchored object moves or overlaps placed text, and when overflow is allowed it commits full
 * pages and drops the consumed items from pendingItems. Both passes share one per-paragraph path,
 * in which margins are derived from the cursor's column and the last placed block, the layout is
 * split, and keep-with-next is enforced by probing the following item. They also share the
 * cursor's column state and the page context's rect lists (pending, placed, anchored, deferred,
 * floating, removed).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using TextFragment = GrapeCity.Documents.Word.Layout.TextFragment;

namespace GrapeCity.Documents.Fields
{
  internal partial class FlowLayouter
    {
        /// <summary>
        /// Probes whether the item after a keep-with-next paragraph can start in the space left
        /// below `previous` in the current column. A paragraph is laid out directly after
        /// `previous` and split, and the probe succeeds for FitAll or Split but not CannotSplit. A
        /// table cell succeeds when some band from BuildTextBand is at least PaddingLeft long, and
        /// every other kind counts as fitting. The probe leaves the item's margins, ObjectRects,
        /// anchor positions and, for cells, ColumnIndex and RowSpan changed.
        /// </summary>
        private static bool CanFitFragment(LayoutItem2 item, TextLayout previous, TextSplitOptions options, ColumnCursor cursor)
        {
            if (item.Kind == ItemKind.Paragraph)
            {
                ParagraphItem paragraphItem = (ParagraphItem)(item);
                TextLayout layout = paragraphItem.Layout;
                ParagraphFormat format = paragraphItem.Format;
                Indentation indentation = format.Indentation;
                RectangleF previousRect = previous.ContentRectangle;
                Word.Layout.Page page = cursor.CurrentPage.LayoutPage;
                LayoutRect columnRect = cursor.CurrentColumn.Rect;
                // Spacing before only applies when this layout begins at the real start of its
                // paragraph; a continuation layout of a split paragraph gets none.
                float spacingBefore = 0f;
                if (layout.FirstLineIsStartOfParagraph)
                {
                    spacingBefore = ColorConverter.GetSpacingBefore(format.Spacing, paragraphItem.Paragraph, true);
                }

                // Taking the same extents as `previous` keeps both layouts' page-edge margins in
                // one coordinate frame.
                layout.MaxWidth = previous.MaxWidth;
                layout.MaxHeight = previous.MaxHeight;
                // startOffset is zero or the negative (hanging) first-line indent, and it widens
                // the margin so the outdented first line fits. FirstLineIndent -18 gives -18,
                // while +36 gives 0. For right-to-left text the offset moves to the end side.
                float startOffset = Math.Min(layout.FirstLineIndent, 0f);
                float endOffset = 0f;
                if (layout.RightToLeft)
                {
                    endOffset = startOffset;
                    startOffset = 0f;
                }

                float leftIndent = indentation.LeftIndent;
                float rightIndent = indentation.RightIndent;
                float anchorOffsetX = 0f;
                float anchorOffsetY = 0f;
                // In horizontal flow each margin is a distance from a page edge. With a 612-wide
                // page and a column from x 72 to 540, MarginLeft is 72 and MarginRight is 612 -
                // 540 = 72. The top margin starts at the bottom of `previous`, so the probe is
                // placed right below it.
                if (!cursor.IsVertical)
                {
                    layout.MarginLeft = columnRect.P0X + startOffset;
                    layout.MarginRight = page.Width - columnRect.P1X + endOffset;
                    layout.MarginTop = previousRect.Bottom + spacingBefore;
                    layout.MarginBottom = page.Height - columnRect.P2Y;
                    anchorOffsetY = spacingBefore;
                    // Right-to-left paragraphs swap the indents, so the paragraph's right indent
                    // lands on the page's left side.
                    if (layout.RightToLeft)
                    {
                        layout.MarginLeft += rightIndent;
                        layout.MarginRight += leftIndent;
                    }
                    else
                    {
                        layout.MarginLeft += leftIndent;
                        layout.MarginRight += rightIndent;
                        // Only left-to-right text shifts the anchors horizontally; anchorOffsetY
                        // is the spacing before in either direction.
                        anchorOffsetX = leftIndent + startOffset;
                    }
                }
                else
                {
                    // In vertical flow lines advance from right to left, so the right margin comes
                    // from the left edge (X) of `previous`. The reversed orientation measures
                    // left/right along the page height and top/bottom along the page width.
                    if (!cursor.IsReversed)
                    {
                        layout.MarginLeft = columnRect.P0X;
                        layout.MarginRight = page.Width - previousRect.X;
                        layout.MarginTop = columnRect.P0Y + startOffset;
                        layout.MarginBottom = page.Height - columnRect.P2Y + endOffset;
                    }
                    else
                    {
                        layout.MarginLeft = page.Height - columnRect.P0Y;
                        layout.MarginRight = page.Height - previousRect.X;
                        layout.MarginTop = columnRect.P0X + startOffset;
                        layout.MarginBottom = page.Width - columnRect.P2X + endOffset;
                    }

                    // Spacing before sits on the right side in vertical flow, because that is
                    // where a new paragraph begins.
                    layout.MarginRight += spacingBefore;
                    if (layout.RightToLeft)
                    {
                        layout.MarginTop += rightIndent;
                        layout.MarginBottom += leftIndent;
                    }
                    else
                    {
                        layout.MarginTop += leftIndent;
                        layout.MarginBottom += rightIndent;
                    }
                }

                PageLayoutContext pageContext = cursor.CurrentPage;
                List<ObjectRect> objectRects = pageContext.GetAllRects(paragraphItem);
                IReadOnlyList<AnchoredObject> anchoredObjects = previous.AnchoredObjects;
                int minLines;
                TextLayout rest;
                // Anchored objects of `previous` are not in the page lists yet, so their rects are
                // added for the probe to wrap around. The shared EmptyRects list and the page's
                // own PlacedRects list are first swapped for fresh lists so that Add never alters
                // them.
                if (anchoredObjects.Count != 0)
                {
                    if (objectRects == ColorConverter.EmptyRects)
                    {
                        objectRects = new List<ObjectRect>();
                    }
                    else if (objectRects == pageContext.PlacedRects)
                    {
                        objectRects = new List<ObjectRect>(objectRects);
                    }

                    for (int i = 0; i < anchoredObjects.Count; i++)
                    {
                        AnchoredObject anchored = anchoredObjects[i];
                        // Each added rect carries its anchored object in Tag.
                        objectRects.Add(new ObjectRect(anchored.ObjectRect) { Tag = anchored });
                    }
                }

                layout.ObjectRects = objectRects;
                PositionAnchors(paragraphItem, cursor, anchorOffsetX, anchorOffsetY);
                layout.PerformLayout(false);
                // Widow control demands at least two lines on each side of a split; otherwise one
                // line is enough.
                minLines = format.WidowControl ? 2 : 1;
                // Only the local parameter is replaced, and keep-together and the minimum line
                // counts come from this item's own format.
                options = new TextSplitOptions(options)
                {
                    KeepParagraphLinesTogether = format.KeepTogether,
                    MinLinesInFirstParagraph = minLines,
                    MinLinesInLastParagraph = minLines
                };
                // Rest margins describe where a remainder would continue, so they are measured
                // against the spare page and column, not the current ones.
                page = cursor.SparePage.LayoutPage;
                columnRect = cursor.SpareColumn.Rect;
                if (!cursor.IsVertical)
                {
                    options.RestMarginLeft = columnRect.P0X + startOffset;
                    options.RestMarginRight = page.Width - columnRect.P1X + endOffset;
                    if (layout.RightToLeft)
                    {
                        options.RestMarginLeft += rightIndent;
                        options.RestMarginRight += leftIndent;
                    }
                    else
                    {
                        options.RestMarginLeft += leftIndent;
                        options.RestMarginRight += rightIndent;
                    }
                }
                else
                {
                    if (!cursor.IsReversed)
                    {
                        options.RestMarginTop = columnRect.P0Y + startOffset;
                        options.RestMarginBottom = page.Height - columnRect.P2Y + endOffset;
                    }
                    else
                    {
                        options.RestMarginTop = columnRect.P0X + startOffset;
                        options.RestMarginBottom = page.Width - columnRect.P2X + endOffset;
                    }

                    if (layout.RightToLeft)
                    {
                        options.RestMarginTop += rightIndent;
                        options.RestMarginBottom += leftIndent;
                    }
                    else
                    {
                        options.RestMarginTop += leftIndent;
                        options.RestMarginBottom += rightIndent;
                    }
                }

                SplitResult result = layout.Split(options, out rest);
                if (result == SplitResult.Split)
                {
                    layout.df(rest);
                }

                // True means at least the first part of the next paragraph starts in the current
                // column.
                return result != SplitResult.CannotSplit;
            }
            else
            {
                // Both indices are reset to 0 before the probe; the real layout passes later set
                // RowSpan from ColumnIndex.
                if (item.Kind == ItemKind.TableCell)
                {
                    TableCellItem cellItem = (TableCellItem)item;
                    TableFragment table = cellItem.Fragment;
                    cellItem.ColumnIndex = 0;
                    cellItem.RowSpan = 0;
                    GridBounds bounds = BuildTextBand(cursor);
                    if (bounds != null)
                    {
                        SetTableWidth(table, bounds.Width);
                        table.PrepareCell(cellItem);
                        // Without a band list the whole band is a single span, and its Height is
                        // compared with PaddingLeft.
                        if (bounds.Values == null)
                        {
                            if (bounds.Height >= cellItem.PaddingLeft)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // Values holds start/end pairs. With [100, 130, 200, 260] and
                            // PaddingLeft 40, the first pair spans 30 and fails, and the second
                            // spans 60 and succeeds.
                            List<float> values = bounds.Values;
                            for (int i = 0; i < values.Count; i += 2)
                            {
                                float start = values[i];
                                if (values[i + 1] - start >= cellItem.PaddingLeft)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // A null band, or no span long enough, means the cell cannot start here.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Forces the last line of `layout` into `rest`, so that it travels to the next column
        /// together with the item that must follow it. The bottom margin (the left margin in
        /// vertical flow) is moved to the middle of the last line, the layout is redone and split
        /// again through SplitRef. The result can still be CannotSplit when the minimum-line rules
        /// leave nothing to move.
        /// </summary>
        private static SplitResult SplitAtLastLine(TextLayout layout, ref TextLayout rest, TextSplitOptions options, ColumnCursor cursor)
        {
            IReadOnlyList<TextLine> lines = layout.Lines;
            int lineCount = lines.Count;
            // An empty layout has no line to move and is reported as fully fitting.
            if (lineCount == 0)
            {
                return SplitResult.FitAll;
            }

            Word.Layout.Page page = cursor.CurrentPage.LayoutPage;
            TextLine lastLine = lines[lineCount - 1];
            if (!cursor.IsVertical)
            {
                // With page height 792 and a last line at position 700 with height 14,
                // MarginBottom becomes 792 - 700 - 7 = 85, so the content area ends at 707,
                // halfway through that line.
                layout.MarginBottom = page.Height - lastLine.Position - lastLine.Height * 0.5f;
            }
            else
            {
                // In vertical flow the left margin is moved to the middle of the last line's width
                // instead.
                layout.MarginLeft = lastLine.Position + lastLine.Width * 0.5f;
            }

            layout.PerformLayout(false);
            return layout.SplitRef(options, ref rest);
        }

        /// <summary>
        /// Evens out the columns of a multi-column section by shrinking the section until the
        /// pending items just fit. The bottom (or right) constraint is dropped, the longest
        /// column's used extent is measured, and a binary search between 5 and that extent re-runs
        /// LayoutFragments at each midpoint. Fitting lowers the upper bound and failing raises the
        /// lower bound. The items must still be in pendingItems when this runs, and they are
        /// cleared at the end.
        /// </summary>
        private void BalanceColumns(ColumnCursor cursor)
        {
            PageSection section = cursor.CurrentSection;
            LayoutRect sectionRect = section.Rect;
            // Removing the existing limit lets SetHeight/SetWidth below set the section's extent
            // freely.
            sectionRect.RemoveConstraint(!cursor.IsVertical ? TargetParam.Bottom : TargetParam.Right);
            List<PageColumn> columns = section.Columns;
            int columnCount = columns.Count;
            if (!cursor.IsVertical)
            {
                float maxHeight = 0f;
                for (int i = 0; i < columnCount; i++)
                {
                    PageColumn column = columns[i];
                    LayoutRect columnRect = column.Rect;
                    List<BlockElement> blocks = column.Blocks;
                    int blockCount = blocks.Count;
                    if (blockCount > 0)
                    {
                        // A column's used height runs from its top to the bottom of its last
                        // block; empty columns are skipped.
                        float height = blocks[blockCount - 1].Rect.P2Y - columnRect.P0Y;
                        if (maxHeight < height)
                        {
                            maxHeight = height;
                        }

                        // HonorLastLineSpacing is switched on for every text fragment before the
                        // trial layouts.
                        for (int j = 0; j < blockCount; j++)
                        {
                            if (blocks[j] is TextFragment fragment)
                            {
                                fragment.TextLayout.HonorLastLineSpacing = true;
                            }
                        }
                    }
                }

                // One column, or content shorter than 10, has nothing to balance, so the section
                // is simply sized to the measured content.
                if (columnCount > 1 && maxHeight >= 10f)
                {
                    float minHeight = 5f;
                    // The returned constraint is what the loop adjusts. With maxHeight 400 the
                    // first trial uses (5 + 400) / 2 = 202.5. If that fits, the next trial uses (5
                    // + 202.5) / 2 = 103.75, and if it fails instead, the next uses (202.5 + 400)
                    // / 2 = 301.25.
                    SizeConstraint constraint = sectionRect.SetHeight((minHeight + maxHeight) * 0.5f);
                    while (true)
                    {
                        bool fits = this.LayoutFragments(cursor);
                        if (fits)
                        {
                            maxHeight = constraint.Value;
                        }
                        else
                        {
                            minHeight = constraint.Value;
                        }

                        // The search stops once the bounds are less than 5 apart.
                        if (maxHeight - minHeight < 5f)
                        {
                            if (fits)
                            {
                                break;
                            }
                            else
                            {
                                // The last trial failed, so the layout is redone at maxHeight, the
                                // smallest extent that fitted or the originally measured one if
                                // none did.
                                constraint.Value = maxHeight;
                                this.LayoutFragments(cursor);
                                break;
                            }
                        }
                        else
                        {
                            constraint.Value = (minHeight + maxHeight) * 0.5f;
                        }
                    }
                }
                else
                {
                    sectionRect.SetHeight(maxHeight);
                    cursor.CurrentPage.LayoutPage.PerformLayout();
                }
            }
            else
            {
                float maxWidth = 0f;
                for (int i = 0; i < columnCount; i++)
                {
                    PageColumn column = columns[i];
                    LayoutRect columnRect = column.Rect;
                    List<BlockElement> blocks = column.Blocks;
                    int blockCount = blocks.Count;
                    if (blockCount > 0)
                    {
                        BlockElement lastBlock = blocks[blockCount - 1];
                        // Vertical columns are measured across the page: from the column's right
                        // edge to the last block's left edge, or, when reversed, from the column's
                        // P1Y to the last block's P0Y.
                        float width = !cursor.IsReversed ? columnRect.P1X - lastBlock.Rect.P0X : lastBlock.Rect.P0Y - columnRect.P1Y;
                        if (maxWidth < width)
                        {
                            maxWidth = width;
                        }

                        for (int j = 0; j < blockCount; j++)
                        {
                            if (blocks[j] is TextFragment fragment)
                            {
                                fragment.TextLayout.HonorLastLineSpacing = true;
                            }
                        }
                    }
                }

                // Same search as the horizontal case, applied to the section width.
                if (columnCount > 1 && maxWidth >= 10f)
                {
                    float minWidth = 5f;
                    SizeConstraint constraint = sectionRect.SetWidth((minWidth + maxWidth) * 0.5f);
                    while (true)
                    {
                        bool fits = this.LayoutFragments(cursor);
                        if (fits)
                        {
                            maxWidth = constraint.Value;
                        }
                        else
                        {
                            minWidth = constraint.Value;
                        }

                        if (maxWidth - minWidth < 5f)
                        {
                            if (fits)
                            {
                                break;
                            }
                            else
                            {
                                constraint.Value = maxWidth;
                                this.LayoutFragments(cursor);
                                break;
                            }
                        }
                        else
                        {
                            constraint.Value = (minWidth + maxWidth) * 0.5f;
                        }
                    }
                }
                else
                {
                    sectionRect.SetWidth(maxWidth);
                    cursor.CurrentPage.LayoutPage.PerformLayout();
                }
            }

            // The items are now placed in the section, so the queue is emptied for what follows.
            pendingItems.Clear();
        }

        /// <summary>
        /// Runs one trial layout of all pending items into the current section's columns and
        /// returns false as soon as an item would need a column beyond the ones the pass may use
        /// (spare index 0). Page flags and the removed, deferred, floating and anchored rect lists
        /// are reset, the blocks are cleared and the page is laid out again before starting at
        /// column 0 with spare column 1. pendingItems is not modified, so lastIndex stays fixed. A
        /// pending anchored-object break hands over to RelayoutFragments without overflow.
        /// </summary>
        private bool LayoutFragments(ColumnCursor cursor)
        {
            PageLayoutContext pageContext = cursor.CurrentPage;
            pageContext.ResetFlowFlags();
            pageContext.RemovedRects = null;
            pageContext.DeferredRects = null;
            pageContext.FloatingRects = null;
            pageContext.AnchoredRects = null;
            ClearColumnBlocks(cursor);
            Word.Layout.Page page = pageContext.LayoutPage;
            page.PerformLayout();
            cursor.PendingRect = null;
            cursor.PendingFragment = null;
            cursor.ColumnIndex = 0;
            cursor.SpareColumnIndex = 1;
            for (int lastIndex = pendingItems.Count - 1, index = 0; index <= lastIndex; index++)
            {
                LayoutItem2 item = pendingItems[index];
                // A break item moves to the next column, or fails the pass when there is none.
                if (item.Kind == ItemKind.Break)
                {
                    ResetLastFragmentFlags(cursor);
                    if (cursor.SpareColumnIndex == 0)
                    {
                        return false;
                    }

                    cursor.AdvanceColumn(false);
                }
                else if (item.Kind == ItemKind.Paragraph)
                {
                    ParagraphItem paragraphItem = (ParagraphItem)item;
                    paragraphItem.CommitLayouts();
                    TextLayout layout = paragraphItem.Layout;
                    float startOffset = Math.Min(layout.FirstLineIndent, 0f);
                    float endOffset = 0f;
                    if (layout.RightToLeft)
                    {
                        endOffset = startOffset;
                        startOffset = 0f;
                    }

                    Indentation indentation = paragraphItem.Format.Indentation;
                    // Positions the layout in the current column and builds its split options.
                    TextSplitOptions options = CreateSplitOptions(layout, paragraphItem, cursor, startOffset, endOffset);
                    while (true)
                    {
                        // The remainder wraps around the spare page's objects when a spare column
                        // exists; otherwise it gets the shared empty list.
                        if (cursor.SpareColumnIndex != 0)
                        {
                            options.RestObjectRects = cursor.SparePage.GetAllRects(paragraphItem);
                        }
                        else
                        {
                            options.RestObjectRects = ColorConverter.EmptyRects;
                        }

                        SetRestMargins(options, layout, cursor, page, indentation, startOffset, endOffset, layout.RightToLeft);
                        TextLayout rest;
                        SplitResult result = layout.Split(options, out rest);
                        // Keep-with-next applies only when this paragraph fits whole and an item
                        // follows. Table rows after it are skipped, and only the first other item
                        // is probed. If that item cannot start here, the paragraph's last line is
                        // pushed onward with it.
                        if (paragraphItem.KeepWithNext && result == SplitResult.FitAll && index < lastIndex)
                        {
                            for (int j = index + 1; j <= lastIndex; j++)
                            {
                                LayoutItem2 nextItem = pendingItems[j];
                                if (nextItem.Kind != ItemKind.TableRow)
                                {
                                    if (nextItem.Kind == ItemKind.Paragraph)
                                    {
                                        ((ParagraphItem)nextItem).CommitLayouts();
                                    }

                                    if (CanFitFragment(nextItem, layout, options, cursor))
                                    {
                                        break;
                                    }

                                    result = SplitAtLastLine(layout, ref rest, options, cursor);
                                    break;
                                }
                            }
                        }

                        // Something was placed in this column, so wrap-with-text anchors are
                        // checked against where they were and against the text already placed.
                        if (result != SplitResult.CannotSplit)
                        {
                            ArrangeAnchoredObjects(cursor, layout, true);
                            // An anchor moved or overlaps text, so the remainder is kept on the
                            // item and a full relayout without overflow takes over. The pass
                            // counts as fitting only if that relayout needed no extra column.
                            if (cursor.IsBreakPending)
                            {
                                if (result == SplitResult.Split)
                                {
                                    paragraphItem.AddLayout(rest);
                                }

                                this.RelayoutFragments(cursor, false);
                                return !cursor.IsColumnBreak;
                            }

                            paragraphItem.RemoveAnchoredObjects(layout.AnchoredObjects);
                            // The fragment records the pending anchor rects collected by
                            // ArrangeAnchoredObjects, and CommitPending then makes them part of
                            // the page.
                            this.CreateTextFragment(cursor, layout, paragraphItem).AnchorRects = cursor.CurrentPage.PendingRects;
                            cursor.CurrentPage.CommitPending();
                            if (result == SplitResult.FitAll)
                            {
                                break;
                            }
                        }

                        // The remainder becomes the layout handled in the next column.
                        if (result == SplitResult.Split)
                        {
                            paragraphItem.AddLayout(rest);
                            layout = rest;
                        }

                        if (cursor.SpareColumnIndex == 0)
                        {
                            return false;
                        }

                        ResetLastFragmentFlags(cursor);
                        bool copied = false;
                        // When nothing fit, CopyLayoutResult stands in for repositioning, so
                        // PositionAnchors is skipped after the advance.
                        if (result == SplitResult.CannotSplit)
                        {
                            CopyLayoutResult(layout, cursor, options, paragraphItem);
                            copied = true;
                        }

                        cursor.AdvanceColumn(false);
                        if (!copied)
                        {
                            PositionAnchors(paragraphItem, cursor, 0f, 0f);
                        }
                    }
                }
                else if (item.Kind == ItemKind.TableRow)
                {
                    // A table row is sized to the column width and retried column by column until
                    // TryPlaceTable accepts it.
                    TableRowItem rowItem = (TableRowItem)item;
                    TableFragment table = rowItem.Fragment;
                    bool placed = false;
                    do
                    {
                        LayoutRect columnRect = cursor.CurrentColumn.Rect;
                        float width = columnRect.P1X - columnRect.P0X;
                        SetTableWidth(table, width);
                        if (this.TryPlaceTable(table, cursor))
                        {
                            // A pending break after updating the floating table rect restarts the
                            // layout exactly as for paragraphs.
                            UpdateFloatingTableRect(cursor, rowItem, true);
                            if (cursor.IsBreakPending)
                            {
                                this.RelayoutFragments(cursor, false);
                                return !cursor.IsColumnBreak;
                            }

                            this.AppendTableFragment(table, cursor);
                            placed = true;
                        }
                        else
                        {
                            ResetLastFragmentFlags(cursor);
                            if (cursor.SpareColumnIndex == 0)
                            {
                                return false;
                            }

                            cursor.AdvanceColumn(false);
                        }
                    } while (!placed);
                }
                else if (item.Kind == ItemKind.TableCell)
                {
                    // RowSpan is set from ColumnIndex here; RelayoutFragments copies it back
                    // before it drops consumed items.
                    TableCellItem cellItem = (TableCellItem)item;
                    TableFragment table = cellItem.Fragment;
                    cellItem.RowSpan = cellItem.ColumnIndex;
                    bool placed = false;
                    do
                    {
                        GridBounds bounds = BuildTextBand(cursor);
                        if (bounds != null)
                        {
                            SetTableWidth(table, bounds.Width);
                            table.PrepareCell(cellItem);
                            // A single band is used only if its height reaches PaddingLeft.
                            if (bounds.Values == null)
                            {
                                if (bounds.Height >= cellItem.PaddingLeft)
                                {
                                    placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                }
                            }
                            else
                            {
                                // The forward pass takes the first span at least PaddingBottom
                                // long and then clears the list, so the backward pass only runs if
                                // no span qualified. With [50, 80, 120, 300] and PaddingBottom
                                // 100, the span 120–300 is chosen.
                                List<float> values = bounds.Values;
                                for (int i = 0; i < values.Count; i += 2)
                                {
                                    float start = values[i];
                                    float end = values[i + 1];
                                    if (end - start >= cellItem.PaddingBottom)
                                    {
                                        bounds.Top = start;
                                        bounds.Bottom = end;
                                        placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                        values.Clear();
                                        break;
                                    }
                                }

                                if (!placed)
                                {
                                    // The backward pass tries the last span that is at least
                                    // PaddingLeft long.
                                    for (int i = values.Count - 2; i >= 0; i -= 2)
                                    {
                                        float start = values[i];
                                        float end = values[i + 1];
                                        if (end - start >= cellItem.PaddingLeft)
                                        {
                                            bounds.Top = start;
                                            bounds.Bottom = end;
                                            placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (!placed)
                        {
                            if (cursor.SpareColumnIndex == 0)
                            {
                                return false;
                            }

                            ResetLastFragmentFlags(cursor);
                            cursor.AdvanceColumn(false);
                        }
                    } while (!placed);
                }
            }

            return true;
        }

        /// <summary>
        /// Empties every column of the current section. Before each text fragment is detached, its
        /// anchor rects are removed from the page's placed set, so a later pass does not wrap text
        /// around rects that no longer belong to a fragment.
        /// </summary>
        private static void ClearColumnBlocks(ColumnCursor cursor)
        {
            List<PageColumn> columns = cursor.CurrentSection.Columns;
            for (int i = columns.Count - 1; i >= 0; i--)
            {
                List<BlockElement> blocks = columns[i].Blocks;
                for (int j = blocks.Count - 1; j >= 0; j--)
                {
                    BlockElement block = blocks[j];
                    TextFragment fragment = block as TextFragment;
                    if (fragment != null)
                    {
                        cursor.CurrentPage.RemovePlaced(fragment.AnchorRects);
                    }

                    block.Detach();
                }

                blocks.Clear();
            }
        }

        /// <summary>
        /// Performs the real layout of pendingItems, restarting the whole pass (done = false)
        /// whenever an anchored object moves or overlaps placed content. retriesLeft starts at 120
        /// and drops on each such restart. At 0, anchor position checks are turned off, and
        /// ArrangeAnchoredObjects then never flags a break. Without allowOverflow, needing a column
        /// beyond the last sets IsColumnBreak and returns. With it, a full page either restarts
        /// with its anchored rects treated as floating, or is committed through ArrangeBlocks: the
        /// consumed items leave the queue and layout goes on in the spare page.
        /// </summary>
        private void RelayoutFragments(ColumnCursor cursor, bool allowOverflow)
        {
            cursor.IsColumnBreak = false;
            int retriesLeft = 120;
            bool done = false;
            while (!done)
            {
                PageLayoutContext pageContext = cursor.CurrentPage;
                pageContext.ResetFlowFlags();
                // Each pass starts from the first column with the anchors deferred by the previous
                // pass.
                pageContext.MoveDeferredToAnchored();
                cursor.ResetToFirstColumn();
                ClearColumnBlocks(cursor);
                pageContext.LayoutPage.PerformLayout();
                done = true;
                for (int lastIndex = pendingItems.Count - 1, index = 0; index <= lastIndex; index++)
                {
                    LayoutItem2 item = pendingItems[index];
                    if (item.Kind == ItemKind.Break)
                    {
                        ResetLastFragmentFlags(cursor);
                        // IsFirstPage is set after a break, after a placed table row and after
                        // each table-cell layout attempt.
                        cursor.IsFirstPage = true;
                        if (cursor.SpareColumnIndex == 0)
                        {
                            if (!allowOverflow)
                            {
                                cursor.IsColumnBreak = true;
                                return;
                            }

                            // A restart is taken when the page still has unflagged rects to move
                            // or anchored rects; the anchored rects become floating for the next
                            // pass.
                            if (pageContext.MoveUnflaggedToRemoved() || pageContext.HasAnchoredRects)
                            {
                                pageContext.FloatingRects = pageContext.AnchoredRects;
                                pageContext.AnchoredRects = null;
                                done = false;
                                break;
                            }
                            else
                            {
                                pageContext.RemovedRects = null;
                                pageContext.DeferredRects = null;
                                pageContext.FloatingRects = null;
                                // Commits the page up to and including the break. With the break
                                // at index 3 and lastIndex 9, index becomes 4, items 0–3 are
                                // removed, lastIndex becomes 5, and index -1 lets the loop's
                                // increment resume at 0.
                                index++;
                                pendingItems.RemoveRange(0, index);
                                lastIndex -= index;
                                retriesLeft = 120;
                                index = -1;
                                this.ArrangeBlocks(cursor, false);
                                pageContext = cursor.SparePage;
                            }
                        }

                        cursor.AdvanceColumn(allowOverflow);
                    }
                    else if (item.Kind == ItemKind.Paragraph)
                    {
                        ParagraphItem paragraphItem = (ParagraphItem)item;
                        paragraphItem.CommitLayouts();
                        TextLayout layout = paragraphItem.Layout;
                        float startOffset = Math.Min(layout.FirstLineIndent, 0f);
                        float endOffset = 0f;
                        if (layout.RightToLeft)
                        {
                            endOffset = startOffset;
                            startOffset = 0f;
                        }

                        Indentation indentation = paragraphItem.Format.Indentation;
                        TextSplitOptions options = CreateSplitOptions(layout, paragraphItem, cursor, startOffset, endOffset);
                        while (true)
                        {
                            Word.Layout.Page page = cursor.SparePage.LayoutPage;
                            // With overflow allowed, the spare page's rects are used even when the
                            // spare column index is 0.
                            if (cursor.SpareColumnIndex != 0 | allowOverflow)
                            {
                                options.RestObjectRects = cursor.SparePage.GetAllRects(paragraphItem);
                            }
                            else
                            {
                                options.RestObjectRects = ColorConverter.EmptyRects;
                            }

                            SetRestMargins(options, layout, cursor, page, indentation, startOffset, endOffset, layout.RightToLeft);
                            TextLayout rest;
                            SplitResult result = layout.Split(options, out rest);
                            // When the page context reports an anchored object of this layout, the
                            // placement is discarded and the cursor runs to the last column, so
                            // the paragraph is retried after the move to the next column.
                            if (result != SplitResult.CannotSplit && pageContext.ContainsAnchoredObject(layout))
                            {
                                result = SplitResult.CannotSplit;
                                while (cursor.SpareColumnIndex != 0)
                                {
                                    ResetLastFragmentFlags(cursor);
                                    cursor.AdvanceColumn(allowOverflow);
                                }
                            }

                            if (paragraphItem.KeepWithNext && result == SplitResult.FitAll && index < lastIndex)
                            {
                                for (int j = index + 1; j <= lastIndex; j++)
                                {
                                    LayoutItem2 nextItem = pendingItems[j];
                                    if (nextItem.Kind != ItemKind.TableRow)
                                    {
                                        if (nextItem.Kind == ItemKind.Paragraph)
                                        {
                                            ((ParagraphItem)nextItem).CommitLayouts();
                                        }

                                        if (CanFitFragment(nextItem, layout, options, cursor))
                                        {
                                            break;
                                        }

                                        result = SplitAtLastLine(layout, ref rest, options, cursor);
                                        break;
                                    }
                                }
                            }

                            if (result != SplitResult.CannotSplit)
                            {
                                // Position checks stay on only while retries remain.
                                ArrangeAnchoredObjects(cursor, layout, retriesLeft != 0);
                                // The remainder is stored on the item before restarting, so a pass
                                // that restarts keeps the split already made.
                                if (cursor.IsBreakPending)
                                {
                                    if (result == SplitResult.Split)
                                    {
                                        paragraphItem.AddLayout(rest);
                                    }

                                    retriesLeft--;
                                    done = false;
                                    break;
                                }

                                paragraphItem.RemoveAnchoredObjects(layout.AnchoredObjects);
                                this.CreateTextFragment(cursor, layout, paragraphItem).AnchorRects = cursor.CurrentPage.PendingRects;
                                cursor.CurrentPage.CommitPending();
                                if (result == SplitResult.FitAll)
                                {
                                    break;
                                }
                            }

                            if (result == SplitResult.Split)
                            {
                                paragraphItem.AddLayout(rest);
                                layout = rest;
                            }

                            // In a non-overflow pass, running out of columns is reported through
                            // IsColumnBreak.
                            if (!allowOverflow && cursor.SpareColumnIndex == 0)
                            {
                                cursor.IsColumnBreak = true;
                                return;
                            }

                            ResetLastFragmentFlags(cursor);
                            if (cursor.SpareColumnIndex == 0)
                            {
                                if (pageContext.MoveUnflaggedToRemoved() || pageContext.HasAnchoredRects)
                                {
                                    pageContext.FloatingRects = pageContext.AnchoredRects;
                                    pageContext.AnchoredRects = null;
                                    done = false;
                                    break;
                                }
                                else
                                {
                                    // Commits the page mid-paragraph. Items up to and including
                                    // this paragraph are removed, and a new item built from the
                                    // remaining layout is put at the front. Paragraph at index 2
                                    // with lastIndex 6: three removed, one inserted, lastIndex 4.
                                    // index 0 points at the new item, and the inner loop continues
                                    // with its layout.
                                    pageContext.RemovedRects = null;
                                    pageContext.DeferredRects = null;
                                    pageContext.FloatingRects = null;
                                    pendingItems.RemoveRange(0, index + 1);
                                    paragraphItem = new ParagraphItem(layout, paragraphItem);
                                    paragraphItem.CommitLayouts();
                                    pendingItems.Insert(0, paragraphItem);
                                    lastIndex -= index;
                                    retriesLeft = 120;
                                    index = 0;
                                    this.ArrangeBlocks(cursor, false);
                                    pageContext = cursor.SparePage;
                                }
                            }

                            bool copied = false;
                            if (result == SplitResult.CannotSplit)
                            {
                                CopyLayoutResult(layout, cursor, options, paragraphItem);
                                copied = true;
                            }

                            cursor.AdvanceColumn(allowOverflow);
                            if (!copied)
                            {
                                PositionAnchors(paragraphItem, cursor, 0f, 0f);
                            }
                        }

                        if (!done)
                        {
                            break;
                        }
                    }
                    else if (item.Kind == ItemKind.TableRow)
                    {
                        // A row whose rect was removed is forced to the next page. The cursor runs
                        // to the last column, items before the row are dropped (the row stays at 0
                        // because index becomes -1), the page is arranged and the cursor moves
                        // into the new page.
                        TableRowItem rowItem = (TableRowItem)item;
                        if (pageContext.ContainsRemovedRect(rowItem))
                        {
                            while (cursor.SpareColumnIndex != 0)
                            {
                                ResetLastFragmentFlags(cursor);
                                cursor.AdvanceColumn(true);
                            }

                            pageContext.RemovedRects = null;
                            pageContext.DeferredRects = null;
                            pageContext.FloatingRects = null;
                            pendingItems.RemoveRange(0, index);
                            lastIndex -= index;
                            retriesLeft = 120;
                            index = -1;
                            this.ArrangeBlocks(cursor, false);
                            pageContext = cursor.SparePage;
                            cursor.AdvanceColumn(true);
                        }
                        else
                        {
                            TableFragment table = rowItem.Fragment;
                            // After 20 failed placement attempts the do-loop stops with the row
                            // unplaced, and the pass goes on to the next item.
                            int attemptsLeft = 20;
                            bool placed = false;
                            do
                            {
                                LayoutRect columnRect = cursor.CurrentColumn.Rect;
                                float width = columnRect.P1X - columnRect.P0X;
                                SetTableWidth(table, width);
                                if (this.TryPlaceTable(table, cursor))
                                {
                                    UpdateFloatingTableRect(cursor, rowItem, retriesLeft != 0);
                                    if (cursor.IsBreakPending)
                                    {
                                        retriesLeft--;
                                        done = false;
                                        break;
                                    }

                                    this.AppendTableFragment(table, cursor);
                                    cursor.IsFirstPage = true;
                                    placed = true;
                                }
                                else
                                {
                                    if ((attemptsLeft = attemptsLeft - 1) == 0)
                                    {
                                        break;
                                    }

                                    ResetLastFragmentFlags(cursor);
                                    if (cursor.SpareColumnIndex == 0)
                                    {
                                        if (!allowOverflow)
                                        {
                                            cursor.IsColumnBreak = true;
                                            return;
                                        }

                                        if (pageContext.MoveUnflaggedToRemoved() || pageContext.HasAnchoredRects)
                                        {
                                            pageContext.FloatingRects = pageContext.AnchoredRects;
                                            pageContext.AnchoredRects = null;
                                            done = false;
                                            break;
                                        }
                                        else
                                        {
                                            pageContext.RemovedRects = null;
                                            pageContext.DeferredRects = null;
                                            pageContext.FloatingRects = null;
                                            // Items before the row are removed and index 0 keeps
                                            // the row at the front while the do-loop keeps trying
                                            // it on the new page.
                                            pendingItems.RemoveRange(0, index);
                                            lastIndex -= index;
                                            retriesLeft = 120;
                                            index = 0;
                                            this.ArrangeBlocks(cursor, false);
                                            pageContext = cursor.SparePage;
                                        }
                                    }

                                    cursor.AdvanceColumn(allowOverflow);
                                }
                            } while (!placed);

                            if (!done)
                            {
                                break;
                            }
                        }
                    }
                    else if (item.Kind == ItemKind.TableCell)
                    {
                        TableCellItem cellItem = (TableCellItem)item;
                        TableFragment table = cellItem.Fragment;
                        // Saves ColumnIndex in RowSpan so it can be restored if the page is
                        // committed before the cell fits.
                        cellItem.RowSpan = cellItem.ColumnIndex;
                        bool placed = false;
                        int attemptsLeft = 20;
                        do
                        {
                            GridBounds bounds = BuildTextBand(cursor);
                            if (bounds != null)
                            {
                                SetTableWidth(table, bounds.Width);
                                table.PrepareCell(cellItem);
                                if (bounds.Values == null)
                                {
                                    if (bounds.Height >= cellItem.PaddingLeft)
                                    {
                                        placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                        cursor.IsFirstPage = true;
                                        // The increment cancels the decrement below when this
                                        // attempt fails, so attempts made through the single band
                                        // or the backward span pass do not use up the 20-attempt
                                        // budget.
                                        attemptsLeft++;
                                    }
                                }
                                else
                                {
                                    List<float> values = bounds.Values;
                                    for (int i = 0; i < values.Count; i += 2)
                                    {
                                        float start = values[i];
                                        float end = values[i + 1];
                                        if (end - start >= cellItem.PaddingBottom)
                                        {
                                            bounds.Top = start;
                                            bounds.Bottom = end;
                                            placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                            cursor.IsFirstPage = true;
                                            values.Clear();
                                            break;
                                        }
                                    }

                                    if (!placed)
                                    {
                                        for (int i = values.Count - 2; i >= 0; i -= 2)
                                        {
                                            float start = values[i];
                                            float end = values[i + 1];
                                            if (end - start >= cellItem.PaddingLeft)
                                            {
                                                bounds.Top = start;
                                                bounds.Bottom = end;
                                                placed = this.TryLayoutTableRows(cellItem, bounds, cursor);
                                                cursor.IsFirstPage = true;
                                                attemptsLeft++;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (!placed)
                            {
                                if ((attemptsLeft = attemptsLeft - 1) == 0)
                                {
                                    break;
                                }

                                ResetLastFragmentFlags(cursor);
                                if (cursor.SpareColumnIndex == 0)
                                {
                                    if (!allowOverflow)
                                    {
                                        cursor.IsColumnBreak = true;
                                        return;
                                    }

                                    if (pageContext.MoveUnflaggedToRemoved() || pageContext.HasAnchoredRects)
                                    {
                                        pageContext.FloatingRects = pageContext.AnchoredRects;
                                        pageContext.AnchoredRects = null;
                                        done = false;
                                        break;
                                    }
                                    else
                                    {
                                        pageContext.RemovedRects = null;
                                        pageContext.DeferredRects = null;
                                        pageContext.FloatingRects = null;
                                        // ColumnIndex is restored from RowSpan before the page is
                                        // committed, and index 0 keeps the cell at the front of
                                        // the queue.
                                        cellItem.ColumnIndex = cellItem.RowSpan;
                                        pendingItems.RemoveRange(0, index);
                                        lastIndex -= index;
                                        retriesLeft = 120;
                                        index = 0;
                                        this.ArrangeBlocks(cursor, false);
                                        pageContext = cursor.SparePage;
                                    }
                                }

                                cursor.AdvanceColumn(allowOverflow);
                            }
                        } while (!placed);

                        if (!done)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the wrap-with-text anchored objects of `layout` that have a rect and a
        /// SharedObject into the page's pending rects, which callers attach to the new fragment and
        /// commit. A rect kept from the previous pass is compared edge by edge. With
        /// checkPositions, a shift of 0.5 or more on any edge, or a new rect intersecting an
        /// in-flow text or table fragment in the section, is stored as anchored and sets
        /// IsBreakPending. The method then returns at once and leaves the remaining objects
        /// unprocessed. Without checkPositions no break is ever flagged.
        /// </summary>
        private static void ArrangeAnchoredObjects(ColumnCursor cursor, TextLayout layout, bool checkPositions)
        {
            cursor.IsBreakPending = false;
            List<PageColumn> columns = cursor.CurrentSection.Columns;
            IReadOnlyList<AnchoredObject> anchoredObjects = layout.AnchoredObjects;
            PageLayoutContext pageContext = cursor.CurrentPage;
            // Pending rects are cleared so they hold only this layout's anchors.
            pageContext.ClearPending();
            for (int i = 0; i < anchoredObjects.Count; i++)
            {
                AnchoredObject anchored = anchoredObjects[i];
                if (anchored.ObjectRect != null && anchored.WrapWithText && anchored.Object is SharedObject)
                {
                    ObjectRect objectRect = new ObjectRect(anchored.ObjectRect) { Tag = anchored };
                    ObjectRect previousRect = pageContext.TakeAnchoredRect(anchored);
                    if (previousRect != null)
                    {
                        // Without checks the new rect is used and the old one is deferred for the
                        // next pass.
                        if (!checkPositions)
                        {
                            pageContext.AddPendingRect(objectRect);
                            pageContext.AddDeferredRect(previousRect);
                        }
                        else if (Math.Abs(previousRect.Left - objectRect.Left) < 0.5f && Math.Abs(previousRect.Top - objectRect.Top) < 0.5f && Math.Abs(previousRect.Right - objectRect.Right) < 0.5f && Math.Abs(previousRect.Bottom - objectRect.Bottom) < 0.5f)
                        {
                            // Edges within 0.5 count as unchanged, for example left 100.2 against
                            // 100.6, so the earlier rect is kept.
                            pageContext.AddPendingRect(previousRect);
                            pageContext.AddDeferredRect(previousRect);
                        }
                        else
                        {
                            pageContext.AddAnchoredRect(objectRect);
                            cursor.IsBreakPending = true;
                            return;
                        }
                    }
                    else
                    {
                        if (checkPositions)
                        {
                            for (int j = 0; j < columns.Count; j++)
                            {
                                List<BlockElement> blocks = columns[j].Blocks;
                                for (int k = 0; k < blocks.Count; k++)
                                {
                                    BlockElement block = blocks[k];
                                    if (block.IsInFlow)
                                    {
                                        if (block is TextFragment textFragment)
                                        {
                                            if (objectRect.IntersectsWith(textFragment.Bounds))
                                            {
                                                pageContext.AddAnchoredRect(objectRect);
                                                cursor.IsBreakPending = true;
                                                return;
                                            }
                                        }
                                        else if (block is TableFragment tableFragment && objectRect.IntersectsWith(tableFragment.Bounds))
                                        {
                                            pageContext.AddAnchoredRect(objectRect);
                                            cursor.IsBreakPending = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        pageContext.AddPendingRect(objectRect);
                    }
                }
            }
        }

        /// <summary>
        /// Places `layout` in the current column right after the last placed block
        /// (cursor.PendingRect), runs its layout with the page's object rects and anchors
        /// positioned, and returns split options. Margins are measured from the page edges, with
        /// MaxWidth and MaxHeight set to the page size, or swapped in the reversed vertical
        /// orientation.
        /// </summary>
        private static TextSplitOptions CreateSplitOptions(TextLayout layout, ParagraphItem paragraphItem, ColumnCursor cursor, float startOffset, float endOffset)
        {
            ParagraphFormat format = paragraphItem.Format;
            Indentation indentation = format.Indentation;
            LayoutRect pendingRect = cursor.PendingRect;
            TextFragment pendingFragment = cursor.PendingFragment;
            float gap = 0f;
            // The gap after the previous block is its collapsed spacing when it has one, or else
            // its spacing after plus this paragraph's SpacingBottom. SpacingAfter 6 and
            // SpacingBottom 4 give 10, so the top margin becomes pendingRect.P2Y + 10 + spacing
            // before. Without a pending fragment only SpacingBottom is used, and without any
            // pending block the gap is 0.
            if (pendingFragment != null)
            {
                gap = pendingFragment.HasCollapsedSpacing ? pendingFragment.CollapsedSpacing : pendingFragment.SpacingAfter + paragraphItem.SpacingBottom;
            }
            else if (pendingRect != null)
            {
                gap = paragraphItem.SpacingBottom;
            }

            LayoutRect columnRect = cursor.CurrentColumn.Rect;
            Word.Layout.Page page = cursor.CurrentPage.LayoutPage;
            float spacingBefore = 0f;
            if (layout.FirstLineIsStartOfParagraph)
            {
                // Whether a block precedes in the column is passed on to the spacing-before
                // calculation.
                spacingBefore = ColorConverter.GetSpacingBefore(format.Spacing, paragraphItem.Paragraph, pendingRect != null);
            }

            float leftIndent = indentation.LeftIndent;
            float rightIndent = indentation.RightIndent;
            float anchorOffsetX = 0f;
            float anchorOffsetY = 0f;
            if (!cursor.IsVertical)
            {
                layout.MaxWidth = page.Width;
                layout.MaxHeight = page.Height;
                layout.MarginLeft = columnRect.P0X + startOffset;
                layout.MarginRight = page.Width - columnRect.P1X + endOffset;
                if (pendingRect == null)
                {
                    layout.MarginTop = columnRect.P0Y;
                }
                else
                {
                    layout.MarginTop = pendingRect.P2Y + gap;
                }

                layout.MarginTop += spacingBefore;
                layout.MarginBottom = page.Height - columnRect.P2Y;
                anchorOffsetY = spacingBefore;
                if (layout.RightToLeft)
                {
                    layout.MarginLeft += rightIndent;
                    layout.MarginRight += leftIndent;
                }
                else
                {
                    layout.MarginLeft += leftIndent;
                    layout.MarginRight += rightIndent;
                    anchorOffsetX = leftIndent + startOffset;
                }
            }
            else
            {
                if (!cursor.IsReversed)
                {
                    layout.MaxWidth = page.Width;
                    layout.MaxHeight = page.Height;
                    layout.MarginLeft = columnRect.P0X;
                    if (pendingRect == null)
                    {
                        layout.MarginRight = page.Width - columnRect.P1X;
                    }
                    else
                    {
                        layout.MarginRight = page.Width - pendingRect.P0X + gap;
                    }

                    layout.MarginTop = columnRect.P0Y + startOffset;
                    layout.MarginBottom = page.Height - columnRect.P2Y + endOffset;
                }
                else
                {
                    // Reversed vertical flow swaps the page dimensions for the layout's extents.
                    layout.MaxWidth = page.Height;
                    layout.MaxHeight = page.Width;
                    layout.MarginLeft = page.Height - columnRect.P0Y;
                    if (pendingRect == null)
                    {
                        layout.MarginRight = columnRect.P1Y;
                    }
                    else
                    {
                        layout.MarginRight = pendingRect.P0Y + gap;
                    }

                    layout.MarginTop = columnRect.P0X + startOffset;
                    layout.MarginBottom = page.Width - columnRect.P2X + endOffset;
                }

                // As in CanFitFragment, spacing before goes on the right, where a vertical
                // paragraph begins.
                layout.MarginRight += spacingBefore;
                if (layout.RightToLeft)
                {
                    layout.MarginTop += rightIndent;
                    layout.MarginBottom += leftIndent;
                }
                else
                {
                    layout.MarginTop += leftIndent;
                    layout.MarginBottom += rightIndent;
                }
            }

            layout.ObjectRects = cursor.CurrentPage.GetAllRects(paragraphItem);
            PositionAnchors(paragraphItem, cursor, anchorOffsetX, anchorOffsetY);
            layout.PerformLayout(false);
            // Without widow control the minimum line counts keep their defaults; with it, at least
            // two lines must stay on each side of a split.
            TextSplitOptions options = new TextSplitOptions()
            {
                AddSpacingAfterLastLine = true,
                KeepParagraphLinesTogether = format.KeepTogether,
                LineGapBeforeFirstLine = true
            };
            if (format.WidowControl)
            {
                options.MinLinesInFirstParagraph = 2;
                options.MinLinesInLastParagraph = 2;
            }

            return options;
        }
    }
}
