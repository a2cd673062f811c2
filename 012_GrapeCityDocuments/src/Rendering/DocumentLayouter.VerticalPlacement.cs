/*
 * Computes where anchored objects sit vertically on a page, and lays out a section's pending
 * paragraph and table items into its columns, then balances how tall those columns are.
 * PlaceAnchoredObjectVertically and ApplyVerticalAlignment each set an AnchoredObject's
 * VerticalPosition and VerticalOffset from the shape's TailEnd reference and its Shadow or Outline
 * alignment. Inside/outside references and alias alignments are resolved by page parity, and in
 * vertical text X coordinates and page width take the place of Y and height. AnchorReference
 * measures the longest column, then bisects a section extent by calling LayoutPage repeatedly, and
 * finally empties pendingFragments. LayoutPage clears the page through ClearPageColumns and
 * re-places every pending item column by column, using FitFragment and SplitAtLastLine to keep a
 * paragraph with the item after it; it returns false once content would need a column past the
 * last one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
  partial class DocumentLayouter
  {
    /// <summary>
    /// Sets an absolute-style offset: it starts from shape.OffsetY and adds a base coordinate
    /// chosen by the (reference, alignment) pair. For example, with a Margin reference, Character
    /// alignment, horizontal text, P0Y = 72, P2Y = 720 and OffsetY = 10, the object becomes
    /// FixedCenter with an offset of 10 + (72 + 720) * 0.5 = 406. A pair not listed below leaves
    /// VerticalPosition as it was, while VerticalOffset stays equal to OffsetY.
    /// </summary>
    private static void PlaceAnchoredObjectVertically(AnchoredObject anchored, SharedObject shape, PageAnchorState state, bool vertical, float lineOffset)
    {
      LayoutRect rect = state.BorderRect;
      // Every branch below adds to this starting value; the Line/Margin case is the only one that
      // subtracts.
      anchored.VerticalOffset = shape.OffsetY;
      // Parity comes from the low bit of PageIndex, so index 0 counts as even.
      bool isOddPage = (state.PageIndex & 1) != 0;

      HorizontalRelativeTo relativeTo = shape.TailEnd;
      // After this remap the switch below never sees InsideMargin or OutsideMargin. On even
      // indexes, InsideMargin maps to BottomMargin and OutsideMargin maps to TopMargin; odd
      // indexes swap the two.
      if (relativeTo == HorizontalRelativeTo.InsideMargin)
      {
        relativeTo = !isOddPage ? HorizontalRelativeTo.BottomMargin : HorizontalRelativeTo.TopMargin;
      }
      else if (relativeTo == HorizontalRelativeTo.OutsideMargin)
      {
        relativeTo = !isOddPage ? HorizontalRelativeTo.TopMargin : HorizontalRelativeTo.BottomMargin;
      }

      AlignmentKind alignment = shape.Shadow;
      // The alias alignments are resolved here to Paragraph2 or Margin. ApplyVerticalAlignment
      // resolves the same aliases to Page2 or Margin instead.
      if (alignment == AlignmentKind.MarginAlias)
      {
        alignment = !isOddPage ? AlignmentKind.Paragraph2 : AlignmentKind.Margin;
      }
      else if (alignment == AlignmentKind.ParagraphAlias)
      {
        alignment = !isOddPage ? AlignmentKind.Margin : AlignmentKind.Paragraph2;
      }

      switch (relativeTo)
      {
        // Paragraph and line references only choose the kind of relative position; the offset is
        // left as OffsetY.
        case HorizontalRelativeTo.Paragraph:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.ParagraphTopIn;
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.ParagraphTopOut;
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.ParagraphBottomIn;
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.ParagraphBottomOut;
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.ParagraphCenter;
              break;
          }
          break;
        case HorizontalRelativeTo.Line:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.LineTopIn;
              // Only this line alignment subtracts the caller's lineOffset. The other line
              // alignments keep OffsetY unchanged.
              anchored.VerticalOffset -= lineOffset;
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.LineTopOut;
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.LineBottomIn;
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.LineBottomOut;
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.LineCenter;
              break;
          }
          break;
        // A Margin reference adds a coordinate of the border rectangle. Margin and Page2 add P0Y,
        // Paragraph2 and Line add P2Y, and Character adds their midpoint. Vertical text uses P0X
        // and P1X instead.
        case HorizontalRelativeTo.Margin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P0Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P0X;
              }
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P0Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P0X;
              }
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P2Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P1X;
              }
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P2Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P1X;
              }
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.FixedCenter;
              if (!vertical)
              {
                anchored.VerticalOffset += (rect.P0Y + rect.P2Y) * 0.5f;
              }
              else
              {
                anchored.VerticalOffset += (rect.P0X + rect.P1X) * 0.5f;
              }
              break;
          }
          break;
        // A Page reference measures from the page origin. Margin and Page2 add nothing, Paragraph2
        // and Line add the full page height, and Character adds half of it. For example, a
        // 792-high page with OffsetY 0 and Character alignment gives an offset of 396.
        case HorizontalRelativeTo.Page:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += state.Page.Height;
              }
              else
              {
                anchored.VerticalOffset += state.Page.Width;
              }
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += state.Page.Height;
              }
              else
              {
                anchored.VerticalOffset += state.Page.Width;
              }
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.FixedCenter;
              if (!vertical)
              {
                anchored.VerticalOffset += state.Page.Height * 0.5f;
              }
              else
              {
                anchored.VerticalOffset += state.Page.Width * 0.5f;
              }
              break;
          }
          break;
        // A TopMargin reference works within the band from 0 to P0Y. Paragraph2 and Line add P0Y,
        // and Character adds P0Y / 2.
        case HorizontalRelativeTo.TopMargin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P0Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P0X;
              }
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P0Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P0X;
              }
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.FixedCenter;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P0Y * 0.5f;
              }
              else
              {
                anchored.VerticalOffset += rect.P0X * 0.5f;
              }
              break;
          }
          break;
        // A BottomMargin reference works within the band from P2Y to the page height. Margin and
        // Page2 add P2Y, Paragraph2 and Line add the page height, and Character adds the band's
        // midpoint. For example, P2Y = 720 on a 792-high page gives 756.
        case HorizontalRelativeTo.BottomMargin:
          switch (alignment)
          {
            case AlignmentKind.Margin:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P2Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P1X;
              }
              break;
            case AlignmentKind.Page2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += rect.P2Y;
              }
              else
              {
                anchored.VerticalOffset += rect.P1X;
              }
              break;
            case AlignmentKind.Paragraph2:
              anchored.VerticalPosition = VerticalPosition.FixedBottom;
              if (!vertical)
              {
                anchored.VerticalOffset += state.Page.Height;
              }
              else
              {
                anchored.VerticalOffset += state.Page.Width;
              }
              break;
            case AlignmentKind.Line:
              anchored.VerticalPosition = VerticalPosition.FixedTop;
              if (!vertical)
              {
                anchored.VerticalOffset += state.Page.Height;
              }
              else
              {
                anchored.VerticalOffset += state.Page.Width;
              }
              break;
            case AlignmentKind.Character:
              anchored.VerticalPosition = VerticalPosition.FixedCenter;
              if (!vertical)
              {
                anchored.VerticalOffset += (rect.P2Y + state.Page.Height) * 0.5f;
              }
              else
              {
                anchored.VerticalOffset += (rect.P1X + state.Page.Width) * 0.5f;
              }
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Percentage variant: the position kind comes from shape.Outline, and VerticalOffset is
    /// replaced rather than added to. The new offset is the fraction OffsetY / 100 of the chosen
    /// reference span, plus that span's start.
    /// </summary>
    private static void ApplyVerticalAlignment(AnchoredObject anchored, SharedObject shape, PageAnchorState state, bool vertical)
    {
      LayoutRect rect = state.BorderRect;
      bool isOddPage = (state.PageIndex & 1) != 0;

      AlignmentKind alignment = shape.Outline;
      if (alignment == AlignmentKind.MarginAlias)
      {
        // The aliases resolve to Page2 or Margin here, not to Paragraph2 as in
        // PlaceAnchoredObjectVertically.
        alignment = !isOddPage ? AlignmentKind.Page2 : AlignmentKind.Margin;
      }
      else if (alignment == AlignmentKind.ParagraphAlias)
      {
        alignment = !isOddPage ? AlignmentKind.Margin : AlignmentKind.Page2;
      }

      switch (alignment)
      {
        // Margin and Line both pin to the top, Page2 and Paragraph2 pin to the bottom, and
        // Character centres. Any other value leaves VerticalPosition untouched.
        case AlignmentKind.Margin:
        case AlignmentKind.Line:
          anchored.VerticalPosition = VerticalPosition.FixedTop;
          break;
        case AlignmentKind.Page2:
        case AlignmentKind.Paragraph2:
          anchored.VerticalPosition = VerticalPosition.FixedBottom;
          break;
        case AlignmentKind.Character:
          anchored.VerticalPosition = VerticalPosition.FixedCenter;
          break;
      }

      // OffsetY is read as a percentage, so 25 becomes 0.25.
      float percent = shape.OffsetY * 0.01f;

      HorizontalRelativeTo relativeTo = shape.TailEnd;
      if (relativeTo == HorizontalRelativeTo.InsideMargin)
      {
        relativeTo = !isOddPage ? HorizontalRelativeTo.BottomMargin : HorizontalRelativeTo.TopMargin;
      }
      else if (relativeTo == HorizontalRelativeTo.OutsideMargin)
      {
        relativeTo = !isOddPage ? HorizontalRelativeTo.TopMargin : HorizontalRelativeTo.BottomMargin;
      }

      switch (relativeTo)
      {
        // Example: a 792-high page with OffsetY 25 gives an offset of 198.
        case HorizontalRelativeTo.Page:
          if (!vertical)
          {
            anchored.VerticalOffset = state.Page.Height * percent;
          }
          else
          {
            anchored.VerticalOffset = state.Page.Width * percent;
          }
          break;
        case HorizontalRelativeTo.TopMargin:
          if (!vertical)
          {
            anchored.VerticalOffset = rect.P0Y * percent;
          }
          else
          {
            anchored.VerticalOffset = rect.P0X * percent;
          }
          break;
        // The span from P2Y to the page edge is scaled, then shifted down by P2Y. With P2Y = 720,
        // a height of 792 and 50%, the offset is 36 + 720 = 756.
        case HorizontalRelativeTo.BottomMargin:
          if (!vertical)
          {
            anchored.VerticalOffset = (state.Page.Height - rect.P2Y) * percent + rect.P2Y;
          }
          else
          {
            anchored.VerticalOffset = (state.Page.Width - rect.P1X) * percent + rect.P1X;
          }
          break;
        // Every other reference, including Margin, Paragraph and Line, scales the border rectangle
        // from its P0Y. With P0Y = 72, a height of 648 and 10%, the offset is 136.8.
        default:
          if (!vertical)
          {
            anchored.VerticalOffset = rect.Height * percent + rect.P0Y;
          }
          else
          {
            anchored.VerticalOffset = rect.Width * percent + rect.P0X;
          }
          break;
      }
    }

    /// <summary>
    /// Trial fit used for keep-with-next: checks whether item can begin in the current column
    /// directly after previous. A paragraph is really laid out below previous's content rectangle,
    /// with previous's maximum size and the same obstacles, and then split. The result is true
    /// unless Split reports CannotSplit. A table cell item needs a clip region with at least
    /// KeepWithNext of room. Every other kind counts as fitting.
    /// </summary>
    private static bool FitFragment(LayoutItemBase item, TextLayout previous, TextSplitOptions options, PageCursor cursor)
    {
      if (item.Kind == LayoutItemKind.Text2)
      {
        ParagraphLayoutItem paragraph = (ParagraphLayoutItem)item;
        TextLayout layout = paragraph.TextLayout;
        ParagraphFormat format = paragraph.Formatting;
        Indentation indentation = format.Indentation;
        RectangleF previousRect = previous.ContentRectangle;
        Page page = cursor.CurrentPage.Page;
        LayoutRect columnRect = cursor.CurrentColumn.Rect;

        float spaceBefore = 0f;
        // Only a layout whose first line starts the paragraph gets space before; continuation
        // pieces do not.
        if (layout.FirstLineIsStartOfParagraph)
        {
          spaceBefore = ModelConverter.GetSpaceBefore(format.Spacing, paragraph.SourceParagraph, true);
        }

        layout.MaxWidth = previous.MaxWidth;
        layout.MaxHeight = previous.MaxHeight;

        // Only a negative (hanging) first-line indent widens the margin, and positive values count
        // as 0. For right-to-left text it moves to the end side. For example, a FirstLineIndent of
        // -18 pulls MarginLeft 18 units outward.
        float startIndent = Math.Min(layout.FirstLineIndent, 0f);
        float endIndent = 0f;
        if (layout.RightToLeft)
        {
          endIndent = startIndent;
          startIndent = 0f;
        }

        float leftIndent = indentation.LeftIndent;
        float rightIndent = indentation.RightIndent;
        float anchorLeft = 0f;
        float anchorTop = 0f;

        // Margins are distances from the page edges to the column rectangle, but the top starts at
        // previous's content bottom plus the space before. anchorLeft and anchorTop are passed on
        // to PlaceAnchoredObjects below.
        if (!cursor.IsVertical)
        {
          layout.MarginLeft = columnRect.P0X + startIndent;
          layout.MarginRight = page.Width - columnRect.P1X + endIndent;
          layout.MarginTop = previousRect.Bottom + spaceBefore;
          layout.MarginBottom = page.Height - columnRect.P2Y;
          anchorTop = spaceBefore;
          if (layout.RightToLeft)
          {
            layout.MarginLeft += rightIndent;
            layout.MarginRight += leftIndent;
          }
          else
          {
            layout.MarginLeft += leftIndent;
            layout.MarginRight += rightIndent;
            anchorLeft = leftIndent + startIndent;
          }
        }
        else
        {
          // In vertical text the previous content bounds MarginRight through previousRect.X. In
          // the reversed orientation, page height and width are used crosswise against the column
          // coordinates.
          if (!cursor.IsReversed)
          {
            layout.MarginLeft = columnRect.P0X;
            layout.MarginRight = page.Width - previousRect.X;
            layout.MarginTop = columnRect.P0Y + startIndent;
            layout.MarginBottom = page.Height - columnRect.P2Y + endIndent;
          }
          else
          {
            layout.MarginLeft = page.Height - columnRect.P0Y;
            layout.MarginRight = page.Height - previousRect.X;
            layout.MarginTop = columnRect.P0X + startIndent;
            layout.MarginBottom = page.Width - columnRect.P2X + endIndent;
          }
          // In vertical mode the space before goes onto MarginRight, the side bounded by the
          // previous content.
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

        PageAnchorState pageState = cursor.CurrentPage;
        // Obstacles are the page's flow objects for this paragraph plus every anchored object
        // already placed by previous, each tagged with its AnchoredObject.
        List<ObjectRect> objectRects = pageState.CollectFlowObjects(paragraph);
        IReadOnlyList<AnchoredObject> anchoredObjects = previous.AnchoredObjects;
        if (anchoredObjects.Count > 0)
        {
          // The collected list can be Licensing.objectRects or the page's own FlowObjects. A new
          // list is made before adding, so neither of those lists receives previous's anchored
          // objects.
          if (objectRects == Licensing.objectRects)
          {
            objectRects = new List<ObjectRect>();
          }
          else if (objectRects == pageState.FlowObjects)
          {
            objectRects = new List<ObjectRect>(objectRects);
          }
          for (int i = 0; i < anchoredObjects.Count; i++)
          {
            AnchoredObject anchored = anchoredObjects[i];
            objectRects.Add(new ObjectRect(anchored.ObjectRect) { Tag = anchored });
          }
        }
        layout.ObjectRects = objectRects;

        PlaceAnchoredObjects(paragraph, cursor, anchorLeft, anchorTop);

        layout.PerformLayout(false);

        // With widow control, both the first and the last piece of a split need at least 2 lines;
        // otherwise 1 line is enough.
        int minLines = format.WidowControl ? 2 : 1;
        options = new TextSplitOptions(options)
        {
          KeepParagraphLinesTogether = format.KeepTogether,
          MinLinesInFirstParagraph = minLines,
          MinLinesInLastParagraph = minLines,
        };

        // Rest margins are taken from the next column (and its page), so Split knows where a
        // continuation would be laid out.
        page = cursor.NextPage.Page;
        columnRect = cursor.NextColumn.Rect;

        if (!cursor.IsVertical)
        {
          options.RestMarginLeft = columnRect.P0X + startIndent;
          options.RestMarginRight = page.Width - columnRect.P1X + endIndent;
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
            options.RestMarginTop = columnRect.P0Y + startIndent;
            options.RestMarginBottom = page.Height - columnRect.P2Y + endIndent;
          }
          else
          {
            options.RestMarginTop = columnRect.P0X + startIndent;
            options.RestMarginBottom = page.Width - columnRect.P2X + endIndent;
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

        // A successful split is joined back into layout with JoinSplit. Only the
        // Split/FitAll/CannotSplit outcome is reported to the caller.
        SplitResult result = layout.Split(options, out TextLayout rest);
        if (result == SplitResult.Split)
        {
          layout.JoinSplit(rest);
        }
        return result != SplitResult.CannotSplit;
      }
      else if (item.Kind == LayoutItemKind.Table2)
      {
        // Row indexes are reset to 0 before break info is computed for this trial. A null clip
        // region means there is no room at all.
        TableCellItem cell = (TableCellItem)item;
        TableFragment table = cell.Fragment;

        cell.FirstRowIndex = 0;
        cell.LastRowIndex = 0;

        RectangleBounds bounds = CreateClipRegion(cursor);
        if (bounds != null)
        {
          SetFragmentWidth(table, bounds.Width);

          table.ComputeBreakInfo(cell);

          if (bounds.Widths == null)
          {
            if (bounds.Height >= cell.KeepWithNext)
            {
              return true;
            }
          }
          else
          {
            List<float> widths = bounds.Widths;
            // Widths holds start/end pairs. Any gap at least KeepWithNext long is enough.
            for (int i = 0; i < widths.Count; i += 2)
            {
              float start = widths[i];
              float end = widths[i + 1];
              if (end - start >= cell.KeepWithNext)
              {
                return true;
              }
            }
          }
        }
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Forces the last line onward: the usable area is cut off at the middle of the last line, then
    /// layout and split run again. For example, a last line at Position 700 with Height 14 on a
    /// 792-high page gives MarginBottom = 792 - 700 - 7 = 85. In vertical text MarginLeft moves to
    /// the line's midpoint instead. An empty layout reports FitAll.
    /// </summary>
    private static SplitResult SplitAtLastLine(TextLayout layout, ref TextLayout rest, TextSplitOptions options, PageCursor cursor)
    {
      IReadOnlyList<TextLine> lines = layout.Lines;
      int lineCount = lines.Count;
      if (lineCount == 0)
      {
        return SplitResult.FitAll;
      }
      Page page = cursor.CurrentPage.Page;
      TextLine lastLine = lines[lineCount - 1];
      if (!cursor.IsVertical)
      {
        layout.MarginBottom = page.Height - lastLine.Position - lastLine.Height * 0.5f;
      }
      else
      {
        layout.MarginLeft = lastLine.Position + lastLine.Width * 0.5f;
      }
      layout.PerformLayout(false);
      return layout.SplitRef(options, ref rest);
    }

    /// <summary>
    /// Balances the columns of the cursor's section. It measures the longest column, from its top
    /// to the bottom of its last block, and turns on HonorLastLineSpacing for every text fragment.
    /// It then shrinks the section extent to the smallest value at which LayoutPage still fits
    /// everything. Because pendingFragments is cleared at the end, every item for the section must
    /// already be pending when this runs.
    /// </summary>
    private void AnchorReference(PageCursor cursor)
    {
      PageSection section = cursor.Section;
      LayoutRect sectionRect = section.Rect;
      // Removes the fit-to-position constraint on the axis being balanced (height, or width in
      // vertical text) before an explicit extent is set below.
      sectionRect.RemoveConstraint(!cursor.IsVertical ? TargetParam.ConstrainHeightToFitPosition : TargetParam.ConstrainWidthToFitPosition);

      List<PageColumn> columns = section.Columns;
      int columnCount = columns.Count;
      if (!cursor.IsVertical)
      {
        float maxExtent = 0f;
        for (int i = 0; i < columnCount; i++)
        {
          PageColumn column = columns[i];
          LayoutRect columnRect = column.Rect;
          List<BlockElement> blocks = column.Blocks;
          int blockCount = blocks.Count;
          if (blockCount > 0)
          {
            BlockElement lastBlock = blocks[blockCount - 1];
            // Extent is measured from the column's P0Y to the last block's P2Y. An empty column
            // adds nothing.
            float extent = lastBlock.Rect.P2Y - columnRect.P0Y;
            if (maxExtent < extent)
            {
              maxExtent = extent;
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

        // Bisection runs only for more than one column and an extent of at least 10. It starts
        // midway between 5 and maxExtent; for example, 100 gives 52.5 first, then 28.75 if that
        // fit or 76.25 if it did not.
        if (columnCount > 1 && maxExtent >= 10f)
        {
          float minExtent = 5f;
          SizeConstraint constraint = sectionRect.SetHeight((minExtent + maxExtent) * 0.5f);
          while (true)
          {
            // Each probe relays all pending items under the current constraint. A fit lowers the
            // upper bound and a failure raises the lower bound.
            bool fits = LayoutPage(cursor);
            if (fits)
            {
              maxExtent = constraint.Value;
            }
            else
            {
              minExtent = constraint.Value;
            }
            // The search stops once the bounds are less than 5 apart. If the last probe failed,
            // the page is laid out once more at maxExtent, the smallest extent known to fit or the
            // measured extent, so the final layout is a successful one.
            if (maxExtent - minExtent < 5f)
            {
              if (fits)
              {
                break;
              }
              constraint.Value = maxExtent;
              LayoutPage(cursor);
              break;
            }
            constraint.Value = (minExtent + maxExtent) * 0.5f;
          }
        }
        else
        {
          // A single column, or a short one, just takes its measured extent, and the page is laid
          // out once.
          sectionRect.SetHeight(maxExtent);
          Page page = cursor.CurrentPage.Page;
          page.PerformLayout();
        }
      }
      else
      {
        float maxExtent = 0f;
        for (int i = 0; i < columnCount; i++)
        {
          PageColumn column = columns[i];
          LayoutRect columnRect = column.Rect;
          List<BlockElement> blocks = column.Blocks;
          int blockCount = blocks.Count;
          if (blockCount > 0)
          {
            BlockElement lastBlock = blocks[blockCount - 1];
            // In vertical text the extent runs along X from the column's P1X. In the reversed
            // orientation it runs along Y to the column's P1Y.
            float extent = !cursor.IsReversed ? columnRect.P1X - lastBlock.Rect.P0X : lastBlock.Rect.P0Y - columnRect.P1Y;
            if (maxExtent < extent)
            {
              maxExtent = extent;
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

        if (columnCount > 1 && maxExtent >= 10f)
        {
          float minExtent = 5f;
          SizeConstraint constraint = sectionRect.SetWidth((minExtent + maxExtent) * 0.5f);
          while (true)
          {
            bool fits = LayoutPage(cursor);
            if (fits)
            {
              maxExtent = constraint.Value;
            }
            else
            {
              minExtent = constraint.Value;
            }
            if (maxExtent - minExtent < 5f)
            {
              if (fits)
              {
                break;
              }
              constraint.Value = maxExtent;
              LayoutPage(cursor);
              break;
            }
            constraint.Value = (minExtent + maxExtent) * 0.5f;
          }
        }
        else
        {
          sectionRect.SetWidth(maxExtent);
          Page page = cursor.CurrentPage.Page;
          page.PerformLayout();
        }
      }

      // The pending items are consumed here, so a later LayoutPage call has nothing to place.
      pendingFragments.Clear();
    }

    /// <summary>
    /// Relays every pending item onto the current page from column 0. It returns true once all
    /// items are placed and false as soon as an item needs a column after the last one. When the
    /// cursor is locked, it returns the inverse of IsPaginated right after the blocks are laid out.
    /// </summary>
    private bool LayoutPage(PageCursor cursor)
    {
      PageAnchorState state = cursor.CurrentPage;

      // Page state from a previous attempt is discarded, so staged, anchored and floating objects
      // don't carry into this probe. Column blocks and their flow objects are cleared before the
      // page is laid out again.
      state.ResetInlineFlags();

      state.RetiredObjects = null;

      state.StagedObjects = null;
      state.AnchoredLayoutObjects = null;
      state.FloatingObjects = null;

      ClearPageColumns(cursor);

      Page page = state.Page;
      page.PerformLayout();

      cursor.FragmentRect = null;
      cursor.Fragment = null;

      cursor.ColumnIndex = 0;
      // Throughout this method a NextColumnIndex of 0 is treated as no column left on the page.
      cursor.NextColumnIndex = 1;

      int lastIndex = pendingFragments.Count - 1;
      for (int index = 0; index <= lastIndex; index++)
      {
        LayoutItemBase item = pendingFragments[index];
        if (item.Kind == LayoutItemKind.ColumnBreak)
        {
          // A column break closes the current column; when no column follows, the attempt fails.
          ClearLastFragmentFlags(cursor);

          if (cursor.NextColumnIndex == 0)
          {
            return false;
          }

          cursor.MoveToNextColumn(false);
        }
        else if (item.Kind == LayoutItemKind.Text2)
        {
          ParagraphLayoutItem paragraph = (ParagraphLayoutItem)item;

          // Text layouts are linked before reading TextLayout, so the layout used below is
          // current.
          paragraph.LinkTextLayouts();

          TextLayout layout = paragraph.TextLayout;

          float startIndent = Math.Min(layout.FirstLineIndent, 0f);
          float endIndent = 0f;
          if (layout.RightToLeft)
          {
            endIndent = startIndent;
            startIndent = 0f;
          }

          Indentation indentation = paragraph.Formatting.Indentation;

          // Options are built once per paragraph. The rest obstacles and rest bounds are refreshed
          // on each pass, because the cursor moves between passes.
          TextSplitOptions options = CreateSplitOptions(layout, paragraph, cursor, startIndent, endIndent);

          while (true)
          {
            // When no next column exists, Licensing.objectRects is used as the rest obstacle list.
            if (cursor.NextColumnIndex != 0)
            {
              options.RestObjectRects = cursor.NextPage.CollectFlowObjects(paragraph);
            }
            else
            {
              options.RestObjectRects = Licensing.objectRects;
            }

            SetRestLayoutBounds(options, cursor, page, indentation, startIndent, endIndent, layout.RightToLeft);

            SplitResult result = layout.Split(options, out TextLayout rest);

            // Keep-with-next: when this paragraph fits entirely and something follows, the first
            // following item that is not a TableBlock is tried with FitFragment. If it cannot
            // begin here, SplitAtLastLine sends this paragraph's last line on with it. TableBlock
            // items are skipped, and the loop ends after the first other item.
            if (paragraph.KeepWithNext && result == SplitResult.FitAll && index < lastIndex)
            {
              for (int next = index + 1; next <= lastIndex; next++)
              {
                LayoutItemBase nextItem = pendingFragments[next];
                if (nextItem.Kind == LayoutItemKind.TableBlock)
                {
                  continue;
                }
                else if (nextItem.Kind == LayoutItemKind.Text2)
                {
                  ((ParagraphLayoutItem)nextItem).LinkTextLayouts();
                }

                if (FitFragment(nextItem, layout, options, cursor))
                {
                  break;
                }
                else
                {
                  result = SplitAtLastLine(layout, ref rest, options, cursor);
                  break;
                }
              }
            }

            // For Split or FitAll, the placed part is kept clear of objects. When the cursor is
            // locked, the rest is stored, the blocks are laid out, and the method returns at once.
            if (result != SplitResult.CannotSplit)
            {
              AvoidObjectOverlap(cursor, layout, true);

              if (cursor.IsLocked)
              {
                if (result == SplitResult.Split)
                {
                  paragraph.AddTextLayout(rest);
                }

                LayoutBlocks(cursor, false);

                return !cursor.IsPaginated;
              }

              paragraph.RemoveAnchoredObjects(layout.AnchoredObjects);

              TextFragment fragment = AddTextFragment(cursor, layout, paragraph);
              // The fragment keeps the page's pending object rects, which ClearPageColumns later
              // removes from the page; they are then merged into the page.
              fragment.ObjectRects = cursor.CurrentPage.PendingObjects;
              cursor.CurrentPage.MergePendingObjects();

              if (result == SplitResult.FitAll)
              {
                break;
              }
            }

            // On Split the rest becomes the layout for the next pass. On CannotSplit the whole
            // layout stays and moves on to the next column.
            if (result == SplitResult.Split)
            {
              paragraph.AddTextLayout(rest);
              layout = rest;
            }

            if (cursor.NextColumnIndex == 0)
            {
              return false;
            }

            ClearLastFragmentFlags(cursor);

            // A paragraph that could not be split gets its rest layout applied before the move.
            // Otherwise its anchored objects are placed in the new column with zero anchor offsets
            // after the move.
            bool restApplied = false;
            if (result == SplitResult.CannotSplit)
            {
              ApplyRestLayout(layout, cursor, options, paragraph);
              restApplied = true;
            }

            cursor.MoveToNextColumn(false);

            if (!restApplied)
            {
              PlaceAnchoredObjects(paragraph, cursor, 0f, 0f);
            }
          }
        }
        else if (item.Kind == LayoutItemKind.TableBlock)
        {
          // A table block takes the current column's width and is tested there. A fitting table is
          // recorded and laid out; otherwise the cursor moves on. The loop ends only by placement
          // or by returning false.
          TableFragmentItem tableItem = (TableFragmentItem)item;
          TableFragment table = tableItem.Fragment;

          bool placed = false;
          do
          {
            LayoutRect columnRect = cursor.CurrentColumn.Rect;
            float width = columnRect.P1X - columnRect.P0X;
            SetFragmentWidth(table, width);

            if (TestFragmentBounds(table, cursor))
            {
              TrackTableRect(cursor, tableItem, true);

              if (cursor.IsLocked)
              {
                LayoutBlocks(cursor, false);

                return !cursor.IsPaginated;
              }

              LayoutTableFragment(table, cursor);

              placed = true;
            }
            else
            {
              ClearLastFragmentFlags(cursor);

              if (cursor.NextColumnIndex == 0)
              {
                return false;
              }

              cursor.MoveToNextColumn(false);
            }
          } while (!placed);
        }
        else if (item.Kind == LayoutItemKind.Table2)
        {
          // A table cell item restarts with LastRowIndex equal to FirstRowIndex. A single clip
          // region is tried when its height reaches KeepWithNext. With width pairs, a forward pass
          // looks for the first gap at least RightOffset long, and if that fails a backward pass
          // looks for a gap at least KeepWithNext long. Each try narrows bounds.top and
          // bounds.bottom to the gap, and TryLayoutTable decides whether it is placed.
          TableCellItem cell = (TableCellItem)item;
          TableFragment table = cell.Fragment;

          cell.LastRowIndex = cell.FirstRowIndex;

          bool placed = false;
          do
          {
            RectangleBounds bounds = CreateClipRegion(cursor);
            if (bounds != null)
            {
              SetFragmentWidth(table, bounds.Width);

              table.ComputeBreakInfo(cell);

              if (bounds.Widths == null)
              {
                if (bounds.Height >= cell.KeepWithNext)
                {
                  placed = TryLayoutTable(cell, bounds, cursor);
                }
              }
              else
              {
                List<float> widths = bounds.Widths;
                for (int i = 0; i < widths.Count; i += 2)
                {
                  float start = widths[i];
                  float end = widths[i + 1];
                  if (end - start >= cell.RightOffset)
                  {
                    bounds.top = start;
                    bounds.bottom = end;
                    placed = TryLayoutTable(cell, bounds, cursor);
                    widths.Clear();
                    break;
                  }
                }
                if (!placed)
                {
                  for (int i = widths.Count - 2; i >= 0; i -= 2)
                  {
                    float start = widths[i];
                    float end = widths[i + 1];
                    if (end - start >= cell.KeepWithNext)
                    {
                      bounds.top = start;
                      bounds.bottom = end;
                      placed = TryLayoutTable(cell, bounds, cursor);
                      break;
                    }
                  }
                }
              }
            }

            // An unplaced cell moves to the next column or fails the page. Here the column check
            // comes before the flags are cleared, unlike in the other branches.
            if (!placed)
            {
              if (cursor.NextColumnIndex == 0)
              {
                return false;
              }

              ClearLastFragmentFlags(cursor);

              cursor.MoveToNextColumn(false);
            }
          } while (!placed);
        }
      }

      // Every pending item was placed within this page's columns.
      return true;
    }

    /// <summary>
    /// Empties every column of the section, last block first. Each text fragment's object rects are
    /// removed from the current page's flow objects before the block is released, so no obstacle
    /// from a cleared fragment stays on the page.
    /// </summary>
    private static void ClearPageColumns(PageCursor cursor)
    {
      List<PageColumn> columns = cursor.Section.Columns;
      for (int i = columns.Count - 1; i >= 0; i--)
      {
        PageColumn column = columns[i];
        List<BlockElement> blocks = column.Blocks;
        for (int j = blocks.Count - 1; j >= 0; j--)
        {
          BlockElement block = blocks[j];

          if (block is TextFragment fragment)
          {
            cursor.CurrentPage.RemoveFlowObjects(fragment.ObjectRects);
          }

          block.Release();
        }
        blocks.Clear();
      }
    }
  }
}
