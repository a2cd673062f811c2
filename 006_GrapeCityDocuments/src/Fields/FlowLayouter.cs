/*
 * Flows a queue of layout items (column breaks, page breaks, paragraphs, table rows and table
 * cells) into the columns that a ColumnCursor walks. Each item is positioned through the cursor
 * and queued in pendingItems, and ArrangeBlocks flushes that queue whenever the cursor sits on
 * spare column 0. Paragraphs are split across columns, and table rows and cells are retried column
 * by column. When paragraph content moves on to a new column, PositionAnchors resolves each
 * anchored object's alignment and relative-to target into a HorizontalPosition/VerticalPosition
 * plus an offset in page coordinates. Odd or even page numbers decide inside/outside targets, and
 * isReversed swaps the page's X and Y axes.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using HorizontalPosition = GrapeCity.Documents.Text.HorizontalPosition;
using Indentation = GrapeCity.Documents.Word.Indentation;
using Page = GrapeCity.Documents.Word.Layout.Page;
using SharedObject = GrapeCity.Documents.Word.Layout.SharedObject;
using TableFragment = GrapeCity.Documents.Word.Layout.TableFragment;
using VerticalPosition = GrapeCity.Documents.Text.VerticalPosition;

namespace GrapeCity.Documents.Fields
{
  internal partial class FlowLayouter
  {
    /// <summary>
    /// Consumes items in order and advances the shared cursor as it goes. Every item is either
    /// queued into pendingItems, positioned on a page, or given up on after its retry budget runs
    /// out. The list is cleared before returning.
    /// </summary>
    private void LayoutItems(List<LayoutItem2> items, ColumnCursor cursor)
    {
      // last is captured once, but index can move inside the loop body: the keep-with-next chain
      // in the paragraph case pulls later items forward, and it steps index back when it stops at
      // a break.
      for (int last = items.Count - 1, index = 0; index <= last; ++index)
      {
        LayoutItem2 item = items[index];
        switch (item.Kind)
        {
          // Column break: clears the last-fragment flags and marks the cursor as at a first page.
          // Queued blocks are arranged only on spare column 0; on any other spare column the break
          // item itself is added to pendingItems next to the blocks already waiting there. The
          // cursor then moves to the next column.
          case ItemKind.ColumnBreak:
            ResetLastFragmentFlags(cursor);
            cursor.IsFirstPage = true;
            if (cursor.SpareColumnIndex == 0)
              this.ArrangeBlocks(cursor, true);
            else
              this.pendingItems.Add(item);
            cursor.AdvanceColumn(true);
            break;
          // Page break: unlike a column break, it always arranges the pending blocks before the
          // cursor moves to a new page.
          case ItemKind.PageBreak:
            ResetLastFragmentFlags(cursor);
            cursor.IsFirstPage = true;
            this.ArrangeBlocks(cursor, true);
            cursor.AdvancePage();
            break;
          case ItemKind.Paragraph:
          {
            ParagraphItem paragraph = (ParagraphItem) item;
            TextLayout layout = paragraph.Layout;
            // Only a hanging (negative) first-line indent is kept. For example, FirstLineIndent 12
            // gives 0 and -18 stays -18.
            float firstLineIndent = Math.Min(layout.FirstLineIndent, 0.0f);
            float rightIndent = 0.0f;
            // In right-to-left text the hanging amount is applied on the right side instead, so it
            // moves into rightIndent and the left value becomes 0.
            if (layout.RightToLeft)
            {
              rightIndent = firstLineIndent;
              firstLineIndent = 0.0f;
            }
            Indentation indentation = paragraph.Format.Indentation;
            TextSplitOptions options = CreateSplitOptions(layout, paragraph, cursor, firstLineIndent, rightIndent);
            // Retry budget for passes that end without a split. Each such pass decrements it, and
            // at zero the loop carries on with rest instead of calling CopyLayoutResult again.
            int attempts = 20;
            // Collects every piece of one paragraph into a single queued ParagraphItem. It is
            // reset to null once ArrangeBlocks flushes the queue, so the next piece starts a new
            // item.
            ParagraphItem placed = null;
            while (true)
            {
              // Object rects and margins are recomputed on every pass because AdvanceColumn may
              // have moved the cursor to another column or page since the previous pass.
              Page page = cursor.SparePage.LayoutPage;
              options.RestObjectRects = cursor.SparePage.GetAllRects(paragraph);
              SetRestMargins(options, layout, cursor, page, indentation, firstLineIndent, rightIndent, layout.RightToLeft);
              TextLayout rest;
              // Split fits as much of the layout as the options allow. Any overflow comes back in
              // rest, and the result tells whether everything, part, or nothing fitted.
              SplitResult result = layout.Split(options, out rest);
              // Keep-with-next check: even when the whole paragraph fits, it looks ahead to the
              // next item that is not a table row. If that item would not fit after this
              // paragraph, the paragraph is split again by SplitForKeepWithNext. A one-line
              // paragraph is not re-split when only empty columns precede it.
              if (paragraph.KeepWithNext && result == SplitResult.FitAll)
              {
                for (int next = index + 1; next <= last; ++next)
                {
                  LayoutItem2 nextItem = items[next];
                  // Table rows are skipped in the look-ahead, and the scan stops at the first
                  // other item. If only rows follow, no check is made.
                  if (nextItem.Kind != ItemKind.TableRow)
                  {
                    if (!NextItemFits(nextItem, layout, options, cursor) && (layout.Lines.Count != 1 || !cursor.HasOnlyEmptyPrecedingColumns()))
                      result = SplitForKeepWithNext(layout, ref rest, options, cursor);
                    break;
                  }
                }
              }
              else if (result == SplitResult.CannotSplit && cursor.HasOnlyEmptyPrecedingColumns() && layout.ObjectRects.Count == 0 && !layout.dv)
              {
                layout.ObjectRects = null;
                layout.MaxHeight = null;
                layout.PerformLayout(false);
                // After the unrestricted layout, ObjectRects is set to
                // EffectColors.EmptyObjectRects rather than being left null.
                layout.ObjectRects = EffectColors.EmptyObjectRects;
                result = SplitResult.FitAll;
              }
              if (result != SplitResult.CannotSplit)
              {
                // The first piece creates the queued item wrapping this layout; later pieces from
                // other columns are appended to that same item.
                if (placed != null)
                {
                  placed.AddLayout(layout);
                }
                else
                {
                  placed = new ParagraphItem(layout, paragraph);
                  this.pendingItems.Add(placed);
                }
                // PlaceLayout positions the piece through the cursor. If that leaves a break
                // pending, the paragraph is not turned into a text fragment here; its remainder
                // and followers are queued and the column is finished.
                PlaceLayout(cursor, layout, true);
                if (cursor.IsBreakPending)
                {
                  // On a split, the overflow is added as well, so the whole paragraph travels with
                  // the pending item.
                  if (result == SplitResult.Split)
                    placed.AddLayout(rest);
                  // Pulls following items into pendingItems for as long as each pulled item is
                  // itself keep-with-next. It stops before a page or column break and steps index
                  // back, so the outer loop still handles that break.
                  while (index < last && item.KeepWithNext)
                  {
                    item = items[++index];
                    if (item.Kind == ItemKind.PageBreak || item.Kind == ItemKind.ColumnBreak)
                    {
                      --index;
                      break;
                    }
                    this.pendingItems.Add(item);
                  }
                  // The break below leaves the retry loop, so a pending break ends this
                  // paragraph's processing entirely.
                  this.FinishColumn(cursor, true);
                  break;
                }
                // The anchored objects positioned by this layout are detached from the paragraph
                // before its text fragment is created.
                paragraph.RemoveAnchoredObjects(layout.AnchoredObjects);
                // The fragment takes the page's pending rects before CommitPending runs. Reversing
                // these two calls would hand the fragment the rects as they are after the commit.
                this.CreateTextFragment(cursor, layout, paragraph).ObjectRects = cursor.CurrentPage.PendingRects;
                cursor.CurrentPage.CommitPending();
                // FitAll is done. A Split continues below with the overflow in the next column.
                if (result == SplitResult.FitAll)
                  break;
              }
              // Reached on Split or CannotSplit. The queue is flushed only on spare column 0, and
              // placed is cleared so later pieces start a new queued item.
              ResetLastFragmentFlags(cursor);
              if (cursor.SpareColumnIndex == 0)
              {
                this.ArrangeBlocks(cursor, true);
                placed = null;
              }
              bool retried = false;
              // A split continues with rest. A CannotSplit re-prepares the same layout through
              // CopyLayoutResult for the next column. Because of the short-circuit, only non-split
              // passes spend the budget, and after 20 of them rest is taken instead.
              if (result == SplitResult.Split || --attempts == 0)
              {
                layout = rest;
              }
              else
              {
                CopyLayoutResult(layout, cursor, options, paragraph);
                retried = true;
              }
              cursor.AdvanceColumn(true);
              // Anchors are repositioned against the new column's page only when new content
              // (rest) carries over, not when the same layout is retried.
              if (!retried)
                PositionAnchors(paragraph, cursor, 0.0f, 0.0f);
            }
            break;
          }
          case ItemKind.TableRow:
          {
            // Table row: the fragment is sized to the current column width (P1X - P0X) and placed
            // with TryPlaceTable. On failure the cursor moves to the next column and the row is
            // tried again.
            TableRowItem row = (TableRowItem) item;
            TableFragment fragment = row.Fragment;
            int attempts = 20;
            bool placed = false;
            do
            {
              LayoutRect rect = cursor.CurrentColumn.Rect;
              float width = rect.P1X - rect.P0X;
              SetTableWidth(fragment, width);
              if (this.TryPlaceTable(fragment, cursor))
              {
                this.pendingItems.Add(row);
                UpdateFloatingTableRect(cursor, row, true);
                // A pending break after placement finishes the column and leaves the do-while
                // through break, even though placed is still false.
                if (cursor.IsBreakPending)
                {
                  this.FinishColumn(cursor, true);
                  break;
                }
                // Without a pending break, the fragment is appended, the cursor is marked as at a
                // first page, and placed ends the loop.
                this.AppendTableFragment(fragment, cursor);
                cursor.IsFirstPage = true;
                placed = true;
              }
              else
              {
                // After 20 failed tries the loop gives up without adding the row to pendingItems.
                if (--attempts == 0)
                  break;
                ResetLastFragmentFlags(cursor);
                if (cursor.SpareColumnIndex == 0)
                  this.ArrangeBlocks(cursor, true);
                cursor.AdvanceColumn(true);
              }
            }
            while (!placed);
            break;
          }
          case ItemKind.TableCell:
          {
            TableCellItem cell = (TableCellItem) item;
            TableFragment fragment = cell.Fragment;
            // ColumnIndex and RowSpan start at 0 for each cell. RowSpan's value is copied into
            // ColumnIndex only when blocks are arranged on spare column 0.
            cell.ColumnIndex = 0;
            cell.RowSpan = 0;
            bool placed = false;
            int attempts = 20;
            do
            {
              // GetCellBounds can return null, and that counts as a failed try. When Values is
              // null the bounds describe one region. Otherwise Values is a flat list of start/end
              // pairs.
              GridBounds bounds = GetCellBounds(cursor);
              if (bounds != null)
              {
                SetTableWidth(fragment, bounds.Width);
                fragment.PrepareCell(cell);
                if (bounds.Values == null)
                {
                  // A single region is tried only if its Height is at least cell.PaddingLeft. The
                  // ++attempts cancels the decrement below, so a try that reached
                  // TryLayoutTableRows does not use up the budget.
                  if (bounds.Height >= cell.PaddingLeft)
                  {
                    placed = this.TryLayoutTableRows(cell, bounds, cursor);
                    cursor.IsFirstPage = true;
                    ++attempts;
                  }
                }
                else
                {
                  List<float> ranges = bounds.Values;
                  // First pass, top to bottom: it takes the first gap at least PaddingBottom tall.
                  // For example, with ranges [0,40,100,300] and PaddingBottom 50, the gap 0-40 is
                  // skipped and 100-300 is used.
                  for (int range = 0; range < ranges.Count; range += 2)
                  {
                    float start = ranges[range];
                    float end = ranges[range + 1];
                    if (end - start >= cell.PaddingBottom)
                    {
                      bounds.Top = start;
                      bounds.Bottom = end;
                      placed = this.TryLayoutTableRows(cell, bounds, cursor);
                      cursor.IsFirstPage = true;
                      // Clearing the ranges after a try means the reverse pass below has nothing
                      // to scan, even if that try failed.
                      ranges.Clear();
                      break;
                    }
                  }
                  if (!placed)
                  {
                    // Second pass, bottom to top: it takes the last gap at least PaddingLeft tall.
                    // As with the single region, this try does not consume the budget.
                    for (int range = ranges.Count - 2; range >= 0; range -= 2)
                    {
                      float start = ranges[range];
                      float end = ranges[range + 1];
                      if (end - start >= cell.PaddingLeft)
                      {
                        bounds.Top = start;
                        bounds.Bottom = end;
                        placed = this.TryLayoutTableRows(cell, bounds, cursor);
                        cursor.IsFirstPage = true;
                        ++attempts;
                        break;
                      }
                    }
                  }
                }
              }
              if (placed)
              {
                this.pendingItems.Add(cell);
              }
              else
              {
                // Only forward-pass tries and null bounds spend the budget. After it reaches zero,
                // the cell is left out of pendingItems.
                if (--attempts == 0)
                  break;
                ResetLastFragmentFlags(cursor);
                if (cursor.SpareColumnIndex == 0)
                {
                  cell.ColumnIndex = cell.RowSpan;
                  this.ArrangeBlocks(cursor, true);
                }
                cursor.AdvanceColumn(true);
              }
            }
            while (!placed);
            break;
          }
        }
      }
      // Every item has been consumed by this point, so the list is emptied for reuse by the
      // caller.
      items.Clear();
    }

    /// <summary>
    /// Adapter that positions anchors against the cursor's current page and orientation. The only
    /// call shown passes 0 for both indents.
    /// </summary>
    private static void PositionAnchors(ParagraphItem paragraph, ColumnCursor cursor, float horizontalIndent, float verticalIndent) => FlowLayouter.PositionAnchoredObjects(paragraph, cursor.CurrentPage, cursor.IsVertical, cursor.IsReversed, horizontalIndent, verticalIndent);

    /// <summary>
    /// For each anchored object this first sets the clamp bounds, if requested, and then delegates
    /// to an absolute or percentage placer for each axis. A null AnchoredItems list means nothing
    /// to place.
    /// </summary>
    private static void PositionAnchoredObjects(ParagraphItem paragraph, PageLayoutContext context, bool isVertical, bool isReversed, float horizontalIndent, float verticalIndent)
    {
      List<AnchoredObject> anchoredObjects = paragraph.AnchoredItems;
      if (anchoredObjects == null)
        return;
      Page layoutPage = context.LayoutPage;
      LayoutRect border = context.BorderRect;
      for (int index = 0; index < anchoredObjects.Count; ++index)
      {
        AnchoredObject anchoredObject = anchoredObjects[index];
        SharedObject @object = (SharedObject) anchoredObject.Object;
        // Character-relative targets, and column-relative targets in vertical layouts, clamp to
        // the border rect. All others clamp to the whole page. When reversed, the horizontal axis
        // runs along the page's Y measured from the bottom: with Height 800, P0Y 50 and P2Y 750,
        // the range is 50 to 750.
        if (anchoredObject.KeepInHorizontalBounds)
        {
          RelativeTarget horizontalRelative = @object.HorizontalRelativeTo;
          if (horizontalRelative == RelativeTarget.Character2 || isVertical && horizontalRelative == RelativeTarget.Column2)
          {
            if (!isReversed)
            {
              anchoredObject.MinLeft = border.P0X;
              anchoredObject.MaxRight = border.P1X;
            }
            else
            {
              anchoredObject.MinLeft = layoutPage.Height - border.P2Y;
              anchoredObject.MaxRight = layoutPage.Height - border.P0Y;
            }
          }
          else
          {
            anchoredObject.MinLeft = 0.0f;
            anchoredObject.MaxRight = !isReversed ? layoutPage.Width : layoutPage.Height;
          }
        }
        // Vertical analogue: character-relative targets, and column-relative targets in
        // non-vertical layouts, clamp to the border's Y range, or to its X range when reversed.
        // Otherwise the clamp is the full page height (width when reversed).
        if (anchoredObject.KeepInVerticalBounds)
        {
          RelativeTarget verticalRelative = @object.VerticalRelativeTo;
          if (verticalRelative == RelativeTarget.Character2 || !isVertical && verticalRelative == RelativeTarget.Column2)
          {
            if (!isReversed)
            {
              anchoredObject.MinTop = border.P0Y;
              anchoredObject.MaxBottom = border.P2Y;
            }
            else
            {
              anchoredObject.MinTop = border.P0X;
              anchoredObject.MaxBottom = border.P1X;
            }
          }
          else
          {
            anchoredObject.MinTop = 0.0f;
            anchoredObject.MaxBottom = !isReversed ? layoutPage.Height : layoutPage.Width;
          }
        }
        // Percentage placement replaces the object's offset outright, while absolute placement
        // adds a base coordinate to it.
        if (@object.IsHorizontalPercent)
          FlowLayouter.ApplyHorizontalPercentPlacement(anchoredObject, @object, context, isReversed);
        else
          FlowLayouter.ApplyHorizontalPlacement(anchoredObject, @object, context, isReversed, horizontalIndent);
        if (@object.IsVerticalPercent)
          FlowLayouter.ApplyVerticalPercentPlacement(anchoredObject, @object, context, isReversed);
        else
          FlowLayouter.ApplyVerticalPlacement(anchoredObject, @object, context, isReversed, verticalIndent);
      }
    }

    /// <summary>
    /// Starts from the object's raw HorizontalOffset, resolves inside/outside by page parity, and
    /// then, for each target, picks a HorizontalPosition and adds the target's base X. When
    /// reversed, X is taken as page Height minus a Y edge.
    /// </summary>
    private static void ApplyHorizontalPlacement(
      AnchoredObject anchoredObject,
      SharedObject @object,
      PageLayoutContext context,
      bool isReversed,
      float indent)
    {
      LayoutRect margin = context.MarginRect;
      anchoredObject.HorizontalOffset = @object.HorizontalOffset;
      // The low bit gives parity: page 3 is odd, page 4 is even. On odd pages Inside acts as Start
      // and Outside as End, and the reverse holds on even pages.
      bool isOddPage = (context.PageNumber & 1) > 0;
      AlignmentKind alignment = @object.HorizontalAlignment;
      if (alignment == AlignmentKind.Inside2)
        alignment = isOddPage ? AlignmentKind.Start2 : AlignmentKind.End2;
      else if (alignment == AlignmentKind.Outside2)
        alignment = isOddPage ? AlignmentKind.End2 : AlignmentKind.Start2;
      RelativeTarget relative = @object.HorizontalRelativeTo;
      if (relative == RelativeTarget.InsideMargin2)
        relative = isOddPage ? RelativeTarget.LeftMargin2 : RelativeTarget.RightMargin2;
      else if (relative == RelativeTarget.OutsideMargin2)
        relative = isOddPage ? RelativeTarget.RightMargin2 : RelativeTarget.LeftMargin2;
      switch (relative)
      {
        // Character-relative: only the position kind is set, and the raw offset stays relative to
        // the character.
        case RelativeTarget.Character2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.CharacterLeft;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.CharacterLeftOutside;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.CharacterRight;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.CharacterRightOutside;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.CharacterCenter;
              return;
            default:
              return;
          }
        // Column-relative: only Start adjusts the offset, subtracting the indent passed in.
        case RelativeTarget.Column2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.ColumnLeft;
              anchoredObject.HorizontalOffset -= indent;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.ColumnLeftOutside;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.ColumnRight;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.ColumnRightOutside;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.ColumnCenter;
              return;
            default:
              return;
          }
        // Margin-relative: the base is a margin edge or its midpoint. For example, with P0X 72 and
        // P1X 540, Center2 adds 306 to the offset and End2 adds 540.
        case RelativeTarget.Margin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P0X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P2Y;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P0X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P2Y;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P1X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P0Y;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P1X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P0Y;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += (margin.P0X + margin.P1X) * 0.5f;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - (margin.P0Y + margin.P2Y) * 0.5f;
              return;
            default:
              return;
          }
        // Page-relative: the start edge is 0, so Start2 and CharacterEnd add nothing. End2 and
        // CenterOffset add the full page width (height when reversed), and Center2 adds half of
        // it.
        case RelativeTarget.Page2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += context.LayoutPage.Width;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += context.LayoutPage.Width;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += context.LayoutPage.Width * 0.5f;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height * 0.5f;
              return;
            default:
              return;
          }
        // Left-margin band spans 0 to P0X. End2 and CenterOffset add P0X, and Center2 adds P0X/2,
        // for example 36 for a 72-point margin.
        case RelativeTarget.LeftMargin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P0X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P2Y;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P0X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P2Y;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P0X * 0.5f;
                return;
              }
              anchoredObject.HorizontalOffset += (context.LayoutPage.Height - margin.P2Y) * 0.5f;
              return;
            default:
              return;
          }
        // Right-margin band spans P1X to the page width. The start-side cases add P1X, the
        // end-side cases add the width, and Center2 adds the midpoint: with P1X 540 and Width 612
        // that is 576.
        case RelativeTarget.RightMargin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P1X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P0Y;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += margin.P1X;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P0Y;
              return;
            case AlignmentKind.End2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Right;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += context.LayoutPage.Width;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.HorizontalPosition = HorizontalPosition.Left;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += context.LayoutPage.Width;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height;
              return;
            case AlignmentKind.Center2:
              anchoredObject.HorizontalPosition = HorizontalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.HorizontalOffset += (margin.P1X + context.LayoutPage.Width) * 0.5f;
                return;
              }
              anchoredObject.HorizontalOffset += context.LayoutPage.Height - margin.P0Y * 0.5f;
              return;
            default:
              return;
          }
        default:
          return;
      }
    }

    /// <summary>
    /// Percentage mode: HorizontalOffset is read as a percentage of the target's extent, so 25
    /// becomes 0.25, and the result overwrites the offset. Here inside/outside resolve to
    /// Start2/CharacterEnd, and the alignment only selects Left, Right or Center.
    /// </summary>
    private static void ApplyHorizontalPercentPlacement(
      AnchoredObject anchoredObject,
      SharedObject @object,
      PageLayoutContext context,
      bool isReversed)
    {
      LayoutRect margin = context.MarginRect;
      bool isOddPage = (context.PageNumber & 1) > 0;
      AlignmentKind alignment = @object.HorizontalAlignment;
      if (alignment == AlignmentKind.Inside2)
        alignment = isOddPage ? AlignmentKind.Start2 : AlignmentKind.CharacterEnd;
      else if (alignment == AlignmentKind.Outside2)
        alignment = isOddPage ? AlignmentKind.CharacterEnd : AlignmentKind.Start2;
      switch (alignment)
      {
        case AlignmentKind.Start2:
        case AlignmentKind.CenterOffset:
          anchoredObject.HorizontalPosition = HorizontalPosition.Left;
          break;
        case AlignmentKind.CharacterEnd:
        case AlignmentKind.End2:
          anchoredObject.HorizontalPosition = HorizontalPosition.Right;
          break;
        case AlignmentKind.Center2:
          anchoredObject.HorizontalPosition = HorizontalPosition.Center;
          break;
      }
      // Margin-type targets other than the left and right bands, and also character and column
      // targets, fall into the default case below, which measures from the margin rect.
      float percent = @object.HorizontalOffset * 0.01f;
      RelativeTarget relative = @object.HorizontalRelativeTo;
      if (relative == RelativeTarget.InsideMargin2)
        relative = isOddPage ? RelativeTarget.LeftMargin2 : RelativeTarget.RightMargin2;
      else if (relative == RelativeTarget.OutsideMargin2)
        relative = isOddPage ? RelativeTarget.RightMargin2 : RelativeTarget.LeftMargin2;
      switch (relative)
      {
        case RelativeTarget.Page2:
          if (!isReversed)
          {
            anchoredObject.HorizontalOffset = context.LayoutPage.Width * percent;
            break;
          }
          anchoredObject.HorizontalOffset = context.LayoutPage.Height * percent;
          break;
        case RelativeTarget.LeftMargin2:
          if (!isReversed)
          {
            anchoredObject.HorizontalOffset = margin.P0X * percent;
            break;
          }
          anchoredObject.HorizontalOffset = (context.LayoutPage.Height - margin.P2Y) * percent;
          break;
        case RelativeTarget.RightMargin2:
          if (!isReversed)
          {
            // Right margin: the start of the band plus a share of its width. For example, with
            // Width 612, P1X 540 and 50%, the offset is 36 + 540 = 576.
            anchoredObject.HorizontalOffset = (context.LayoutPage.Width - margin.P1X) * percent + margin.P1X;
            break;
          }
          anchoredObject.HorizontalOffset = margin.P0Y * percent + context.LayoutPage.Height - margin.P0Y;
          break;
        default:
          if (!isReversed)
          {
            // Default: a share of the margin width from the left margin edge. With P0X 72, a
            // margin Width of 468 and 50%, the offset is 306.
            anchoredObject.HorizontalOffset = margin.Width * percent + margin.P0X;
            break;
          }
          anchoredObject.HorizontalOffset = margin.Height * percent + context.LayoutPage.Height - margin.P2Y;
          break;
      }
    }

    /// <summary>
    /// Vertical counterpart of the absolute horizontal placer. It adds a base Y to the object's raw
    /// VerticalOffset, or a base X when reversed. The left and right margin targets act as the
    /// bands above and below the margin rect.
    /// </summary>
    private static void ApplyVerticalPlacement(
      AnchoredObject anchoredObject,
      SharedObject @object,
      PageLayoutContext context,
      bool isReversed,
      float indent)
    {
      LayoutRect margin = context.MarginRect;
      anchoredObject.VerticalOffset = @object.VerticalOffset;
      bool isOddPage = (context.PageNumber & 1) > 0;
      AlignmentKind alignment = @object.VerticalAlignment;
      if (alignment == AlignmentKind.Inside2)
        alignment = isOddPage ? AlignmentKind.Start2 : AlignmentKind.End2;
      else if (alignment == AlignmentKind.Outside2)
        alignment = isOddPage ? AlignmentKind.End2 : AlignmentKind.Start2;
      RelativeTarget relative = @object.VerticalRelativeTo;
      if (relative == RelativeTarget.InsideMargin2)
        relative = isOddPage ? RelativeTarget.LeftMargin2 : RelativeTarget.RightMargin2;
      else if (relative == RelativeTarget.OutsideMargin2)
        relative = isOddPage ? RelativeTarget.RightMargin2 : RelativeTarget.LeftMargin2;
      switch (relative)
      {
        // Character-relative targets map to line positions, and the raw offset stays relative to
        // the line.
        case RelativeTarget.Character2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.LineTop;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.LineTopOutside;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.LineBottom;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.LineBottomOutside;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.LineCenter;
              return;
            default:
              return;
          }
        // Column-relative targets map to paragraph positions. Only Start subtracts the indent,
        // mirroring the horizontal column case.
        case RelativeTarget.Column2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.ParagraphTop;
              anchoredObject.VerticalOffset -= indent;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.ParagraphTopOutside;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.ParagraphBottom;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.ParagraphBottomOutside;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.ParagraphCenter;
              return;
            default:
              return;
          }
        // Margin-relative: the base is the top edge P0Y, the bottom edge P2Y, or their midpoint,
        // using the X edges when reversed.
        case RelativeTarget.Margin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P0Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P0X;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P0Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P0X;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P2Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P1X;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P2Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P1X;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += (margin.P0Y + margin.P2Y) * 0.5f;
                return;
              }
              anchoredObject.VerticalOffset += (margin.P0X + margin.P1X) * 0.5f;
              return;
            default:
              return;
          }
        // Page-relative: the top is 0. End2 and CenterOffset add the page height (width when
        // reversed), and Center2 adds half of it.
        case RelativeTarget.Page2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += context.LayoutPage.Height;
                return;
              }
              anchoredObject.VerticalOffset += context.LayoutPage.Width;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += context.LayoutPage.Height;
                return;
              }
              anchoredObject.VerticalOffset += context.LayoutPage.Width;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += context.LayoutPage.Height * 0.5f;
                return;
              }
              anchoredObject.VerticalOffset += context.LayoutPage.Width * 0.5f;
              return;
            default:
              return;
          }
        // LeftMargin2 here is the band from 0 to P0Y above the margin rect. Center2 adds P0Y/2,
        // for example 36 for a 72-point margin.
        case RelativeTarget.LeftMargin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P0Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P0X;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P0Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P0X;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P0Y * 0.5f;
                return;
              }
              anchoredObject.VerticalOffset += margin.P0X * 0.5f;
              return;
            default:
              return;
          }
        // RightMargin2 here is the band from P2Y to the page height. Center2 adds the midpoint:
        // with P2Y 720 and Height 792 that is 756.
        case RelativeTarget.RightMargin2:
          switch (alignment)
          {
            case AlignmentKind.Start2:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P2Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P1X;
              return;
            case AlignmentKind.CharacterEnd:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += margin.P2Y;
                return;
              }
              anchoredObject.VerticalOffset += margin.P1X;
              return;
            case AlignmentKind.End2:
              anchoredObject.VerticalPosition = VerticalPosition.Bottom;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += context.LayoutPage.Height;
                return;
              }
              anchoredObject.VerticalOffset += context.LayoutPage.Width;
              return;
            case AlignmentKind.CenterOffset:
              anchoredObject.VerticalPosition = VerticalPosition.Top;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += context.LayoutPage.Height;
                return;
              }
              anchoredObject.VerticalOffset += context.LayoutPage.Width;
              return;
            case AlignmentKind.Center2:
              anchoredObject.VerticalPosition = VerticalPosition.Center;
              if (!isReversed)
              {
                anchoredObject.VerticalOffset += (margin.P2Y + context.LayoutPage.Height) * 0.5f;
                return;
              }
              anchoredObject.VerticalOffset += (margin.P1X + context.LayoutPage.Width) * 0.5f;
              return;
            default:
              return;
          }
        default:
          return;
      }
    }

    /// <summary>
    /// Vertical percentage mode: VerticalOffset is read as a percentage and replaces the offset.
    /// For example, 10 on a page-relative target with Height 792 gives 79.2.
    /// </summary>
    private static void ApplyVerticalPercentPlacement(
      AnchoredObject anchoredObject,
      SharedObject @object,
      PageLayoutContext context,
      bool isReversed)
    {
      LayoutRect margin = context.MarginRect;
      bool isOddPage = (context.PageNumber & 1) > 0;
      AlignmentKind alignment = @object.VerticalAlignment;
      if (alignment == AlignmentKind.Inside2)
        alignment = isOddPage ? AlignmentKind.Start2 : AlignmentKind.CharacterEnd;
      else if (alignment == AlignmentKind.Outside2)
        alignment = isOddPage ? AlignmentKind.CharacterEnd : AlignmentKind.Start2;
      switch (alignment)
      {
        case AlignmentKind.Start2:
        case AlignmentKind.CenterOffset:
          anchoredObject.VerticalPosition = VerticalPosition.Top;
          break;
        case AlignmentKind.CharacterEnd:
        case AlignmentKind.End2:
          anchoredObject.VerticalPosition = VerticalPosition.Bottom;
          break;
        case AlignmentKind.Center2:
          anchoredObject.VerticalPosition = VerticalPosition.Center;
          break;
      }
      float percent = @object.VerticalOffset * 0.01f;
      RelativeTarget relative = @object.VerticalRelativeTo;
      if (relative == RelativeTarget.InsideMargin2)
        relative = isOddPage ? RelativeTarget.LeftMargin2 : RelativeTarget.RightMargin2;
      else if (relative == RelativeTarget.OutsideMargin2)
        relative = isOddPage ? RelativeTarget.RightMargin2 : RelativeTarget.LeftMargin2;
      switch (relative)
      {
        case RelativeTarget.Page2:
          if (!isReversed)
          {
            anchoredObject.VerticalOffset = context.LayoutPage.Height * percent;
            break;
          }
          anchoredObject.VerticalOffset = context.LayoutPage.Width * percent;
          break;
        case RelativeTarget.LeftMargin2:
          if (!isReversed)
          {
            anchoredObject.VerticalOffset = margin.P0Y * percent;
            break;
          }
          anchoredObject.VerticalOffset = margin.P0X * percent;
          break;
        case RelativeTarget.RightMargin2:
          if (!isReversed)
          {
            // Bottom band: P2Y plus a share of the space below it. With Height 792, P2Y 720 and
            // 50%, the offset is 36 + 720 = 756.
            anchoredObject.VerticalOffset = (context.LayoutPage.Height - margin.P2Y) * percent + margin.P2Y;
            break;
          }
          anchoredObject.VerticalOffset = (context.LayoutPage.Width - margin.P1X) * percent + margin.P1X;
          break;
        default:
          if (!isReversed)
          {
            // Default, which also covers character and column targets: a share of the margin
            // height measured from the top margin edge P0Y.
            anchoredObject.VerticalOffset = margin.Height * percent + margin.P0Y;
            break;
          }
          anchoredObject.VerticalOffset = margin.Width * percent + margin.P0X;
          break;
      }
    }
  }
}
