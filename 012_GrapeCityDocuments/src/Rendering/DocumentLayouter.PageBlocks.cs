/*
 * Lays out a queue of pending block items (hard page breaks, paragraphs, tables and table cell
 * items) into the columns and pages tracked by a PageCursor. Paragraphs are split across columns,
 * and the unplaced remainder carries on to the next column. LayoutBlocks re-runs the whole current
 * page from the front of pendingFragments whenever a wrapped anchored object moves, or when
 * floating objects are still unsettled at a page end. When a page is final, the consumed items are
 * removed from the queue and the cursor's next page becomes the current anchor state.
 * CreateSplitOptions, SetRestLayoutBounds and ApplyRestLayout turn column rectangles into
 * TextLayout margins for horizontal, vertical and reversed-vertical flow. AddTextFragment attaches
 * placed text and its objects to the page, while ClearLastFragmentFlags, FinishColumn and
 * SpreadBlocksVertically close a column.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
    internal partial class DocumentLayouter
    {
        /// <summary>
        /// Threshold on the integer value of an anchored object's horizontal or vertical position.
        /// Values below it are placed against the text fragment's rect, and SpreadBlocksVertically
        /// moves them with it. Values at or above it are set against a null reference instead, so
        /// they stay put when the fragment moves.
        /// </summary>
        const int FirstPageRelativePosition = 20;

        /// <summary>
        /// Walks pendingFragments and places each item, relaying the current page until its
        /// anchored objects stop moving. When paginate is false, it returns with IsPaginated set as
        /// soon as content would need a column whose index is 0, which is the first column of the
        /// next page.
        /// </summary>
        void LayoutBlocks(PageCursor cursor, bool paginate)
        {
            // IsPaginated is set back to true only on the early returns below, so a caller can
            // tell a stopped run from a completed one.
            cursor.IsPaginated = false; // prepare for restart
            // Budget for restarts caused by a locked cursor. It drops by one per lock and is reset
            // to 120 whenever a page is finished. Once it reaches 0, canRestart is passed as
            // false, AvoidObjectOverlap can no longer lock, and the page is laid out as is.
            int restarts = 120;
            bool done = false;
            // Each pass relays the current page from index 0 of pendingFragments. A goto JUMP
            // abandons the pass and starts another one, while a pass that runs through every item
            // ends the loop.
            while (!done)
            {
                // Staged object positions from the previous pass become floating obstacles, so
                // text in this pass wraps around where the objects were last placed.
                PageAnchorState anchors = cursor.CurrentPage;
                anchors.ResetInlineFlags();
                anchors.MoveStagedToFloating();

                // Column contents are discarded and the page layout is recomputed, so the pass
                // starts from an empty current page.
                cursor.RewindColumns();
                ClearPageColumns(cursor);
                anchors.Page.PerformLayout();

                // The pass is assumed complete; every path that needs another pass sets done back
                // to false before jumping.
                done = true;

                // last is kept equal to the index of the final item while items are removed from
                // the front of the list.
                int last = pendingFragments.Count - 1;
                for (int i = 0; i <= last; i++)
                {
                    LayoutItemBase item = pendingFragments[i];
                    switch (item.Kind)
                    {
                        // A hard break ends the current column. It finishes the page only when the
                        // next column index wraps to 0.
                        case LayoutItemKind.PageBreak: // hard page break
                            {
                                // Flags on the column's last text fragment are cleared (and blocks
                                // are spread for Both alignment) before the column is left.
                                ClearLastFragmentFlags(cursor);
                                cursor.IsSectionStart = true;
                                if (cursor.NextColumnIndex == 0)
                                {
                                    if (!paginate)
                                    {
                                        cursor.IsPaginated = true;
                                        return;
                                    }

                                    // The page is final only if no unflagged objects were retired
                                    // and none still float. Otherwise the floating set becomes the
                                    // anchored layout set for the retry, and the whole page is
                                    // laid out again.
                                    if (anchors.RetireUnflaggedObjects() || anchors.HasFloatingObjects)
                                    {
                                        anchors.AnchoredLayoutObjects = anchors.FloatingObjects;
                                        anchors.FloatingObjects = null;

                                        done = false;
                                        goto JUMP;
                                    }

                                    // These per-page anchor lists are dropped once the page is
                                    // accepted, so the next page starts with none of them.
                                    anchors.RetiredObjects = null;
                                    anchors.StagedObjects = null;
                                    anchors.AnchoredLayoutObjects = null;

                                    // i is advanced so the break item itself is removed as well.
                                    // For a break at i = 3: items 0 to 3 go, last drops by 4, and
                                    // i = -1 makes the loop resume at index 0 with the item that
                                    // followed the break.
                                    i++;
                                    pendingFragments.RemoveRange(0, i);
                                    last -= i;
                                    restarts = 120;
                                    i = -1;

                                    // The finished page's column is closed, and anchor checks from
                                    // now on use the next page's state.
                                    FinishColumn(cursor, false);
                                    anchors = cursor.NextPage;
                                }

                                // Moves to the next column, which is on a new page when the index
                                // wrapped to 0.
                                cursor.MoveToNextColumn(paginate);
                                continue;
                            }
                        case LayoutItemKind.Text2: // text
                            {
                                // A paragraph is placed piece by piece; layout always holds the
                                // part not yet placed.
                                ParagraphLayoutItem paragraph = (ParagraphLayoutItem)item;
                                paragraph.LinkTextLayouts();

                                TextLayout layout = paragraph.TextLayout;

                                // Only a negative (hanging) first-line indent widens the margin.
                                // For example, FirstLineIndent -18 gives startIndent -18, while
                                // +12 gives 0. For right-to-left text the amount moves to the end
                                // side.
                                float startIndent = Math.Min(layout.FirstLineIndent, 0);
                                float endIndent = 0;
                                if (layout.RightToLeft)
                                {
                                    endIndent = startIndent;
                                    startIndent = 0;
                                }
                                Indentation indentation = paragraph.Formatting.Indentation;

                                // Lays out the paragraph in the current column's bounds and
                                // returns split options that include the widow and keep-together
                                // rules.
                                TextSplitOptions options = CreateSplitOptions(layout, paragraph, cursor, startIndent, endIndent);

                                // Each iteration places what fits in the current column, then
                                // moves on, until the paragraph fits entirely or a non-paginated
                                // run stops.
                                while (true)
                                {
                                    Page nextPage = cursor.NextPage.Page;
                                    // When paginating, or when the next column is on the same
                                    // page, the remainder must wrap around the flow objects of the
                                    // next column's page.
                                    if (cursor.NextColumnIndex != 0 | paginate)
                                    {
                                        options.RestObjectRects = cursor.NextPage.CollectFlowObjects(paragraph);
                                    }
                                        else
                                    {
                                        options.RestObjectRects = Licensing.objectRects;
                                    }

                                    // Fills the Rest* bounds from the next column, so Split can
                                    // lay out the remainder where it will actually go.
                                    SetRestLayoutBounds(options, cursor, nextPage, indentation, startIndent, endIndent, layout.RightToLeft);

                                    SplitResult result;
                                    TextLayout rest;

                                    // FitAll means the whole layout fits, Split leaves the
                                    // overflow in rest, and CannotSplit means nothing fits here.
                                    result = layout.Split(options, out rest);

                                    // If this layout's anchored object is already held by the
                                    // current page's anchors, the paragraph is not split. The
                                    // cursor advances to the page's last column, so the handling
                                    // below closes the page and the paragraph starts on the next
                                    // one.
                                    if (result != SplitResult.CannotSplit && anchors.ContainsAnchoredObject(layout))
                                    {
                                        result = SplitResult.CannotSplit;
                                        while (cursor.NextColumnIndex != 0)
                                        {
                                            ClearLastFragmentFlags(cursor);
                                            cursor.MoveToNextColumn(paginate);
                                        }
                                    }

                                    // Keep-with-next is checked only when the paragraph fits fully
                                    // and other items follow. Tables are skipped, and the first
                                    // non-table item decides: if it does not fit after this
                                    // layout, SplitAtLastLine replaces result and rest.
                                    if (paragraph.KeepWithNext && result == SplitResult.FitAll && i < last)
                                    {
                                        for (int k = i + 1; k <= last; k++)
                                        {
                                            LayoutItemBase next = pendingFragments[k];
                                            if (next.Kind != LayoutItemKind.Table)
                                            {
                                                // The following paragraph's layouts are linked first
                                                // so FitFragment can measure it.
                                                if (next.Kind == LayoutItemKind.Text2)
                                                {
                                                    ((ParagraphLayoutItem)next).LinkTextLayouts();
                                                }
                                                if (FitFragment(next, layout, options, cursor))
                                                {
                                                    break;
                                                }
                                                result = SplitAtLastLine(layout, ref rest, options, cursor);
                                                break;
                                            }
                                        }
                                    }

                                    // Something of this paragraph is placed in the current column.
                                    if (result != SplitResult.CannotSplit)
                                    {
                                        // Checks the placed lines' wrapped anchored objects
                                        // against their previous positions and against the blocks
                                        // already on the page. This may lock the cursor.
                                        AvoidObjectOverlap(cursor, layout, restarts != 0);

                                        // A lock means an object moved. The remainder is kept on
                                        // the paragraph, and the page is relaid with the new
                                        // object rect as an obstacle.
                                        if (cursor.IsLocked)
                                        {
                                            if (result == SplitResult.Split)
                                            {
                                                paragraph.AddTextLayout(rest);
                                            }
                                          
                                            restarts--;
                                            done = false;
                                            goto JUMP;
                                        }

                                        // Anchored objects placed with this piece are detached
                                        // from the paragraph before the fragment is recorded.
                                        paragraph.RemoveAnchoredObjects(layout.AnchoredObjects);

                                        // The fragment keeps the object rects that
                                        // AddObjectOverlap collected for this piece; they are then
                                        // merged into the page's set, so later text wraps around
                                        // them.
                                        TextFragment fragment = AddTextFragment(cursor, layout, paragraph);
                                        fragment.ObjectRects = cursor.CurrentPage.PendingObjects;

                                        cursor.CurrentPage.MergePendingObjects();

                                        // The paragraph is fully placed, so the loop moves on to
                                        // the next queue item.
                                        if (result == SplitResult.FitAll) break;
                                    }

                                    // The overflow becomes the layout to place in the next column.
                                    if (result == SplitResult.Split)
                                    {
                                        paragraph.AddTextLayout(rest);
                                        layout = rest;
                                    }

                                    // A non-paginated run stops here rather than start a new page.
                                    if (!paginate && cursor.NextColumnIndex == 0)
                                    {
                                        cursor.IsPaginated = true;
                                        return;
                                    }

                                    ClearLastFragmentFlags(cursor);

                                    // The next column is on a new page, so the same stability test
                                    // as for hard breaks decides whether the current page is
                                    // accepted.
                                    if (cursor.NextColumnIndex == 0)
                                    {
                                        if (anchors.RetireUnflaggedObjects() || anchors.HasFloatingObjects)
                                        {
                                            anchors.AnchoredLayoutObjects = anchors.FloatingObjects;
                                            anchors.FloatingObjects = null;

                                            done = false;
                                            goto JUMP;
                                        }

                                        anchors.RetiredObjects = null;
                                        anchors.StagedObjects = null;
                                        anchors.AnchoredLayoutObjects = null;

                                        // Items up to and including this paragraph are removed,
                                        // and a new item holding only the remainder is inserted at
                                        // index 0. Example: paragraph at i = 2 with last = 5
                                        // leaves 4 items, so last becomes 3; i = 0 keeps pointing
                                        // at the remainder.
                                        pendingFragments.RemoveRange(0, i + 1);
                                        paragraph = new ParagraphLayoutItem(layout, paragraph);
                                        paragraph.LinkTextLayouts();
                                        pendingFragments.Insert(0, paragraph);

                                        last -= i;
                                        restarts = 120;
                                        i = 0;

                                        FinishColumn(cursor, false);
                                        anchors = cursor.NextPage;
                                    }

                                    // When nothing was placed, the unchanged layout is laid out
                                    // again in the next column's bounds, because Split did not
                                    // produce a rest for it.
                                    bool restLaidOut = false;
                                    if (result == SplitResult.CannotSplit)
                                    {
                                        ApplyRestLayout(layout, cursor, options, paragraph);
                                        restLaidOut = true;
                                    }

                                    cursor.MoveToNextColumn(paginate);

                                    // For a split, the rest's anchored objects are placed only
                                    // after the cursor has moved, so they use the new column.
                                    if (!restLaidOut)
                                    {
                                        PlaceAnchoredObjects(paragraph, cursor, 0, 0);
                                    }
                                }
                                continue;
                            }
                        // A whole table fragment is placed into the first column, within the
                        // attempt limit, where its bounds fit.
                        case LayoutItemKind.Table: // table
                            {
                                TableFragmentItem tableItem = (TableFragmentItem)item;

                                // A table retired from this page forces a page end. The rest of
                                // the page's columns are closed, items before it are dropped, and
                                // i = -1 makes the loop revisit the table at index 0 on the next
                                // page.
                                if (anchors.IsRetired(tableItem))
                                {
                                    while (cursor.NextColumnIndex != 0)
                                    {
                                        ClearLastFragmentFlags(cursor);
                                        cursor.MoveToNextColumn(true);
                                    }

                                    anchors.RetiredObjects = null;
                                    anchors.StagedObjects = null;
                                    anchors.AnchoredLayoutObjects = null;

                                    pendingFragments.RemoveRange(0, i);
                                    last -= i;
                                    restarts = 120;
                                    i = -1;

                                    FinishColumn(cursor, false);
                                    anchors = cursor.NextPage;

                                    cursor.MoveToNextColumn(true);
                                }
                                else
                                {
                                    TableFragment table = tableItem.Fragment;

                                    // At most 20 column moves are tried. When they run out, the
                                    // loop stops without placing the table and processing moves on
                                    // to the next item.
                                    int attempts = 20;

                                    bool placed = false;
                                    do
                                    {
                                        // The table is sized to the current column's width before
                                        // it is tested against the column's bounds.
                                        Layout.LayoutRect columnRect = cursor.CurrentColumn.Rect;
                                        float width = columnRect.P1X - columnRect.P0X;
                                        SetFragmentWidth(table, width);

                                        if (TestFragmentBounds(table, cursor))
                                        {
                                            // May lock the cursor if the table's rect collides
                                            // with object positions, causing a restart like the
                                            // one for text.
                                            TrackTableRect(cursor, tableItem, restarts != 0);

                                            if (cursor.IsLocked)
                                            {
                                                restarts--;
                                                done = false;
                                                goto JUMP;
                                            }

                                            LayoutTableFragment(table, cursor);

                                            cursor.IsSectionStart = true;
                                            placed = true;
                                            // In a do-while loop, continue jumps to the condition,
                                            // which is now false, so the loop ends.
                                            continue;
                                        }

                                        if (--attempts == 0) break;

                                        ClearLastFragmentFlags(cursor);
                                        if (cursor.NextColumnIndex == 0)
                                        {
                                            if (!paginate)
                                            {
                                                cursor.IsPaginated = true;
                                                return;
                                            }
                                            if (anchors.RetireUnflaggedObjects() || anchors.HasFloatingObjects)
                                            {
                                                anchors.AnchoredLayoutObjects = anchors.FloatingObjects;
                                                anchors.FloatingObjects = null;

                                                done = false;
                                                goto JUMP;
                                            }

                                            anchors.RetiredObjects = null;
                                            anchors.StagedObjects = null;
                                            anchors.AnchoredLayoutObjects = null;

                                            // Only items before the table are removed, so the
                                            // table sits at index 0. i = 0, not -1, because the
                                            // table is still being processed inside this loop.
                                            pendingFragments.RemoveRange(0, i);
                                            last -= i;
                                            restarts = 120;
                                            i = 0;

                                            FinishColumn(cursor, false);
                                            anchors = cursor.NextPage;
                                        }

                                        cursor.MoveToNextColumn(paginate);
                                    }
                                    while (!placed);
                                }
                                continue;
                            }
                        // Rows of a table cell item are placed into a free region of the current
                        // column, which may be split into several vertical ranges.
                        case LayoutItemKind.Table2:
                            {
                                TableCellItem cellItem = (TableCellItem)item;

                                TableFragment table = cellItem.Fragment;

                                // The row range for this try starts empty at FirstRowIndex. At a
                                // page end, FirstRowIndex is advanced to whatever LastRowIndex
                                // reached.
                                cellItem.LastRowIndex = cellItem.FirstRowIndex;

                                bool placed = false;
                                int attempts = 20;
                                do
                                {
                                    // A null region means no space in this column; the item is
                                    // then treated as not placed.
                                    RectangleBounds bounds = CreateClipRegion(cursor);
                                    if (bounds != null)
                                    {
                                        SetFragmentWidth(table, bounds.Width);

                                        table.ComputeBreakInfo(cellItem);

                                        // Without a range list, the single region is used when its
                                        // height is at least the item's KeepWithNext value.
                                        if (bounds.Widths == null)
                                        {
                                            if (bounds.Height >= cellItem.KeepWithNext)
                                            {
                                                placed = TryLayoutTable(cellItem, bounds, cursor);
                                                cursor.IsSectionStart = true;

                                                // Adding 1 to attempts cancels the decrement below
                                                // when the try fails, so only columns with no
                                                // suitable region use up the budget of 20.
                                                attempts++;
                                            }
                                        }
                                        else
                                        {
                                            // Widths holds pairs of values, top then bottom, one
                                            // pair per free range. The first range from the top
                                            // with a height of at least RightOffset is tried.
                                            List<float> ranges = bounds.Widths;
                                            for (int k = 0; k < ranges.Count; k += 2)
                                            {
                                                float rangeTop = ranges[k];
                                                float rangeBottom = ranges[k + 1];
                                                if (rangeBottom - rangeTop >= cellItem.RightOffset)
                                                {
                                                    bounds.top = rangeTop;
                                                    bounds.bottom = rangeBottom;

                                                    placed = TryLayoutTable(cellItem, bounds, cursor);
                                                    cursor.IsSectionStart = true;

                                                    // Clearing the list makes the backward search below
                                                    // skip (its start index becomes -2), even if this
                                                    // try failed; such a failure does use up an attempt.
                                                    ranges.Clear();

                                                    break;
                                                }
                                            }

                                            if (!placed)
                                            {
                                                // Searches from the last range upward for one at
                                                // least KeepWithNext high, without charging an
                                                // attempt.
                                                for (int k = ranges.Count - 2; k >= 0; k -= 2)
                                                {
                                                    float rangeTop = ranges[k];
                                                    float rangeBottom = ranges[k + 1];
                                                    if (rangeBottom - rangeTop >= cellItem.KeepWithNext)
                                                    {
                                                        bounds.top = rangeTop;
                                                        bounds.bottom = rangeBottom;

                                                        placed = TryLayoutTable(cellItem, bounds, cursor);
                                                        cursor.IsSectionStart = true;

                                                        attempts++;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (!placed)
                                    {
                                        if (--attempts == 0) break;

                                        ClearLastFragmentFlags(cursor);
                                        if (cursor.NextColumnIndex == 0)
                                        {
                                            if (!paginate)
                                            {
                                                cursor.IsPaginated = true;
                                                return;
                                            }
                                            if (anchors.RetireUnflaggedObjects() || anchors.HasFloatingObjects)
                                            {
                                                anchors.AnchoredLayoutObjects = anchors.FloatingObjects;
                                                anchors.FloatingObjects = null;

                                                done = false;
                                                goto JUMP;
                                            }

                                            anchors.RetiredObjects = null;
                                            anchors.StagedObjects = null;
                                            anchors.AnchoredLayoutObjects = null;

                                            // The next page resumes from the last row index
                                            // reached on this page.
                                            cellItem.FirstRowIndex = cellItem.LastRowIndex;

                                            // The cell item stays at index 0, and i = 0 because it
                                            // is still being processed inside this loop.
                                            pendingFragments.RemoveRange(0, i);
                                            last -= i;
                                            restarts = 120;
                                            i = 0;

                                            FinishColumn(cursor, false);
                                            anchors = cursor.NextPage;
                                        }

                                        cursor.MoveToNextColumn(paginate);
                                    }
                                }
                                while (!placed);

                                // Leaves the switch; the for loop then continues with the next
                                // item.
                                break;
                            }
                    }
                }

// Target of every restart: done is false there, so the outer loop relays the current page from the
// first item.
JUMP:           ;
            }
        }

        /// <summary>
        /// Checks each wrapped anchored object of the placed lines. If its rect moved by at least
        /// half a unit from the previous pass, or it is new and overlaps placed text or a table, it
        /// is stored as floating and the cursor is locked. Otherwise it is added to the pending
        /// list. Example: a previous Left of 100.2 and a new one of 100.6 count as stable, while
        /// 100.8 does not.
        /// </summary>
        static void AvoidObjectOverlap(PageCursor cursor, TextLayout layout, bool canRestart)
        {
            cursor.IsLocked = false; // prepare for restart

            PageSection section = cursor.Section;
            List<PageColumn> columns = section.Columns;
            IReadOnlyList<AnchoredObject> anchoredObjects = layout.AnchoredObjects;

            PageAnchorState anchors = cursor.CurrentPage;
            // The pending list is rebuilt on each call; the caller stores it on the fragment and
            // merges it into the page.
            anchors.ClearPendingObjects();

            int index = 0;
            int count = anchoredObjects.Count;
            while (index < count)
            {
                AnchoredObject anchored = anchoredObjects[index];

                // Only objects that have a rect, wrap with text and are SharedObject instances
                // take part; all others are ignored.
                if (anchored.ObjectRect != null && anchored.WrapWithText && anchored.Object is SharedObject)
                {
                    ObjectRect rect = new ObjectRect(anchored.ObjectRect) { Tag = anchored };

                    // Takes the rect recorded for this object in a previous pass, if there is one.
                    ObjectRect previous = anchors.TakeFloatingObject(anchored);
                    if (previous != null)
                    {
                        // With no restarts left, the new position is accepted as is, while the
                        // previous rect stays staged.
                        if (!canRestart)
                        {
                            anchors.AddPendingObject(rect);
                            anchors.StageObject(previous);
                        }
                            else if (Math.Abs(previous.Left - rect.Left) < 0.5f &&
                                    Math.Abs(previous.Top - rect.Top) < 0.5f &&
                                    Math.Abs(previous.Right - rect.Right) < 0.5f &&
                                    Math.Abs(previous.Bottom - rect.Bottom) < 0.5f)
                        {
                            // The position is stable, so the earlier rect is reused and staged
                            // again.
                            anchors.AddPendingObject(previous);
                            anchors.StageObject(previous);
                        }
                        else
                        {
                            // The object moved. The first such object ends the scan, and the
                            // caller restarts the page with it as an obstacle.
                            anchors.AddFloatingObject(rect);

                            cursor.IsLocked = true;

                            return;
                        }
                    }
                    else
                    {
                        // A newly seen object is compared with every plain text and table block in
                        // the section's columns; the first overlap triggers a restart.
                        if (canRestart)
                        {
                            int columnCount = columns.Count;
                            for (int i = 0; i < columnCount; i++)
                            {
                                List<BlockElement> blocks = columns[i].Blocks;

                                int blockCount = blocks.Count;
                                for (int j = 0; j < blockCount; j++)
                                {
                                    BlockElement block = blocks[j];

                                    if (block.IsPlain)
                                    {
                                        TextFragment text = block as TextFragment;
                                        if (text != null)
                                        {
                                            if (rect.IntersectsWith(text.ContentRect))
                                            {
                                                anchors.AddFloatingObject(rect);

                                                cursor.IsLocked = true;

                                                return;
                                            }
                                        }
                                        else
                                        {
                                            TableFragment table = block as TableFragment;
                                            if (table != null)
                                            {
                                                if (rect.IntersectsWith(table.ClipRect))
                                                {
                                                    anchors.AddFloatingObject(rect);

                                                    cursor.IsLocked = true;

                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // No restart is possible or no overlap was found, so the rect is kept as a
                        // pending obstacle.
                        anchors.AddPendingObject(rect);
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Sets the layout's margins so that its page-sized box leaves exactly the current column's
        /// free area. It then places anchored objects, lays out the text, and returns split options
        /// for the paragraph's keep and widow rules.
        /// </summary>
        static TextSplitOptions CreateSplitOptions(TextLayout layout, ParagraphLayoutItem paragraph, PageCursor cursor, float startIndent, float endIndent)
        {
            ParagraphFormat format = paragraph.Formatting;
            Indentation indentation = format.Indentation;
            Layout.LayoutRect previousRect = cursor.FragmentRect;
            TextFragment previous = cursor.Fragment;

            // This spacing uses the same formula as AddTextFragment, so the fragment's top there
            // matches the top margin used for this layout.
            float spacing = 0;
            if (previous != null)
            {
                spacing = previous.IsHidden ? previous.IsPlain : previous.EndsNewPage + paragraph.Descent;
            }
            else if (previousRect != null)
            {
                spacing = paragraph.Descent;
            }

            Layout.LayoutRect column = cursor.CurrentColumn.Rect;
            Page page = cursor.CurrentPage.Page;

            float spaceBefore = 0;
            // Space before is applied only when the layout starts at the beginning of the
            // paragraph, not for a continuation.
            if (layout.FirstLineIsStartOfParagraph)
            {
                spaceBefore = ModelConverter.GetSpaceBefore(format.Spacing, paragraph.SourceParagraph, previousRect != null);
            }

            float leftIndent = indentation.LeftIndent;
            float rightIndent = indentation.RightIndent;

            float leftOffset = 0;
            float topOffset = 0;

            // In horizontal flow, margins are distances from the page edges. Example: page width
            // 600 with a column from 72 to 528 gives left and right margins of 72 each, plus
            // indents.
            if (!cursor.IsVertical)
            {
                layout.MaxWidth = page.Width;
                layout.MaxHeight = page.Height;
                layout.MarginLeft = column.P0X + startIndent;
                layout.MarginRight = page.Width - column.P1X + endIndent;
                if (previousRect == null)
                    layout.MarginTop = column.P0Y;
                else
                    layout.MarginTop = previousRect.P2Y + spacing;
                // The top margin is either the column top or the previous fragment's bottom plus
                // spacing. Space before is then added, and topOffset carries it to anchored object
                // placement.
                layout.MarginTop += spaceBefore;
                layout.MarginBottom = page.Height - column.P2Y;
                topOffset = spaceBefore;
                if (layout.RightToLeft)
                {
                    layout.MarginLeft += rightIndent;
                    layout.MarginRight += leftIndent;
                }
                else
                {
                    layout.MarginLeft += leftIndent;
                    layout.MarginRight += rightIndent;
                    // leftOffset is set only for left-to-right text; right-to-left passes 0 to
                    // PlaceAnchoredObjects.
                    leftOffset = leftIndent + startIndent;
                }
            }
            else
            {
                // In vertical flow, blocks advance leftward: MarginRight grows past the previous
                // fragment's left edge, and indents apply to top and bottom.
                if (!cursor.IsReversed)
                {
                    layout.MaxWidth = page.Width;
                    layout.MaxHeight = page.Height;
                    layout.MarginLeft = column.P0X;
                    if (previousRect == null)
                        layout.MarginRight = page.Width - column.P1X;
                    else
                        layout.MarginRight = page.Width - previousRect.P0X + spacing;
                    layout.MarginTop = column.P0Y + startIndent;
                    layout.MarginBottom = page.Height - column.P2Y + endIndent;
                }
                else
                {
                    // In reversed vertical flow, the page's width and height are swapped, and
                    // column coordinates are mapped onto the rotated box.
                    layout.MaxWidth = page.Height;
                    layout.MaxHeight = page.Width;
                    layout.MarginLeft = page.Height - column.P0Y;
                    if (previousRect == null)
                        layout.MarginRight = column.P1Y;
                    else
                        layout.MarginRight = previousRect.P0Y + spacing;
                    layout.MarginTop = column.P0X + startIndent;
                    layout.MarginBottom = page.Width - column.P2X + endIndent;
                }
                // Space before goes in the block direction, which in vertical flow is the right
                // margin.
                layout.MarginRight += spaceBefore;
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

            // Anchored objects are placed before PerformLayout, so the text wraps around their
            // positions for this paragraph.
            layout.ObjectRects = cursor.CurrentPage.CollectFlowObjects(paragraph);
            PlaceAnchoredObjects(paragraph, cursor, leftOffset, topOffset);

            layout.PerformLayout(false);

            TextSplitOptions options = new TextSplitOptions
            {
                AddSpacingAfterLastLine = true,
                KeepParagraphLinesTogether = format.KeepTogether,
                LineGapBeforeFirstLine = true
            };
            // Widow control requires at least 2 lines on each side of a split.
            if (format.WidowControl)
            {
                options.MinLinesInFirstParagraph = 2;
                options.MinLinesInLastParagraph = 2;
            }

            return options;
        }

        /// <summary>
        /// Fills the Rest* bounds for the next column using the same mapping as CreateSplitOptions.
        /// There is no previous fragment and no space before, since the remainder starts at the top
        /// of that column.
        /// </summary>
        static void SetRestLayoutBounds(TextSplitOptions options, PageCursor cursor, Page page, Indentation indentation, float startIndent, float endIndent, bool rightToLeft)
        {
            Layout.LayoutRect column = cursor.NextColumn.Rect;
            float leftIndent = indentation.LeftIndent;
            float rightIndent = indentation.RightIndent;

            if (!cursor.IsVertical)
            {
                options.RestMaxWidth = page.Width;
                options.RestMaxHeight = page.Height;
                options.RestMarginLeft = column.P0X + startIndent;
                options.RestMarginRight = page.Width - column.P1X + endIndent;
                options.RestMarginTop = column.P0Y;
                options.RestMarginBottom = page.Height - column.P2Y;
                if (rightToLeft)
                {
                    options.RestMarginLeft += rightIndent;
                    options.RestMarginRight += leftIndent;
                }
                else
                {
                    options.RestMarginLeft += leftIndent;
                    options.RestMarginRight += rightIndent;
                }
                // Horizontal flow applies its indents to left and right and returns early; both
                // vertical modes fall through to the shared indent step below.
                return;
            }
                else if (!cursor.IsReversed)
            {
                options.RestMaxWidth = page.Width;
                options.RestMaxHeight = page.Height;
                options.RestMarginLeft = column.P0X;
                options.RestMarginRight = page.Width - column.P1X;
                options.RestMarginTop = column.P0Y + startIndent;
                options.RestMarginBottom = page.Height - column.P2Y + endIndent;
            }
                    else
            {
                options.RestMaxWidth = page.Height;
                options.RestMaxHeight = page.Width;
                options.RestMarginLeft = page.Height - column.P0Y;
                options.RestMarginRight = column.P1Y;
                options.RestMarginTop = column.P0X + startIndent;
                options.RestMarginBottom = page.Width - column.P2X + endIndent;
            }
            if (rightToLeft)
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

        /// <summary>
        /// Used when nothing fit: the anchored objects are positioned on the next page with zero
        /// offsets, and the layout is laid out again with the Rest* bounds of the next column.
        /// </summary>
        static void ApplyRestLayout(TextLayout layout, PageCursor cursor, TextSplitOptions options, ParagraphLayoutItem paragraph)
        {
            PositionAnchoredObjects(paragraph, cursor.NextPage, cursor.IsVertical, cursor.IsReversed, 0f, 0f);

            layout.ObjectRects = cursor.NextPage.CollectFlowObjects(paragraph);
            layout.MaxWidth = options.RestMaxWidth;
            layout.MaxHeight = options.RestMaxHeight;
            layout.MarginLeft = options.RestMarginLeft;
            layout.MarginRight = options.RestMarginRight;
            layout.MarginTop = options.RestMarginTop;
            layout.MarginBottom = options.RestMarginBottom;

            layout.PerformLayout(false);
        }

        /// <summary>
        /// Creates a text fragment for the placed layout and moves the layout's coordinates from
        /// page space into fragment space. It sizes and anchors the fragment after the previous
        /// one, and attaches inline and anchored object fragments to the page. The cursor is then
        /// updated, so the next paragraph's spacing and top come from this fragment.
        /// </summary>
        TextFragment AddTextFragment(PageCursor cursor, TextLayout layout, ParagraphLayoutItem paragraph)
        {
            Page page = cursor.CurrentPage.Page;

            Layout.LayoutRect fragmentRect;
            RectangleF content = layout.ContentRectangle;

            PageColumn column = cursor.CurrentColumn;
            Layout.LayoutRect columnRect = column.Rect;

            Layout.LayoutRect previousRect = cursor.FragmentRect;
            TextFragment previous = cursor.Fragment;

            float spacing = 0;
            if (previous != null)
            {
                spacing = previous.IsHidden ? previous.IsPlain : previous.EndsNewPage + paragraph.Descent;
            }
            else if (previousRect != null)
            {
                spacing = paragraph.Descent;
            }

            // The rect returned by AttachToPage is positioned only through constraints, which
            // page.PerformLayout resolves at the end.
            TextFragment fragment = new TextFragment(layout, paragraph);
            fragmentRect = fragment.AttachToPage(page);
            if (!cursor.IsVertical)
            {
                // Subtracting the column's left and the fragment's top start makes the coordinates
                // fragment-relative. Example: column left 72, previous bottom 300 and spacing 6
                // give offsets of -72 and -306, so a line at page y 320 sits at y 14.
                paragraph.LeftOffset = -columnRect.P0X;
                paragraph.TopOffset = -(previousRect == null ? columnRect.P0Y : previousRect.P2Y + spacing);

                layout.ApplyOffset(paragraph.LeftOffset, paragraph.TopOffset);

                content.Offset(paragraph.LeftOffset, paragraph.TopOffset);

                fragmentRect.SetWidth(columnRect.Width);
                // After the shift, the content's bottom is the fragment height measured from its
                // own top.
                fragmentRect.SetHeight(content.Bottom);

                fragmentRect.SetLeft(columnRect, Layout.AnchorParam.Left, 0);

                if (previousRect != null)
                    fragmentRect.SetTop(previousRect, Layout.AnchorParam.Bottom, spacing);
                else
                    fragmentRect.SetTop(columnRect, Layout.AnchorParam.Top, 0);
            }
                else
            {
                // In vertical flow the fragment starts at the content's left edge, and its width
                // runs to the content's right edge.
                paragraph.LeftOffset = -content.X;
                paragraph.TopOffset = -(!cursor.IsReversed ? columnRect.P0Y : columnRect.P0X);

                layout.ApplyOffset(paragraph.LeftOffset, paragraph.TopOffset);

                content.Offset(paragraph.LeftOffset, paragraph.TopOffset);

                fragmentRect.SetWidth(content.Right);
                fragmentRect.SetHeight(columnRect.Height);

                fragmentRect.SetTop(columnRect, Layout.AnchorParam.Top, 0);

                // The right edge is anchored spacing units left of the previous fragment, matching
                // the MarginRight computed in CreateSplitOptions.
                if (previousRect != null)
                    fragmentRect.SetRight(previousRect, Layout.AnchorParam.Left, -spacing);
                else
                    fragmentRect.SetRight(columnRect, Layout.AnchorParam.Right, 0);

                fragmentRect.SetAngle(column.Rect, 0);
            }

            IReadOnlyList<InlineObject> inlineObjects = layout.InlineObjects;
            int inlineCount = inlineObjects.Count;
            // Inline object rects are relative to the fragment; object kinds other than these
            // three get no fragment and are skipped.
            if (inlineCount > 0)
            {
                List<ObjectFragment> inlines = fragment.EnsureInlines(inlineCount);

                for (int q = 0; q < inlineCount; q++)
                {
                    InlineObject inline = inlineObjects[q];
                    var objectRect = inline.ObjectRect;
                    if (objectRect != null)
                    {
                        ObjectFragment objectFragment = null;
                        SharedObject shared = (SharedObject)inline.Object;
                        switch (shared.Kind)
                        {
                                case ShapeKind.Group:
                                    objectFragment = new GroupShapeFragment((SharedGroupShape)shared);
                                    break;
                            case ShapeKind.Picture2:
                                objectFragment = new PictureFragment((SharedPicture)shared);
                                break;
                            case ShapeKind.Shape2:
                                objectFragment = new ShapeFragment((SharedShape)shared);
                                break;
                        }
                        if (objectFragment != null)
                        {
                            Layout.LayoutRect objectLayoutRect = objectFragment.AttachToPage(page);
                            // In reversed flow, width and height are swapped, and the object's
                            // left offset becomes a distance above the fragment's bottom edge.
                            if (!cursor.IsReversed)
                            {
                                objectLayoutRect.SetWidth(objectRect.Width);
                                objectLayoutRect.SetHeight(objectRect.Height);
                                objectLayoutRect.SetLeft(fragmentRect, Layout.AnchorParam.Left, objectRect.Left);
                                objectLayoutRect.SetTop(fragmentRect, Layout.AnchorParam.Top, objectRect.Top);
                            }
                                else
                            {
                                objectLayoutRect.SetWidth(objectRect.Height);
                                objectLayoutRect.SetHeight(objectRect.Width);
                                objectLayoutRect.SetBottom(fragmentRect, Layout.AnchorParam.Left, -objectRect.Left);
                                objectLayoutRect.SetLeft(fragmentRect, Layout.AnchorParam.Top, objectRect.Top);
                            }

                            inlines.Add(objectFragment);
                           
                            objectFragment.PrepareRender(this);
                        }
                    }
                }
            }

            // Anchored objects use their content rect and go to the page's below-text, above-text
            // or inline list, according to the shared object's flags.
            IReadOnlyList<AnchoredObject> anchoredObjects = layout.AnchoredObjects;
            int anchoredCount = anchoredObjects.Count;
            if (anchoredCount > 0)
            {
                List<ObjectFragment> objects = fragment.EnsureObjects(anchoredCount);

                for (int z = 0; z < anchoredCount; z++)
                {
                    AnchoredObject anchored = anchoredObjects[z];
                    var contentRect = anchored.ContentObjectRect;

                    if (contentRect != null)
                    {
                        ObjectFragment objectFragment = null;
                        SharedObject shared = (SharedObject)anchored.Object;
                        switch (shared.Kind)
                        {
                            case ShapeKind.Group:
                                objectFragment = new GroupShapeFragment((SharedGroupShape)shared);
                                break;
                            case ShapeKind.Picture2:
                                objectFragment = new PictureFragment((SharedPicture)shared);
                                break;
                            case ShapeKind.Shape2:
                                objectFragment = new ShapeFragment((SharedShape)shared);
                                break;
                        }
                        if (objectFragment != null)
                        {
                            Layout.LayoutRect objectLayoutRect = objectFragment.AttachToPage(page);
                            if (!cursor.IsReversed)
                            {
                                objectLayoutRect.SetWidth(contentRect.Width);
                                objectLayoutRect.SetHeight(contentRect.Height);

                                // Positions under the threshold follow the fragment; the others
                                // are set against a null reference.
                                if ((int)anchored.HorizontalPosition < FirstPageRelativePosition)
                                {
                                    objectLayoutRect.SetLeft(fragmentRect, Layout.AnchorParam.Left, contentRect.Left);
                                }
                                else
                                {
                                    objectLayoutRect.SetLeft(null, Layout.AnchorParam.Left, contentRect.Left);
                                }

                                if ((int)anchored.VerticalPosition < FirstPageRelativePosition)
                                {
                                    objectLayoutRect.SetTop(fragmentRect, Layout.AnchorParam.Top, contentRect.Top);
                                }
                                else
                                {
                                    objectLayoutRect.SetTop(null, Layout.AnchorParam.Top, contentRect.Top);
                                }
                            }
                                else
                            {
                                objectLayoutRect.SetWidth(contentRect.Height);
                                objectLayoutRect.SetHeight(contentRect.Width);

                                if ((int)anchored.HorizontalPosition < FirstPageRelativePosition)
                                {
                                    objectLayoutRect.SetBottom(fragmentRect, Layout.AnchorParam.Left, -contentRect.Left);
                                }
                                else
                                {
                                    objectLayoutRect.SetBottom(null, Layout.AnchorParam.Bottom, -contentRect.Left);
                                }

                                if ((int)anchored.VerticalPosition < FirstPageRelativePosition)
                                {
                                    objectLayoutRect.SetLeft(fragmentRect, Layout.AnchorParam.Top, contentRect.Top);
                                }
                                else
                                {
                                    objectLayoutRect.SetLeft(null, Layout.AnchorParam.Left, contentRect.Top);
                                }
                            }

                            if (shared.BelowText)
                            {
                                page.EnsureBelowTextObjects().Add(objectFragment);
                            }       
                            else if (shared.AboveText)
                            {
                                page.EnsureAboveTextObjects().Add(objectFragment);
                            }
                            else
                            {
                                page.EnsureInlineObjects().Add(objectFragment);
                            }

                            objects.Add(objectFragment);

                            objectFragment.PrepareRender(this);
                        }
                    }
                }
            }

            // Resolves the new constraints before the cursor records this fragment as the
            // reference for the next one.
            page.PerformLayout();

            cursor.FragmentRect = fragmentRect;
            cursor.Fragment = fragment;
            // The block list is what AvoidObjectOverlap and SpreadBlocksVertically scan later.
            column.Blocks.Add(fragment);

            cursor.IsSectionStart = true;

            return fragment;
        }

        /// <summary>
        /// Called before leaving a column. With Both alignment the column's blocks are spread
        /// first, and then three flags are cleared on the column's last text fragment; other block
        /// types and empty columns are left alone.
        /// </summary>
        static void ClearLastFragmentFlags(PageCursor cursor)
        {
            if (cursor.TextAlignment == Word.VerticalAlignment.Both)
            {
                SpreadBlocksVertically(cursor);
            }

            List<BlockElement> blocks = cursor.CurrentColumn.Blocks;
            int last = blocks.Count - 1;
            if (last >= 0)
            {
                TextFragment text = blocks[last] as TextFragment;
                if (text != null)
                {
                    text.IsHidden = false;
                    text.IsBreak = false;
                    text.IsLastInLine = false;
                }
            }
        }

        /// <summary>
        /// Finishes the current column: it optionally empties the queue, applies bottom or center
        /// alignment handling, and adds line numbers for the cursor's region. It restarts numbering
        /// at StartNumber when the region restarts each page and is not finished, and resets the
        /// cursor's Cursor field to 0.
        /// </summary>
        void FinishColumn(PageCursor cursor, bool clear)
        {
            if (clear)
            {
                pendingFragments.Clear();
            }

            ColumnRegion region = cursor.Region;

            switch (cursor.TextAlignment)
            {
                case Word.VerticalAlignment.Bottom:
                    BalanceColumns(cursor);
                    break;
                case Word.VerticalAlignment.Center:
                    PlaceBeforeAfterFrames(cursor);
                    break;
            }

            if (region != null)
            {
                AddLineNumbers(cursor, region);

                if (!region.IsFinished && region.RestartEachPage)
                {
                    region.LineNumber = region.StartNumber;
                }
            }

            cursor.Cursor = 0;
        }

        /// <summary>
        /// Spreads the column's blocks so that they fill its height (or width in vertical flow), by
        /// shifting each block after the first. Nothing changes when any block EndsNewPage, when
        /// fewer than 2 blocks take part, or when the content already overflows.
        /// </summary>
        static void SpreadBlocksVertically(PageCursor cursor)
        {
            List<BlockElement> blocks = cursor.CurrentColumn.Blocks;
            int count = blocks.Count;
            int spreadCount = count;
            // bottom starts at the column top and becomes the lowest block edge; blocks that start
            // a new page do not count toward the gaps.
            float bottom = cursor.CurrentColumn.Rect.P0Y;
            for (int n = 0; n < count; ++n)
            {
                BlockElement block = blocks[n];
                if (block.StartsNewPage)
                {
                    spreadCount--;
                }
                else if (block.EndsNewPage)
                {
                    return;
                }
                bottom = Math.Max(bottom, block.Rect.P2Y);
            }

            if (spreadCount < 2)
            {
                return;
            }

            Layout.LayoutRect columnRect = cursor.CurrentColumn.Rect;
            if (!cursor.IsVertical)
            {
                // Example: column bottom 700, content bottom 640 and 4 spreading blocks give a gap
                // of 20, so the second, third and fourth blocks move down by 20, 40 and 60.
                float gap = (columnRect.P2Y - bottom) / (spreadCount - 1);
                if (gap < 0)
                {
                    return;
                }

                int index = 0;
                for (int m = 0; m < count; ++m)
                {
                    TextFragment text = blocks[m] as TextFragment;
                    if (text != null)
                    {
                        if (index > 0)
                        {
                            // The content rect moves by the accumulated amount, gap times index,
                            // because it holds an absolute position.
                            text.ContentRect.Y += gap * index;

                            List<ObjectRect> objectRects = text.ObjectRects;
                            if (objectRects != null)
                            {
                                int objectCount = objectRects.Count;
                                for (int q = 0; q < objectCount; q++)
                                {
                                    ObjectRect objectRect = objectRects[q];
                                    // Only objects positioned relative to the fragment move with
                                    // it.
                                    if ((int)((AnchoredObject)objectRect.Tag).VerticalPosition < FirstPageRelativePosition)
                                        objectRect.Y += gap * index;
                                }
                            }

                            // Each top constraint is relative to the previous block's bottom, so
                            // adding one gap per block gives the accumulated shift.
                            Layout.PositionConstraint constraint = text.Rect.GetPositionConstraint(Layout.TargetParam.Top);
                            constraint.Offset += gap;
                        }
                        index++;
                    }
                    else
                    {
                        TableFragment table = blocks[m] as TableFragment;
                        if (table != null)
                        {
                            if (index > 0)
                            {
                                // A table that starts a new page keeps its clip rect and does not
                                // advance the index, so blocks after it keep their spacing.
                                if (!table.StartsNewPage)
                                {
                                    table.ClipRect.Y += gap * index;
                                }

                                Layout.PositionConstraint constraint = table.Rect.GetPositionConstraint(Layout.TargetParam.Top);
                                constraint.Offset += gap;
                            }
                            if (!table.StartsNewPage)
                            {
                                index++;
                            }
                        }
                    }
                }
            }
            else
            {
                // In vertical flow, the free space is the distance from the column's left edge to
                // the last fragment's left edge. It is negative when space remains, and it is
                // spread leftward.
                Layout.LayoutRect previousRect = cursor.FragmentRect;
                float gap;
                if (!cursor.IsReversed)
                {
                    gap = (columnRect.P0X - previousRect.P0X);
                }
                else
                {
                    gap = (previousRect.P0Y - columnRect.P0Y);
                }

                if (gap >= 0f)
                {
                    return;
                }

                // Example: column left 50, last fragment left 110 and 4 blocks give -60 / 3 = -20,
                // so blocks 1 to 3 move left by 20, 40 and 60.
                gap /= count - 1;

                for (int r = 1; r < count; ++r)
                {
                    TextFragment text = blocks[r] as TextFragment;
                    if (text != null)
                    {
                        text.ContentRect.X += gap * r;

                        List<ObjectRect> objectRects = text.ObjectRects;
                        if (objectRects != null)
                        {
                            int objectCount = objectRects.Count;
                            for (int v = 0; v < objectCount; ++v)
                            {
                                ObjectRect objectRect = objectRects[v];
                                if ((int)((AnchoredObject)objectRect.Tag).HorizontalPosition < FirstPageRelativePosition)
                                    objectRect.X += gap * r;
                            }
                        }

                        // The right constraint links to the previous fragment's left edge, so
                        // adding one gap per block accumulates, as in horizontal flow.
                        Layout.PositionConstraint constraint = text.Rect.GetPositionConstraint(Layout.TargetParam.Right);
                        constraint.Offset += gap;
                    }
                }
            }

            // Re-resolves the changed constraints so the page's rects reflect the new offsets.
            Page page = cursor.CurrentPage.Page;
            page.PerformLayout();
        }
    }
}
