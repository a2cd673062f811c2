/*
 * Turns table row and cell models into a grid of laid-out cells, resolves the borders that run
 * along that grid's lines, and provides two layout helpers, one for clipping and one for width
 * fitting. Rows are appended one at a time. Each row's Cells list holds one reference per grid
 * column, so a cell that spans columns, or continues a vertical merge, appears in several slots
 * and several rows. Its RowIndex and ColumnIndex mark the slot where it starts. The border pass
 * walks that grid by reference equality to find where cell edges meet, recording runs of identical
 * border along each grid line and a joint where runs start, stop or cross. The clip helper reduces
 * a vertical band to the stretches not covered by page objects, and the width helper re-lays a
 * fragment only when the width limit changes.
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
    internal partial class DocumentLayouter
    {
        /// <summary>
        /// Builds one TableRow from rowLayout and appends it to table.Rows, so calls must come in
        /// top-to-bottom order: vertical and horizontal merges read the previous row's Cells at the
        /// same grid column. leadingEmptyCellColumnSpan is the grid column count the row should
        /// reach; any shortfall is padded with one empty cell.
        /// </summary>
        private TableRow AppendRow(TableFragment table, RowModel rowLayout, int leadingEmptyCellColumnSpan) {
			RowFormat rowFormat = rowLayout.WordRow.Format;
			List<TableRow> rows = table.Rows;
			// The new row's index equals the row count before adding; the merge checks use
			// rowIndex 0 to mean there is no row above.
			int rowIndex = rows.Count;
			TableRow tableRow = new TableRow(rowLayout.WordRow, rowIndex)
			{
				IsFirstOnPage = rowFormat.AllowBreakAcrossPages,
				HeadingRow = rowFormat.HeadingFormat
			};
			// Auto clears the minimum-height flag, Exact and AtLeast copy Height into
			// MinimumHeight, and AtLeast also sets IsContinuation; any other rule leaves the row's
			// defaults.
			HeightRule heightRule = rowFormat.HeightRule;
			switch (heightRule)
			{
				case HeightRule.Auto:
					tableRow.HasMinimumHeight = false;
					break;
				case HeightRule.Exact:
					tableRow.MinimumHeight = rowFormat.Height;
					break;
				case HeightRule.AtLeast:
					tableRow.IsContinuation = true;
					tableRow.MinimumHeight = rowFormat.Height;
					break;
			}
			var gcs = rowLayout.Cells;
			var cells = tableRow.Cells;
			CellFormat cellFormat = null;
			CellModel gcLayout = null;
			// columnIndex counts grid columns filled so far, not cells read; a cell with GridSpan
			// 3 advances it by 3.
			int columnIndex = 0;
			bool rtlTable = table.IsReversed;
			for (int i = 0; i < gcs.Count; i++)
			{
				gcLayout = gcs[i];
				cellFormat = gcLayout.WordCell.Format;
				// A GridSpan of 0 or below counts as one column.
				int colSpan = Math.Max(1, cellFormat.GridSpan);
				// A cell continuing a vertical merge reuses the cell object from the row above
				// instead of creating one; in the first row the flag is ignored and the cell is
				// created normally.
				if (cellFormat.VerticalMerge == CellVerticalMerge.Continue && rowIndex != 0)
				{
					TableCell tableCell2 = rows[rowIndex - 1].Cells[columnIndex];
					// Only as many columns as the cell above still covers from columnIndex are
					// taken. Example: the cell above starts at column 1 with span 3, columnIndex
					// is 2 and colSpan is 4, so num = min(4, 1+3-2) = 2, and the remaining 2
					// columns fall through to a new cell below.
					int num = Math.Min(colSpan, tableCell2.ColumnIndex + tableCell2.ColumnSpan - columnIndex);
					// RowSpan grows, and the bottom border is taken over, only when the slot is
					// where the merged cell starts, so a cell entered part-way across its span is
					// not counted twice; the last continuing row's bottom border ends up on the
					// merged cell.
					if (tableCell2.ColumnIndex == columnIndex)
					{
						ApplyBottomBorder(tableCell2, cellFormat);
						tableCell2.RowSpan++;
					}
					for (int j = 0; j < num; j++)
					{
						cells.Add(tableCell2);
					}
					colSpan -= num;
					columnIndex += num;
				}
				else if (cellFormat.HorizontalMerge == CellMerge.Continue && columnIndex != 0)
				{
					TableCell tableCell = cells[columnIndex - 1];
					if (rowIndex == 0 || rows[rowIndex - 1].Cells[columnIndex - 1] != tableCell)
					{
						// The continuing cell's right border becomes the merged cell's
						// trailing-side border, using the same right-to-left-dependent property
						// that CreateCell fills from the format's Right border.
						ApplyRightBorder(tableCell, cellFormat, rtlTable);
						tableCell.ColumnSpan += colSpan;
						for (int k = 0; k < colSpan; k++)
						{
							cells.Add(tableCell);
						}
						columnIndex += colSpan;
						continue;
					}
				}
				// Reached with colSpan 0 when a vertical continuation consumed all of this cell's
				// columns.
				if (colSpan == 0)
				{
					continue;
				}
				TableCell tableCell3 = CreateCell(table, gcLayout, cellFormat, gcLayout.Blocks, rtlTable);
				tableCell3.RowIndex = rowIndex;
				tableCell3.ColumnIndex = columnIndex;
				tableCell3.RowSpan = 1;
				tableCell3.ColumnSpan = colSpan;
				for (int l = 0; l < colSpan; l++)
				{
					cells.Add(tableCell3);
				}
				columnIndex += colSpan;
			}
			// Grid columns the cells did not reach are covered by one empty cell. Example: 5
			// requested and columnIndex 3 give an empty cell at column 3 with span 2; a request of
			// 3 or fewer adds nothing.
			leadingEmptyCellColumnSpan -= columnIndex;
			if (leadingEmptyCellColumnSpan > 0)
			{
				// The empty cell borrows the model and format of the row's last cell for its
				// borders and shading, and gets null content.
				var leadingEmptyCell = CreateCell(table, gcLayout, cellFormat, null, rtlTable);
				leadingEmptyCell.RowIndex = rowIndex;
				leadingEmptyCell.ColumnIndex = columnIndex;
				leadingEmptyCell.RowSpan = 1;
				leadingEmptyCell.ColumnSpan = leadingEmptyCellColumnSpan;
				for (int m = 0; m < leadingEmptyCellColumnSpan; m++)
				{
					cells.Add(leadingEmptyCell);
				}
			}
			rows.Add(tableRow);
			return tableRow;
		}

		/// <summary>
		/// Gives a vertically merged cell the bottom border of a later continuing cell.
		/// </summary>
		private static void ApplyBottomBorder(TableCell mergedCell, CellFormat format)
		{
			mergedCell.BottomBorder = ModelConverter.ToBorderLine(format.Borders.Bottom);
		}

		/// <summary>
		/// Under the property mapping used by CreateCell, the format's Right border lives in
		/// TopBorder for left-to-right tables and in LeftBorder for right-to-left ones.
		/// </summary>
		private static void ApplyRightBorder(TableCell mergedCell, CellFormat format, bool rtlTable)
		{
			CellBorderCollection borders = format.Borders;
			if (!rtlTable)
			{
				mergedCell.TopBorder = ModelConverter.ToBorderLine(borders.Right);
			}
			else
			{
				mergedCell.LeftBorder = ModelConverter.ToBorderLine(borders.Right);
			}
		}

		/// <summary>
		/// Creates one cell from its model and format: converts borders, shading, padding,
		/// preferred width and vertical alignment, then builds the CellItems list from
		/// lineItemLayouts. Null content, as AppendRow passes for padding cells, skips the
		/// preferred width and content steps and yields only a style-based paragraph when a table
		/// style exists.
		/// </summary>
		private TableCell CreateCell(TableFragment table, CellModel gcLayout, CellFormat format, List<ILayoutItem> lineItemLayouts, bool rtlTable) {
			TableCell tableCell = new TableCell(gcLayout.WordCell);
			CellBorderCollection borders = format.Borders;
			// The side properties are filled in a fixed mapping that ResolveBorderGrid reads back:
			// LeftBorder and TopBorder hold the format's Left and Right borders (swapped for
			// right-to-left tables), RightBorder holds the format's Top and BottomBorder its
			// Bottom.
			if (!rtlTable)
			{
				tableCell.LeftBorder = ModelConverter.ToBorderLine(borders.Left);
				tableCell.TopBorder = ModelConverter.ToBorderLine(borders.Right);
			}
			else
			{
				tableCell.TopBorder = ModelConverter.ToBorderLine(borders.Left);
				tableCell.LeftBorder = ModelConverter.ToBorderLine(borders.Right);
			}
			tableCell.Table = table;
			tableCell.RightBorder = ModelConverter.ToBorderLine(borders.Top);
			tableCell.BottomBorder = ModelConverter.ToBorderLine(borders.Bottom);
			tableCell.DiagonalDown = ModelConverter.ToBorderLine(borders.TopLeftToBottomRight);
			tableCell.DiagonalUp = ModelConverter.ToBorderLine(borders.TopRightToBottomLeft);
			// FitText and WordWrap are copied into these flags as they are.
			tableCell.IsVerticallyMerged = format.FitText;
			tableCell.IsHorizontallyMerged = format.WordWrap;
			if (format.HasPadding)
			{
				CellPadding padding = format.Padding;
				// Padding is stored in LeftEdge as a RectBox built from Left, Right, Top and
				// Bottom, in that order.
				tableCell.LeftEdge = new RectBox(padding.Left, padding.Right, padding.Top, padding.Bottom);
			}
			tableCell.Background = ModelConverter.ToShadingInfo(format.Shading);
			// The background color passed to nested content falls back in three steps: the cell's
			// own shading, then the fragment's shading, then the owning table's ShadingColor, each
			// step taken only when the previous one resolves to an empty Color.
			Color color = gcLayout.OwnerTable.BorderColor;
			Color color2 = tableCell.Background.ResolveColor();
			if (color2.IsEmpty)
			{
				color2 = table.Shading.ResolveColor();
				if (color2.IsEmpty)
				{
					color2 = gcLayout.OwnerTable.ShadingColor;
				}
			}
			// Preferred width is read only for cells with content; Auto and None clear the flag,
			// while Percent and Points both store the value and differ only in the IsHidden
			// setting.
			if (lineItemLayouts != null && format.HasPreferredWidth)
			{
				PreferredWidth preferredWidth = format.PreferredWidth;
				switch (preferredWidth.Type)
				{
					case PreferredWidthType.Auto:
					case PreferredWidthType.None:
						tableCell.HasPreferredWidth = false;
						break;
					case PreferredWidthType.Percent:
						tableCell.PreferredWidth = preferredWidth.Value;
						tableCell.IsHidden = true;
						break;
					case PreferredWidthType.Points:
						tableCell.PreferredWidth = preferredWidth.Value;
						tableCell.IsHidden = false;
						break;
				}
			}
			// Alignments not listed leave Padding at its default.
			switch (format.VerticalAlignment)
			{
				case CellVerticalAlignment.Top:
					tableCell.Padding = CellVerticalAlign.Top;
					break;
				case CellVerticalAlignment.Center:
					tableCell.Padding = CellVerticalAlign.Middle;
					break;
				case CellVerticalAlignment.Bottom:
					tableCell.Padding = CellVerticalAlign.Bottom;
					break;
			}
			tableCell.HasMinimumSize = new ShapeAdjustments();
			List<LayoutItemBase> list = (tableCell.CellItems = new List<LayoutItemBase>());
			// flag is shared by reference across every BuildParagraph and CreateStyleLayout call
			// for this cell, so state set while building one paragraph carries into the next.
			bool flag = false;
			if (lineItemLayouts != null)
			{
				int count = lineItemLayouts.Count;
				for (int i = 0; i < count; i++)
				{
					ILayoutItem layoutOrigin = lineItemLayouts[i];
					if (layoutOrigin is ParagraphBox paragraphBox)
					{
						paragraphBox.BackColor = color2;
						paragraphBox.ForeColor = color;
						// A paragraph followed by a non-paragraph item, such as a nested table,
						// has its SameBorders, SameShading and SameSection flags cleared.
						if (i + 1 < count && !(lineItemLayouts[i + 1] is ParagraphBox))
						{
							paragraphBox.SameBorders = false;
							paragraphBox.SameShading = false;
							paragraphBox.SameSection = false;
						}
						// When BuildParagraph reports false, a layout built from a style is added
						// instead, but for the last item only if nothing has been added yet. The
						// style is the paragraph's own, else the row's table style, else the
						// source table style; if none is found, nothing is added.
						if (!BuildParagraph(list, paragraphBox, ref flag, TextDirection.Horizontal, true, false) && (i < count - 1 || list.Count == 0))
						{
							Style style = paragraphBox.ParagraphStyle ?? gcLayout.WordCell.Row.Table.Style ?? gcLayout.OwnerTable.SourceTable.Style;
							if (style != null)
							{
								TextLayout textLayout = CreateStyleLayout(paragraphBox, ref flag, style, TextDirection.Horizontal, true);
								list.Add(new ParagraphLayoutItem(textLayout, paragraphBox, false));
							}
						}
					}
					else if (layoutOrigin is TableModel tableModel)
					{
						// Nested tables take this cell's resolved background and the owner table's
						// border color before being appended.
						tableModel.ShadingColor = color2;
						tableModel.BorderColor = color;
						AppendTable(list, tableModel);
					}
				}
			}
			// A cell left with no items gets one paragraph built from the table style; with no
			// style it stays empty.
			if (list.Count == 0)
			{
				Style style2 = gcLayout.WordCell.Row.Table.Style ?? gcLayout.OwnerTable.SourceTable.Style;
				if (style2 != null)
				{
					TextLayout textLayout2 = CreateStyleTextLayout(gcLayout.Section, style2);
					list.Add(new ParagraphLayoutItem(textLayout2, style2.ParagraphFormat, false, false));
				}
			}
			else
			{
				// If the last item is a paragraph, its spacing, break-before and collapsed flags
				// are cleared.
				ParagraphLayoutItem lastItem = list[list.Count - 1] as ParagraphLayoutItem;
				if (lastItem != null)
				{
					lastItem.IsSpaced = false;
					lastItem.HasBreakBefore = false;
					lastItem.IsCollapsed = false;
				}
			}
			return tableCell;
		}

		/// <summary>
		/// Resolves borders into grid-line data. With HasBorders set it only fills missing cell
		/// borders and sizes frame boxes, then returns. Otherwise it walks every grid line:
		/// gridColumns[j] is the line before column j and gridRows[i] the line above row i, so
		/// there are columnCount+1 and count+1 of them. Along each line it collects runs of one
		/// border (TableBorderSpan over rows, ColumnFill over columns) in HasMinimumSize, widens
		/// the line to its thickest visible edge, and adds a CellBorders2 joint wherever a run
		/// starts, ends or meets a crossing segment.
		/// </summary>
		private static void ResolveBorderGrid(TableFragment table, BorderEdge borderLeft, BorderEdge borderRight, BorderEdge borderTop, BorderEdge borderBottom, BorderEdge insideH, BorderEdge insideV)
		{
			List<TableRow> rows = table.Rows;
			int count = rows.Count;
			int columnCount = table.Columns.Count;
			List<TableGridColumn> gridColumns = table.GridColumns;
			List<TableGridRow> gridRows = table.GridRows;
			bool rtlTable = table.IsReversed;
			table.FirstRowBorder = borderTop;
			table.LastRowBorder = borderBottom;
			table.RightBorder = borderLeft;
			table.TopBorder = borderRight;
			table.LeftBorder = insideH;
			BorderEdge edge;
			if (table.HasBorders)
			{
				// The frame box records the thickness of each visible outer edge; invisible edges
				// leave that side at the RectBox default.
				RectBox frame = new RectBox();
				table.FrameBorder = frame;
				if (borderLeft.IsVisible)
				{
					frame.Left = borderLeft.Length;
				}
				if (borderRight.IsVisible)
				{
					frame.Width = borderRight.Length;
				}
				if (borderTop.IsVisible)
				{
					frame.Top = borderTop.Length;
				}
				if (borderBottom.IsVisible)
				{
					frame.Height = borderBottom.Length;
				}
				// With a positive BorderThickness every outer grid line gets that size. An inner
				// column line gets it only if at least one row has a cell starting at that column,
				// and an inner row line only if that row has a cell starting in it; lines crossed
				// only by spanning cells keep their size.
				float bIThicknessAtLeast = table.BorderThickness;
				if (bIThicknessAtLeast > 0f)
				{
					gridColumns[0].Width = bIThicknessAtLeast;
					gridColumns[columnCount].Width = bIThicknessAtLeast;
					gridRows[0].Height = bIThicknessAtLeast;
					gridRows[count].Height = bIThicknessAtLeast;
					for (int k = 1; k < columnCount; k++)
					{
						for (int l = 0; l < count; l++)
						{
							if (rows[l].Cells[k].ColumnIndex == k)
							{
								gridColumns[k].Width = bIThicknessAtLeast;
								break;
							}
						}
					}
					for (int m = 1; m < count; m++)
					{
						for (int n = 0; n < columnCount; n++)
						{
							if (rows[m].Cells[n].RowIndex == m)
							{
								gridRows[m].Height = bIThicknessAtLeast;
								break;
							}
						}
					}
				}
				// Only the slot where a cell starts is processed, so each cell is handled once.
				// Missing sides are filled from insideV for RightBorder and BottomBorder and from
				// insideH for LeftBorder and TopBorder, and the visible lengths go into a new
				// RightEdge box.
				for (int num = 0; num < count; num++)
				{
					List<TableCell> cells = rows[num].Cells;
					for (int num2 = 0; num2 < columnCount; num2++)
					{
						TableCell gridCell = cells[num2];
						if (gridCell.ColumnIndex != num2 || gridCell.RowIndex != num)
						{
							continue;
						}
						RectBox box = new RectBox();
						gridCell.RightEdge = box;
						edge = gridCell.RightBorder;
						if (edge == null)
						{
							gridCell.RightBorder = edge = insideV;
						}
						if (edge.IsVisible)
						{
							box.Top = edge.Length;
						}
						edge = gridCell.BottomBorder;
						if (edge == null)
						{
							gridCell.BottomBorder = edge = insideV;
						}
						if (edge.IsVisible)
						{
							box.Height = edge.Length;
						}
						edge = gridCell.LeftBorder;
						if (edge == null)
						{
							gridCell.LeftBorder = edge = insideH;
						}
						if (edge.IsVisible)
						{
							box.Left = edge.Length;
						}
						edge = gridCell.TopBorder;
						if (edge == null)
						{
							gridCell.TopBorder = edge = insideH;
						}
						if (edge.IsVisible)
						{
							box.Width = edge.Length;
						}
					}
				}
				return;
			}
			// Joint pass, which needs at least one row and one column. Order matters: the outer
			// left line and the top line are walked first, which seeds the first run of each
			// interior grid row and column. The interior loop then finds the run arriving from the
			// left as the last ColumnFill of that row, and the right and bottom passes find the
			// runs that reached them.
			List<CellBorders2> joints = table.CellBorders;
			TableRow tableRow = rows[0];
			TableGridColumn tableGridColumn = gridColumns[0];
			TableGridRow tableGridRow = gridRows[0];
			List<TableBorderSpan> columnSpans = tableGridColumn.HasMinimumSize;
			List<ColumnFill> rowSpans = tableGridRow.HasMinimumSize;
			TableCell tableCell = tableRow.Cells[0];
			TableBorderSpan columnSpan = null;
			// The outer left line uses the first cell's leading-side property, falling back to the
			// table's outer border when the cell has none; right-to-left tables read the other
			// side property.
			if (rtlTable)
			{
				edge = tableCell.TopBorder ?? borderRight;
			}
			else
			{
				edge = tableCell.LeftBorder ?? borderLeft;
			}
			if (edge.IsVisible)
			{
				tableGridColumn.Width = edge.Length;
				columnSpan = new TableBorderSpan(edge, 0, 1);
				columnSpans.Add(columnSpan);
			}
			ColumnFill rowSpan = null;
			// RightBorder holds the format's Top border, so this is the first cell's top edge,
			// defaulting to borderTop.
			edge = tableCell.RightBorder ?? borderTop;
			if (edge.IsVisible)
			{
				tableGridRow.Height = edge.Length;
				rowSpan = new ColumnFill(edge, 0, 1);
				rowSpans.Add(rowSpan);
			}
			CellBorders2 joint;
			// The top-left corner joint exists only if at least one outer edge there is visible.
			// In every joint, bottomBorder and rightBorder hold the vertical segments above and
			// below the point, and topBorder and leftBorder hold the horizontal segments arriving
			// from the left and leaving to the right; those two are swapped for right-to-left
			// tables.
			if (columnSpan != null || rowSpan != null)
			{
				joint = new CellBorders2(0, 0);
				if (columnSpan != null)
				{
					joint.rightBorder = columnSpan.painter;
				}
				if (rowSpan != null)
				{
					if (!rtlTable)
					{
						joint.leftBorder = edge;
					}
					else
					{
						joint.topBorder = edge;
					}
				}
				joints.Add(joint);
			}
			BorderEdge spanEdge;
			BorderEdge innerEdge;
			BorderEdge fillEdge;
			TableCell previousCell = tableCell;
			// Walks the outer left line downward. A cell spanning rows leaves no horizontal line
			// here, so the current run is simply extended; lastRow is exclusive, so row i extends
			// it to i + 1.
			for (int i = 1; i < count; i++)
			{
				tableCell = rows[i].Cells[0];
				if (tableCell == previousCell)
				{
					if (columnSpan != null)
					{
						columnSpan.lastRow = i + 1;
					}
					continue;
				}
				if (rtlTable)
				{
					edge = tableCell.TopBorder ?? borderRight;
				}
				else
				{
					edge = tableCell.LeftBorder ?? borderLeft;
				}
				spanEdge = ((columnSpan != null) ? columnSpan.painter : BorderEdge.Default);
				// The horizontal line between the upper and lower cell: the upper cell's bottom
				// border wins when visible, then the lower cell's top, then insideH (see
				// PickBorder).
				innerEdge = PickBorder(previousCell.BottomBorder, tableCell.RightBorder, insideH);
				previousCell = tableCell;
				// No joint is needed when nothing crosses and the line continues with the same
				// border, so the current run grows instead. Example: rows 0 to 2 with the same
				// visible left border and invisible separators give one span from row 0 to 3.
				if (!innerEdge.IsVisible && edge.IsSameAs(spanEdge))
				{
					if (columnSpan != null)
					{
						columnSpan.lastRow = i + 1;
					}
					continue;
				}
				joint = new CellBorders2(0, i)
				{
					bottomBorder = spanEdge,
					rightBorder = edge
				};
				if (innerEdge.IsVisible)
				{
					ColumnFill firstFill = new ColumnFill(innerEdge, 0, 1);
					if (!rtlTable)
					{
						joint.leftBorder = innerEdge;
					}
					else
					{
						joint.topBorder = innerEdge;
					}
					TableGridRow innerGridRow = gridRows[i];
					innerGridRow.Height = innerEdge.Length;
					innerGridRow.HasMinimumSize.Add(firstFill);
				}
				joints.Add(joint);
				// An invisible segment ends the run, so a later visible one starts a new span
				// rather than extending across the gap.
				if (!edge.IsVisible)
				{
					columnSpan = null;
				}
				else
				{
					tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
					columnSpan = new TableBorderSpan(edge, i, i + 1);
					columnSpans.Add(columnSpan);
				}
			}
			// Bottom-left corner: its horizontal edge is the last-row cell's bottom border, or
			// borderBottom, and grid row count gets its first fill here.
			edge = tableCell.BottomBorder ?? borderBottom;
			if (columnSpan != null || edge.IsVisible)
			{
				joint = new CellBorders2(0, count);
				if (columnSpan != null)
				{
					joint.bottomBorder = columnSpan.painter;
				}
				if (edge.IsVisible)
				{
					ColumnFill bottomFill = new ColumnFill(edge, 0, 1);
					if (!rtlTable)
					{
						joint.leftBorder = edge;
					}
					else
					{
						joint.topBorder = edge;
					}
					TableGridRow bottomGridRow = gridRows[count];
					bottomGridRow.Height = edge.Length;
					bottomGridRow.HasMinimumSize.Add(bottomFill);
				}
				joints.Add(joint);
			}
			// Walks the top line left to right, mirroring the left-line pass: horizontal runs
			// become ColumnFill entries on gridRows[0], and each visible vertical separator starts
			// the first span of that interior grid column.
			previousCell = tableRow.Cells[0];
			for (int j = 1; j < columnCount; j++)
			{
				tableCell = tableRow.Cells[j];
				if (tableCell == previousCell)
				{
					if (rowSpan != null)
					{
						rowSpan.endColumn = j + 1;
					}
					continue;
				}
				edge = tableCell.RightBorder ?? borderTop;
				spanEdge = ((rowSpan != null) ? rowSpan.fill : BorderEdge.Default);
				if (!rtlTable)
				{
					// The vertical separator prefers the left cell's trailing-side border, then
					// the right cell's leading side, then insideV; right-to-left tables read the
					// opposite properties.
					innerEdge = PickBorder(previousCell.TopBorder, tableCell.LeftBorder, insideV);
				}
				else
				{
					innerEdge = PickBorder(previousCell.LeftBorder, tableCell.TopBorder, insideV);
				}
				previousCell = tableCell;
				if (!innerEdge.IsVisible && edge.IsSameAs(spanEdge))
				{
					if (rowSpan != null)
					{
						rowSpan.endColumn = j + 1;
					}
					continue;
				}
				joint = new CellBorders2(j, 0)
				{
					rightBorder = innerEdge
				};
				if (!rtlTable)
				{
					joint.topBorder = spanEdge;
					joint.leftBorder = edge;
				}
				else
				{
					joint.topBorder = edge;
					joint.leftBorder = spanEdge;
				}
				if (innerEdge.IsVisible)
				{
					TableBorderSpan topSpan = new TableBorderSpan(innerEdge, 0, 1);
					TableGridColumn innerGridColumn = gridColumns[j];
					innerGridColumn.Width = innerEdge.Length;
					innerGridColumn.HasMinimumSize.Add(topSpan);
				}
				joints.Add(joint);
				if (!edge.IsVisible)
				{
					rowSpan = null;
				}
				else
				{
					tableGridRow.Height = Math.Max(tableGridRow.Height, edge.Length);
					rowSpan = new ColumnFill(edge, j, j + 1);
					rowSpans.Add(rowSpan);
				}
			}
			// Top-right corner: the last top-row cell's trailing-side border, or the table's
			// border, seeds the span of the rightmost grid line.
			if (!rtlTable)
			{
				edge = tableCell.TopBorder ?? borderRight;
			}
			else
			{
				edge = tableCell.LeftBorder ?? borderLeft;
			}
			if (rowSpan != null || edge.IsVisible)
			{
				joint = new CellBorders2(columnCount, 0)
				{
					rightBorder = edge
				};
				if (rowSpan != null)
				{
					if (!rtlTable)
					{
						joint.topBorder = rowSpan.fill;
					}
					else
					{
						joint.leftBorder = rowSpan.fill;
					}
				}
				if (edge.IsVisible)
				{
					TableBorderSpan rightSpan = new TableBorderSpan(edge, 0, 1);
					TableGridColumn rightGridColumn = gridColumns[columnCount];
					rightGridColumn.Width = edge.Length;
					rightGridColumn.HasMinimumSize.Add(rightSpan);
				}
				joints.Add(joint);
			}
			// Interior intersections, column by column and top to bottom within each column.
			// Around point (j, i), leftCell and previousCell are the upper-left and upper-right
			// cells, and lowerLeftCell and tableCell are the lower ones. Equal references show
			// which of the four segments meeting at the point are absent because a cell spans
			// across it.
			for (int j = 1; j < columnCount; j++)
			{
				tableGridColumn = gridColumns[j];
				columnSpans = tableGridColumn.HasMinimumSize;
				// The column's current vertical run starts as the span the top pass added, if any.
				columnSpan = ((columnSpans.Count != 0) ? columnSpans[0] : null);
				TableCell leftCell = tableRow.Cells[j - 1];
				previousCell = tableRow.Cells[j];
				for (int i = 1; i < count; i++)
				{
					tableGridRow = gridRows[i];
					rowSpans = tableGridRow.HasMinimumSize;
					int fillCount = rowSpans.Count;
					rowSpan = null;
					// A horizontal run reaches this point only if the row's most recent fill ends
					// exactly at column j; fills are appended left to right because the outer loop
					// goes by column.
					if (fillCount != 0)
					{
						rowSpan = rowSpans[fillCount - 1];
						if (rowSpan.endColumn != j)
						{
							rowSpan = null;
						}
					}
					TableRow row = rows[i];
					TableCell lowerLeftCell = row.Cells[j - 1];
					tableCell = row.Cells[j];
					// The right-hand cell spans across row line i, so nothing continues to the
					// right; if the left-hand cell also spans, there is no horizontal line at all
					// and the vertical run just extends.
					if (tableCell == previousCell)
					{
						if (lowerLeftCell == leftCell)
						{
							if (columnSpan != null)
							{
								columnSpan.lastRow = i + 1;
							}
							continue;
						}
						// Here a horizontal line may arrive from the left and end at this point; a
						// joint is needed unless nothing arrives and the vertical border is
						// unchanged.
						if (!rtlTable)
						{
							edge = PickBorder(lowerLeftCell.TopBorder, tableCell.LeftBorder, insideV);
						}
						else
						{
							edge = PickBorder(lowerLeftCell.LeftBorder, tableCell.TopBorder, insideV);
						}
						spanEdge = ((columnSpan != null) ? columnSpan.painter : BorderEdge.Default);
						leftCell = lowerLeftCell;
						if (rowSpan == null && edge.IsSameAs(spanEdge))
						{
							if (columnSpan != null)
							{
								columnSpan.lastRow = i + 1;
							}
							continue;
						}
						joint = new CellBorders2(j, i)
						{
							bottomBorder = spanEdge,
							rightBorder = edge
						};
						if (rowSpan != null)
						{
							if (!rtlTable)
							{
								joint.topBorder = rowSpan.fill;
							}
							else
							{
								joint.leftBorder = rowSpan.fill;
							}
						}
						joints.Add(joint);
						if (!edge.IsVisible)
						{
							columnSpan = null;
						}
						else
						{
							tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
							columnSpan = new TableBorderSpan(edge, i, i + 1);
							columnSpans.Add(columnSpan);
						}
					}
					else if (lowerLeftCell == leftCell)
					{
						if (!rtlTable)
						{
							edge = PickBorder(lowerLeftCell.TopBorder, tableCell.LeftBorder, insideV);
						}
						else
						{
							edge = PickBorder(lowerLeftCell.LeftBorder, tableCell.TopBorder, insideV);
						}
						spanEdge = ((columnSpan != null) ? columnSpan.painter : BorderEdge.Default);
						innerEdge = PickBorder(previousCell.BottomBorder, tableCell.RightBorder, insideH);
						previousCell = tableCell;
						if (!innerEdge.IsVisible && edge.IsSameAs(spanEdge))
						{
							if (columnSpan != null)
							{
								columnSpan.lastRow = i + 1;
							}
							continue;
						}
						joint = new CellBorders2(j, i)
						{
							bottomBorder = spanEdge,
							rightBorder = edge
						};
						if (innerEdge.IsVisible)
						{
							rowSpan = new ColumnFill(innerEdge, j, j + 1);
							if (!rtlTable)
							{
								joint.leftBorder = innerEdge;
							}
							else
							{
								joint.topBorder = innerEdge;
							}
							tableGridRow.Height = Math.Max(tableGridRow.Height, innerEdge.Length);
							rowSpans.Add(rowSpan);
						}
						joints.Add(joint);
						if (!edge.IsVisible)
						{
							columnSpan = null;
						}
						else
						{
							tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
							columnSpan = new TableBorderSpan(edge, i, i + 1);
							columnSpans.Add(columnSpan);
						}
					}
					else if (tableCell == lowerLeftCell)
					{
						if (previousCell == leftCell)
						{
							previousCell = tableCell;
							leftCell = lowerLeftCell;
							if (rowSpan != null)
							{
								rowSpan.endColumn = j + 1;
							}
							continue;
						}
						fillEdge = ((rowSpan != null) ? rowSpan.fill : BorderEdge.Default);
						innerEdge = PickBorder(previousCell.BottomBorder, tableCell.RightBorder, insideH);
						previousCell = tableCell;
						leftCell = lowerLeftCell;
						if (columnSpan == null && innerEdge.IsSameAs(fillEdge))
						{
							if (rowSpan != null)
							{
								rowSpan.endColumn = j + 1;
							}
							continue;
						}
						joint = new CellBorders2(j, i);
						if (columnSpan != null)
						{
							joint.bottomBorder = columnSpan.painter;
							columnSpan = null;
						}
						if (rowSpan != null)
						{
							if (!rtlTable)
							{
								joint.topBorder = fillEdge;
							}
							else
							{
								joint.leftBorder = fillEdge;
							}
						}
						joints.Add(joint);
						if (innerEdge.IsVisible)
						{
							tableGridRow.Height = Math.Max(tableGridRow.Height, innerEdge.Length);
							rowSpan = new ColumnFill(innerEdge, j, j + 1);
							rowSpans.Add(rowSpan);
							if (!rtlTable)
							{
								joint.leftBorder = innerEdge;
							}
							else
							{
								joint.topBorder = innerEdge;
							}
						}
					}
					else if (previousCell == leftCell)
					{
						if (!rtlTable)
						{
							edge = PickBorder(lowerLeftCell.TopBorder, tableCell.LeftBorder, insideV);
						}
						else
						{
							edge = PickBorder(lowerLeftCell.LeftBorder, tableCell.TopBorder, insideV);
						}
						fillEdge = ((rowSpan != null) ? rowSpan.fill : BorderEdge.Default);
						innerEdge = PickBorder(previousCell.BottomBorder, tableCell.RightBorder, insideH);
						previousCell = tableCell;
						leftCell = lowerLeftCell;
						if (!edge.IsVisible && innerEdge.IsSameAs(fillEdge))
						{
							if (rowSpan != null)
							{
								rowSpan.endColumn = j + 1;
							}
							continue;
						}
						joint = new CellBorders2(j, i)
						{
							rightBorder = edge
						};
						if (rowSpan != null)
						{
							if (!rtlTable)
							{
								joint.topBorder = fillEdge;
							}
							else
							{
								joint.leftBorder = fillEdge;
							}
						}
						joints.Add(joint);
						if (innerEdge.IsVisible)
						{
							tableGridRow.Height = Math.Max(tableGridRow.Height, innerEdge.Length);
							rowSpan = new ColumnFill(innerEdge, j, j + 1);
							rowSpans.Add(rowSpan);
							if (!rtlTable)
							{
								joint.leftBorder = innerEdge;
							}
							else
							{
								joint.topBorder = innerEdge;
							}
						}
						if (edge.IsVisible)
						{
							tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
							columnSpan = new TableBorderSpan(edge, i, i + 1);
							columnSpans.Add(columnSpan);
						}
					}
					else
					{
						spanEdge = ((columnSpan != null) ? columnSpan.painter : BorderEdge.Default);
						if (!rtlTable)
						{
							edge = PickBorder(lowerLeftCell.TopBorder, tableCell.LeftBorder, insideV);
						}
						else
						{
							edge = PickBorder(lowerLeftCell.LeftBorder, tableCell.TopBorder, insideV);
						}
						fillEdge = ((rowSpan != null) ? rowSpan.fill : BorderEdge.Default);
						innerEdge = PickBorder(previousCell.BottomBorder, tableCell.RightBorder, insideH);
						previousCell = tableCell;
						leftCell = lowerLeftCell;
						if (columnSpan != null || rowSpan != null || edge.IsVisible || innerEdge.IsVisible)
						{
							joint = new CellBorders2(j, i)
							{
								bottomBorder = spanEdge,
								rightBorder = edge
							};
							if (rowSpan != null)
							{
								if (!rtlTable)
								{
									joint.topBorder = fillEdge;
								}
								else
								{
									joint.leftBorder = fillEdge;
								}
							}
							joints.Add(joint);
							if (innerEdge.IsVisible)
							{
								tableGridRow.Height = Math.Max(tableGridRow.Height, innerEdge.Length);
								rowSpan = new ColumnFill(innerEdge, j, j + 1);
								rowSpans.Add(rowSpan);
								if (!rtlTable)
								{
									joint.leftBorder = innerEdge;
								}
								else
								{
									joint.topBorder = innerEdge;
								}
							}
							if (!edge.IsVisible)
							{
								columnSpan = null;
							}
							else
							{
								tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
								columnSpan = new TableBorderSpan(edge, i, i + 1);
								columnSpans.Add(columnSpan);
							}
						}
					}
				}
			}
			// Outer right line, top to bottom, like the left line but taking horizontal runs that
			// end at columnCount.
			tableGridColumn = gridColumns[columnCount];
			columnSpans = tableGridColumn.HasMinimumSize;
			columnSpan = ((columnSpans.Count != 0) ? columnSpans[0] : null);
			previousCell = tableRow.Cells[columnCount - 1];
			for (int i = 1; i < count; i++)
			{
				tableGridRow = gridRows[i];
				rowSpans = tableGridRow.HasMinimumSize;
				int fillCount = rowSpans.Count;
				rowSpan = null;
				if (fillCount != 0)
				{
					rowSpan = rowSpans[fillCount - 1];
					if (rowSpan.endColumn != columnCount)
					{
						rowSpan = null;
					}
				}
				tableCell = rows[i].Cells[columnCount - 1];
				if (tableCell == previousCell)
				{
					if (columnSpan != null)
					{
						columnSpan.lastRow = i + 1;
					}
					continue;
				}
				// For left-to-right tables the trailing side is TopBorder, which holds the
				// format's Right border.
				if (rtlTable)
				{
					edge = tableCell.LeftBorder ?? borderLeft;
				}
				else
				{
					edge = tableCell.TopBorder ?? borderRight;
				}
				spanEdge = ((columnSpan != null) ? columnSpan.painter : BorderEdge.Default);
				previousCell = tableCell;
				if (rowSpan == null && edge.IsSameAs(spanEdge))
				{
					if (columnSpan != null)
					{
						columnSpan.lastRow = i + 1;
					}
					continue;
				}
				joint = new CellBorders2(columnCount, i)
				{
					bottomBorder = spanEdge,
					rightBorder = edge
				};
				if (rowSpan != null)
				{
					if (!rtlTable)
					{
						joint.topBorder = rowSpan.fill;
					}
					else
					{
						joint.leftBorder = rowSpan.fill;
					}
				}
				joints.Add(joint);
				if (!edge.IsVisible)
				{
					columnSpan = null;
				}
				else
				{
					tableGridColumn.Width = Math.Max(tableGridColumn.Width, edge.Length);
					columnSpan = new TableBorderSpan(edge, i, i + 1);
					columnSpans.Add(columnSpan);
				}
			}
			// Outer bottom line, left to right; a vertical run reaches a bottom point only if its
			// column's last span ends at row count.
			tableGridRow = gridRows[count];
			rowSpans = tableGridRow.HasMinimumSize;
			rowSpan = ((rowSpans.Count != 0) ? rowSpans[0] : null);
			tableRow = rows[count - 1];
			previousCell = tableRow.Cells[0];
			for (int j = 1; j < columnCount; j++)
			{
				tableGridColumn = gridColumns[j];
				columnSpans = tableGridColumn.HasMinimumSize;
				int spanCount = columnSpans.Count;
				columnSpan = null;
				if (spanCount != 0)
				{
					columnSpan = columnSpans[spanCount - 1];
					if (columnSpan.lastRow != count)
					{
						columnSpan = null;
					}
				}
				tableCell = tableRow.Cells[j];
				if (tableCell == previousCell)
				{
					if (rowSpan != null)
					{
						rowSpan.endColumn = j + 1;
					}
					continue;
				}
				// The bottom line uses each last-row cell's BottomBorder, or borderBottom when it
				// has none.
				innerEdge = tableCell.BottomBorder ?? borderBottom;
				fillEdge = ((rowSpan != null) ? rowSpan.fill : BorderEdge.Default);
				previousCell = tableCell;
				if (columnSpan == null && innerEdge.IsSameAs(fillEdge))
				{
					if (rowSpan != null)
					{
						rowSpan.endColumn = j + 1;
					}
					continue;
				}
				joint = new CellBorders2(j, count);
				if (columnSpan != null)
				{
					joint.bottomBorder = columnSpan.painter;
				}
				if (rowSpan != null)
				{
					if (!rtlTable)
					{
						joint.topBorder = rowSpan.fill;
					}
					else
					{
						joint.leftBorder = rowSpan.fill;
					}
				}
				joints.Add(joint);
				// An invisible bottom segment ends the horizontal run and leaves the joint without
				// an outgoing horizontal border.
				if (!innerEdge.IsVisible)
				{
					rowSpan = null;
					continue;
				}
				tableGridRow.Height = Math.Max(tableGridRow.Height, innerEdge.Length);
				rowSpan = new ColumnFill(innerEdge, j, j + 1);
				rowSpans.Add(rowSpan);
				if (!rtlTable)
				{
					joint.leftBorder = rowSpan.fill;
				}
				else
				{
					joint.topBorder = rowSpan.fill;
				}
			}
			// Bottom-right corner: added only when a vertical run on the right line or a
			// horizontal run on the bottom line reaches it.
			tableGridColumn = gridColumns[columnCount];
			columnSpans = tableGridColumn.HasMinimumSize;
			columnSpan = null;
			if (columnSpans.Count != 0)
			{
				columnSpan = columnSpans[columnSpans.Count - 1];
				if (columnSpan.lastRow != count)
				{
					columnSpan = null;
				}
			}
			tableGridRow = gridRows[count];
			rowSpans = tableGridRow.HasMinimumSize;
			rowSpan = null;
			if (rowSpans.Count != 0)
			{
				rowSpan = rowSpans[rowSpans.Count - 1];
				if (rowSpan.endColumn != columnCount)
				{
					rowSpan = null;
				}
			}
			if (columnSpan != null || rowSpan != null)
			{
				joint = new CellBorders2(columnCount, count);
				if (columnSpan != null)
				{
					joint.bottomBorder = columnSpan.painter;
				}
				if (rowSpan != null)
				{
					if (!rtlTable)
					{
						joint.topBorder = rowSpan.fill;
					}
					else
					{
						joint.leftBorder = rowSpan.fill;
					}
				}
				joints.Add(joint);
			}
		}

		/// <summary>
		/// Chooses between two candidate borders for a shared grid segment. A null candidate is
		/// skipped; with one non-null candidate it is used only if visible, otherwise fallback is
		/// returned. With both non-null, the first wins when visible; otherwise the second is
		/// returned even when invisible, and fallback is not used. Example: (null, invisible,
		/// insideH) gives insideH, while (invisible, invisible, insideH) gives the second invisible
		/// border.
		/// </summary>
		private static BorderEdge PickBorder(BorderEdge first, BorderEdge second, BorderEdge fallback)
		{
			if (first == null)
			{
				if (second != null && second.IsVisible)
				{
					return second;
				}
				return fallback;
			}
			if (second == null)
			{
				if (first.IsVisible)
				{
					return first;
				}
				return fallback;
			}
			if (!first.IsVisible)
			{
				return second;
			}
			return first;
		}

        /// <summary>
        /// Computes the free vertical bands of the cursor's current column, starting at the current
        /// fragment, while avoiding the flow objects on the current page.
        /// </summary>
        private static RectangleBounds CreateClipRegion(PageCursor textBoxValue) {
			return BuildClipRegion(textBoxValue.CurrentPage.CollectFlowObjects(null), textBoxValue.CurrentColumn.Rect, textBoxValue.FragmentRect, textBoxValue.Fragment);
		}

        /// <summary>
        /// Returns the vertical stretches of cellRect, from the start line down to cellRect's
        /// bottom, that no object overlapping the rect horizontally covers. The stretches are kept
        /// in list as ascending [top, bottom] pairs; with no objects list stays null. Bands under
        /// 10 are dropped, and null is returned when the whole height is under 10 or every band was
        /// dropped.
        /// </summary>
        private static RectangleBounds BuildClipRegion(List<ObjectRect> objectRects, LayoutRect cellRect, LayoutRect textRect, TextFragment endParaFragment) {
			List<float> list = null;
			// Start line: textRect's bottom, or cellRect's top when textRect is null, plus
			// endParaFragment.EndsNewPage when a fragment is given.
			float num = (textRect?.P2Y ?? cellRect.P0Y) + (endParaFragment?.EndsNewPage ?? 0f);
			float p2Y = cellRect.P2Y;
			RectangleBounds result;
			if (objectRects.Count > 0)
			{
				list = new List<float> { num, p2Y };
				for (int i = 0; i < objectRects.Count; i++)
				{
					ObjectRect objectRect = objectRects[i];
					// Objects wholly above, below, left or right of the area are ignored.
					if (objectRect.Top >= p2Y || objectRect.Bottom <= num || objectRect.Left >= cellRect.P1X || objectRect.Right <= cellRect.P0X)
					{
						continue;
					}
					// Pairs are scanned from the last band backward. A band whose start is at or
					// past the object's bottom is skipped; once a band ends at or before the
					// object's top, no earlier band can overlap, so the scan stops.
					for (int num2 = list.Count - 2; num2 >= 0; num2 -= 2)
					{
						float num3 = list[num2];
						if (objectRect.Bottom <= num3)
						{
							continue;
						}
						float num4 = list[num2 + 1];
						if (objectRect.Top >= num4)
						{
							break;
						}
						// Example: band [100, 300] and an object from 150 to 200 split into [100,
						// 150] and [200, 300]; an object from 50 to 200 trims the band to [200,
						// 300]; one from 50 to 400 removes it.
						if (objectRect.Top <= num3)
						{
							if (objectRect.Bottom < num4)
							{
								list[num2] = objectRect.Bottom;
							}
							else
							{
								list.RemoveAt(num2);
								list.RemoveAt(num2);
							}
						}
						else
						{
							list[num2 + 1] = objectRect.Top;
							if (objectRect.Bottom < num4)
							{
								list.Insert(num2 + 2, objectRect.Bottom);
								list.Insert(num2 + 3, num4);
							}
						}
					}
				}
				// Bands shorter than 10 are dropped; removing from the end keeps the remaining
				// indices valid.
				for (int num5 = list.Count - 2; num5 >= 0; num5 -= 2)
				{
					float num6 = list[num5];
					float num7 = list[num5 + 1];
					if (num7 - num6 < 10f)
					{
						list.RemoveAt(num5);
						list.RemoveAt(num5);
					}
				}
			}
			result = null;
			// The result stays null if the total height is under 10 or obstacles removed every
			// band.
			if (p2Y - num >= 10f && (list == null || list.Count > 0))
			{
				result = new RectangleBounds(list, cellRect.P0X, cellRect.P1X, num, p2Y);
			}
			return result;
		}

		/// <summary>
		/// Re-fits a table fragment to tableWidthLimit, skipping all work when Indent is already
		/// within 0.1 of the limit. Indent is set to the limit at the end, so repeated calls with
		/// the same limit do nothing.
		/// </summary>
		private static void SetFragmentWidth(TableFragment tableFragment, float tableWidthLimit) {
			if (!(Math.Abs(tableFragment.Indent - tableWidthLimit) <= 0.1f))
			{
				LayoutTableColumns(tableFragment, tableWidthLimit, null);
				// A continued fragment whose specified width exceeds 100 may go past the limit by
				// that percentage. Example: limit 400 and SpecifiedWidth 120 give 480.
				float num = tableWidthLimit;
				if (tableFragment.IsWidthSpecified && tableFragment.IsContinued && tableFragment.SpecifiedWidth > 100f)
				{
					num *= tableFragment.SpecifiedWidth * 0.01f;
				}
				// Columns are shrunk only when the laid-out width overshoots by more than 0.1, and
				// the width is either unspecified or the fragment is continued.
				if (tableFragment.ActualWidth > num + 0.1f && (!tableFragment.IsWidthSpecified || tableFragment.IsContinued))
				{
					ShrinkColumnsToWidth(tableFragment, num);
				}
				// Column widths are applied before the rows are laid out, and the height is then
				// updated from the new rows.
				ApplyColumnWidths(tableFragment);
				LayoutTableRows(tableFragment);
				tableFragment.UpdateActualHeight();
				tableFragment.Indent = tableWidthLimit;
			}
		}
    }
}
