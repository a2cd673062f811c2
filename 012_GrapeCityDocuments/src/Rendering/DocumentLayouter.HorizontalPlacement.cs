/*
 * Places a queue of layout items (column and section breaks, paragraphs, tables and table cells)
 * into the page columns tracked by a PageCursor, and works out bounds and horizontal offsets for
 * objects anchored to paragraphs. LayoutFragments walks the items in order. Paragraph text is
 * split piece by piece across columns, and tables are retried in successive columns until they fit
 * or a retry budget runs out. Finished pieces go into pendingFragments or are added to the current
 * page as text fragments. When the cursor is locked, the keep-with-next chain is queued and handed
 * to LayoutBlocks. After a paragraph piece overflows into a new column, PlaceAnchoredObjects sets
 * each anchored object's bounds and then its horizontal offset, with isReversed making the
 * horizontal axis run along the page height.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  internal partial class DocumentLayouter
  {
    /// <summary>
    /// Consumes the given list. Every item is handled in order, and the list is cleared at the end,
    /// so callers must not rely on its contents afterwards. An empty list only reaches the Clear
    /// call.
    /// </summary>
    private void LayoutFragments(List<LayoutItemBase> items, PageCursor cursor)
    {
      // Inclusive upper index. For an empty list it is -1, so the loop body never runs.
      int last = items.Count - 1;
      for (int index = 0; index <= last; ++index)
      {
        LayoutItemBase item = items[index];
        LayoutItemKind kind = item.Kind;
        switch (kind)
        {
          // If the cursor's next column index is 0, the current column is finished outright.
          // Otherwise the break item itself is queued. In both cases the cursor then advances one
          // column.
          case LayoutItemKind.ColumnBreak:
            DocumentLayouter.ClearLastFragmentFlags(cursor);
            cursor.IsSectionStart = true;
            if (cursor.NextColumnIndex == 0)
              this.FinishColumn(cursor, true);
            else
              this.pendingFragments.Add(item);
            cursor.MoveToNextColumn(true);
            break;
          // A section break always finishes the current column before the cursor moves to the next
          // section.
          case LayoutItemKind.SectionBreak:
            DocumentLayouter.ClearLastFragmentFlags(cursor);
            cursor.IsSectionStart = true;
            this.FinishColumn(cursor, true);
            cursor.AdvanceSection();
            break;
          case LayoutItemKind.Text2:
            ParagraphLayoutItem paragraph = (ParagraphLayoutItem) item;
            GrapeCity.Documents.Text.TextLayout textLayout = paragraph.TextLayout;
            // Only a negative first-line indent widens the split bounds. A FirstLineIndent of -18
            // gives -18, while 12 gives 0. For right-to-left text that amount is moved to the
            // right side.
            float leftIndent = Math.Min(textLayout.FirstLineIndent, 0.0f);
            float rightIndent = 0.0f;
            if (textLayout.RightToLeft)
            {
              rightIndent = leftIndent;
              leftIndent = 0.0f;
            }
            GrapeCity.Documents.Word.ParagraphFormat format = paragraph.Formatting;
            GrapeCity.Documents.Word.Indentation indentation = format.Indentation;
            GrapeCity.Documents.Text.TextSplitOptions options = DocumentLayouter.CreateSplitOptions(textLayout, paragraph, cursor, leftIndent, rightIndent);
            // Retry budget for passes that do not produce a Split result. Because of short-circuit
            // evaluation below, Split passes never decrement it.
            int attempts = 20;
            // Gathers every piece of this paragraph placed before the column is finished into one
            // queued item. It is reset to null whenever FinishColumn runs, so a new item is queued
            // after that.
            ParagraphLayoutItem target = null;
            while (true)
            {
              GrapeCity.Documents.Word.Layout.Page page = cursor.NextPage.Page;
              // Recomputed on each pass, because the cursor's next page or column changes between
              // passes and so do the flow objects the text must avoid.
              options.RestObjectRects = cursor.NextPage.CollectFlowObjects(paragraph);
              DocumentLayouter.SetRestLayoutBounds(options, cursor, page, indentation, leftIndent, rightIndent, textLayout.RightToLeft);
              GrapeCity.Documents.Text.TextLayout rest;
              GrapeCity.Documents.Text.SplitResult result = textLayout.Split(options, out rest);
              // When the whole paragraph fits but must stay with what follows, tables are skipped
              // and only the first non-table item is tried with FitFragment. If that item does not
              // fit, the last line is split off so it moves on with the next item. This happens
              // unless the paragraph is a single line on an empty page.
              if (paragraph.KeepWithNext && result == GrapeCity.Documents.Text.SplitResult.FitAll)
              {
                for (int next = index + 1; next <= last; ++next)
                {
                  LayoutItemBase nextItem = items[next];
                  if (nextItem.Kind != LayoutItemKind.Table)
                  {
                    if (!FitFragment(nextItem, textLayout, options, cursor) && (textLayout.Lines.Count != 1 || !cursor.IsPageEmpty()))
                    {
                      result = SplitAtLastLine(textLayout, ref rest, options, cursor);
                      break;
                    }
                    break;
                  }
                }
              }
              else if (result == GrapeCity.Documents.Text.SplitResult.CannotSplit && cursor.IsPageEmpty() && (textLayout.ObjectRects.Count == 0 && !textLayout.HasAnchors))
              {
                // Nothing fits even on an empty page, and the paragraph has no object rects or
                // anchors, so moving on would not help. The layout is rerun without a height limit
                // or exclusions and treated as fully fitting. Its ObjectRects are then set from
                // Licensing.objectRects.
                textLayout.ObjectRects = null;
                textLayout.MaxHeight = null;
                textLayout.PerformLayout(false);
                textLayout.ObjectRects = Licensing.objectRects;
                result = GrapeCity.Documents.Text.SplitResult.FitAll;
              }
              // A CannotSplit result skips placement entirely and falls through to the column
              // advance below.
              if (result != GrapeCity.Documents.Text.SplitResult.CannotSplit)
              {
                if (target != null)
                  target.AddTextLayout(textLayout);
                else
                  this.pendingFragments.Add(target = new ParagraphLayoutItem(textLayout, paragraph));
                DocumentLayouter.AvoidObjectOverlap(cursor, textLayout, true);
                // On a locked cursor, splitting stops. Any rest goes into the same target so the
                // paragraph stays whole. Then, while the current item has KeepWithNext, the next
                // item is queued; that repeats for as long as each newly queued item also has
                // KeepWithNext.
                if (cursor.IsLocked)
                {
                  if (result == GrapeCity.Documents.Text.SplitResult.Split)
                    target.AddTextLayout(rest);
                  while (index < last && item.KeepWithNext)
                  {
                    ++index;
                    item = items[index];
                    if (item.Kind != LayoutItemKind.SectionBreak && item.Kind != LayoutItemKind.ColumnBreak)
                    {
                      this.pendingFragments.Add(item);
                    }
                    else
                    {
                      // Steps back so the outer loop's increment lands on the break item again and
                      // handles it as a normal break.
                      --index;
                      break;
                    }
                  }
                  // Queued items are handed to LayoutBlocks, and the paragraph loop ends. The
                  // outer loop resumes after the last item queued above.
                  this.LayoutBlocks(cursor, true);
                  break;
                }
                // Strips this piece's anchored objects from the paragraph before the piece becomes
                // a page fragment.
                paragraph.RemoveAnchoredObjects(textLayout.AnchoredObjects);
                GrapeCity.Documents.Word.Layout.TextFragment textFragment = this.AddTextFragment(cursor, textLayout, paragraph);
                // The page's pending objects are attached to the fragment before
                // MergePendingObjects folds them into the page, so this order matters.
                textFragment.ObjectRects = cursor.CurrentPage.PendingObjects;
                cursor.CurrentPage.MergePendingObjects();
                // A full fit ends the paragraph. A Split result continues with the rest in the
                // next column.
                if (result == GrapeCity.Documents.Text.SplitResult.FitAll)
                  break;
              }
              DocumentLayouter.ClearLastFragmentFlags(cursor);
              if (cursor.NextColumnIndex == 0)
              {
                this.FinishColumn(cursor, true);
                target = null;
              }
              // When the pass did not split and budget remains, ApplyRestLayout re-prepares the
              // same layout for the next column instead of switching to rest. In that case
              // anchored objects are not placed again.
              bool restarted = false;
              if (result == GrapeCity.Documents.Text.SplitResult.Split || --attempts <= 0)
              {
                textLayout = rest;
              }
              else
              {
                DocumentLayouter.ApplyRestLayout(textLayout, cursor, options, paragraph);
                restarted = true;
              }
              cursor.MoveToNextColumn(true);
              if (!restarted)
                DocumentLayouter.PlaceAnchoredObjects(paragraph, cursor, 0.0f, 0.0f);
            }
            break;
          case LayoutItemKind.Table:
            TableFragmentItem tableItem = (TableFragmentItem) item;
            GrapeCity.Documents.Word.Layout.TableFragment tableFragment = tableItem.Fragment;
            // Twenty bound tests at most, with a column advance after each of the first nineteen
            // failures. After the twentieth failure the table is dropped from this pass without
            // being queued.
            int tableAttempts = 20;
            bool placed = false;
            do
            {
              GrapeCity.Documents.Layout.LayoutRect rect = cursor.CurrentColumn.Rect;
              // Column width along X. For example, P0X 72 and P1X 540 give 468.
              float width = rect.P1X - rect.P0X;
              DocumentLayouter.SetFragmentWidth(tableFragment, width);
              if (this.TestFragmentBounds(tableFragment, cursor))
              {
                this.pendingFragments.Add(tableItem);
                DocumentLayouter.TrackTableRect(cursor, tableItem, true);
                // On a locked cursor the table stays queued and LayoutBlocks takes over. The break
                // leaves the do loop even though placed is still false.
                if (cursor.IsLocked)
                {
                  this.LayoutBlocks(cursor, true);
                  break;
                }
                this.LayoutTableFragment(tableFragment, cursor);
                cursor.IsSectionStart = true;
                placed = true;
              }
              else
              {
                if (--tableAttempts != 0)
                {
                  DocumentLayouter.ClearLastFragmentFlags(cursor);
                  if (cursor.NextColumnIndex == 0)
                    this.FinishColumn(cursor, true);
                  cursor.MoveToNextColumn(true);
                }
                else
                  break;
              }
            }
            while (!placed);
            break;
          case LayoutItemKind.Table2:
            TableCellItem cellItem = (TableCellItem) item;
            GrapeCity.Documents.Word.Layout.TableFragment cellFragment = cellItem.Fragment;
            // Row range reset before the first try of this cell item.
            cellItem.FirstRowIndex = 0;
            cellItem.LastRowIndex = 0;
            bool cellPlaced = false;
            int cellAttempts = 20;
            do
            {
              // A null region means no try is made in this column, and the pass counts as a
              // failure.
              RectangleBounds bounds = DocumentLayouter.CreateClipRegion(cursor);
              if (bounds != null)
              {
                DocumentLayouter.SetFragmentWidth(cellFragment, bounds.Width);
                cellFragment.ComputeBreakInfo(cellItem);
                // Without a Widths list the region is a single area. It is tried only when its
                // height reaches cellItem.KeepWithNext. The ++cellAttempts cancels the decrement
                // below when this try fails, so such a try does not use up the budget.
                if (bounds.Widths == null)
                {
                  if (bounds.Height >= cellItem.KeepWithNext)
                  {
                    cellPlaced = this.TryLayoutTable(cellItem, bounds, cursor);
                    cursor.IsSectionStart = true;
                    ++cellAttempts;
                  }
                }
                else
                {
                  // Widths holds (top, bottom) pairs of free vertical gaps. The first pass takes
                  // the topmost gap at least RightOffset high. For [0,100,200,500] with
                  // RightOffset 250, the 100-high gap is skipped and the gap from 200 to 500 is
                  // used.
                  List<float> widths = bounds.Widths;
                  for (int gap = 0; gap < widths.Count; gap += 2)
                  {
                    float top = widths[gap];
                    float bottom = widths[gap + 1];
                    if (bottom - top >= cellItem.RightOffset)
                    {
                      bounds.top = top;
                      bounds.bottom = bottom;
                      cellPlaced = this.TryLayoutTable(cellItem, bounds, cursor);
                      cursor.IsSectionStart = true;
                      // Emptying the list means the fallback pass below finds nothing. A failed
                      // try from this pass therefore goes straight to the column advance.
                      widths.Clear();
                      break;
                    }
                  }
                  if (!cellPlaced)
                  {
                    // Fallback used only when no gap met RightOffset. It scans from the bottom for
                    // the first gap whose height reaches KeepWithNext, and, like the single-region
                    // case, does not use up the budget.
                    for (int gap = widths.Count - 2; gap >= 0; gap -= 2)
                    {
                      float top = widths[gap];
                      float bottom = widths[gap + 1];
                      if (bottom - top >= cellItem.KeepWithNext)
                      {
                        bounds.top = top;
                        bounds.bottom = bottom;
                        cellPlaced = this.TryLayoutTable(cellItem, bounds, cursor);
                        cursor.IsSectionStart = true;
                        ++cellAttempts;
                        break;
                      }
                    }
                  }
                }
              }
              if (cellPlaced)
              {
                this.pendingFragments.Add(cellItem);
              }
              else
              {
                if (--cellAttempts != 0)
                {
                  DocumentLayouter.ClearLastFragmentFlags(cursor);
                  if (cursor.NextColumnIndex == 0)
                  {
                    // Before the column is finished, LastRowIndex is carried into FirstRowIndex.
                    cellItem.FirstRowIndex = cellItem.LastRowIndex;
                    this.FinishColumn(cursor, true);
                  }
                  cursor.MoveToNextColumn(true);
                }
                else
                  break;
              }
            }
            while (!cellPlaced);
            break;
        }
      }
      // Every item has been handled, so the list is emptied for the caller.
      items.Clear();
    }

    /// <summary>
    /// Places the paragraph's anchored objects on the cursor's current page, using the cursor's
    /// vertical and reversed flags. LayoutFragments calls it with zero offsets after a paragraph
    /// piece moves to a new column.
    /// </summary>
    private static void PlaceAnchoredObjects(ParagraphLayoutItem paragraph, PageCursor cursor, float offsetX, float offsetY)
    {
      DocumentLayouter.PositionAnchoredObjects(paragraph, cursor.CurrentPage, cursor.IsVertical, cursor.IsReversed, offsetX, offsetY);
    }

    /// <summary>
    /// A null object list returns at once. For each object, the bounds are set first when the keep
    /// flags ask for them, then IsAnchored picks the horizontal method and IsHidden picks the
    /// vertical one. When reversed, the horizontal axis runs along the page height, so Y extents
    /// are mirrored. Page height 792 with content P0Y 72 and P2Y 720 gives MinLeft 72 and MaxRight
    /// 720.
    /// </summary>
    private static void PositionAnchoredObjects(ParagraphLayoutItem paragraph, PageAnchorState state, bool isVertical, bool isReversed, float offsetX, float offsetY)
    {
      List<GrapeCity.Documents.Text.AnchoredObject> anchoredObjects = paragraph.AnchoredObjects;
      if (anchoredObjects == null)
        return;
      GrapeCity.Documents.Word.Layout.Page page = state.Page;
      GrapeCity.Documents.Layout.LayoutRect layoutRect = state.ContentRect;
      for (int index = 0; index < anchoredObjects.Count; ++index)
      {
        GrapeCity.Documents.Text.AnchoredObject anchoredObject = anchoredObjects[index];
        GrapeCity.Documents.Word.Layout.SharedObject shape = (GrapeCity.Documents.Word.Layout.SharedObject) anchoredObject.Object;
        if (anchoredObject.KeepInHorizontalBounds)
        {
          HorizontalRelativeTo relativeTo = shape.HeadEnd;
          // Column, or Character on a vertical page, bounds the object to the content rect.
          // Anything else allows the full page width, or the full height when reversed.
          if (relativeTo == HorizontalRelativeTo.Column || isVertical && relativeTo == HorizontalRelativeTo.Character)
          {
            if (!isReversed)
            {
              anchoredObject.MinLeft = layoutRect.P0X;
              anchoredObject.MaxRight = layoutRect.P1X;
            }
            else
            {
              anchoredObject.MinLeft = page.Height - layoutRect.P2Y;
              anchoredObject.MaxRight = page.Height - layoutRect.P0Y;
            }
          }
          else
          {
            anchoredObject.MinLeft = 0.0f;
            anchoredObject.MaxRight = isReversed ? page.Height : page.Width;
          }
        }
        if (anchoredObject.KeepInVerticalBounds)
        {
          HorizontalRelativeTo verticalRelativeTo = shape.TailEnd;
          // Vertical bounds use the content rect for Column, or for Character on a non-vertical
          // page. When reversed, the X extents serve as top and bottom, and the page width is the
          // full range.
          if (verticalRelativeTo == HorizontalRelativeTo.Column || !isVertical && verticalRelativeTo == HorizontalRelativeTo.Character)
          {
            if (!isReversed)
            {
              anchoredObject.MinTop = layoutRect.P0Y;
              anchoredObject.MaxBottom = layoutRect.P2Y;
            }
            else
            {
              anchoredObject.MinTop = layoutRect.P0X;
              anchoredObject.MaxBottom = layoutRect.P1X;
            }
          }
          else
          {
            anchoredObject.MinTop = 0.0f;
            anchoredObject.MaxBottom = isReversed ? page.Width : page.Height;
          }
        }
        // With IsAnchored, OffsetX is read as a percentage. Otherwise it is read as an absolute
        // distance that is added to an edge.
        if (shape.IsAnchored)
          DocumentLayouter.ApplyHorizontalAlignment(anchoredObject, shape, state, isReversed);
        else
          DocumentLayouter.ApplyHorizontalPlacement(anchoredObject, shape, state, isReversed, offsetX);
        if (shape.IsHidden)
          DocumentLayouter.ApplyVerticalAlignment(anchoredObject, shape, state, isReversed);
        else
          DocumentLayouter.PlaceAnchoredObjectVertically(anchoredObject, shape, state, isReversed, offsetY);
      }
    }

    /// <summary>
    /// Starts from OffsetX as an absolute offset and adds the reference edge chosen by the
    /// relativeTo and alignment pair. Outside and inside margins, and the two alignment aliases,
    /// are first resolved by page parity. Combinations not listed leave HorizontalPosition as it
    /// was.
    /// </summary>
    private static void ApplyHorizontalPlacement(GrapeCity.Documents.Text.AnchoredObject anchoredObject, GrapeCity.Documents.Word.Layout.SharedObject shape, PageAnchorState state, bool isReversed, float offset)
    {
      GrapeCity.Documents.Layout.LayoutRect rect = state.BorderRect;
      anchoredObject.HorizontalOffset = shape.OffsetX;
      // Parity test on PageIndex. An index of 1 sets isEvenPage, and so does any other odd index.
      bool isEvenPage = (state.PageIndex & 1) != 0;
      HorizontalRelativeTo relativeTo = shape.HeadEnd;
      if (relativeTo == HorizontalRelativeTo.OutsideMargin)
        relativeTo = isEvenPage ? HorizontalRelativeTo.LeftMargin : HorizontalRelativeTo.RightMargin;
      else if (relativeTo == HorizontalRelativeTo.InsideMargin)
        relativeTo = isEvenPage ? HorizontalRelativeTo.RightMargin : HorizontalRelativeTo.LeftMargin;
      AlignmentKind alignment = shape.Outline;
      if (alignment == AlignmentKind.MarginAlias)
        alignment = isEvenPage ? AlignmentKind.Margin : AlignmentKind.Paragraph2;
      else if (alignment == AlignmentKind.ParagraphAlias)
        alignment = isEvenPage ? AlignmentKind.Paragraph2 : AlignmentKind.Margin;
      switch (relativeTo)
      {
        // Column positions are content-relative, so the offset stays at OffsetX and the edge is
        // left to the text layout.
        case HorizontalRelativeTo.Column:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.ContentLeftIn;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.ContentLeftOut;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.ContentRightIn;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.ContentRightOut;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.ContentCenter;
              break;
          }
          break;
        case HorizontalRelativeTo.Character:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.CharLeftIn;
              // Only this case subtracts the caller's offset. PlaceAnchoredObjects passes 0, so
              // from there nothing changes.
              anchoredObject.HorizontalOffset -= offset;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.CharLeftOut;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.CharRightIn;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.CharRightOut;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.CharCenter;
              break;
          }
          break;
        case HorizontalRelativeTo.Margin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              // With P0X 72 and OffsetX 10, the offset becomes 82. When reversed, page height 792
              // minus P2Y 720 adds the same 72.
              anchoredObject.HorizontalOffset += !isReversed ? rect.P0X : state.Page.Height - rect.P2Y;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P0X : state.Page.Height - rect.P2Y;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P1X : state.Page.Height - rect.P0Y;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P1X : state.Page.Height - rect.P0Y;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedCenter;
              // The midpoint of the border rect. With P0X 72 and P1X 540, 306 is added to OffsetX.
              anchoredObject.HorizontalOffset += !isReversed ? (rect.P0X + rect.P1X) * 0.5f : state.Page.Height - (rect.P0Y + rect.P2Y) * 0.5f;
              break;
          }
          break;
        case HorizontalRelativeTo.Page:
          switch (alignment)
          {
            // The Margin and Page2 alignments keep OffsetX as it is. Paragraph2 and Line add the
            // full page width (height when reversed), and Character adds half of it.
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? state.Page.Width : state.Page.Height;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              anchoredObject.HorizontalOffset += !isReversed ? state.Page.Width : state.Page.Height;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedCenter;
              anchoredObject.HorizontalOffset += !isReversed ? state.Page.Width * 0.5f : state.Page.Height * 0.5f;
              break;
          }
          break;
        case HorizontalRelativeTo.LeftMargin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P0X : state.Page.Height - rect.P2Y;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P0X : state.Page.Height - rect.P2Y;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedCenter;
              // Halfway across the left margin. With P0X 72, 36 is added.
              anchoredObject.HorizontalOffset += !isReversed ? rect.P0X * 0.5f : (state.Page.Height - rect.P2Y) * 0.5f;
              break;
          }
          break;
        case HorizontalRelativeTo.RightMargin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P1X : state.Page.Height - rect.P0Y;
              break;
            case AlignmentKind.Page2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? rect.P1X : state.Page.Height - rect.P0Y;
              break;
            case AlignmentKind.Paragraph2:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
              anchoredObject.HorizontalOffset += !isReversed ? state.Page.Width : state.Page.Height;
              break;
            case AlignmentKind.Line:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
              anchoredObject.HorizontalOffset += !isReversed ? state.Page.Width : state.Page.Height;
              break;
            case AlignmentKind.Character:
              anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedCenter;
              // Not reversed, this is the midpoint between the right content edge and the page
              // edge. With P1X 540 and width 612, 576 is added.
              anchoredObject.HorizontalOffset += !isReversed ? (rect.P1X + state.Page.Width) * 0.5f : state.Page.Height - rect.P0Y * 0.5f;
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Treats OffsetX as a percentage of the chosen span. The aliases resolve to Margin or Page2
    /// here, not to Paragraph2 as in the absolute placement method.
    /// </summary>
    private static void ApplyHorizontalAlignment(GrapeCity.Documents.Text.AnchoredObject anchoredObject, GrapeCity.Documents.Word.Layout.SharedObject shape, PageAnchorState state, bool isReversed)
    {
      GrapeCity.Documents.Layout.LayoutRect rect = state.BorderRect;
      bool isEvenPage = (state.PageIndex & 1) != 0;
      AlignmentKind alignment = shape.Outline;
      if (alignment == AlignmentKind.MarginAlias)
        alignment = isEvenPage ? AlignmentKind.Margin : AlignmentKind.Page2;
      else if (alignment == AlignmentKind.ParagraphAlias)
        alignment = isEvenPage ? AlignmentKind.Page2 : AlignmentKind.Margin;
      // Margin and Line give a left-anchored position, Page2 and Paragraph2 a right one, and
      // Character a centred one. Other values leave HorizontalPosition as it was.
      switch (alignment)
      {
        case AlignmentKind.Margin:
        case AlignmentKind.Line:
          anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedLeft;
          break;
        case AlignmentKind.Page2:
        case AlignmentKind.Paragraph2:
          anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedRight;
          break;
        case AlignmentKind.Character:
          anchoredObject.HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition.FixedCenter;
          break;
      }
      // OffsetX 25 gives 0.25.
      float percent = shape.OffsetX * 0.01f;
      HorizontalRelativeTo relativeTo = shape.HeadEnd;
      if (relativeTo == HorizontalRelativeTo.OutsideMargin)
        relativeTo = isEvenPage ? HorizontalRelativeTo.LeftMargin : HorizontalRelativeTo.RightMargin;
      else if (relativeTo == HorizontalRelativeTo.InsideMargin)
        relativeTo = isEvenPage ? HorizontalRelativeTo.RightMargin : HorizontalRelativeTo.LeftMargin;
      switch (relativeTo)
      {
        // Margin and every value without its own case measure across the border rect from its left
        // edge. With width 468, 0.25 and P0X 72, the offset is 117 + 72 = 189.
        case HorizontalRelativeTo.Margin:
        default:
          if (!isReversed)
          {
            anchoredObject.HorizontalOffset = rect.Width * percent + rect.P0X;
            break;
          }
          anchoredObject.HorizontalOffset = rect.Height * percent + state.Page.Height - rect.P2Y;
          break;
        case HorizontalRelativeTo.Page:
          if (!isReversed)
          {
            // A page width of 612 at 0.25 gives 153.
            anchoredObject.HorizontalOffset = state.Page.Width * percent;
            break;
          }
          anchoredObject.HorizontalOffset = state.Page.Height * percent;
          break;
        case HorizontalRelativeTo.LeftMargin:
          if (!isReversed)
          {
            // The span is the left margin alone. With P0X 72 at 0.5, the offset is 36.
            anchoredObject.HorizontalOffset = rect.P0X * percent;
            break;
          }
          anchoredObject.HorizontalOffset = (state.Page.Height - rect.P2Y) * percent;
          break;
        case HorizontalRelativeTo.RightMargin:
          if (!isReversed)
          {
            // The span is the right margin, measured from P1X. With width 612, P1X 540 and 0.5,
            // the offset is 36 + 540 = 576.
            anchoredObject.HorizontalOffset = (state.Page.Width - rect.P1X) * percent + rect.P1X;
            break;
          }
          anchoredObject.HorizontalOffset = rect.P0Y * percent + state.Page.Height - rect.P0Y;
          break;
      }
    }
  }
}
