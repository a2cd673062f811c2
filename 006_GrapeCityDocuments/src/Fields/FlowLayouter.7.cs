/*
 * Measures, shrinks and stacks the cells of Word-style tables, then places table fragments on
 * pages and in columns. MeasureTextCellWidths records three width measures per paragraph in a
 * cell's GeometryValues (Bottom, Offset, Spacing). Once columns are sized, FitColumnsToWidth and
 * ApplySpanWidths push widths down into cells through SetCellWidth, which stores the content width
 * in Geometry.Left and recurses into nested tables. ComputeRowHeights and LayoutCellContent call
 * each other for nested tables: content is laid out to get each cell's height in Geometry.Right,
 * and row heights come from those heights. The remaining methods place a finished table, either
 * floating (TryPositionTableFragment, UpdateFloatingTableRect, AddFragmentCopy) or in flow with
 * row splitting across columns (SplitTableRows, PositionTableFragment).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Fields;

internal partial class FlowLayouter
{
	/// <summary>
	/// Measures one paragraph's width needs and raises the cell's running maxima with them, so
	/// every paragraph of a cell feeds the same GeometryValues. Bottom gets the narrowest
	/// word-wrapped width, Offset the same width or a char-wrapped width, and Spacing the width
	/// with no wrapping limit. Each of the three also includes the paragraph's indentation.
	/// </summary>
	private static void MeasureTextCellWidths(ParagraphItem paragraph, GrapeCity.Documents.Word.Layout.TableCell cell, GeometryValues geometry)
	{
		List<AnchoredObject>? anchoredObjects = paragraph.AnchoredItems;
		int anchoredCount = ((anchoredObjects != null) ? anchoredObjects.Count : 0);
		// Starting at -1 means the block below runs only when at least one wrapping anchored
		// object has a positive width, and then lifts all three measures to that width.
		float maxWrapWidth = -1f;
		for (int i = 0; i < anchoredCount; i++)
		{
			AnchoredObject item = anchoredObjects[i];
			if (item.WrapWithText)
			{
				maxWrapWidth = Math.Max(maxWrapWidth, item.Width);
			}
		}
		if (maxWrapWidth > 0f)
		{
			geometry.Bottom = Math.Max(geometry.Bottom, maxWrapWidth);
			geometry.Offset = Math.Max(geometry.Offset, maxWrapWidth);
			geometry.Spacing = Math.Max(geometry.Spacing, maxWrapWidth);
		}
		GrapeCity.Documents.Word.ParagraphFormat format = paragraph.Format;
		TextLayout layout = paragraph.Layout;
		// Only a negative first-line indent counts here, and it reduces the total. Example: left
		// 10, right 5, first line -8 gives 10 + 5 - 8 = 7. A positive first-line indent adds
		// nothing.
		float hangingIndent = Math.Min(layout.FirstLineIndent, 0f);
		float indentWidth = format.Indentation.LeftIndent + format.Indentation.RightIndent + hangingIndent;
		layout.AllowOverhangingWords = true;
		// A 0.1 maximum width with overhanging words allowed forces a break at every opportunity,
		// so ContentWidth becomes the widest unbreakable piece.
		layout.MaxWidth = 0.1f;
		layout.MaxHeight = null;
		layout.MarginLeft = 0f;
		layout.MarginRight = 0f;
		layout.ObjectRects = null;
		List<Inline> inlines = layout.Inlines;
		List<Inline> savedInlines = null;
		// Anchored objects are taken out of the inline list for measuring, and the full list is
		// restored at the end so later layout still sees them.
		if (anchoredCount == 0)
		{
			layout.PerformLayout(hasObjectRects: false);
		}
		else
		{
			savedInlines = new List<Inline>(inlines);
			for (int index = inlines.Count - 1; index >= 0; index--)
			{
				if (inlines[index] is AnchoredObject)
				{
					inlines.RemoveAt(index);
				}
			}
			layout.PerformLayout(hasObjectRects: true);
		}
		float contentWidth = layout.ContentWidth + indentWidth;
		geometry.Bottom = Math.Max(geometry.Bottom, contentWidth);
		// Char wrap is tried only if the word-wrapped minimum exceeds the cell's available width
		// in geometry.Left and the cell allows it. WrapMode is put back to WordWrap right after,
		// so later passes are not affected.
		if (contentWidth > geometry.Left && cell.AllowCharWrap)
		{
			layout.WrapMode = WrapMode.CharWrap;
			layout.PerformLayout(hasObjectRects: false);
			contentWidth = layout.ContentWidth + indentWidth;
			layout.WrapMode = WrapMode.WordWrap;
		}
		geometry.Offset = Math.Max(geometry.Offset, contentWidth);
		layout.AllowOverhangingWords = false;
		// Clearing MaxWidth lays the text out on unbroken lines, so ContentWidth becomes the
		// paragraph's natural width for Spacing.
		layout.MaxWidth = null;
		layout.PerformLayout(hasObjectRects: false);
		geometry.Spacing = Math.Max(geometry.Spacing, layout.ContentWidth + indentWidth);
		// savedInlines holds the inlines captured before the removal, so this brings back the
		// original order as well as the content.
		if (anchoredCount != 0)
		{
			inlines.Clear();
			inlines.AddRange(savedInlines);
		}
	}

	/// <summary>
	/// Shrinks the columns so the table is exactly width wide. The excess is split evenly over
	/// columns not yet clamped, and any column that would drop below its MinWidth is clamped and
	/// excluded from later rounds. Example: width 300 to 240 with columns 100/100/100 and mins
	/// 0/90/0. The share is 20, so the columns go to 80, 90 (clamped) and 80 with 10 left. That 10
	/// splits as 5 each, giving 75/90/75.
	/// </summary>
	private static void FitColumnsToWidth(GrapeCity.Documents.Word.Layout.TableFragment table, float width)
	{
		List<GrapeCity.Documents.Word.Layout.TableColumn> columns = table.Columns;
		int count = columns.Count;
		float excess = table.ActualWidth - width;
		table.ActualWidth = width;
		BitArray fixedColumns = new System.Collections.BitArray(count, false);
		int remaining = count;
		int fixedCount;
		do
		{
			fixedCount = 0;
			float share = excess / (float)remaining;
			for (int i = 0; i < count; i++)
			{
				if (fixedColumns[i])
				{
					continue;
				}
				GrapeCity.Documents.Word.Layout.TableColumn tableColumn = columns[i];
				float actualWidth = tableColumn.ActualWidth;
				float minWidth = (tableColumn.HasMinWidth ? tableColumn.MinWidth : 0f);
				// A column already narrower than its minimum is frozen without being widened, and
				// the excess is not reduced for it.
				if (actualWidth < minWidth)
				{
					fixedCount++;
					fixedColumns.Set(i, value: true);
				}
				else if (actualWidth - share < minWidth)
				{
					excess -= actualWidth - minWidth;
					tableColumn.ActualWidth = minWidth;
					fixedCount++;
					fixedColumns.Set(i, value: true);
				}
				else
				{
					tableColumn.ActualWidth = actualWidth - share;
					excess -= share;
				}
			}
			remaining -= fixedCount;
		}
		while (fixedCount != 0 && remaining != 0);
		// Leaving the loop with columns still unclamped means the last round absorbed the excess.
		// When every column is clamped, the leftover is taken from the columns that have a
		// minimum, in proportion to that minimum, even below it.
		if (remaining != 0)
		{
			return;
		}
		float totalMinWidth = 0f;
		for (int j = 0; j < count; j++)
		{
			GrapeCity.Documents.Word.Layout.TableColumn tableColumn2 = columns[j];
			if (tableColumn2.HasMinWidth)
			{
				totalMinWidth += tableColumn2.MinWidth;
			}
		}
		for (int k = 0; k < count; k++)
		{
			GrapeCity.Documents.Word.Layout.TableColumn tableColumn3 = columns[k];
			if (tableColumn3.HasMinWidth)
			{
				tableColumn3.ActualWidth -= excess * tableColumn3.MinWidth / totalMinWidth;
			}
		}
	}

	/// <summary>
	/// Copies the final column widths into the cells. A cell spanning columns gets the sum of its
	/// columns plus the grid spacing between them. Each row's Cells list has one entry per grid
	/// column, so merged cells appear several times and are filtered so each gets its width once.
	/// </summary>
	private static void ApplySpanWidths(GrapeCity.Documents.Word.Layout.TableFragment table)
	{
		List<GrapeCity.Documents.Word.Layout.TableColumn> columns = table.Columns;
		List<GrapeCity.Documents.Word.Layout.TableGridColumn> gridColumns = table.GridColumns;
		List<GrapeCity.Documents.Word.Layout.TableRow> rows = table.Rows;
		int count = columns.Count;
		int count2 = rows.Count;
		for (int i = 0; i < count; i++)
		{
			float actualWidth = columns[i].ActualWidth;
			for (int j = 0; j < count2; j++)
			{
				GrapeCity.Documents.Word.Layout.TableCell tableCell = rows[j].Cells[i];
				// An entry whose RowIndex differs from the current row belongs to a cell merged
				// down from a row above, and that cell was already sized in its own row.
				if (tableCell.RowIndex != j)
				{
					continue;
				}
				if (tableCell.ColumnSpan == 1)
				{
					SetCellWidth(tableCell, actualWidth);
				}
				else if (tableCell.ColumnIndex == i)
				{
					// Example: a cell at column 1 spanning 2 gets column 1 +
					// gridColumns[2].Spacing + column 2. The spacing is indexed by the right-hand
					// column of each gap.
					float spanWidth = actualWidth;
					for (int k = 1; k < tableCell.ColumnSpan; k++)
					{
						spanWidth += gridColumns[i + k].Spacing;
						spanWidth += columns[i + k].ActualWidth;
					}
					SetCellWidth(tableCell, spanWidth);
				}
			}
		}
	}

	/// <summary>
	/// Stores the cell's usable width, its width less the left and right padding, and fits nested
	/// tables into it. Calling ApplySpanWidths on each nested table makes this recurse through
	/// every nesting level.
	/// </summary>
	private static void SetCellWidth(GrapeCity.Documents.Word.Layout.TableCell cell, float width)
	{
		GetCellHorizontalPadding(cell, out var paddingLeft, out var paddingRight);
		width -= paddingLeft + paddingRight;
		GeometryValues geometry = cell.Geometry;
		geometry.Left = width;
		// Geometry.Top becomes the MaxHeight that LayoutCellContent gives each paragraph, a bound
		// far larger than the width.
		geometry.Top = width * 20000f;
		List<LayoutItem2> items = cell.Items;
		for (int i = 0; i < items.Count; i++)
		{
			LayoutItem2 item = items[i];
			if (item.Kind != ItemKind.Table)
			{
				continue;
			}
			GrapeCity.Documents.Word.Layout.TableFragment nestedTable = ((TableCellItem)item).Fragment;
			// The 0.1 tolerance avoids re-fitting tables that are wider only by rounding. Span
			// widths are applied whether or not the table was shrunk.
			if (nestedTable.ActualWidth > width + 0.1f)
			{
				FitColumnsToWidth(nestedTable, width);
			}
			ApplySpanWidths(nestedTable);
		}
	}

	/// <summary>
	/// Raises the vertical margins of the rows a cell touches. The cell's top value goes to its
	/// first row and its bottom value to the last row it spans, each being the larger of the cell
	/// margin and the border width. Padding and Trailing act as top and bottom here, as in
	/// WrapBounds further down.
	/// </summary>
	private static void UpdateRowExtents(GrapeCity.Documents.Word.Layout.TableCell cell)
	{
		GrapeCity.Documents.Word.Layout.TableFragment table = cell.Table;
		BoxSpacing margins = cell.Margins ?? table.DefaultCellMargins;
		float top = margins.Padding;
		float bottom = margins.Trailing;
		BoxSpacing? borders = cell.BorderWidths;
		if (borders != null)
		{
			top = Math.Max(top, borders.Padding);
			bottom = Math.Max(bottom, borders.Trailing);
		}
		List<GrapeCity.Documents.Word.Layout.TableRow> rows = table.Rows;
		GrapeCity.Documents.Word.Layout.TableRow tableRow = rows[cell.RowIndex];
		tableRow.TopMargin = Math.Max(tableRow.TopMargin, top);
		GrapeCity.Documents.Word.Layout.TableRow tableRow2 = rows[cell.RowIndex + cell.RowSpan - 1];
		tableRow2.BottomMargin = Math.Max(tableRow2.BottomMargin, bottom);
	}

	/// <summary>
	/// Computes each row's ActualHeight in four passes. Margins are reset, cells are laid out and
	/// margins and content heights gathered, base heights are set, and rows under tall row-spanning
	/// cells are grown. The passes must run in this order, because the last one reads heights from
	/// the third.
	/// </summary>
	private static void ComputeRowHeights(GrapeCity.Documents.Word.Layout.TableFragment table)
	{
		List<GrapeCity.Documents.Word.Layout.TableGridRow> gridRows = table.GridRows;
		List<GrapeCity.Documents.Word.Layout.TableRow> rows = table.Rows;
		int count = rows.Count;
		int count2 = table.Columns.Count;
		for (int i = 0; i < count; i++)
		{
			GrapeCity.Documents.Word.Layout.TableRow tableRow = rows[i];
			tableRow.TopMargin = 0f;
			tableRow.BottomMargin = 0f;
		}
		for (int j = 0; j < count; j++)
		{
			GrapeCity.Documents.Word.Layout.TableRow tableRow2 = rows[j];
			tableRow2.HasContentHeight = false;
			List<GrapeCity.Documents.Word.Layout.TableCell> cells = tableRow2.Cells;
			for (int k = 0; k < count2; k++)
			{
				GrapeCity.Documents.Word.Layout.TableCell tableCell = cells[k];
				// Only the top-left entry of a merged cell is laid out, so each cell's content is
				// laid out once per call.
				if (tableCell.ColumnIndex != k || tableCell.RowIndex != j)
				{
					continue;
				}
				LayoutCellContent(tableCell);
				UpdateRowExtents(tableCell);
				// Cells spanning rows are left out of a single row's content height, and the last
				// pass handles them.
				if (tableCell.RowSpan != 1)
				{
					continue;
				}
				float cellHeight = tableCell.Geometry.Right;
				if (cellHeight > 0f)
				{
					if (tableRow2.HasContentHeight)
					{
						tableRow2.ContentHeight = Math.Max(tableRow2.ContentHeight, cellHeight);
					}
					else
					{
						tableRow2.ContentHeight = cellHeight;
					}
				}
			}
		}
		for (int l = 0; l < count; l++)
		{
			GrapeCity.Documents.Word.Layout.TableRow tableRow3 = rows[l];
			float margins = tableRow3.TopMargin + tableRow3.BottomMargin;
			// Auto rows take content plus margins, or only margins when empty. An at-least row
			// with content takes the larger of its specified height and content plus margins.
			// Exact rows, and at-least rows with no content, keep the specified height.
			if (!tableRow3.HasFixedHeight)
			{
				tableRow3.ActualHeight = (tableRow3.HasContentHeight ? (tableRow3.ContentHeight + margins) : margins);
			}
			else if (tableRow3.IsAtLeastHeight && tableRow3.HasContentHeight)
			{
				tableRow3.ActualHeight = Math.Max(tableRow3.SpecifiedHeight, tableRow3.ContentHeight + margins);
			}
			else
			{
				tableRow3.ActualHeight = tableRow3.SpecifiedHeight;
			}
		}
		for (int m = 0; m < count; m++)
		{
			GrapeCity.Documents.Word.Layout.TableRow tableRow4 = rows[m];
			List<GrapeCity.Documents.Word.Layout.TableCell> cells2 = tableRow4.Cells;
			for (int n = 0; n < count2; n++)
			{
				GrapeCity.Documents.Word.Layout.TableCell tableCell2 = cells2[n];
				// A row-spanning cell is handled when m is its last row, so the rows it covers
				// already have their base heights.
				if (tableCell2.RowSpan <= 1 || tableCell2.ColumnIndex != n || tableCell2.RowIndex + tableCell2.RowSpan - 1 != m)
				{
					continue;
				}
				float requiredHeight = tableCell2.Geometry.Right;
				if (requiredHeight <= 0f)
				{
					continue;
				}
				// Example: a cell spanning rows of 20 and 20 with grid spacing 2 covers 42. If it
				// needs 50 including margins, the lowest row that can grow gets 8 more.
				requiredHeight += rows[tableCell2.RowIndex].TopMargin + tableRow4.BottomMargin;
				float spannedHeight = rows[tableCell2.RowIndex].ActualHeight;
				for (int rowIndex = tableCell2.RowIndex + 1; rowIndex <= m; rowIndex++)
				{
					spannedHeight += gridRows[rowIndex].Spacing;
					spannedHeight += rows[rowIndex].ActualHeight;
				}
				if (requiredHeight <= spannedHeight)
				{
					continue;
				}
				// The search runs from the bottom row upward and grows only the first row that is
				// not exact-height. If every spanned row is exact, the shortfall is left as is.
				for (int targetIndex = m; targetIndex >= tableCell2.RowIndex; targetIndex--)
				{
					GrapeCity.Documents.Word.Layout.TableRow tableRow5 = rows[targetIndex];
					if (!tableRow5.HasFixedHeight || tableRow5.IsAtLeastHeight)
					{
						tableRow5.ActualHeight += requiredHeight - spannedHeight;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Stacks a cell's paragraphs and nested tables from top to bottom within the width in
	/// Geometry.Left. The content height, including anchored objects, accumulates in
	/// Geometry.Right. Objects that wrap text are collected so that paragraphs after them wrap
	/// around them.
	/// </summary>
	private static void LayoutCellContent(GrapeCity.Documents.Word.Layout.TableCell cell)
	{
		GeometryValues geometry = cell.Geometry;
		List<LayoutItem2> items = cell.Items;
		List<ObjectRect> wrapRects = null;
		float offset = 0f;
		geometry.Right = 0f;
		ParagraphItem previous = null;
		for (int i = 0; i < items.Count; i++)
		{
			LayoutItem2 item = items[i];
			if (item.Kind == ItemKind.Paragraph)
			{
				ParagraphItem paragraph = (ParagraphItem)item;
				float spacing = 0f;
				// After a paragraph, the gap comes from that paragraph's spacing alone when it
				// IsSplit, and otherwise also from this paragraph's. A paragraph that follows a
				// table, where previous is null and i > 0, uses only its own SpacingBottom.
				if (previous != null)
				{
					spacing = (previous.IsSplit ? previous.SpacingTop : (previous.SpacingLeft + paragraph.SpacingBottom));
				}
				else if (i > 0)
				{
					spacing = paragraph.SpacingBottom;
				}
				TextLayout textLayout = paragraph.Layout;
				// This is the ContentWidth left by the previous layout of this paragraph, read
				// before the pass below. It is used as a fallback width when the text does not
				// fit.
				float contentWidth = textLayout.ContentWidth;
				textLayout.MaxWidth = geometry.Left;
				textLayout.MaxHeight = geometry.Top;
				GrapeCity.Documents.Word.ParagraphFormat format = paragraph.Format;
				GrapeCity.Documents.Word.Indentation indentation = format.Indentation;
				float top = offset;
				// Space before is added only when the layout starts at the beginning of the
				// paragraph, not for a continuation.
				if (textLayout.FirstLineIsStartOfParagraph)
				{
					top += ColorConverter.GetSpaceBefore(format.Spacing, paragraph.Paragraph, i > 0);
				}
				textLayout.MarginTop = top + spacing;
				float leftIndent = indentation.LeftIndent;
				float rightIndent = indentation.RightIndent;
				// In right-to-left text the left and right indents swap sides, so the leading
				// indent stays on the reading start side.
				if (textLayout.RightToLeft)
				{
					textLayout.MarginLeft = rightIndent;
					textLayout.MarginRight = leftIndent;
				}
				else
				{
					textLayout.MarginLeft = leftIndent;
					textLayout.MarginRight = rightIndent;
				}
				// A negative first-line indent widens the start-side margin outward, so the first
				// line can hang into it.
				float hangingIndent = Math.Min(textLayout.FirstLineIndent, 0f);
				if (!textLayout.RightToLeft)
				{
					textLayout.MarginLeft += hangingIndent;
				}
				else
				{
					textLayout.MarginRight += hangingIndent;
				}
				// Wrap rectangles come only from paragraphs laid out earlier in this cell, because
				// the list is filled after each layout.
				textLayout.ObjectRects = wrapRects ?? ColorConverter.EmptyRects;
				PositionAnchoredObjects(paragraph);
				List<AnchoredObject> anchoredObjects = paragraph.AnchoredItems;
				textLayout.PerformLayout(anchoredObjects != null);
				// If the text overflows, char wrap is tried only when the Offset measure is
				// smaller than the Bottom measure. If that is not tried or still overflows, the
				// width is widened to the earlier content width plus the margins.
				if (!textLayout.ContentHeightFitsInBounds)
				{
					bool widen = true;
					if (geometry.Offset < geometry.Bottom)
					{
						textLayout.WrapMode = WrapMode.CharWrap;
						textLayout.PerformLayout(anchoredObjects != null);
						widen = false;
					}
					if (widen || !textLayout.ContentHeightFitsInBounds)
					{
						textLayout.MaxWidth = contentWidth + textLayout.MarginLeft + textLayout.MarginRight;
						textLayout.PerformLayout(anchoredObjects != null);
					}
				}
				RectangleF contentRectangle = textLayout.ContentRectangle;
				offset = contentRectangle.Bottom;
				// Geometry.Right keeps the lowest bottom seen so far, so it never shrinks when a
				// later paragraph ends higher.
				geometry.Right = Math.Max(geometry.Right, offset);
				if (anchoredObjects != null)
				{
					for (int j = 0; j < anchoredObjects.Count; j++)
					{
						AnchoredObject anchoredObject = anchoredObjects[j];
						ObjectRect objectRect = anchoredObject.ObjectRect;
						// Only anchored items whose Object is a SharedObject and that have a
						// rectangle count toward height and wrapping.
						if (objectRect == null || !(anchoredObject.Object is GrapeCity.Documents.Word.Layout.SharedObject))
						{
							continue;
						}
						geometry.Right = Math.Max(geometry.Right, objectRect.Bottom);
						if (anchoredObject.WrapWithText)
						{
							if (wrapRects == null)
							{
								wrapRects = new List<ObjectRect>();
							}
							wrapRects.Add(objectRect);
						}
					}
				}
				// The value stored is the cell's cumulative height up to this paragraph, not the
				// paragraph's own height.
				paragraph.ContentHeight = geometry.Right;
				previous = paragraph;
			}
			else
			{
				if (item.Kind != ItemKind.Table)
				{
					continue;
				}
				// A nested table starts at the current content bottom, and its rows are computed
				// recursively before FinishLayout.
				GrapeCity.Documents.Word.Layout.TableFragment nestedTable = ((TableCellItem)item).Fragment;
				offset = geometry.Right;
				nestedTable.VerticalOffset = offset;
				ComputeRowHeights(nestedTable);
				nestedTable.FinishLayout();
				offset += nestedTable.ActualHeight;
				geometry.Right = offset;
				// Clearing previous makes the next paragraph take the after-table spacing branch.
				previous = null;
			}
		}
	}

	/// <summary>
	/// Sets how each anchored object of a paragraph is positioned. An absolute flag pins that axis
	/// to the page's left or top edge. Otherwise the object's relation and alignment are turned
	/// into a position. Each anchored item's Object must be a SharedObject, because the cast below
	/// is not checked.
	/// </summary>
	private static void PositionAnchoredObjects(ParagraphItem paragraph)
	{
		List<AnchoredObject>? anchoredObjects = paragraph.AnchoredItems;
		if (anchoredObjects == null)
		{
			return;
		}
		for (int i = 0; i < anchoredObjects.Count; i++)
		{
			AnchoredObject anchoredObject = anchoredObjects[i];
			GrapeCity.Documents.Word.Layout.SharedObject sharedObject = (GrapeCity.Documents.Word.Layout.SharedObject)anchoredObject.Object;
			if (sharedObject.UseAbsoluteHorizontal)
			{
				anchoredObject.HorizontalPosition = HorizontalPosition.PageLeftmost;
			}
			else
			{
				ApplyHorizontalPosition(anchoredObject, sharedObject);
			}
			if (sharedObject.UseAbsoluteVertical)
			{
				anchoredObject.VerticalPosition = VerticalPosition.PageTop;
			}
			else
			{
				ApplyVerticalPosition(anchoredObject, sharedObject);
			}
		}
	}

	/// <summary>
	/// Copies the horizontal offset, then maps the alignment kind to a position. Column relations
	/// give column-relative values and every other relation gives page-relative ones. An alignment
	/// kind not listed leaves HorizontalPosition unchanged.
	/// </summary>
	private static void ApplyHorizontalPosition(AnchoredObject anchoredObject, GrapeCity.Documents.Word.Layout.SharedObject sharedObject)
	{
		anchoredObject.HorizontalOffset = sharedObject.HorizontalOffset;
		if (sharedObject.HorizontalRelation == HorizontalAnchor.Column)
		{
			switch (sharedObject.HorizontalAlignment)
			{
			case AlignmentKind.Start2:
			case AlignmentKind.Inside2:
				anchoredObject.HorizontalPosition = HorizontalPosition.Leftmost;
				break;
			case AlignmentKind.CharacterEnd:
				anchoredObject.HorizontalPosition = HorizontalPosition.Center;
				break;
			case AlignmentKind.End2:
			case AlignmentKind.Outside2:
				anchoredObject.HorizontalPosition = HorizontalPosition.Rightmost;
				break;
			case AlignmentKind.CenterOffset:
				anchoredObject.HorizontalPosition = HorizontalPosition.Inside;
				break;
			case AlignmentKind.Center2:
				anchoredObject.HorizontalPosition = HorizontalPosition.Outside;
				break;
			}
			return;
		}
		switch (sharedObject.HorizontalAlignment)
		{
		case AlignmentKind.Start2:
		case AlignmentKind.Inside2:
			anchoredObject.HorizontalPosition = HorizontalPosition.PageLeftmost;
			break;
		case AlignmentKind.CharacterEnd:
			anchoredObject.HorizontalPosition = HorizontalPosition.PageCenter;
			break;
		case AlignmentKind.End2:
		case AlignmentKind.Outside2:
			anchoredObject.HorizontalPosition = HorizontalPosition.PageRightmost;
			break;
		case AlignmentKind.CenterOffset:
			anchoredObject.HorizontalPosition = HorizontalPosition.PageInside;
			break;
		case AlignmentKind.Center2:
			anchoredObject.HorizontalPosition = HorizontalPosition.PageOutside;
			break;
		}
	}

	/// <summary>
	/// Defaults to PageTop, and changes the position only for column-relative objects with a listed
	/// alignment, so every other relation stays page-top plus the offset.
	/// </summary>
	private static void ApplyVerticalPosition(AnchoredObject anchoredObject, GrapeCity.Documents.Word.Layout.SharedObject sharedObject)
	{
		anchoredObject.VerticalOffset = sharedObject.VerticalOffset;
		anchoredObject.VerticalPosition = VerticalPosition.PageTop;
		if (sharedObject.VerticalRelation == VerticalAnchor.Column)
		{
			switch (sharedObject.VerticalAlignment)
			{
			case AlignmentKind.Start2:
			case AlignmentKind.Inside2:
				anchoredObject.VerticalPosition = VerticalPosition.Top;
				break;
			case AlignmentKind.CharacterEnd:
				anchoredObject.VerticalPosition = VerticalPosition.Center;
				break;
			case AlignmentKind.End2:
			case AlignmentKind.Outside2:
				anchoredObject.VerticalPosition = VerticalPosition.Bottom;
				break;
			case AlignmentKind.CenterOffset:
				anchoredObject.VerticalPosition = VerticalPosition.Inside;
				break;
			case AlignmentKind.Center2:
				anchoredObject.VerticalPosition = VerticalPosition.Outside;
				break;
			}
		}
	}

	/// <summary>
	/// Places a floating table using the cursor's page, its column and the block laid out before
	/// it.
	/// </summary>
	private bool TryPlaceTable(GrapeCity.Documents.Word.Layout.TableFragment table, ColumnCursor cursor)
	{
		return TryPositionTableFragment(table, cursor.CurrentPage, cursor.CurrentColumn.Rect, cursor.PendingRect, cursor.PendingFragment);
	}

	/// <summary>
	/// Computes the Bounds and WrapBounds of a floating table from its alignment, reference frame
	/// and offsets. It returns false only when a column-relative table placed from the top would
	/// end more than 0.1 below the column. In that case Bounds is left untouched.
	/// </summary>
	private bool TryPositionTableFragment(GrapeCity.Documents.Word.Layout.TableFragment table, PageLayoutContext context, LayoutRect columnRect, LayoutRect previousRect, GrapeCity.Documents.Word.Layout.TextFragment previousFragment)
	{
		float actualWidth = table.ActualWidth;
		float actualHeight = table.ActualHeight;
		LayoutRect marginRect = context.MarginRect;
		BoxSpacing distances = table.Distances;
		bool isOddPage = (context.PageNumber & 1) != 0;
		ObjectRect objectRect = new ObjectRect();
		PositionKind2 horizontalAlignment = table.HorizontalAlignment;
		// Inside and Outside depend on the page number. On odd pages Inside means Start and
		// Outside means End, and on even pages the reverse.
		if (horizontalAlignment == PositionKind2.Inside)
		{
			horizontalAlignment = (isOddPage ? PositionKind2.Start : PositionKind2.End);
		}
		else if (horizontalAlignment == PositionKind2.Outside)
		{
			horizontalAlignment = (isOddPage ? PositionKind2.End : PositionKind2.Start);
		}
		switch (horizontalAlignment)
		{
		case PositionKind2.Start:
			switch (table.HorizontalReference)
			{
			case RelativeKind2.Column:
				objectRect.Left = columnRect.P0X + table.HorizontalOffset;
				break;
			case RelativeKind2.Margin:
				objectRect.Left = marginRect.P0X + table.HorizontalOffset;
				break;
			case RelativeKind2.Page:
				objectRect.Left = table.HorizontalOffset;
				break;
			}
			objectRect.Right = objectRect.Left + actualWidth;
			break;
		case PositionKind2.End:
			switch (table.HorizontalReference)
			{
			case RelativeKind2.Column:
				objectRect.Right = columnRect.P1X;
				break;
			case RelativeKind2.Margin:
				objectRect.Right = marginRect.P1X;
				break;
			case RelativeKind2.Page:
				objectRect.Right = context.LayoutPage.Width;
				break;
			}
			objectRect.Left = objectRect.Right - actualWidth;
			break;
		case PositionKind2.Center:
			switch (table.HorizontalReference)
			{
			case RelativeKind2.Column:
				// Example: a column at x 72 and 468 wide with a 300-wide table gives left = (468 -
				// 300) * 0.5 + 72 = 156. The horizontal offset is not used for End or Center.
				objectRect.Left = (columnRect.Width - actualWidth) * 0.5f + columnRect.P0X;
				break;
			case RelativeKind2.Margin:
				objectRect.Left = (marginRect.Width - actualWidth) * 0.5f + marginRect.P0X;
				break;
			case RelativeKind2.Page:
				objectRect.Left = (context.LayoutPage.Width - actualWidth) * 0.5f;
				break;
			}
			objectRect.Right = objectRect.Left + actualWidth;
			break;
		}
		PositionKind2 verticalAlignment = table.VerticalAlignment;
		if (verticalAlignment == PositionKind2.Inside)
		{
			verticalAlignment = (isOddPage ? PositionKind2.Start : PositionKind2.End);
		}
		else if (verticalAlignment == PositionKind2.Outside)
		{
			verticalAlignment = (isOddPage ? PositionKind2.End : PositionKind2.Start);
		}
		switch (verticalAlignment)
		{
		case PositionKind2.Start:
			switch (table.VerticalReference)
			{
			case RelativeKind2.Column:
			{
				// A flowing table sits below the preceding block by the table's top distance and
				// that block's trailing spacing, or at the column top when nothing precedes it.
				float top = ((previousRect != null) ? (previousRect.P2Y + distances.Padding) : columnRect.P0Y);
				if (previousFragment != null)
				{
					top += previousFragment.TrailingSpacing;
				}
				objectRect.Top = top + table.VerticalOffset;
				if (objectRect.Top + actualHeight > columnRect.P2Y + 0.1f)
				{
					return false;
				}
				table.IsFlowPositioned = true;
				break;
			}
			case RelativeKind2.Margin:
				objectRect.Top = marginRect.P0Y + table.VerticalOffset;
				table.IsAbsolutelyPositioned = true;
				break;
			case RelativeKind2.Page:
				objectRect.Top = table.VerticalOffset;
				table.IsAbsolutelyPositioned = true;
				break;
			}
			objectRect.Bottom = objectRect.Top + actualHeight;
			break;
		// End and Center alignment with a column reference use the page margin box, not the column
		// rectangle.
		case PositionKind2.End:
			switch (table.VerticalReference)
			{
			case RelativeKind2.Column:
			case RelativeKind2.Margin:
				objectRect.Bottom = marginRect.P2Y;
				break;
			case RelativeKind2.Page:
				objectRect.Bottom = context.LayoutPage.Height;
				break;
			}
			objectRect.Top = objectRect.Bottom - actualHeight;
			table.IsAbsolutelyPositioned = true;
			break;
		case PositionKind2.Center:
			switch (table.VerticalReference)
			{
			case RelativeKind2.Column:
			case RelativeKind2.Margin:
				objectRect.Top = (marginRect.Height - actualHeight) * 0.5f + marginRect.P0Y;
				break;
			case RelativeKind2.Page:
				objectRect.Top = (context.LayoutPage.Height - actualHeight) * 0.5f;
				break;
			}
			objectRect.Bottom = objectRect.Top + actualHeight;
			table.IsAbsolutelyPositioned = true;
			break;
		}
		// WrapBounds grows Bounds by the distances, with Origin on the left, Size on the right,
		// Padding on top and Trailing on the bottom.
		table.Bounds = objectRect;
		table.WrapBounds = new ObjectRect
		{
			Left = objectRect.Left - distances.Origin,
			Right = objectRect.Right + distances.Size,
			Top = objectRect.Top - distances.Padding,
			Bottom = objectRect.Bottom + distances.Trailing
		};
		return true;
	}

	/// <summary>
	/// Registers a floating table's wrap rectangle on the page, tagged with its row item, and sets
	/// cursor.IsBreakPending when the layout needs to be redone. That happens when a registered
	/// rectangle moved by more than 0.5 on any edge, or when a new one overlaps in-flow content.
	/// The flag is cleared on entry, so it reflects only this call.
	/// </summary>
	private static void UpdateFloatingTableRect(ColumnCursor cursor, TableRowItem rowItem, bool checkOverlap)
	{
		cursor.IsBreakPending = false;
		GrapeCity.Documents.Word.Layout.TableFragment table = rowItem.Fragment;
		PageLayoutContext context = cursor.CurrentPage;
		ObjectRect objectRect = new ObjectRect(table.WrapBounds)
		{
			Tag = rowItem
		};
		rowItem.IsRepeated = true;
		int index = context.IndexOfFlowRect(rowItem);
		// When the item is already registered, only its rectangle is updated. The content scan
		// below runs only for a rectangle added for the first time.
		if (index >= 0)
		{
			if (!checkOverlap)
			{
				return;
			}
			ObjectRect existing = context.FlowRects[index];
			if (Math.Abs(existing.Left - objectRect.Left) > 0.5f || Math.Abs(existing.Top - objectRect.Top) > 0.5f || Math.Abs(existing.Right - objectRect.Right) > 0.5f || Math.Abs(existing.Bottom - objectRect.Bottom) > 0.5f)
			{
				existing.Left = objectRect.Left;
				existing.Right = objectRect.Right;
				existing.Top = objectRect.Top;
				existing.Bottom = objectRect.Bottom;
				cursor.IsBreakPending = true;
			}
			return;
		}
		context.AddFlowRect(objectRect);
		if (!checkOverlap)
		{
			return;
		}
		// The scan covers in-flow text and table fragments in every column of the current section,
		// and stops at the first overlap.
		List<GrapeCity.Documents.Word.Layout.PageColumn> columns = cursor.CurrentSection.Columns;
		for (int i = 0; i < columns.Count; i++)
		{
			List<GrapeCity.Documents.Word.Layout.BlockElement> blocks = columns[i].Blocks;
			for (int j = 0; j < blocks.Count; j++)
			{
				GrapeCity.Documents.Word.Layout.BlockElement blockElement = blocks[j];
				if (!blockElement.IsInFlow)
				{
					continue;
				}
				if (blockElement is GrapeCity.Documents.Word.Layout.TextFragment textFragment)
				{
					if (objectRect.IntersectsWith(textFragment.Bounds))
					{
						cursor.IsBreakPending = true;
						return;
					}
				}
				else if (blockElement is GrapeCity.Documents.Word.Layout.TableFragment tableFragment && objectRect.IntersectsWith(tableFragment.Bounds))
				{
					cursor.IsBreakPending = true;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Adds a positioned floating table to the cursor's current column.
	/// </summary>
	private void AppendTableFragment(GrapeCity.Documents.Word.Layout.TableFragment table, ColumnCursor cursor)
	{
		AddFragmentCopy(table, cursor.CurrentColumn, cursor.CurrentPage, cursor.PendingRect);
	}

	/// <summary>
	/// Adds a copy of a table whose Bounds is already set to the column's blocks. The left edge is
	/// always absolute. The top is absolute for absolutely positioned tables, and otherwise
	/// anchored to the preceding rectangle or the column with an offset that lands it on
	/// Bounds.Top.
	/// </summary>
	private void AddFragmentCopy(GrapeCity.Documents.Word.Layout.TableFragment table, GrapeCity.Documents.Word.Layout.PageColumn column, PageLayoutContext context, LayoutRect previousRect)
	{
		GrapeCity.Documents.Word.Layout.TableFragment tableFragment = new GrapeCity.Documents.Word.Layout.TableFragment(table);
		GrapeCity.Documents.Word.Layout.Page page = context.LayoutPage;
		LayoutRect layoutRect = tableFragment.CreateLayoutRect(page);
		layoutRect.SetWidth(tableFragment.ActualWidth);
		layoutRect.SetHeight(tableFragment.ActualHeight);
		layoutRect.SetLeft(null, AnchorParam.Left, tableFragment.Bounds.Left);
		if (tableFragment.IsAbsolutelyPositioned)
		{
			layoutRect.SetTop(null, AnchorParam.Top, tableFragment.Bounds.Top);
		}
		else
		{
			LayoutRect rect = column.Rect;
			if (previousRect != null)
			{
				// Anchoring to the previous block's bottom, not the page, keeps a flow-positioned
				// table tied to that block.
				layoutRect.SetTop(previousRect, AnchorParam.Bottom, tableFragment.Bounds.Top - previousRect.P2Y);
			}
			else
			{
				layoutRect.SetTop(rect, AnchorParam.Top, tableFragment.Bounds.Top - rect.P0Y);
			}
		}
		// Grid, cells and cell content are arranged in this order with a page layout pass between
		// them, the same sequence that SplitTableRows uses.
		ArrangeTableGrid(tableFragment, layoutRect);
		page.PerformLayout();
		ArrangeCells(tableFragment);
		page.PerformLayout();
		LayoutTableCells(tableFragment);
		column.Blocks.Add(tableFragment);
	}

	/// <summary>
	/// Lays out table rows into the cursor's column. The pending rectangle and fragment are passed
	/// by reference, so the cursor sees the new fragment as the preceding block.
	/// </summary>
	private bool TryLayoutTableRows(TableCellItem cellItem, GridBounds bounds, ColumnCursor cursor)
	{
		return SplitTableRows(cellItem, bounds, cursor.CurrentPage.LayoutPage, cursor.CurrentColumn, ref cursor.PendingRect, ref cursor.PendingFragment);
	}

	/// <summary>
	/// Fits as many rows as bounds.Height allows into one fragment, adds it to the column and
	/// returns true if the table is finished. cellItem carries progress between calls, with RowSpan
	/// holding the first row of the next fragment and ColumnSpan the row where fitting resumes.
	/// Rows tied together by vertical merges are never split apart.
	/// </summary>
	private bool SplitTableRows(TableCellItem cellItem, GridBounds bounds, GrapeCity.Documents.Word.Layout.Page page, GrapeCity.Documents.Word.Layout.PageColumn column, ref LayoutRect previousRect, ref GrapeCity.Documents.Word.Layout.TextFragment previousFragment)
	{
		GrapeCity.Documents.Word.Layout.TableFragment table = cellItem.Fragment;
		List<GrapeCity.Documents.Word.Layout.TableRow> rows = table.Rows;
		List<GrapeCity.Documents.Word.Layout.TableGridRow> gridRows = table.GridRows;
		float available = bounds.Height;
		int endRow = rows.Count;
		int count = table.Columns.Count;
		bool hasRoomForEnd = false;
		bool isComplete = false;
		// The cellItem padding values act as thresholds, each with 0.1 tolerance. PaddingRight
		// finishes the table with room for its end. PaddingBottom also finishes it, but with
		// hasRoomForEnd false. Below both, only some rows are fitted.
		if (available >= cellItem.PaddingRight - 0.1f)
		{
			hasRoomForEnd = true;
			isComplete = true;
		}
		else if (available >= cellItem.PaddingBottom - 0.1f)
		{
			isComplete = true;
		}
		else
		{
			// The space reserved before rows are counted depends on whether the PaddingTop reserve
			// fits. If it does, hasRoomForEnd is set and PaddingTop is subtracted; if not,
			// PaddingLeft is subtracted.
			if (available >= cellItem.PaddingTop - 0.1f)
			{
				hasRoomForEnd = true;
				available -= cellItem.PaddingTop;
			}
			else
			{
				available -= cellItem.PaddingLeft;
			}
			endRow = cellItem.ColumnSpan;
			while (true)
			{
				int groupEnd = endRow;
				bool stable;
				// The group is extended until no cell in its last row spans further. Example: from
				// row 2, a cell covering rows 2-4 extends it to 4, and a cell in row 4 reaching
				// row 5 extends it to 5.
				do
				{
					stable = true;
					List<GrapeCity.Documents.Word.Layout.TableCell> cells = table.Rows[groupEnd].Cells;
					int lastRow = groupEnd;
					for (int i = 0; i < count; i++)
					{
						GrapeCity.Documents.Word.Layout.TableCell tableCell = cells[i];
						lastRow = Math.Max(lastRow, tableCell.RowIndex + tableCell.RowSpan - 1);
					}
					if (groupEnd < lastRow)
					{
						groupEnd = lastRow;
						stable = false;
					}
				}
				while (!stable);
				groupEnd++;
				// Each row in the group costs its height plus the grid spacing below it. A group
				// that goes negative is left out, so endRow stays at the last group that fit.
				for (int j = endRow; j < groupEnd; j++)
				{
					available -= rows[j].ActualHeight;
					available -= gridRows[j + 1].Spacing;
				}
				if (available < 0f)
				{
					break;
				}
				endRow = groupEnd;
			}
			// The next call resumes fitting at endRow.
			cellItem.ColumnSpan = endRow;
		}
		GrapeCity.Documents.Word.Layout.TableFragment tableFragment;
		// The whole table is copied only when no rows were placed before and all rows fit.
		// Otherwise a partial fragment is built from the stored start row and endRow, and the
		// start row advances.
		if (cellItem.RowSpan == 0 && isComplete)
		{
			tableFragment = new GrapeCity.Documents.Word.Layout.TableFragment(table);
		}
		else
		{
			tableFragment = new GrapeCity.Documents.Word.Layout.TableFragment(table, cellItem.RowSpan, endRow, hasRoomForEnd);
			cellItem.RowSpan = endRow;
		}
		LayoutRect layoutRect = tableFragment.CreateLayoutRect(page);
		PositionTableFragment(tableFragment, layoutRect, bounds, column, previousRect);
		ArrangeTableGrid(tableFragment, layoutRect);
		page.PerformLayout();
		ArrangeCells(tableFragment);
		page.PerformLayout();
		LayoutTableCells(tableFragment);
		// The new fragment becomes the preceding block for whatever is laid out next in the
		// column, and the preceding text fragment is cleared.
		previousRect = layoutRect;
		previousFragment = null;
		tableFragment.Bounds = new ObjectRect
		{
			Left = layoutRect.P0X,
			Right = layoutRect.P1X,
			Top = layoutRect.P0Y,
			Bottom = layoutRect.P2Y
		};
		column.Blocks.Add(tableFragment);
		return isComplete;
	}

	/// <summary>
	/// Sizes a flowing table's rectangle and anchors its top so it lands at bounds.Top, below the
	/// previous block or from the column top. Horizontally, Left alignment indents from the
	/// column's left, Right moves in from the column's right by the indent, and Center centers it,
	/// ignoring the indent.
	/// </summary>
	private static void PositionTableFragment(GrapeCity.Documents.Word.Layout.TableFragment table, LayoutRect layoutRect, GridBounds bounds, GrapeCity.Documents.Word.Layout.PageColumn column, LayoutRect previousRect)
	{
		LayoutRect rect = column.Rect;
		layoutRect.SetWidth(table.ActualWidth);
		layoutRect.SetHeight(table.ActualHeight);
		if (previousRect != null)
		{
			layoutRect.SetTop(previousRect, AnchorParam.Bottom, bounds.Top - previousRect.P2Y);
		}
		else
		{
			layoutRect.SetTop(rect, AnchorParam.Top, bounds.Top - rect.P0Y);
		}
		switch (table.Alignment)
		{
		case TableAlignKind.Left:
			layoutRect.SetLeft(rect, AnchorParam.Left, table.Indent);
			break;
		case TableAlignKind.Right:
			layoutRect.SetRight(rect, AnchorParam.Right, 0f - table.Indent);
			break;
		case TableAlignKind.Center:
			layoutRect.SetHorizontalCenter(rect, AnchorParam.HorCenter, 0f);
			break;
		}
	}
}
