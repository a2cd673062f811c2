/*
 * Lays out Word paragraphs as text blocks in page columns. BuildParagraph turns a ParagraphBox
 * into a list of layout items: a marker block, text blocks and break items. It does this through
 * AppendTextRun, EnsureTextBlock and the Create*Layout helpers, which set up each TextLayout via
 * ConfigureTextLayout and ApplyTabStops. LayoutItems then walks that list, measuring each
 * paragraph with TryMeasureBlock and placing it with PlaceTextBlock, or fitting table cells into
 * the free region. All of these share the ColumnLayoutContext fields: width is the used extent
 * along the flow, height is the gap before the next block, rect and fragment hold the last placed
 * block, and isDone and isSplit record progress. IsFirstFragment chooses whether the flow runs
 * along Y or along X from the right edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using RectangleF = System.Drawing.RectangleF;
using ParagraphAlignment = GrapeCity.Documents.Word.ParagraphAlignment;

namespace GrapeCity.Documents.Rendering
{
  internal partial class DocumentLayouter
  {
    // Layout lines of the text fragment, returns false if the fragment won't fit into the given space or
    // if the fragment height exceeds the column height.
    internal bool TryFitBlock(ParagraphLayoutItem item, ColumnLayoutContext context)
    {
      // Measures the paragraph against the space after the previous ParagraphLayoutItem stored in
      // the context. Unlike TryMeasureBlock, it records that item in context.paragraph and grows
      // context.spacing. It restores the layout's alignment on every return path.
      var layout = item.TextLayout;
      var format = item.Formatting;
      var indentation = format.Indentation;
      var previous = context.paragraph;
      float offset = context.width;
      // The gap after a previous item is its Ascent when IsSpaced is set, otherwise its LineGap
      // plus this item's Descent. With no previous item but something already done, only the
      // Descent is added.
      if (previous != null)
      {
        offset += previous.IsSpaced ? previous.Ascent : previous.LineGap + item.Descent;
      }
      else if (context.isDone)
      {
        offset += item.Descent;
      }
      if (layout.FirstLineIsStartOfParagraph)
        offset += ModelConverter.GetSpaceBefore(format.Spacing, item.SourceParagraph, context.isDone);
      // A negative first-line indent becomes a negative margin on the leading side, so the first
      // line can hang out past the left indent. With FirstLineIndent -18 and LeftIndent 36 in
      // left-to-right text, MarginLeft becomes 18. For right-to-left text the hanging margin moves
      // to the right side.
      float leadMargin = Math.Min(layout.FirstLineIndent, 0);
      float trailMargin = 0;
      if (layout.RightToLeft)
      {
        trailMargin = leadMargin;
        leadMargin = 0;
      }
      float leftIndent = indentation.LeftIndent;
      float rightIndent = indentation.RightIndent;

      var alignment = layout.TextAlignment;
      // Leading alignment is used only while measuring; the paragraph's own alignment is put back
      // before returning.
      layout.TextAlignment = TextAlignment.Leading;
      layout.MaxWidth = context.offsetX;
      layout.MaxHeight = context.offsetY;
      Single extent;
      bool fits = true;
      if (context.IsFirstFragment)
      {
        layout.MarginTop = offset;
        // Fewer than 0.1 units left along the flow means nothing can be placed, so the paragraph
        // does not fit at all.
        if (context.offsetY - layout.MarginTop < 0.1f)
        {
          layout.TextAlignment = alignment;
          return false;
        }
        // The large negative bottom margin extends the usable height well past MaxHeight, so lines
        // are not cut at the column end. The content bottom can then be compared with offsetY.
        layout.MarginBottom = -10000f;
        layout.MarginLeft = leadMargin;
        layout.MarginRight = trailMargin;
        if (layout.RightToLeft)
        {
          layout.MarginLeft += rightIndent;
          layout.MarginRight += leftIndent;
        }
        else
        {
          layout.MarginLeft += leftIndent;
          layout.MarginRight += rightIndent;
        }
        layout.PerformLayout(false);
        // context.width becomes the new used extent, that is, the bottom of the laid-out content
        // measured from the column start.
        context.width = layout.ContentY + layout.ContentHeight;
        if (context.width > context.offsetY)
        {
          fits = false;
        }
        extent = layout.ContentX + layout.ContentWidth;
      }
      else
      {
        // In the other flow direction, lines are stacked from the right edge. Here the offset
        // becomes the right margin, and the indents map to the top and bottom margins.
        layout.MarginRight = offset;
        if (context.offsetX - layout.MarginRight < 0.1f)
        {
          layout.TextAlignment = alignment;
          return false;
        }
        layout.MarginLeft = -10000f;
        layout.MarginTop = leadMargin;
        layout.MarginBottom = trailMargin;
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

        layout.PerformLayout(false);
        // The used extent is measured from the right edge: offsetX minus the left of the content.
        context.width = context.offsetX - layout.ContentX;
        if (context.width > context.offsetX)
        {
          fits = false;
        }
        extent = layout.ContentY + layout.ContentHeight;
      }

      // context.spacing keeps the largest cross-axis extent seen so far, plus 0.1.
      if (context.spacing < extent)
      {
        context.spacing = extent + 0.1f;
      }
      context.isDone = true;
      context.paragraph = item;
      layout.TextAlignment = alignment;
      return fits;
    }

    /// <summary>
    /// Places the items in order until one fails to fit or causes a split. The list is cleared at
    /// the end, including any items after the point where the loop stopped.
    /// </summary>
    private void LayoutItems(List<LayoutItemBase> items, ColumnLayoutContext context)
    {
      // Resets the per-column state, so the first item starts at the column origin with no
      // previous block.
      context.width = 0;
      context.fragment = null;
      context.rect = null;
      context.isDone = false;
      context.isSplit = false;

      var column = context.Column;
      var columnRect = column.Rect;
      for(var i = 0; i < items.Count; i++)
      {
        var item = items[i];
        if (item is ParagraphLayoutItem)
        {
          ParagraphLayoutItem paragraph = (ParagraphLayoutItem)item;
          // False means not even the first line fits, so this item and the rest are not placed
          // here. A partial fit returns true with isSplit set; the fitting part is placed and the
          // loop then stops.
          if (!TryMeasureBlock(paragraph, context))
            break;
          PlaceTextBlock(context, paragraph);
        }
        else if (item is TableCellItem)
        {
          TableCellItem cell = (TableCellItem)item;
          // Bounds is the free region of the column below the last placed block or fragment. Null
          // means no room is left.
          var bounds = BuildClipRegion(Licensing.objectRects, columnRect, context.rect, context.fragment);
          if (bounds == null)
            break;
          var table = cell.Fragment;
          SetFragmentWidth(table, bounds.Width);
          table.ComputeBreakInfo(cell);
          // A table taller than the free region is marked as split, which ends the loop after this
          // cell.
          if (bounds.Height < table.ActualHeight)
          {
            context.isSplit = true;
          }
          // The table is laid out only if the region is at least as high as the cell's
          // KeepWithNext value. LayoutTableSplit updates context.rect and context.fragment through
          // ref, and the used extent becomes the bottom of that rectangle.
          if (bounds.Height >= cell.KeepWithNext)
          {
            LayoutTableSplit(cell, bounds, context.Page, column, ref context.rect, ref context.fragment);
            context.width = context.rect.P2Y;
            context.isDone = true;
          }
        }
        if (context.isSplit)
          break;
      }
      items.Clear();
    }

    // Layout the beginning part of a text fragment, returns false if the fragment won't fit into the given space.
    internal bool TryMeasureBlock(ParagraphLayoutItem item, ColumnLayoutContext context)
    {
      // Prepares a paragraph's layout for the current column position. It sets context.height to
      // the gap before it, then measures it.
      var layout = item.TextLayout;
      var format = item.Formatting;
      var indentation = format.Indentation;
      var lastRect = context.rect;
      var lastFragment = context.fragment;
      context.height = 0;
      // With a previous fragment, the gap is that fragment's IsPlain value when IsHidden is set,
      // otherwise its EndsNewPage value plus this item's Descent. With only a previous rectangle
      // (such as a table), the gap is the Descent alone. At the column start it stays 0.
      if (lastFragment != null)
      {
        context.height = lastFragment.IsHidden ? lastFragment.IsPlain : lastFragment.EndsNewPage + item.Descent;
      }
      else if (lastRect != null)
      {
        context.height = item.Descent;
      }
      float spaceBefore = 0;
      if (layout.FirstLineIsStartOfParagraph)
      {
        // Space before is only added when this block begins the paragraph. Continuation blocks
        // created after a page break or after content skip it.
        spaceBefore = ModelConverter.GetSpaceBefore(format.Spacing, item.SourceParagraph, lastRect != null);
      }

      float leadMargin = Math.Min(layout.FirstLineIndent, 0);
      float trailMargin = 0;
      if (layout.RightToLeft)
      {
        trailMargin = leadMargin;
        leadMargin = 0;
      }
      float leftIndent = indentation.LeftIndent;
      float rightIndent = indentation.RightIndent;

      layout.MaxWidth = context.offsetX;
      layout.MaxHeight = context.offsetY;
      if (context.IsFirstFragment)
      {
        // The top margin stacks the used extent, the gap and the space before. For example, width
        // 100, height 6 and spaceBefore 12 give a MarginTop of 118.
        layout.MarginTop = context.width + context.height + spaceBefore;
        if (context.offsetY - layout.MarginTop < 0.1f)
          return false;
        layout.MarginBottom = -10000f;
        layout.MarginLeft = leadMargin;
        layout.MarginRight = trailMargin;
        if (layout.RightToLeft)
        {
          layout.MarginLeft += rightIndent;
          layout.MarginRight += leftIndent;
        }
        else
        {
          layout.MarginLeft += leftIndent;
          layout.MarginRight += rightIndent;
        }
        layout.PerformLayout(false);
        // Content ending past offsetY means only part of the paragraph fits. The split flag is
        // set, but true is still returned so that the part can be placed.
        if (layout.ContentY + layout.ContentHeight > context.offsetY)
        {
          context.isSplit = true;
        }
      }
      else
      {
        layout.MarginRight = context.width + context.height + spaceBefore;
        if (context.offsetX - layout.MarginRight < 0.1f)
          return false;
        layout.MarginLeft = -10000f;
        layout.MarginTop = leadMargin;
        layout.MarginBottom = trailMargin;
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

        layout.PerformLayout(false);
        // In the right-to-left flow, content starting left of 0 has overrun the column, which is
        // treated the same way as overflowing the bottom.
        if (layout.ContentX < 0)
        {
          context.isSplit = true;
        }
      }
      return true;
    }

    // Place a measured text block into the column together with its inline objects.
    private void PlaceTextBlock(ColumnLayoutContext context, ParagraphLayoutItem item)
    {
      // Relies on TryMeasureBlock having just measured the layout with the same context.width and
      // context.height. The offsets below undo those margins.
      Page page = context.Page;
      var layout = item.TextLayout;
      var content = layout.ContentRectangle;
      var column = context.Column;
      var columnRect = column.Rect;
      var direction = context.OwnerContext.Orientation;
      TextFragment fragment = new TextFragment(layout, item);
      var rect = fragment.AttachToPage(page);
      item.LeftOffset = 0;
      item.TopOffset = 0;

      if (context.IsFirstFragment)
      {
        // Shifts the content up by the used extent and the gap, so that the block's own rectangle
        // starts at its top. The space before stays inside the block. Bottom is read before
        // content is offset, so context.width keeps the end measured from the column start, while
        // the rectangle height uses the shifted value. For example, width 100, height 6 and a
        // content bottom of 160 give TopOffset -106, width 160 and a height of 54.
        item.TopOffset = -context.width - context.height;
        layout.ApplyOffset(0, item.TopOffset);
        context.width = content.Bottom;
        content.Offset(0, item.TopOffset);

        rect.SetWidth(context.offsetX);
        rect.SetHeight(content.Bottom);
        rect.SetLeft(columnRect, AnchorParam.Left);
        // A block after an earlier one is anchored below that block's rectangle by the gap. The
        // first block is anchored to the column top.
        if (context.isDone)
        {
          rect.SetTop(context.rect, AnchorParam.Bottom, context.height);
        }
        else
        {
          rect.SetTop(columnRect, AnchorParam.Top);
        }
      }
      else
      {
        // In the right-to-left flow the content is shifted right so that it starts at x 0. The
        // width of the block is then its content's right edge, and the block is anchored left of
        // the previous block by the gap, or to the column's right edge.
        item.LeftOffset = -content.X;
        context.width = context.offsetX + item.LeftOffset;
        layout.ApplyOffset(item.LeftOffset, 0);
        content.Offset(item.LeftOffset, 0);

        rect.SetWidth(content.Right);
        rect.SetHeight(context.offsetY);
        rect.SetTop(columnRect, AnchorParam.Top);

        if (context.isDone)
        {
          rect.SetRight(context.rect, AnchorParam.Left, -context.height);
        }
        else
        {
          rect.SetRight(columnRect, AnchorParam.Right);
        }
      }
      rect.SetAngle(columnRect, 0);

      var inlines = layout.InlineObjects;
      int count = inlines.Count;
      // Inline objects become child fragments positioned relative to the text block's rectangle.
      // Only inlines with an ObjectRect are used, and only the Group, Picture2 and Shape2 kinds
      // get a fragment.
      if (count > 0)
      {
        var objects = fragment.EnsureInlines(count);
        for(int n = 0; n < count; n++)
        {
          var inline = inlines[n];
          ObjectRect objectRect = inline.ObjectRect;
          if (objectRect != null)
          {
            ObjectFragment objectFragment = null;
            var shared = (SharedObject)inline.Object;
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
              LayoutRect objectLayoutRect = objectFragment.AttachToPage(page);
              // For Horizontal and VerticalRotated the object keeps its size and offsets. Other
              // directions swap width and height and map the object's top and left offsets onto
              // the rotated sides of the block.
              if (direction == TextDirection.Horizontal || direction == TextDirection.VerticalRotated)
              {
                objectLayoutRect.SetWidth(objectRect.Width);
                objectLayoutRect.SetHeight(objectRect.Height);

                objectLayoutRect.SetLeft(rect, AnchorParam.Left, objectRect.Left);
                objectLayoutRect.SetTop(rect, AnchorParam.Top, objectRect.Top);
              }
              else
              {
                objectLayoutRect.SetWidth(objectRect.Height);
                objectLayoutRect.SetHeight(objectRect.Width);

                if (direction == TextDirection.BottomToTop)
                {
                  objectLayoutRect.SetRight(rect, AnchorParam.Top, -objectRect.Top);
                  objectLayoutRect.SetTop(rect, AnchorParam.Left, objectRect.Left);
                }
                else
                {
                  objectLayoutRect.SetLeft(rect, AnchorParam.Top, objectRect.Top);
                  objectLayoutRect.SetBottom(rect, AnchorParam.Left, -objectRect.Left);
                }
              }

              objects.Add(objectFragment);
              objectFragment.PrepareRender(this);
            }
          }
        }
      }

      // The page resolves the new constraints before the block is stored as the context's last
      // rectangle and fragment, which the next block anchors to.
      page.PerformLayout();
      context.rect = rect;
      context.isDone = true;
      context.fragment = fragment;
      column.Blocks.Add(fragment);
    }

    // Shift the first block of the column by a fraction of the remaining column space.
    private static void ShiftPlacedBlock(ColumnLayoutContext context, float fraction)
    {
      // Does nothing when nothing has been placed in the column. Otherwise it moves only Blocks[0]
      // and then re-runs page layout.
      if (!context.isDone)
        return;
      var column = context.Column;
      var block = column.Blocks[0];
      var rect = block.Rect;
      var direction = context.OwnerContext.Orientation;
      switch (direction)
      {
        case TextDirection.Horizontal:
        case TextDirection.BottomToTop:
        case TextDirection.HorizontalRotated:
          // The shift is a share of the space left along the flow. For example, offsetY 500, width
          // 300 and fraction 0.5 move the block by 100. If the block has no constraint on that
          // parameter, it stays where it is.
          float verticalShift = ((context.offsetY - context.width) * fraction);
          PositionConstraint verticalConstraint = (PositionConstraint)rect.GetConstraint(TargetParam.X);
          if (verticalConstraint != null)
          {
            verticalConstraint.Offset += verticalShift;
          }
          break;
        case TextDirection.Vertical:
        case TextDirection.VerticalRotated:
          float horizontalShift = ((context.offsetX - context.width) * fraction);
          PositionConstraint horizontalConstraint = (PositionConstraint)rect.GetConstraint(TargetParam.W);
          if (horizontalConstraint != null)
          {
            // For vertical directions the free space runs along X, and the offset is subtracted
            // rather than added.
            horizontalConstraint.Offset -= horizontalShift;
          }
          break;
      }
      context.Page.PerformLayout();
    }

    // Build the layout items of a paragraph, returns true if the last text block has content.
    private bool BuildParagraph(List<LayoutItemBase> items, ParagraphBox box, ref bool isContinued, TextDirection direction, bool honorLastLineSpacing, bool handleBreaks)
    {
      // The hasContent result tells the caller whether the final block holds something, such as
      // text, a field, an inline shape or a kept page break.
      var format = box.Format;
      var elements = box.Items;
      ParagraphLayoutItem current = null;
      bool hasContent = false;
      // A list marker gets its own block first and counts as content. Text that follows therefore
      // starts a block that does not begin the paragraph.
      if (box.Marker != null)
      {
        var markerLayout = CreateRunLayout(box, ref isContinued, direction, honorLastLineSpacing);
        items.Add(current = new ParagraphLayoutItem(markerLayout, box, true));
        hasContent = true;
      }
      for(int i = 0; i < elements.Count; i++)
      {
        var element = elements[i];
        if (element is RunLayout)
        {
          RunLayout run = (RunLayout)element;
          AppendTextRun(run, ref current, ref hasContent, ref isContinued, items, box, direction, honorLastLineSpacing, handleBreaks);
          continue;
        }
        else if (element is FormattedMarkLayout)
        {
          FormattedMarkLayout mark = (FormattedMarkLayout)element;

          current = EnsureTextBlock(current, items, box, ref isContinued, direction, honorLastLineSpacing, hasContent);
          var markFormat = CreateTextFormat(mark.WordFont, format.Bidi, box, mark.Context, null, default(float?), default(float?));
          AppendFieldRun(current, markFormat, mark, null);
          if (handleBreaks)
            isFirstLinePending = false;
          hasContent = true;
        }
      }
      // If the last block ends empty, for example after a trailing soft break, an empty line in
      // the first run's font is added so that the line still takes up height. If the paragraph has
      // no run, the block is left as it is.
      if (current != null)
      {
        if (!hasContent)
        {
          RunLayout firstRun = null;
          for(int i = 0; i < elements.Count; i++)
          {
            firstRun = elements[i] as RunLayout;
            if (firstRun != null)
              break;
          }
          if (firstRun != null)
          {
            var font = firstRun.RunFont;
            var lineFormat = CreateTextFormat(font, format.Bidi, box, firstRun, firstRun.State, null, null);
            lineFormat.Font = ModelConverter.ResolveFont(box.Context, font);
            current.TextLayout.AppendLine(lineFormat);
            hasContent = true;
          }
        }
        // Keep-with-next is set on the final block only.
        if (format.KeepWithNext)
        {
          current.KeepWithNext = true;
        }
      }
      return hasContent;
    }

    // Create a new text block if there is none yet.
    private ParagraphLayoutItem EnsureTextBlock(ParagraphLayoutItem block, List<LayoutItemBase> items, ParagraphBox box, ref bool isContinued, TextDirection direction, bool honorLastLineSpacing, bool hasContent)
    {
      // Reusing the open block clears its IsPinned flag. A new block is added to the item list at
      // once, so later breaks can see it as the last item.
      if (block != null)
      {
        block.IsPinned = false;
      }
      else
      {
        TextLayout layout = CreateParagraphLayout(box, ref isContinued, direction, honorLastLineSpacing, hasContent);
        items.Add(block = new ParagraphLayoutItem(layout, box, false));
      }
      return block;
    }

    private void AppendTextRun(RunLayout run, ref ParagraphLayoutItem current, ref bool hasContent, ref bool isContinued, List<LayoutItemBase> items, ParagraphBox box, TextDirection direction, bool honorLastLineSpacing, bool handleBreaks)
    {
      var font = run.RunFont;
      var state = run.State;
      // One TextFormat is built per run and shared by all of its parts. The current block is
      // handed back through the ref parameter when the method ends.
      var format = CreateTextFormat(font, box.Format.Bidi, box, run, state, null, null);
      var parts = run.Parts;

      ParagraphLayoutItem block = current;
      for(int k = 0; k < parts.Count; k++)
      {
        var part = parts[k];
        if (part is ScriptFontRun)
        {
          ScriptFontRun scriptRun = (ScriptFontRun)part;
          // Empty script runs are skipped without creating a block.
          if (scriptRun.Length > 0)
          {
            block = EnsureTextBlock(block, items, box, ref isContinued, direction, honorLastLineSpacing, hasContent);
            AppendTextRuns(block.TextLayout, format, scriptRun, font, state);
            if (handleBreaks)
              isFirstLinePending = false;
            hasContent = true;
          }
          continue;
        }

        else if (part is FormattedMarkLayout)
        {
          FormattedMarkLayout mark = (FormattedMarkLayout)part;
          block = EnsureTextBlock(block, items, box, ref isContinued, direction, honorLastLineSpacing, hasContent);
          AppendFieldRun(block, format, mark, state);
          if (handleBreaks)
            isFirstLinePending = false;
          hasContent = true;
          continue;
        }

        else if (part is ShapeLayout)
        {
          ShapeLayout shape = (ShapeLayout)part;
          block = EnsureTextBlock(block, items, box, ref isContinued, direction, honorLastLineSpacing, hasContent);
          AppendFloatingObject(block, direction, format, shape, state, handleBreaks);
          if (handleBreaks)
            isFirstLinePending = false;
          // Square-wrapped shapes do not count as line content; other wrap types do.
          if (shape.WrapType != WrapType.Square)
          {
            hasContent = true;
          }
          continue;
        }

        else if (part is BreakLayoutItem)
        {
          BreakLayoutItem breakItem = (BreakLayoutItem)part;
          var breakType = breakItem.BreakKind;
          if (breakType == BreakType.TextWrapping)
          {
            block = EnsureTextBlock(block, items, box, ref isContinued, direction, honorLastLineSpacing, hasContent);
            block.TextLayout.AppendSoftBreak(format);
            // After a soft break the next line is empty so far, so hasContent is reset. A
            // paragraph ending here gets an empty line from BuildParagraph.
            hasContent = false;
          }
          else if (handleBreaks)
          {
            LayoutItemBase breakLayout = null;
            ParagraphLayoutItem pinned = null;
            // When the last item is a pinned paragraph block, the break goes in front of it rather
            // than at the end.
            int last = items.Count - 1;
            if (last >= 0)
            {
              pinned = items[last] as ParagraphLayoutItem;
              if (pinned != null && !pinned.IsPinned)
                pinned = null;
            }
            if (breakType == BreakType.Column)
            {
              breakLayout = new LayoutItemBase(LayoutItemKind.ColumnBreak, false, false);
              hasContent = false;
            }
            else if (breakType == BreakType.Page)
            {
              // With no pinned block, isContinued makes the next block created not start the
              // paragraph. With a pinned block, that block itself is marked as not starting the
              // paragraph.
              if (pinned == null)
              {
                isContinued = true;
              }
              else
              {
                pinned.TextLayout.FirstLineIsStartOfParagraph = false;
                isContinued = false;
              }
              // A page break that comes while isFirstLinePending is set produces no item. The flag
              // is cleared and processing moves to the next part.
              if (!isFirstLinePending)
                breakLayout = new LayoutItemBase(LayoutItemKind.PageBreak, false, false);
              else
              {
                isFirstLinePending = false;
                continue;
              }

              hasContent = true;
            }

            if (pinned != null)
            {
              items.Insert(last, breakLayout);
            }
            else
            {
              // Appending the break closes the open block: its paragraph-end and spacing flags are
              // cleared, and the next text part starts a new block after the break.
              items.Add(breakLayout);
              if (block != null)
              {
                block.IsCollapsed = false;
                block.HasBreakBefore = false;
                block.IsSpaced = false;
                block.TextLayout.LastLineIsEndOfParagraph = false;
                block = null;
              }
            }
          }
          if (handleBreaks)
            isFirstLinePending = false;
        }
      }
      current = block;
    }

    // Create TextLayout for word text.
    private TextLayout CreateParagraphLayout(ParagraphBox box, ref bool isContinued, TextDirection direction, bool honorLastLineSpacing, bool hasContent)
    {
      var defaultTabStop = box.Context.Styles.DefaultTabStop;
      var maxPosition = box.Context.MaxPageSize;
      var layout = ConfigureTextLayout(box.Format, direction, null, defaultTabStop, maxPosition, honorLastLineSpacing, box.SameSection, box.SameFormat);
      layout.DefaultTabStops = defaultTabStop;
      // A block created after content, or after a page break, continues the paragraph, so no space
      // before is added for it. The continued flag is used up here.
      if (hasContent | isContinued)
      {
        layout.FirstLineIsStartOfParagraph = false;
        isContinued = false;
      }
      return layout;
    }

    // Create TextLayout for item number.
    private TextLayout CreateRunLayout(ParagraphBox box, ref bool isContinued, TextDirection direction, bool honorLastLineSpacing)
    {
      ListMarker marker = box.Marker;
      var defaultTabStop = box.Context.Styles.DefaultTabStop;
      var maxPosition = box.Context.MaxPageSize;
      var layout = ConfigureTextLayout(box.Format, direction, marker, defaultTabStop, maxPosition, honorLastLineSpacing, box.SameSection, box.SameFormat);
      layout.DefaultTabStops = defaultTabStop;
      if (isContinued)
      {
        layout.FirstLineIsStartOfParagraph = false;
        isContinued = false;
      }
      var font = marker.Font;
      TextFormat format;
      // A marker font without its own size, in either its normal or its bidi form, takes the
      // paragraph's font sizes.
      if (!font.HasOwnSize && !font.HasOwnSizeBi)
      {
        format = CreateTextFormat(font, box.Format.Bidi, box, null, null, box.FontSize, box.FontSizeBi);
      }
      else
      {
        format = CreateTextFormat(font, box.Format.Bidi, box, null, null, null, null);
      }
      format.Font = marker.TextFont;
      layout.Append(box.LabelText, format);
      return layout;
    }

    // Create TextLayout for a styled empty line.
    private TextLayout CreateStyleLayout(ParagraphBox box, ref bool isContinued, Style style, TextDirection direction, bool honorLastLineSpacing)
    {
      // Builds a block with one empty line, so an empty paragraph still has its line height. A
      // default tab stop of 0 skips ApplyTabStops.
      var font = box.ParagraphFont ?? style.Font;
      var paragraphFormat = box.Format;
      var layout = ConfigureTextLayout(paragraphFormat, direction, null, 0, 0, honorLastLineSpacing, box.SameSection, box.SameFormat);
      if (isContinued)
      {
        layout.FirstLineIsStartOfParagraph = false;
        isContinued = false;
      }
      var format = CreateTextFormat(font, paragraphFormat.Bidi, null, null, null, box.FontSize, box.FontSizeBi);
      format.Font = ModelConverter.ResolveFont(box.Context, font);
      layout.AppendLine(format);
      return layout;
    }

    // Create TextLayout for an empty line in the given style.
    private TextLayout CreateStyleTextLayout(DocumentLayoutContext context, Style style)
    {
      var font = style.Font;
      var paragraphFormat = style.ParagraphFormat;
      // A style sample uses horizontal flow, honours last-line spacing and treats the paragraph as
      // being in neither the same section nor the same format.
      var layout = ConfigureTextLayout(paragraphFormat, TextDirection.Horizontal, null, 0, 0, true, false, false);
      var format = CreateTextFormat(font, paragraphFormat.Bidi, null, null, null, null, null);
      format.Font = ModelConverter.ResolveFont(context, font);
      layout.AppendLine(format);
      return layout;
    }

    // Create TextLayout based on paragraph mark properties.
    private TextLayout ConfigureTextLayout(ParagraphFormat format, TextDirection direction, ListMarker marker, float defaultTabStop, float maxPosition, bool honorLastLineSpacing, bool sameSection, bool sameFormat)
    {
      var spacing = format.Spacing;
      // Vertical rotated text always honours the spacing of the last line.
      if (direction == TextDirection.VerticalRotated)
      {
        honorLastLineSpacing = true;
      }

      var indentation = format.Indentation;
      TextLayout layout = new TextLayout(72)
      {
        AddSpacingAfterLastLine = true,
        CanSkipFirstLineWithIndentation = true,
        FirstLineIndent = indentation.FirstLineIndent,
        HonorLastLineSpacing = honorLastLineSpacing,
        LineGapBeforeFirstLine = true,
        RightToLeft = format.Bidi,
        WrapMode = WrapMode.WordWrap,

        FontCollection = fontCollection
      };
      switch (direction)
      {
        case TextDirection.Horizontal:
        case TextDirection.BottomToTop:
        case TextDirection.HorizontalRotated:
          layout.FlowDirection = FlowDirection.TopToBottom;
          break;
        case TextDirection.Vertical:
        case TextDirection.VerticalRotated:
          layout.FlowDirection = FlowDirection.VerticalRightToLeft;
          break;
      }

      // Tab stops are only built for a usable default tab interval. Callers that pass 0 keep the
      // layout's defaults.
      if (defaultTabStop > 0.1f)
      {
        ApplyTabStops(layout, format.TabStops, marker, indentation, defaultTabStop, maxPosition);
      }

      // Space after is dropped between paragraphs of the same section when
      // NoSpaceBetweenParagraphsOfSameStyle is set. With automatic spacing, 14 is used only when
      // the format is the same; otherwise the layout default stays.
      if ((!sameSection) || (!spacing.NoSpaceBetweenParagraphsOfSameStyle))
      {
        if (!spacing.SpaceAfterAuto)
        {
          layout.ParagraphSpacing = spacing.SpaceAfter;
        }
        else if (sameFormat)
        {
          layout.ParagraphSpacing = 14;
        }
      }

      // Line spacing rules not listed here leave the layout's default spacing.
      switch (spacing.LineSpacingRule)
      {
        case LineSpacingRule.AtLeast:
          layout.MinimalLineSpacing = spacing.LineSpacing;
          break;
        case LineSpacingRule.Exactly:
          layout.UniformLineSpacing = spacing.LineSpacing;
          break;
        case LineSpacingRule.Multiple:
          layout.LineSpacingScaleFactor = spacing.LineSpacing;
          break;
      }

      switch (format.Alignment)
      {
        case ParagraphAlignment.Left:
        case ParagraphAlignment.Start:
          layout.TextAlignment = TextAlignment.Leading;
          break;
        case ParagraphAlignment.Right:
        case ParagraphAlignment.End:
          layout.TextAlignment = TextAlignment.Trailing;
          break;
        case ParagraphAlignment.Center:
          layout.TextAlignment = TextAlignment.Center;
          break;
        // Justified text gets a text extension of 0, and distributed text gets an extension of 100
        // with a space extension of 1.5. Alignments not listed keep the layout's default.
        case ParagraphAlignment.Both:
          layout.TextAlignment = TextAlignment.Justified;
          layout.JustifiedTextExtension = 0;
          break;
        case ParagraphAlignment.Distribute:
          layout.TextAlignment = TextAlignment.Distributed;
          layout.JustifiedTextExtension = 100;
          layout.JustifiedSpaceExtension = 1.5f;
          break;
      }
      return layout;
    }

    // Add TabStops to paragraph mark TextLayout.
    private static void ApplyTabStops(TextLayout layout, TabStopCollection tabStops, ListMarker marker, Indentation indentation, float defaultTabStop, float maxPosition)
    {
      // Converts Word tab positions, measured from the left indent, into layout tab stops. The
      // shift moves each position by the hanging indent minus the left indent, and position tracks
      // the last stop in Word coordinates.
      var stops = new List<Text.TabStop>();
      float shift = 0;
      float position = 0;
      float firstLineIndent = layout.FirstLineIndent;
      float leftIndent = indentation.LeftIndent;
      // A marker tab that is not leading gets its own stop. With a hanging indent, the indent is
      // widened by 36 and the marker stop sits at 36. For example, an indent of -18 becomes -54,
      // with stops at 36 and at 54.
      if (marker != null && marker.TabAlignment != Text.TabStopAlignment.Leading)
      {
        if (firstLineIndent < 0)
        {
          firstLineIndent -= 36;
          layout.FirstLineIndent = firstLineIndent;
          stops.Add(new Text.TabStop(36, marker.TabAlignment));
          shift = -firstLineIndent;
          stops.Add(new Text.TabStop(shift, Text.TabStopAlignment.Leading));
          position = shift + leftIndent;
        }
        else
        {
          layout.FirstLineIndent = 0;
          stops.Add(new Text.TabStop(firstLineIndent, marker.TabAlignment));
          position = firstLineIndent + leftIndent;
        }
      }
      else if (firstLineIndent < 0)
      {
        shift = -firstLineIndent;
        stops.Add(new Text.TabStop(shift, Text.TabStopAlignment.Leading));
        position = shift + leftIndent;
      }
      shift -= leftIndent;

      foreach (Word.TabStop tabStop in tabStops)
      {
        bool skip = false;
        Text.TabStopAlignment alignment = Text.TabStopAlignment.Leading;
        // Clear, bar and list tabs are dropped, and decimal tabs are treated as leading.
        switch (tabStop.Alignment)
        {
          case Word.TabStopAlignment.Clear:
          case Word.TabStopAlignment.Bar:
          case Word.TabStopAlignment.List:
            skip = true;
            break;
          case Word.TabStopAlignment.Left:
          case Word.TabStopAlignment.Decimal:
            alignment = Text.TabStopAlignment.Leading;
            break;
          case Word.TabStopAlignment.Right:
            alignment = Text.TabStopAlignment.Trailing;
            break;
          case Word.TabStopAlignment.Center:
            alignment = Text.TabStopAlignment.Center;
            break;
        }
        // Only stops beyond the last position are kept, so stops at or before the marker or
        // hanging position are skipped. Continuing the example, a Word tab at 72 becomes a layout
        // stop at 54.
        if (!skip && tabStop.Position > position + 0.1f)
        {
          position = tabStop.Position;
          if (position + shift > 0.1f)
          {
            stops.Add(new Text.TabStop(position + shift, alignment));
          }
        }
      }

      // When the positions were shifted, default stops are generated explicitly, because the
      // layout's own default interval would not account for the shift. Continuing the example with
      // an interval of 36, the next stop is ceil(72.1 / 36) × 36 = 108, added as 90, and so on
      // until maxPosition is reached.
      if (System.Math.Abs(shift) > 0.1f)
      {
        while(true)
        {
          position = (float)System.Math.Ceiling((position + 0.1f) / defaultTabStop) * defaultTabStop;
          if (position + shift > 0.1f)
          {
            if (position >= maxPosition)
              break;
            stops.Add(new Text.TabStop(position + shift, Text.TabStopAlignment.Leading));
          }
        }
      }
      // The layout's tab stops are replaced only when at least one stop was built.
      if (stops.Count > 0)
      {
        layout.TabStops = stops;
      }
    }
  }
}
