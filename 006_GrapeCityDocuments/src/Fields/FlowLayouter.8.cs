/*
 * Places a table nested in a table cell, and the paragraphs and shapes in its cells, by giving
 * each piece a layout rect on the table's page and anchoring it to other rects. LayoutIfBlock sets
 * the order of the steps. ArrangeTableGrid chains grid lines, columns and rows inside the bounds,
 * and ArrangeCells anchors each cell and its content area to them. After page.PerformLayout,
 * LayoutTableCells places each cell's items, and a cell holding a table comes back through
 * LayoutIfBlock.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
  internal partial class FlowLayouter
  {
    /// <summary>
    /// Builds two chains, each link anchored to the one before it: grid column, column, grid column
    /// and so on across, then grid row, row, grid row and so on down. Index 0 and index i + 1 are
    /// read, so GridColumns needs at least Columns.Count + 1 entries and GridRows at least
    /// Rows.Count + 1. Spacing w sets the insets from bounds: Origin on the left, Size on the
    /// right, Padding on top and Trailing at the bottom.
    /// </summary>
    private static void ArrangeTableGrid(TableFragment table, LayoutRect bounds)
    {
      List<TableGridColumn> list = table.GridColumns;
      List<TableColumn> list2 = table.Columns;
      List<TableGridRow> list3 = table.GridRows;
      List<TableRow> list4 = table.Rows;
      Page page = table.Page;
      int count = list2.Count;
      int count2 = list4.Count;
      float num = 0f;
      float num2 = 0f;
      float num3 = 0f;
      float num4 = 0f;
      BoxSpacing spacing = table.w;
      if (spacing != null)
      {
        num = spacing.Origin;
        // Offsets are signed along the axis, so insets from the right and bottom edges are stored
        // negated.
        num2 = -spacing.Size;
        num3 = spacing.Padding;
        num4 = -spacing.Trailing;
      }
      // When f is set, columns run leftward: the first grid line anchors to the right of bounds,
      // and each later rect anchors to the left side of the one before it.
      bool reversed = table.f;
      TableGridColumn tableGridColumn = list[0];
      LayoutRect layoutRect = tableGridColumn.AllocateRect(page);
      layoutRect.SetWidth(tableGridColumn.c);
      if (!reversed)
      {
        layoutRect.SetLeft(bounds, AnchorParam.Left, num);
      }
      else
      {
        layoutRect.SetRight(bounds, AnchorParam.Right, num2);
      }
      layoutRect.SetTop(bounds, AnchorParam.Top, num3);
      layoutRect.SetBottom(bounds, AnchorParam.Bottom, num4);
      bool separated = table.t;
      for (int i = 0; i < count; i++)
      {
        TableColumn tableColumn = list2[i];
        LayoutRect layoutRect2 = tableColumn.AllocateRect(page);
        float num5 = tableColumn.ActualWidth;
        if (!separated)
        {
          num5 -= tableGridColumn.c * 0.5f;
        }
        if (!reversed)
        {
          layoutRect2.SetLeft(layoutRect, AnchorParam.Right, 0f);
        }
        else
        {
          layoutRect2.SetRight(layoutRect, AnchorParam.Left, 0f);
        }
        layoutRect2.SetTop(bounds, AnchorParam.Top, num3);
        layoutRect2.SetBottom(bounds, AnchorParam.Bottom, num4);
        // The grid line after column i trims this column's width and then anchors the next column.
        tableGridColumn = list[i + 1];
        if (!separated)
        {
          num5 -= tableGridColumn.c * 0.5f;
        }
        layoutRect2.SetWidth(num5);
        layoutRect = tableGridColumn.AllocateRect(page);
        layoutRect.SetWidth(tableGridColumn.c);
        if (!reversed)
        {
          layoutRect.SetLeft(layoutRect2, AnchorParam.Right, 0f);
        }
        else
        {
          layoutRect.SetRight(layoutRect2, AnchorParam.Left, 0f);
        }
        layoutRect.SetTop(bounds, AnchorParam.Top, num3);
        layoutRect.SetBottom(bounds, AnchorParam.Bottom, num4);
      }
      // Rows stack downward in either direction and span the full width between the left and right
      // insets.
      TableGridRow tableGridRow = list3[0];
      layoutRect = tableGridRow.AllocateRect(page);
      layoutRect.SetHeight(tableGridRow.c);
      layoutRect.SetTop(bounds, AnchorParam.Top, num3);
      layoutRect.SetLeft(bounds, AnchorParam.Left, num);
      layoutRect.SetRight(bounds, AnchorParam.Right, num2);
      for (int j = 0; j < count2; j++)
      {
        TableRow tableRow = list4[j];
        LayoutRect layoutRect3 = tableRow.AllocateRect(page);
        layoutRect3.SetHeight(tableRow.ActualHeight);
        layoutRect3.SetTop(layoutRect, AnchorParam.Bottom, 0f);
        layoutRect3.SetLeft(bounds, AnchorParam.Left, num);
        layoutRect3.SetRight(bounds, AnchorParam.Right, num2);
        tableGridRow = list3[j + 1];
        layoutRect = tableGridRow.AllocateRect(page);
        layoutRect.SetHeight(tableGridRow.c);
        layoutRect.SetTop(layoutRect3, AnchorParam.Bottom, 0f);
        layoutRect.SetLeft(bounds, AnchorParam.Left, num);
        layoutRect.SetRight(bounds, AnchorParam.Right, num2);
      }
    }

    /// <summary>
    /// Gives each cell a border rect and a content rect. Only the slot where a cell starts is
    /// handled, so a spanning cell is arranged once. Its bottom comes from its last spanned row and
    /// its sides from its first and last spanned columns. Row e and the last row's f give the
    /// content's top and bottom offsets.
    /// </summary>
    private static void ArrangeCells(TableFragment table)
    {
      Page page = table.Page;
      List<TableColumn> list = table.Columns;
      List<TableRow> list2 = table.Rows;
      List<TableGridColumn> list3 = table.GridColumns;
      int count = list.Count;
      int count2 = list2.Count;
      bool reversed = table.f;
      bool separated = table.t;
      for (int i = 0; i < count2; i++)
      {
        TableRow tableRow = list2[i];
        float topOffset = tableRow.e;
        List<TableCell> cells = tableRow.Cells;
        for (int j = 0; j < count; j++)
        {
          TableCell tableCell = cells[j];
          if (tableCell.ColumnIndex == j && tableCell.RowIndex == i)
          {
            TableRow tableRow2 = list2[i + tableCell.RowSpan - 1];
            TableColumn tableColumn = list[j + tableCell.ColumnSpan - 1];
            TableColumn tableColumn2 = list[j];
            LayoutRect layoutRect = tableCell.AllocateRect(page);
            CellContent content = tableCell.Content;
            LayoutRect layoutRect2 = content.AllocateRect(page);
            // The cell's own margins f take precedence, and the table's x is used when the cell
            // has none.
            BoxSpacing margins = tableCell.f ?? table.x;
            float bottomOffset = tableRow2.f;
            layoutRect2.SetTop(tableRow.Rect, AnchorParam.Top, topOffset);
            layoutRect2.SetBottom(tableRow2.Rect, AnchorParam.Bottom, 0f - bottomOffset);
            content.HasArea = topOffset;
            content.HasExtent = bottomOffset;
            if (separated)
            {
              BoxSpacing cellSpacing = tableCell.g;
              TableColumn column;
              TableColumn column2;
              // When f is set, the last spanned column is the leftmost one, so the left and right
              // anchor columns swap.
              if (!reversed)
              {
                column = tableColumn2;
                column2 = tableColumn;
              }
              else
              {
                column = tableColumn;
                column2 = tableColumn2;
              }
              // The Min keeps topOffset minus the larger of the margin and the cell spacing.
              // Example: topOffset 6, margins.Padding 2 and spacing Padding 4 give 2. The bottom
              // follows the same rule with Trailing.
              layoutRect.SetTop(tableRow.Rect, AnchorParam.Top, Math.Min(topOffset - margins.Padding, topOffset - cellSpacing.Padding));
              layoutRect.SetBottom(tableRow2.Rect, AnchorParam.Bottom, 0f - Math.Min(bottomOffset - margins.Trailing, bottomOffset - cellSpacing.Trailing));
              content.LeftMargin = margins.Origin;
              content.RightMargin = margins.Size;
              layoutRect2.SetLeft(column.Rect, AnchorParam.Left, margins.Origin + cellSpacing.Origin);
              layoutRect2.SetRight(column2.Rect, AnchorParam.Right, (0f - margins.Size) - cellSpacing.Size);
              layoutRect.SetLeft(column.Rect, AnchorParam.Left, 0f);
              layoutRect.SetRight(column2.Rect, AnchorParam.Right, 0f);
            }
            else
            {
              // With shared borders, the content is measured from the middle of grid line j,
              // before the first spanned column, and of grid line j + ColumnSpan, after the last.
              layoutRect.SetTop(tableRow.Rect, AnchorParam.Top, 0f);
              layoutRect.SetBottom(tableRow2.Rect, AnchorParam.Bottom, 0f);
              TableGridColumn gridColumn = list3[j];
              TableGridColumn gridColumn2 = list3[j + tableCell.ColumnSpan];
              TableGridColumn leftGrid;
              TableGridColumn rightGrid;
              TableColumn column;
              TableColumn column2;
              if (!reversed)
              {
                leftGrid = gridColumn;
                rightGrid = gridColumn2;
                column = tableColumn2;
                column2 = tableColumn;
              }
              else
              {
                leftGrid = gridColumn2;
                rightGrid = gridColumn;
                column = tableColumn;
                column2 = tableColumn2;
              }
              float num = leftGrid.c * 0.5f;
              float num2 = rightGrid.c * 0.5f;
              float num3 = Math.Max(margins.Origin, num);
              float num4 = Math.Max(margins.Size, num2);
              content.LeftMargin = num3 - num;
              content.RightMargin = num4 - num2;
              layoutRect2.SetLeft(leftGrid.Rect, AnchorParam.Center, num3);
              layoutRect2.SetRight(rightGrid.Rect, AnchorParam.Center, 0f - num4);
              layoutRect.SetLeft(column.Rect, AnchorParam.Left, 0f);
              layoutRect.SetRight(column2.Rect, AnchorParam.Right, 0f);
            }
          }
        }
      }
    }

    /// <summary>
    /// Skips slots covered by a span, as ArrangeCells does. LayoutIfBlock runs page.PerformLayout
    /// first, so LayoutCell reads content heights that have been laid out.
    /// </summary>
    private void LayoutTableCells(TableFragment table)
    {
      Page page = table.Page;
      int count = table.Columns.Count;
      List<TableRow> list = table.Rows;
      int count2 = list.Count;
      for (int i = 0; i < count2; i++)
      {
        List<TableCell> cells = list[i].Cells;
        for (int j = 0; j < count; j++)
        {
          TableCell tableCell = cells[j];
          if (tableCell.ColumnIndex == j && tableCell.RowIndex == i)
          {
            LayoutCell(tableCell, page);
          }
        }
      }
    }

    /// <summary>
    /// Finds one vertical offset from the space left below the cell's last item, then places every
    /// paragraph and nested table with it. Items of other types are skipped, and a cell with no
    /// items adds nothing.
    /// </summary>
    private void LayoutCell(TableCell tableCell, Page page)
    {
      CellContent content = tableCell.Content;
      LayoutRect rect = content.Rect;
      List<LayoutItem2> list = tableCell.c;
      int count = list.Count;
      if (count == 0) return;
      float num = 0F;
      // Kind c puts all the free space above the content, kind b puts half of it there, and any
      // other kind keeps 0. Example: height 100 and a last paragraph of 40 give 60 for c and 30
      // for b. For a last table, its spacing s is subtracted as well.
      if (tableCell.l == VerticalAlignKind.c)
      {
        LayoutItem2 obj = list[count - 1];
        if (obj is ParagraphItem paragraphItem)
        {
          num = rect.Height - paragraphItem.ContentHeight;
        }
        else if (obj is TableCellItem tableCellItem)
        {
          TableFragment table = tableCellItem.Fragment;
          num = rect.Height - table.s - table.ActualHeight;
        }
      }
      else if (tableCell.l == VerticalAlignKind.b)
      {
        LayoutItem2 obj2 = list[count - 1];
        if (obj2 is ParagraphItem paragraphItem2)
        {
          num = (rect.Height - paragraphItem2.ContentHeight) * 0.5f;
        }
        else if (obj2 is TableCellItem tableCellItem2)
        {
          TableFragment table2 = tableCellItem2.Fragment;
          num = (rect.Height - table2.s - table2.ActualHeight) * 0.5f;
        }
      }
      for (int i = 0; i < count; i++)
      {
        LayoutItem2 obj3 = list[i];
        if (obj3 is ParagraphItem arg)
        {
          LayoutContentsIfInline(page, tableCell, arg, num, rect);
        }
        else if (obj3 is TableCellItem arg2)
        {
          LayoutIfBlock(page, tableCell, arg2, num, rect);
        }
      }
    }

    /// <summary>
    /// ArrangeCells anchors to the row and column rects that ArrangeTableGrid creates, and
    /// LayoutTableCells reads content heights, so page.PerformLayout runs between these steps.
    /// </summary>
    private void LayoutIfBlock(Page page, TableCell tableCell, TableCellItem tableCellItem, float contentTop, LayoutRect contentRect)
    {
      TableFragment tableFragment = new TableFragment(tableCellItem.Fragment);
      LayoutRect rect = tableFragment.AllocateRect(page);
      rect.SetWidth(tableFragment.ActualWidth);
      rect.SetHeight(tableFragment.ActualHeight);
      rect.SetTop(contentRect, AnchorParam.Top, tableFragment.s + contentTop);
      // Kind a insets the table h from the left and c insets it h from the right. Kind b centres
      // it, and any other kind sets no horizontal anchor.
      switch (tableFragment.g)
      {
        case TableAlignKind.a:
          rect.SetLeft(contentRect, AnchorParam.Left, tableFragment.h);
          break;
        case TableAlignKind.c:
          rect.SetRight(contentRect, AnchorParam.Right, 0f - tableFragment.h);
          break;
        case TableAlignKind.b:
          rect.SetHorizontalCenter(contentRect, AnchorParam.Center, 0f);
          break;
      }
      ArrangeTableGrid(tableFragment, rect);
      page.PerformLayout();
      ArrangeCells(tableFragment);
      page.PerformLayout();
      LayoutTableCells(tableFragment);
      tableCell.Content.Blocks.Add(tableFragment);
    }

    /// <summary>
    /// Sets the text at the content's left edge, lowered by the cell's offset. Each inline and
    /// anchored object gets its own fragment, placed from the object's rect relative to the content
    /// rect and lowered by the same offset.
    /// </summary>
    private void LayoutContentsIfInline(Page page, TableCell tableCell, ParagraphItem paragraphItem, float contentTop, LayoutRect contentRect)
    {
      TextLayout textLayout = paragraphItem.Layout;
      TextFragment textFragment = new TextFragment(textLayout, paragraphItem);
      LayoutRect rect = textFragment.AllocateRect(page);
      rect.SetWidth(contentRect.Width);
      rect.SetHeight(paragraphItem.ContentHeight);
      rect.SetLeft(contentRect, AnchorParam.Left, 0f);
      rect.SetTop(contentRect, AnchorParam.Top, contentTop);
      IReadOnlyList<InlineObject> inlineObjects = textLayout.InlineObjects;
      int count = inlineObjects.Count;
      if (count > 0)
      {
        List<ObjectFragment> list = textFragment.a(count);
        for (int i = 0; i < count; i++)
        {
          InlineObject inlineObject = inlineObjects[i];
          SharedObject sharedObject = (SharedObject)inlineObject.Object;
          ObjectRect objectRect = inlineObject.ObjectRect;
          // Objects with no rect or no object are skipped, and shape kinds other than a, b and c
          // make no fragment.
          if (!(objectRect is null) && !(sharedObject is null))
          {
            ObjectFragment objectFragment = null;
            switch (sharedObject.hn_)
            {
              case ShapeKind.b:
                objectFragment = new GroupShapeFragment((SharedGroupShape)sharedObject);
                break;
              case ShapeKind.c:
                objectFragment = new PictureFragment((SharedPicture)sharedObject);
                break;
              case ShapeKind.a:
                objectFragment = new ShapeFragment((SharedShape)sharedObject);
                break;
            }
            if (objectFragment != null)
            {
              LayoutRect rect2 = objectFragment.AllocateRect(page);
              rect2.SetWidth(objectRect.Width);
              rect2.SetHeight(objectRect.Height);
              rect2.SetLeft(contentRect, AnchorParam.Left, objectRect.Left);
              rect2.SetTop(contentRect, AnchorParam.Top, objectRect.Top + contentTop);
              list.Add(objectFragment);
              objectFragment.BuildChildren(this);
            }
          }
        }
      }
      IReadOnlyList<AnchoredObject> anchoredObjects = textLayout.AnchoredObjects;
      int count2 = anchoredObjects.Count;
      if (count2 > 0)
      {
        List<ObjectFragment> list2 = textFragment.b(count2);
        for (int j = 0; j < count2; j++)
        {
          AnchoredObject anchoredObject = anchoredObjects[j];
          ObjectRect contentObjectRect = anchoredObject.ContentObjectRect;
          if (contentObjectRect is null) continue;

          ObjectFragment objectFragment2 = null;
          var sharedObject = (SharedObject)anchoredObject.Object;
          switch (sharedObject.hn_)
          {
            case ShapeKind.b:
              objectFragment2 = new GroupShapeFragment((SharedGroupShape)sharedObject);
              break;
            case ShapeKind.c:
              objectFragment2 = new PictureFragment((SharedPicture)sharedObject);
              break;
            case ShapeKind.a:
              objectFragment2 = new ShapeFragment((SharedShape)sharedObject);
              break;
          }
          if (objectFragment2 != null)
          {
            LayoutRect rect3 = objectFragment2.AllocateRect(page);
            rect3.SetWidth(contentObjectRect.Width);
            rect3.SetHeight(contentObjectRect.Height);
            rect3.SetLeft(contentRect, AnchorParam.Left, contentObjectRect.Left);
            rect3.SetTop(contentRect, AnchorParam.Top, contentObjectRect.Top + contentTop);
            // Each anchored fragment joins one page list: u if BelowText, else v if AboveText,
            // else t. BelowText wins when both are set.
            if (sharedObject.BelowText)
            {
              page.u().Add(objectFragment2);
            }
            else if (sharedObject.AboveText)
            {
              page.v().Add(objectFragment2);
            }
            else
            {
              page.t().Add(objectFragment2);
            }
            list2.Add(objectFragment2);
            objectFragment2.BuildChildren(this);
          }
        }
      }
      // One layout pass resolves the text rect and every object rect anchored above it before the
      // fragment joins the cell's blocks.
      page.PerformLayout();
      tableCell.Content.Blocks.Add(textFragment);
    }
  }
}
