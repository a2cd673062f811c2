/*
 * Lays out a page's column content: paragraphs and tables are turned into positioned fragments,
 * text frames are sized to their content, and the columns of a page's last section are shrunk to
 * their content with frames added around them. FitItemsToColumn and LayoutTextBlock build layout
 * items from block items; LayoutFragments sets up each item against a shared LayoutState2 and
 * turns it into a fragment through SetFragmentMargins and CreateTextFragment. Each placed fragment
 * becomes the state's PreviousRect and PreviousFragment, so the next one stacks below it.
 * BalanceColumns and PlaceBeforeAfterFrames later tie each column's size to its lowest fragment,
 * rerun the page layout and move text fragments and their anchored objects by the measured change.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

#nullable disable
namespace GrapeCity.Documents.Rendering
{
  internal partial class DocumentLayouter
  {
    /// <summary>
    /// Shrinks the columns of the last section to their content and moves the text fragments by the freed space.
    /// </summary>
    private static void BalanceColumns(PageCursor cursor)
    {
      // Only the first section's leading edge and the last section's size are changed below; any
      // sections in between stay as laid out.
      Page page = cursor.CurrentPage.Page;
      List<PageSection> sections = page.Sections;
      LayoutRect rect1 = sections[0].Rect;
      bool verticalFlow = cursor.IsVertical;
      // Freeing the first section's top (right in vertical flow) lets the sections shift once the
      // last section shrinks.
      rect1.RemoveConstraint(!verticalFlow ? TargetParam.Top : TargetParam.Right);
      PageSection pageSection = sections[sections.Count - 1];
      LayoutRect rect2 = pageSection.Rect;
      // The last section's extent before relayout; it is compared with the new extent afterwards
      // to find the freed space.
      float val2 = !verticalFlow ? rect2.Height : rect2.Width;
      List<PageColumn> columns = pageSection.Columns;
      for (int index = 0; index < columns.Count; ++index)
      {
        PageColumn pageColumn = columns[index];
        LayoutRect rect3 = pageColumn.Rect;
        List<BlockElement> block = pageColumn.Blocks;
        int count2 = block.Count;
        if (!verticalFlow)
        {
          // Starts at the column top and keeps the fragment whose bottom is lowest, skipping
          // fragments that end a page; if none qualifies the column collapses to zero height.
          float num = rect3.P0Y;
          BlockElement blockElement = null;
          for (int pos = 0; pos < count2; ++pos)
          {
            BlockElement fragment = block[pos];
            if (!fragment.EndsNewPage && num < fragment.Rect.P2Y)
            {
              num = fragment.Rect.P2Y;
              blockElement = fragment;
            }
          }
          rect3.RemoveConstraint(TargetParam.Bottom);
          if (blockElement != null)
            rect3.SetBottom(blockElement.Rect, AnchorParam.Bottom, 0.0f);
          else
            rect3.SetHeight(0.0f);
          // The section must be at least as tall as each column, so it ends up as tall as its
          // tallest column.
          rect2.AppendMinHeight(rect3, AnchorParam.Height, 0.0f, 1f);
        }
        else
        {
          rect3.RemoveConstraint(TargetParam.Left);
          // In vertical flow the last block in the list is used as the far edge of the column's
          // content.
          if (count2 != 0)
            rect3.SetLeft(block[count2 - 1].Rect, AnchorParam.Left, 0.0f);
          else
            rect3.SetWidth(0.0f);
          rect2.AppendMinWidth(rect3, AnchorParam.Width, 0.0f, 1f);
        }
      }
      // Relayout applies the new constraints; the section extent read next is the shrunk one.
      page.PerformLayout();
      if (!verticalFlow)
      {
        // Freed height; for example an old height of 500 and a tallest column of 300 give 200,
        // which each text fragment is moved by.
        float num1 = val2 - rect2.Height;
        for (int index = 0; index < columns.Count; ++index)
        {
          List<BlockElement> blockElementList = columns[index].Blocks;
          for (int index1 = 0; index1 < blockElementList.Count; ++index1)
          {
            if (blockElementList[index1] is TextFragment textFragment)
            {
              textFragment.ContentRect.Y += num1;
              List<ObjectRect> anchoredObjectRects = textFragment.ObjectRects;
              if (anchoredObjectRects != null)
              {
                for (int index2 = 0; index2 < anchoredObjectRects.Count; ++index2)
                {
                  ObjectRect rect4 = anchoredObjectRects[index2];
                  // Only anchored objects whose VerticalPosition value is below 20 move with their
                  // text; the rest keep their place. The Tag is the AnchoredObject set in
                  // LayoutFragments.
                  if ((int) ((AnchoredObject) rect4.Tag).VerticalPosition < 20)
                    rect4.Y += num1;
                }
              }
            }
          }
        }
        return;
      }
      // New width minus old width; it is negative when the section shrinks, so fragments move left
      // by the freed amount.
      float val2_1 = rect2.Width - val2;
      for (int index = 0; index < columns.Count; ++index)
      {
        List<BlockElement> blockElementList = columns[index].Blocks;
        for (int index3 = 0; index3 < blockElementList.Count; ++index3)
        {
          if (blockElementList[index3] is TextFragment textFragment)
          {
            textFragment.ContentRect.X += val2_1;
            List<ObjectRect> anchoredObjectRects = textFragment.ObjectRects;
            if (anchoredObjectRects != null)
            {
              for (int index4 = 0; index4 < anchoredObjectRects.Count; ++index4)
              {
                ObjectRect rect5 = anchoredObjectRects[index4];
                // Same rule as the vertical case: only objects whose HorizontalPosition value is
                // below 20 move with the text.
                if ((int) ((AnchoredObject) rect5.Tag).HorizontalPosition < 20)
                  rect5.X += val2_1;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds frames before and after the last section's columns that take up the free space of the page,
    /// unless a column already reaches the end of the content area.
    /// </summary>
    private static void PlaceBeforeAfterFrames(PageCursor cursor)
    {
      Page page = cursor.CurrentPage.Page;
      LayoutRect contentRect = cursor.CurrentPage.ContentRect;
      List<PageSection> sections = page.Sections;
      PageSection pageSection = sections[sections.Count - 1];
      LayoutRect rect2 = pageSection.Rect;
      List<PageColumn> columns = pageSection.Columns;
      // If any column already reaches the end of the content area (within 0.1) there is no free
      // space, and the method returns before creating any frame.
      for (int index = 0; index < columns.Count; ++index)
      {
        List<BlockElement> blockElementList = columns[index].Blocks;
        int blockCount = blockElementList.Count;
        if (!cursor.IsVertical)
        {
          for (int pos = 0; pos < blockCount; ++pos)
          {
            BlockElement blockElement = blockElementList[pos];
            // Horizontal flow checks every block bottom against the content bottom; blocks that
            // end a page are ignored.
            if (!blockElement.EndsNewPage && contentRect.P2Y - blockElement.Rect.P2Y < 0.1f)
              return;
          }
        }
        else if (blockCount != 0)
        {
          // Vertical flow only checks the last block of each column, against the content's left
          // edge, or in reversed flow against the content's bottom edge.
          if (!cursor.IsReversed)
          {
            if (blockElementList[blockCount - 1].Rect.P0X - contentRect.P0X < 0.1f)
              return;
          }
          else if (contentRect.P2Y - blockElementList[blockCount - 1].Rect.P0Y < 0.1f)
            return;
        }
      }
      // The "placeBefore" frame fills the gap between the content area's start and the first
      // section, and is the rect whose size shifts the text afterwards.
      LayoutRect layoutRect1 = sections[0].Rect;
      LayoutRect target1 = page.CreateRect("placeBefore");
      if (!cursor.IsVertical)
      {
        layoutRect1.RemoveConstraint(TargetParam.Top);
        // A star size of 1 lets the frame take free space; both frames use the same weight of 1.
        target1.SetStarHeight(1f);
        // The frame's far edge is bound to the first section's near edge, so the first section is
        // pushed by the frame's size; its own top constraint was removed for this.
        target1.SetBottomAndOpposite(layoutRect1, AnchorParam.Top, 0.0f);
        target1.SetTop(contentRect, AnchorParam.Top, 0.0f);
        target1.SetLeft(null, AnchorParam.Left, 0.0f);
        target1.SetRight(null, AnchorParam.Right, 0.0f);
      }
      else
      {
        layoutRect1.RemoveConstraint(TargetParam.Right);
        target1.SetStarWidth(1f);
        target1.SetLeftAndOpposite(layoutRect1, AnchorParam.Right, 0.0f);
        if (!cursor.IsReversed)
        {
          target1.SetRight(contentRect, AnchorParam.Right, 0.0f);
          target1.SetTop(null, AnchorParam.Top, 0.0f);
          target1.SetBottom(null, AnchorParam.Bottom, 0.0f);
        }
        else
        {
          // In reversed vertical flow the frame takes the first section's angle and is anchored
          // with rotated anchors (Top to right, Left and Right to top and bottom).
          target1.SetAngle(layoutRect1, 0);
          target1.SetRight(contentRect, AnchorParam.Top, 0.0f);
          target1.SetTop(null, AnchorParam.Left, 0.0f);
          target1.SetBottom(null, AnchorParam.Right, 0.0f);
        }
      }
      // The "placeAfter" frame fills the gap between the last section's end and the end of the
      // content area.
      LayoutRect target2 = page.CreateRect("placeAfter");
      if (!cursor.IsVertical)
      {
        rect2.RemoveConstraint(TargetParam.Bottom);
        target2.SetStarHeight(1f);
        target2.SetTopAndOpposite(rect2, AnchorParam.Bottom, 0.0f);
        target2.SetBottom(contentRect, AnchorParam.Bottom, 0.0f);
        target2.SetLeft(null, AnchorParam.Left, 0.0f);
        target2.SetRight(null, AnchorParam.Right, 0.0f);
      }
      else
      {
        rect2.RemoveConstraint(TargetParam.Left);
        target2.SetStarWidth(1f);
        target2.SetRightAndOpposite(rect2, AnchorParam.Left, 0.0f);
        if (!cursor.IsReversed)
        {
          target2.SetLeft(contentRect, AnchorParam.Left, 0.0f);
          target2.SetTop(null, AnchorParam.Top, 0.0f);
          target2.SetBottom(null, AnchorParam.Bottom, 0.0f);
        }
        else
        {
          target2.SetAngle(rect2, 0);
          target2.SetLeft(contentRect, AnchorParam.Bottom, 0.0f);
          target2.SetTop(null, AnchorParam.Left, 0.0f);
          target2.SetBottom(null, AnchorParam.Right, 0.0f);
        }
      }
      // Columns are shrunk to their content exactly as in BalanceColumns, so the section's size
      // comes from its tallest or widest column.
      columns = pageSection.Columns;
      for (int index = 0; index < columns.Count; ++index)
      {
        PageColumn pageColumn = columns[index];
        LayoutRect rect3 = pageColumn.Rect;
        List<BlockElement> block = pageColumn.Blocks;
        int count1 = block.Count;
        if (!cursor.IsVertical)
        {
          float num = rect3.P0Y;
          BlockElement blockElement = null;
          for (int pos = 0; pos < count1; ++pos)
          {
            BlockElement fragment = block[pos];
            if (!fragment.EndsNewPage && num < fragment.Rect.P2Y)
            {
              num = fragment.Rect.P2Y;
              blockElement = fragment;
            }
          }
          rect3.RemoveConstraint(TargetParam.Bottom);
          if (blockElement != null)
            rect3.SetBottom(blockElement.Rect, AnchorParam.Bottom, 0.0f);
          else
            rect3.SetHeight(0.0f);
          rect2.AppendMinHeight(rect3, AnchorParam.Height, 0.0f, 1f);
        }
        else
        {
          rect3.RemoveConstraint(TargetParam.Left);
          if (count1 != 0)
            rect3.SetLeft(block[count1 - 1].Rect, AnchorParam.Left, 0.0f);
          else
            rect3.SetWidth(0.0f);
          rect2.AppendMinWidth(rect3, AnchorParam.Width, 0.0f, 1f);
        }
      }
      // Relayout sizes both frames; the before frame's size is read next.
      page.PerformLayout();
      if (!cursor.IsVertical)
      {
        // Text fragments move down by the before frame's height, the distance the sections moved.
        float num1 = target1.Height;
        for (int index = 0; index < columns.Count; ++index)
        {
          List<BlockElement> blockElementList = columns[index].Blocks;
          for (int index1 = 0; index1 < blockElementList.Count; ++index1)
          {
            if (blockElementList[index1] is TextFragment textFragment)
            {
              textFragment.ContentRect.Y += num1;
              List<ObjectRect> anchoredObjectRects = textFragment.ObjectRects;
              if (anchoredObjectRects != null)
              {
                for (int index2 = 0; index2 < anchoredObjectRects.Count; ++index2)
                {
                  ObjectRect rect4 = anchoredObjectRects[index2];
                  if ((int) ((AnchoredObject) rect4.Tag).VerticalPosition < 20)
                    rect4.Y += num1;
                }
              }
            }
          }
        }
        return;
      }
      // In vertical flow the shift is the negated before frame's width, so fragments move left.
      float val2 = -target1.Width;
      for (int index = 0; index < columns.Count; ++index)
      {
        List<BlockElement> blockElementList = columns[index].Blocks;
        for (int index3 = 0; index3 < blockElementList.Count; ++index3)
        {
          if (blockElementList[index3] is TextFragment textFragment)
          {
            textFragment.ContentRect.X += val2;
            List<ObjectRect> anchoredObjectRects = textFragment.ObjectRects;
            if (anchoredObjectRects != null)
            {
              for (int index4 = 0; index4 < anchoredObjectRects.Count; ++index4)
              {
                ObjectRect rect5 = anchoredObjectRects[index4];
                if ((int) ((AnchoredObject) rect5.Tag).HorizontalPosition < 20)
                  rect5.X += val2;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true if the items have been laid out or the state asks for it. Otherwise, false.<br />
    /// The laid out height is returned in the height out parameter.
    /// </summary>
    internal bool FitItemsToColumn(
      PageAnchorState anchorState,
      List<BlockItem> blockAndBorders,
      PageColumn pageColumn,
      out float height)
    {
      // Stays -1 if nothing is laid out, which makes the method return false unless this is the
      // last page.
      height = -1f;
      LayoutState2 preLayout = new LayoutState2(anchorState, pageColumn);
      List<LayoutItemBase> blockLayoutInfoList = new List<LayoutItemBase>();
      // Passed by ref to BuildParagraph and CreateStyleLayout, which share and update it across
      // paragraphs.
      bool isFirstTextBlock = false;
      for (int index = 0; index < blockAndBorders.Count; ++index)
      {
        BlockItem blockAndBorder = blockAndBorders[index];
        ParagraphBox paragraphUnit = blockAndBorder as ParagraphBox;
        if (paragraphUnit != null)
        {
          // When BuildParagraph adds nothing, a single item from the paragraph style stands in so
          // the paragraph still occupies the column.
          if (!this.BuildParagraph(blockLayoutInfoList, paragraphUnit, ref isFirstTextBlock, TextDirection.Horizontal, true, false))
          {
            TextLayout layout = this.CreateStyleLayout(paragraphUnit, ref isFirstTextBlock, paragraphUnit.ParagraphStyle, TextDirection.Horizontal, true);
            blockLayoutInfoList.Add(new ParagraphLayoutItem(layout, paragraphUnit, false));
          }
        }
        else
        {
          TableModel table = blockAndBorder as TableModel;
          // Items that are neither paragraphs nor tables are skipped and trigger no layout.
          if (table == null)
            continue;
          this.AppendTable(blockLayoutInfoList, table);
        }
        if (blockLayoutInfoList.Count > 0)
          height = Math.Max(height, this.LayoutFragments(blockLayoutInfoList, preLayout));
      }
      // The 0.1 threshold treats tiny heights as nothing laid out.
      return height > 0.1f || preLayout.IsLastPage;
    }

    /// <summary>
    /// Measures and lays out the items, then clears the list. Returns the height taken in the column.
    /// </summary>
    private float LayoutFragments(
      List<LayoutItemBase> blockInfos,
      LayoutState2 state)
    {
      PageAnchorState anchorState = state.AnchorState;
      LayoutRect columnRect = state.ColumnRect;
      for (int index1 = 0; index1 < blockInfos.Count; ++index1)
      {
        LayoutItemBase blockInfo = blockInfos[index1];
        if (blockInfo is ParagraphLayoutItem layoutInfo)
        {
          // Margins are set and the text laid out before wrapped objects are read, since their
          // rects come from this layout.
          this.SetFragmentMargins(layoutInfo, state);
          TextLayout layout = layoutInfo.TextLayout;
          List<AnchoredObject> objects = layoutInfo.AnchoredObjects;
          IReadOnlyList<AnchoredObject> anchoredObjects = layout.AnchoredObjects;
          List<ObjectRect> listObjectRects = new List<ObjectRect>();
          for (int index2 = 0; index2 < anchoredObjects.Count; ++index2)
          {
            AnchoredObject anchoredObject = anchoredObjects[index2];
            // Only objects that wrap with text and are shared objects get copies registered with
            // the state and anchor state; objects without a rect are still removed from the item's
            // list.
            if (anchoredObject.WrapWithText && anchoredObject.Object is SharedObject)
            {
              if (anchoredObject.ObjectRect != null)
              {
                // The copy's Tag holds the AnchoredObject, which BalanceColumns and
                // PlaceBeforeAfterFrames read when deciding whether to move the rect.
                ObjectRect rect = new ObjectRect(anchoredObject.ObjectRect)
                {
                  Tag = anchoredObject
                };
                listObjectRects.Add(rect);
                state.AddToLastGroup(rect);
              }
              if (objects != null)
                objects.Remove(anchoredObject);
            }
          }
          TextFragment fragment = this.CreateTextFragment(state, layoutInfo);
          fragment.ObjectRects = listObjectRects;
          anchorState.AppendObjects(listObjectRects);
        }
        else if (blockInfo is TableFragmentItem tableLayoutInfo)
        {
          TableFragment fragment = tableLayoutInfo.Fragment;
          // Tables take the full column width.
          float width = columnRect.P1X - columnRect.P0X;
          SetFragmentWidth(fragment, width);
          // When the fragment cannot be positioned, the table is skipped and nothing is registered
          // for it.
          if (!this.PositionFragmentRect(fragment, anchorState, columnRect, state.PreviousRect, state.PreviousFragment))
            continue;
          pendingFragments.Add(tableLayoutInfo);
          ObjectRect rect = new ObjectRect(fragment.BodyRect)
          {
            Tag = tableLayoutInfo
          };
          state.AddToLastGroup(rect);
          // The table body becomes an inline obstacle in the anchor state for content placed after
          // it.
          anchorState.AddInlineObject(rect);
          this.AppendTableFragment(fragment, state.Column, anchorState, state.PreviousRect);
        }
        else if (blockInfo is TableCellItem fragmentLayoutInfo)
        {
          // The clip region comes from the state's object rects, or Licensing.objectRects when
          // those are null; a null region means no room, and the cell item is skipped.
          RectangleBounds bounds = BuildClipRegion(state.ObjectRects ?? Licensing.objectRects, columnRect, state.PreviousRect, state.PreviousFragment);
          if (bounds != null)
          {
            TableFragment fragment = fragmentLayoutInfo.Fragment;
            SetFragmentWidth(fragment, bounds.Width);
            fragment.ComputeBreakInfo(fragmentLayoutInfo);
            if (bounds.Widths == null)
            {
              // With a single region the split is laid out only if the height is at least
              // KeepWithNext.
              if (bounds.Height >= fragmentLayoutInfo.KeepWithNext)
                this.LayoutTableSplit(fragmentLayoutInfo, bounds, anchorState.Page, state.Column, ref state.PreviousRect, ref state.PreviousFragment);
            }
            else
            {
              List<float> measured = bounds.Widths;
              // Widths holds pairs read two at a time, so its count must be even; the first pair
              // whose span reaches RightOffset becomes the region's top and bottom. For example
              // [0, 40, 100, 300] with RightOffset 120 skips 0–40 and uses 100–300.
              for (int index3 = 0; index3 < measured.Count; index3 += 2)
              {
                float num1 = measured[index3];
                float num2 = measured[index3 + 1];
                if (num2 - num1 >= fragmentLayoutInfo.RightOffset)
                {
                  bounds.top = num1;
                  bounds.bottom = num2;
                  this.LayoutTableSplit(fragmentLayoutInfo, bounds, anchorState.Page, state.Column, ref state.PreviousRect, ref state.PreviousFragment);
                  break;
                }
              }
            }
          }
        }
      }
      // Clearing lets the caller refill the same list for the next block.
      blockInfos.Clear();
      LayoutRect previousRect = state.PreviousRect;
      // Height used from the column top to the last placed fragment's bottom, for example 300 − 72
      // = 228; -1 when nothing has been placed.
      return previousRect == null ? -1f : previousRect.P2Y - columnRect.P0Y;
    }

    /// <summary>Sets the margins and indents of a paragraph's text layout and performs its layout.</summary>
    internal void SetFragmentMargins(ParagraphLayoutItem layoutInfo, LayoutState2 physicalInfos)
    {
      TextLayout layout1 = layoutInfo.TextLayout;
      ParagraphFormat format = layoutInfo.Formatting;
      Indentation indentation = format.Indentation;
      LayoutRect previousRect = physicalInfos.PreviousRect;
      TextFragment lastFrame = physicalInfos.PreviousFragment;
      float frameSpacingBefore = 0.0f;
      if (lastFrame != null)
        frameSpacingBefore = lastFrame.IsHidden ? lastFrame.IsPlain : lastFrame.EndsNewPage + layoutInfo.Descent;
      else if (previousRect != null)
        frameSpacingBefore = layoutInfo.Descent;
      LayoutRect columnRect = physicalInfos.ColumnRect;
      Page page = physicalInfos.Page;
      float paragraphSpacingBefore = 0.0f;
      // Space before the paragraph applies only when the layout's first line starts the paragraph,
      // not to a continued part.
      if (layout1.FirstLineIsStartOfParagraph)
        paragraphSpacingBefore = ModelConverter.GetSpaceBefore(format.Spacing, layoutInfo.SourceParagraph, previousRect != null);
      // The layout is sized to the whole page, so the margins below place the text inside the
      // column in page coordinates.
      layout1.MaxWidth = new float?(page.Width);
      layout1.MaxHeight = new float?(page.Height);
      // Only a negative first-line indent (hanging) widens the margin; a positive one is left to
      // the layout.
      float num1 = Math.Min(layout1.FirstLineIndent, 0.0f);
      float num2 = 0.0f;
      if (layout1.RightToLeft)
      {
        num2 = num1;
        num1 = 0.0f;
      }
      // For example page width 612, column 72–540 and first-line indent -18 give MarginLeft 54 and
      // MarginRight 72; in right-to-left text the -18 goes to the right margin.
      layout1.MarginLeft = columnRect.P0X + num1;
      layout1.MarginRight = page.Width - columnRect.P1X + num2;
      // The first fragment in a column starts at the column top; later ones start below the
      // previous rect plus the spacing.
      if (previousRect == null)
        layout1.MarginTop = columnRect.P0Y;
      else
        layout1.MarginTop = previousRect.P2Y + frameSpacingBefore;
      layout1.MarginTop += paragraphSpacingBefore;
      layout1.MarginBottom = page.Height - columnRect.P2Y;
      float leftIndent = indentation.LeftIndent;
      float rightIndent = indentation.RightIndent;
      float val1 = 0.0f;
      // In right-to-left text the indents swap sides, and val1 stays 0.
      if (layout1.RightToLeft)
      {
        layout1.MarginLeft += rightIndent;
        layout1.MarginRight += leftIndent;
      }
      else
      {
        layout1.MarginLeft += leftIndent;
        layout1.MarginRight += rightIndent;
        val1 = leftIndent + num1;
      }
      // Obstacle rects are given to the layout before PerformLayout so they are part of this
      // layout pass.
      layout1.ObjectRects = physicalInfos.ObjectRects;
      PositionAnchoredObjects(layoutInfo, physicalInfos.AnchorState, false, false, val1, paragraphSpacingBefore);
      layout1.PerformLayout(false);
    }

    private TextFragment CreateTextFragment(LayoutState2 state, ParagraphLayoutItem layoutInfo)
    {
      Page page = state.Page;
      TextLayout layout = layoutInfo.TextLayout;
      System.Drawing.RectangleF contentRectangle1 = layout.ContentRectangle;
      PageColumn pageColumn = state.Column;
      LayoutRect rect = pageColumn.Rect;
      LayoutRect previousRect = state.PreviousRect;
      TextFragment lastFrame = state.PreviousFragment;
      float frameSpacingBefore = 0.0f;
      if (lastFrame != null)
        frameSpacingBefore = lastFrame.IsHidden ? lastFrame.IsPlain : lastFrame.EndsNewPage + layoutInfo.Descent;
      else if (previousRect != null)
        frameSpacingBefore = layoutInfo.Descent;
      TextFragment fragment = new TextFragment(layout, layoutInfo);
      LayoutRect contRect1 = fragment.AttachToPage(page);
      // Negative offsets move the layout from page coordinates to coordinates relative to the
      // column's left and the fragment's top.
      layoutInfo.LeftOffset = -rect.P0X;
      layoutInfo.TopOffset = -(previousRect != null ? previousRect.P2Y + frameSpacingBefore : rect.P0Y);
      layout.ApplyOffset(layoutInfo.LeftOffset, layoutInfo.TopOffset);
      contentRectangle1.Offset(layoutInfo.LeftOffset, layoutInfo.TopOffset);
      contRect1.SetWidth(rect.Width);
      // After the offset, the content rectangle's bottom is the fragment's height.
      contRect1.SetHeight(contentRectangle1.Bottom);
      contRect1.SetLeft(rect, AnchorParam.Left, 0.0f);
      // The top offset used above must match this top anchor, or content and rect would disagree.
      if (previousRect != null)
        contRect1.SetTop(previousRect, AnchorParam.Bottom, frameSpacingBefore);
      else
        contRect1.SetTop(rect, AnchorParam.Top, 0.0f);
      IReadOnlyList<InlineObject> inlineObjects = layout.InlineObjects;
      int count1 = inlineObjects.Count;
      // Inline objects get fragments sized and placed relative to the text fragment; kinds other
      // than Group, Picture2 and Shape2 get none.
      if (count1 > 0)
      {
        List<ObjectFragment> objectFragmentList = fragment.EnsureInlines(count1);
        for (int index = 0; index < count1; ++index)
        {
          InlineObject inlineObject = inlineObjects[index];
          ObjectRect rect1 = inlineObject.ObjectRect;
          if (rect1 != null)
          {
            ObjectFragment objectfragment = null;
            SharedObject sharedObject = (SharedObject) inlineObject.Object;
            ShapeKind kind = sharedObject.Kind;
            switch (kind)
            {
              case ShapeKind.Group:
                objectfragment = new GroupShapeFragment((SharedGroupShape) sharedObject);
                break;
              case ShapeKind.Picture2:
                objectfragment = new PictureFragment((SharedPicture) sharedObject);
                break;
              case ShapeKind.Shape2:
                objectfragment = new ShapeFragment((SharedShape) sharedObject);
                break;
            }
            if (objectfragment != null)
            {
              LayoutRect contRect2 = objectfragment.AttachToPage(page);
              contRect2.SetWidth(rect1.Width);
              contRect2.SetHeight(rect1.Height);
              contRect2.SetLeft(contRect1, AnchorParam.Left, rect1.Left);
              contRect2.SetTop(contRect1, AnchorParam.Top, rect1.Top);
              objectFragmentList.Add(objectfragment);
              objectfragment.PrepareRender(this);
            }
          }
        }
      }
      IReadOnlyList<AnchoredObject> anchoredObjects = layout.AnchoredObjects;
      int count2 = anchoredObjects.Count;
      if (count2 > 0)
      {
        List<ObjectFragment> objectFragmentList = fragment.EnsureObjects(count2);
        for (int index = 0; index < count2; ++index)
        {
          AnchoredObject anchoredObject = anchoredObjects[index];
          ObjectRect objectRect = anchoredObject.ContentObjectRect;
          if (objectRect != null)
          {
            ObjectFragment objectfragment = null;
            SharedObject sharedObject = (SharedObject) anchoredObject.Object;
            switch (sharedObject.Kind)
            {
              case ShapeKind.Group:
                objectfragment = new GroupShapeFragment((SharedGroupShape) sharedObject);
                break;
              case ShapeKind.Picture2:
                objectfragment = new PictureFragment((SharedPicture) sharedObject);
                break;
              case ShapeKind.Shape2:
                objectfragment = new ShapeFragment((SharedShape) sharedObject);
                break;
            }
            if (objectfragment != null)
            {
              LayoutRect contRect3 = objectfragment.AttachToPage(page);
              contRect3.SetWidth(objectRect.Width);
              contRect3.SetHeight(objectRect.Height);
              // Anchored objects whose position value is below 20 follow the text fragment; others
              // are placed with a null reference rect and do not follow it.
              if ((int) anchoredObject.HorizontalPosition < 20)
                contRect3.SetLeft(contRect1, AnchorParam.Left, objectRect.Left);
              else
                contRect3.SetLeft(null, AnchorParam.Left, objectRect.Left);
              if ((int) anchoredObject.VerticalPosition < 20)
                contRect3.SetTop(contRect1, AnchorParam.Top, objectRect.Top);
              else
                contRect3.SetTop(null, AnchorParam.Top, objectRect.Top);
              // BelowText wins over AboveText; objects that are neither go to the underlay list.
              if (sharedObject.BelowText)
                page.EnsureBackgroundObjects().Add(objectfragment);
              else if (sharedObject.AboveText)
                page.EnsureForegroundObjects().Add(objectfragment);
              else
                page.EnsureUnderlayObjects().Add(objectfragment);
              objectFragmentList.Add(objectfragment);
              objectfragment.PrepareRender(this);
            }
          }
        }
      }
      // Relayout resolves the object rects before their extents are read.
      page.PerformLayout();
      if (fragment.Objects != null)
      {
        for (int index = 0; index < fragment.Objects.Count; ++index)
        {
          LayoutRect layoutRect = fragment.Objects[index].Rect;
          // Only object rects with area update the state's nearest range.
          if (layoutRect != null && layoutRect.HasArea)
            state.SetNearest(layoutRect.P0Y, layoutRect.P2Y);
        }
      }
      // Updating the state makes the next fragment in the column stack below this one.
      state.PreviousRect = contRect1;
      state.PreviousFragment = fragment;
      pageColumn.Blocks.Add(fragment);
      return fragment;
    }

    /// <summary>Lays out the paragraphs and tables of a text frame.</summary>
    internal void LayoutTextBlock(ColumnLayoutContext state)
    {
      List<BlockItem> block = state.Paragraphs;
      List<LayoutItemBase> Infos = new List<LayoutItemBase>();
      TextFrameLayout frame = state.OwnerContext;
      TextDirection orientation = frame.Orientation;
      // A frame fill recolors paragraph backgrounds and table shading; a theme color recolors
      // paragraph text and table borders.
      bool flag1 = frame.HasFill;
      bool flag2 = frame.HasThemeColor;
      bool IsFirstTextBlock = false;
      for (int index = 0; index < block.Count; ++index)
      {
        BlockItem blockAndOrBorders = block[index];
        ParagraphBox paragraphUnit = blockAndOrBorders as ParagraphBox;
        if (paragraphUnit != null)
        {
          if (flag1)
            paragraphUnit.BackColor = frame.FillColor;
          if (flag2)
            paragraphUnit.ForeColor = frame.ThemeColor;
          if (!this.BuildParagraph(Infos, paragraphUnit, ref IsFirstTextBlock, orientation, false, false))
          {
            TextLayout layout = this.CreateStyleLayout(paragraphUnit, ref IsFirstTextBlock, paragraphUnit.ParagraphStyle, orientation, false);
            Infos.Add(new ParagraphLayoutItem(layout, paragraphUnit, false));
          }
        }
        else
        {
          TableModel table = blockAndOrBorders as TableModel;
          // Tables are laid out only when the frame's orientation is horizontal; otherwise they
          // are dropped.
          if (table != null && orientation == TextDirection.Horizontal)
          {
            if (flag1)
              table.ShadingColor = frame.FillColor;
            if (flag2)
              table.BorderColor = frame.ThemeColor;
            this.AppendTable(Infos, table);
          }
        }
      }
      // An empty frame leaves its column size and state unchanged.
      if (Infos.Count == 0)
        return;
      // Without word wrap the column is first sized from the measured items before LayoutItems
      // runs.
      if (!frame.WordWrap)
        this.LayoutFragmentHeights(Infos, state);
      this.LayoutItems(Infos, state);
      if (state.fragment != null && !state.isSplit)
        state.width += state.fragment.EndsNewPage;
      // Fit-to-text writes the accumulated state.width into the column's height constraint (width
      // when IsFirstFragment is false) and relays the page; no anchor shift is applied then.
      if (frame.FitShapeToText)
      {
        PageColumn pageColumn = state.Column;
        if (state.IsFirstFragment)
        {
          state.offsetY = state.width;
          ((SizeConstraint) pageColumn.Rect.GetConstraint(TargetParam.Height)).Value = state.width;
        }
        else
        {
          state.offsetX = state.width;
          ((SizeConstraint) pageColumn.Rect.GetConstraint(TargetParam.Width)).Value = state.width;
        }
        state.Page.PerformLayout();
        return;
      }
      // A split frame is not shifted.
      if (state.isSplit)
        return;
      if (frame.VerticalAnchor == TextVerticalAnchor.Center)
      {
        // Center anchoring moves the block by half of the leftover space, bottom anchoring by all
        // of it.
        ShiftPlacedBlock(state, 0.5f);
        return;
      }
      if (frame.VerticalAnchor == TextVerticalAnchor.Bottom)
        ShiftPlacedBlock(state, 1f);
    }

    /// <summary>Measures the items of a text frame and sets the column size to the widest of them.</summary>
    private void LayoutFragmentHeights(List<LayoutItemBase> Infos, ColumnLayoutContext state)
    {
      // The accumulators are reset so each call measures from zero.
      state.width = 0f;
      state.paragraph = null;
      state.spacing = 0f;
      state.isDone = false;
      for (int index = 0; index < Infos.Count; ++index)
      {
        LayoutItemBase Info = Infos[index];
        ParagraphLayoutItem info = Info as ParagraphLayoutItem;
        if (info != null)
        {
          // Measuring stops at the first paragraph TryFitBlock rejects.
          if (this.TryFitBlock(info, state))
            continue;
          break;
        }
        TableCellItem cellFragmentLayoutInfo = Info as TableCellItem;
        if (cellFragmentLayoutInfo != null)
        {
          TableFragment fragment = cellFragmentLayoutInfo.Fragment;
          // Tables are clipped against the column rect with no previous rect or fragment, as if
          // each were first.
          RectangleBounds bounds = BuildClipRegion(Licensing.objectRects, state.Column.Rect, null, null);
          if (bounds == null)
            break;
          SetFragmentWidth(fragment, bounds.Width);
          // Only specified widths of tables that are not continued raise the widest value; for
          // example ActualWidth 200 with ContentOffset 10, not centered, gives 210 and spacing
          // 210.1.
          if (fragment.IsWidthSpecified && !fragment.IsContinued)
          {
            float width = fragment.ActualWidth;
            if (fragment.FragmentState != ColumnWidthMode.Center)
              width += fragment.ContentOffset;
            if (state.spacing < width)
              state.spacing = width + 0.1f;
          }
          // A pending paragraph's line gap is added once before the table height.
          if (state.paragraph != null)
          {
            state.width += state.paragraph.LineGap;
            state.paragraph = null;
          }
          state.width += fragment.ActualHeight;
          // Measuring stops once the accumulated height reaches offsetY; isDone is set only for a
          // table that still fits.
          if (state.width >= state.offsetY)
            break;
          state.isDone = true;
        }
      }
      PageColumn pageColumn = state.Column;
      // The widest measured value becomes the column's width when IsFirstFragment is true, its
      // height otherwise, and the page is relaid out to apply it.
      if (state.IsFirstFragment)
      {
        state.offsetX = state.spacing;
        ((SizeConstraint) pageColumn.Rect.GetConstraint(TargetParam.Width)).Value = state.spacing;
      }
      else
      {
        state.offsetY = state.spacing;
        ((SizeConstraint) pageColumn.Rect.GetConstraint(TargetParam.Height)).Value = state.spacing;
      }
      state.Page.PerformLayout();
    }
  }
}
