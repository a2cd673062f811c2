/*
 * Turns document-model content into items for a flow layout engine. Text measured by font is split
 * into runs, field results become text runs that are recorded for later passes, and shapes are
 * placed inline or anchored. Tables become table fragments with grid columns, rows, merged cells
 * and borders. For tables, AppendTableFragment sizes the grid from its widest row and calls
 * BuildTableRow once per row. BuildTableRow creates cells through CreateTableCell, which lays out
 * cell content and recurses into AppendTableFragment for nested tables. Rows must be built top to
 * bottom, because merge handling reads the cells of the row before.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using GrapeCity.Documents.Word.Localization;
using WrapSide = GrapeCity.Documents.Text.WrapSide;

namespace GrapeCity.Documents.Fields
{
	internal partial class FlowLayouter
	{
		/// <summary>
		/// Walks the measured characters and emits one appended run per stretch that shares a font
		/// and a complex-script flag. For example, with Fonts [A, A, B] and no complex script, it
		/// appends text 0..2 with A, then 2..3 with B. It reads Fonts[0] first, so c must hold at
		/// least one character. It also leaves b.Font set to the last font used.
		/// </summary>
		private static void AppendRunsByFont(TextLayout a, TextFormat b, FontMeasurer c, GrapeCity.Documents.Word.Font d, FormatState e)
		{
			b.Font = c.Fonts[0];
			// The complex-script flag can only be true when the font is not already bidi; when
			// true, CloneWithBidiStyle switches to the bidi size, italic and bold.
			bool bidi = !d.Bidi && c.ScriptKinds[0] == ParagraphDirection.ComplexScript;
			int start = 0;
			int num = c.Length;
			for (int i = 1; i < num; i++)
			{
				bool flag2 = !d.Bidi && c.ScriptKinds[i] == ParagraphDirection.ComplexScript;

				// A change in either the font or the script flag closes the pending segment at i
				// and starts a new one there.
				if ((flag2 != bidi || c.Fonts[i] != b.Font))
				{
					a.Append(c.Text, start, i - start, CloneWithBidiStyle(b, d, bidi), e);
					b.Font = c.Fonts[i];
					bidi = flag2;
					start = i;
				}
			}
			// Flushes the final segment; with a single character the loop never runs and the whole
			// text goes out here.
			a.Append(c.Text, start, num - start, CloneWithBidiStyle(b, d, bidi), e);
		}

		/// <summary>
		/// Appends an inline object with null content and a 0.01 by 0.01 size, using the given
		/// format and state.
		/// </summary>
		private static void AppendEmptyInlineObject(TextLayout a, TextFormat b, FormatState c)
		{
			a.AppendInlineObject(null, 0.01F, 0.01F, b, c);
		}

		/// <summary>
		/// Registers the host fragment in fragmentMap under its Part and appends the formatted
		/// number as a text run. The host's PageNumber records whichever value was used. Outside
		/// the final pass the saved page number is used, and the run may be recorded in
		/// pageNumberFields. In the final pass the fixed value 100 is written and isFirstPass is
		/// set.
		/// </summary>
		private void AppendPageNumberField(ParagraphItem a, TextFormat b, FieldRunContext c, FormatState d)
		{
			FragmentState pw = c.Host;
			b.Font = c.TextFont;
			fragmentMap[pw.Part] = pw;
			int v;
			if (!isFinalPass)
			{
				v = _pageContext.SavedPageNumber;
				string text1 = c.FormatOptions.Format(v, culture).ToString();
				TextRun run = a.Layout.Append(text1, b, d);
				// Only when no line is pending is the run tracked with its range, format options
				// and value; otherwise it is appended untracked.
				if (!hasPendingLine)
				{
					var qw = new FieldRunState{
						Layout = pw.Part,
						FormatOptions = c.FormatOptions,
						Range = a,
						CurrentRun = run,
						Index = v
					};
					pageNumberFields.Add(qw);
				}
			}
			else
			{
				v = 100;
				isFirstPass = true;
				string text2 = c.FormatOptions.Format(v, culture).ToString();
				a.Layout.Append(text2, b, d);
			}
			pw.PageNumber = v;
		}

		/// <summary>
		/// Appends the fixed value 88, formatted with the field's options and culture, as a text
		/// run. Every call adds a FieldRunState for that run to inlineRecords.
		/// </summary>
		private void AppendFieldRun(ParagraphItem a, TextFormat b, TextFieldRunContext c, FormatState d)
		{
			b.Font = c.TextFont;
			int v = 88;
			string numstr = c.FormatOptions.Format(v, culture).ToString();
			TextRun run = a.Layout.Append(numstr, b, d);
			FieldInfo f = c.Host;
			var qw = new FieldRunState{
				Layout = f.Part,
				FormatOptions = c.FormatOptions,
				Range = a,
				CurrentRun = run,
				Index = v
			};
			if (f.TracksSection)
			{
				// The chained assignment stores the same current section both in the record's
				// Cursor and in fieldResults under the host's Part.
				fieldResults[f.Part] = qw.Cursor = _pageContext.CurrentSection;
			}
			inlineRecords.Add(qw);
		}

		/// <summary>
		/// Returns the same instance when c is false. Otherwise it returns a copy carrying the
		/// font's bidi size, italic and bold, so the caller's format is not changed.
		/// </summary>
		private static TextFormat CloneWithBidiStyle(TextFormat a, GrapeCity.Documents.Word.Font b, bool c)
		{
			if (c)
			{
				a = new TextFormat(a)
				{
					FontSize = b.SizeBi,
					FontItalic = b.ItalicBi,
					FontBold = b.BoldBi
				};
			}
			return a;
		}

		/// <summary>
		/// Sizes the shape from its shared bounds, including extents. Stacked, Flipped and Inverted
		/// swap width and height: bounds 100 wide and 50 high give width 50 and height 100. Any
		/// other placement throws NotSupportedException. Inline wrapping appends an inline object
		/// and stops. Every other wrap mode anchors the object, and anchored objects that wrap also
		/// get distances, a wrap side and, when f is true, bounds constraints.
		/// </summary>
		private static void AppendFloatingObject(ParagraphItem a, ObjectPlacement b, TextFormat c, ShapeLayoutInfo d, FormatState e, bool f)
		{
			float width, height;
			TextLayout ia_ = a.Layout;
			SharedObject j = d.SharedLayout;
			WrapType i = d.WrapMode;
			switch (b)
			{
				case ObjectPlacement.LeftAligned:
				case ObjectPlacement.Centered:
				{
					width = j.BoundsWidthWithExtent;
					height = j.BoundsHeightWithExtent;
				}
					break;
				case ObjectPlacement.Stacked:
				case ObjectPlacement.Flipped:
				case ObjectPlacement.Inverted:
				{
					height = j.BoundsWidthWithExtent;
					width = j.BoundsHeightWithExtent;
				}
					break;
				default: throw new NotSupportedException();
			}

			if (i == WrapType.Inline)
			{
				ia_.AppendInlineObject(j, width, height, c, e);
				return;
			}

			// Only non-inline shapes reach this point, so SetPositionMode is applied only to
			// anchored objects.
			d.SetPositionMode(b);
			AnchoredObject anchoredObject;
			if (i == WrapType.None)
			{
				anchoredObject = ia_.AppendAnchoredObject(width, height, false);
			}
			else
			{
				anchoredObject = ia_.AppendAnchoredObject(width, height, true);
				// The four wrap distances are rotated with the placement. LeftAligned and Centered
				// keep left, top, right, bottom order; Stacked and Inverted start from bottom;
				// Flipped starts from right.
				switch (b)
				{
					case ObjectPlacement.LeftAligned:
					case ObjectPlacement.Centered:
					{
						anchoredObject.w = j.DistanceLeft;
						anchoredObject.x = j.DistanceTop;
						anchoredObject.y = j.DistanceRight;
						anchoredObject.z = j.DistanceBottom;
					}
						break;
					case ObjectPlacement.Stacked:
					case ObjectPlacement.Inverted:
					{
						anchoredObject.w = j.DistanceBottom;
						anchoredObject.x = j.DistanceRight;
						anchoredObject.y = j.DistanceLeft;
						anchoredObject.z = j.DistanceTop;
					}
						break;
					case ObjectPlacement.Flipped:
					{
						anchoredObject.w = j.DistanceRight;
						anchoredObject.x = j.DistanceBottom;
						anchoredObject.y = j.DistanceTop;
						anchoredObject.z = j.DistanceLeft;
					}
						break;
				}

				// Only the five listed sides are mapped, and TopBottom2 becomes Smallest; any
				// other value leaves WrapSide as the anchored object created it.
				switch (j.WrapTextSide)
				{
					case WrapSideKind.SideBoth:
					{
						anchoredObject.WrapSide = WrapSide.Both;
					}
						break;
					case WrapSideKind.SideLeft:
					{
						anchoredObject.WrapSide = WrapSide.Left;
					}
						break;
					case WrapSideKind.SideRight:
					{
						anchoredObject.WrapSide = WrapSide.Right;
					}
						break;
					case WrapSideKind.SideLargest:
					{
						anchoredObject.WrapSide = WrapSide.Largest;
					}
						break;
					case WrapSideKind.TopBottom2:
					{
						anchoredObject.WrapSide = WrapSide.Smallest;
					}
						break;
				}

				// When f is set, each axis not positioned relative to Page2 is kept inside its
				// bounds.
				if (f)
				{
					if (j.HorizontalRelativeTo != BoundsMode.Page2)
					{
						anchoredObject.KeepInHorizontalBounds = true;
					}

					if (j.VerticalRelativeTo != BoundsMode.Page2)
					{
						anchoredObject.KeepInVerticalBounds = true;
					}
				}
			}

			// The object is added to the paragraph item first, and its shared object is attached
			// afterwards.
			a.AddAnchoredObject(anchoredObject);
			anchoredObject.Object = j;
		}

		/// <summary>
		/// Builds a TableFragment from the table layout and appends one item for it to a. Steps:
		/// copy the table format and floating position, size the grid from the row with the most
		/// grid columns, build every row, count header rows, then apply outer and inside borders. A
		/// table with no rows, or whose rows all have no cells, adds nothing.
		/// </summary>
		private void AppendTableFragment(List<LayoutItem2> a, TableLayout b)
		{
			// 表
			var tableFragment = new TableFragment(b.Table);
			TableFormat format = b.Table.Format;
			tableFragment.AllowAutoFit = format.AllowAutoFit;
			tableFragment.IsBidi = format.Bidi;
			tableFragment.Indent = format.Indent;
			tableFragment.CellSpacing = format.Spacing;
			tableFragment.Shading = ColorConverter.ToShading(format.Shading);
			GrapeCity.Documents.Word.TableAlignment alignment = format.Alignment;
			// Alignments other than Left, Center and Right leave the fragment's default alignment.
			switch (alignment)
			{
				case GrapeCity.Documents.Word.TableAlignment.Left:
				{
					tableFragment.Alignment = TableAlignKind.Left;
				}
					break;
				case GrapeCity.Documents.Word.TableAlignment.Center:
				{
					tableFragment.Alignment = TableAlignKind.Center;
				}
					break;
				case GrapeCity.Documents.Word.TableAlignment.Right:
				{
					tableFragment.Alignment = TableAlignKind.Right;
				}
					break;
			}

			PreferredWidth preferredWidth = format.PreferredWidth;
			GrapeCity.Documents.Word.PreferredWidthType type = preferredWidth.Type;
			switch (type)
			{
				case GrapeCity.Documents.Word.PreferredWidthType.None:
				case GrapeCity.Documents.Word.PreferredWidthType.Auto:
				{
					tableFragment.HasPreferredWidth = false;
				}
					break;
				case GrapeCity.Documents.Word.PreferredWidthType.Percent:
				{
					tableFragment.PreferredWidthValue = preferredWidth.Value;
					tableFragment.IsPercentWidth = true;
				}
					break;
				case GrapeCity.Documents.Word.PreferredWidthType.Points:
				{
					tableFragment.PreferredWidthValue = preferredWidth.Value;
					tableFragment.IsPercentWidth = false;
				}
					break;
			}

			CellPadding padding = format.Padding;
			tableFragment.Padding.Set(padding.Left, padding.Right, padding.Top, padding.Bottom);

			// 位置合わせ
			GrapeCity.Documents.Word.TablePosition tablePosition = format.Position;
			// Only a table that wraps text and whose position counts as positioned becomes
			// floating; the padding variable is then reused to carry the wrap distances.
			if (format.WrapAroundText && ColorConverter.IsPositioned(tablePosition))
			{
				tableFragment.IsFloating = true;
				padding = tablePosition.Distance;
				tableFragment.Distance.Set(padding.Left, padding.Right, padding.Top, padding.Bottom);
				GrapeCity.Documents.Word.TableHorizontalPosition horizontal = tablePosition.Horizontal;
				tableFragment.HorizontalOffset = horizontal.Offset;
				switch (horizontal.RelativeTo)
				{
					case GrapeCity.Documents.Word.TableHorizontalRelativePosition.Column:
					{
						tableFragment.HorizontalRelativeTo = RelativeKind2.Text;
					}
						break;
					case GrapeCity.Documents.Word.TableHorizontalRelativePosition.Margin:
					{
						tableFragment.HorizontalRelativeTo = RelativeKind2.Margin;
					}
						break;
					case GrapeCity.Documents.Word.TableHorizontalRelativePosition.Page:
					{
						tableFragment.HorizontalRelativeTo = RelativeKind2.Page;
					}
						break;
				}

				// A Points-type position is placed by offset from the start, so the alignment enum
				// is read only for relative positions.
				if (horizontal.Type == GrapeCity.Documents.Word.TablePositionType.Points)
				{
					tableFragment.HorizontalAlignment = PositionKind2.Start;
				}
				else
				{
					switch (horizontal.Alignment)
					{
						case GrapeCity.Documents.Word.TableHorizontalRelativeAlignment.Left:
						{
							tableFragment.HorizontalAlignment = PositionKind2.Start;
						}
							break;
						case GrapeCity.Documents.Word.TableHorizontalRelativeAlignment.Right:
						{
							tableFragment.HorizontalAlignment = PositionKind2.End;
						}
							break;
						case GrapeCity.Documents.Word.TableHorizontalRelativeAlignment.Center:
						{
							tableFragment.HorizontalAlignment = PositionKind2.Center;
						}
							break;
						case GrapeCity.Documents.Word.TableHorizontalRelativeAlignment.Inside:
						{
							tableFragment.HorizontalAlignment = PositionKind2.Inside;
						}
							break;
						case GrapeCity.Documents.Word.TableHorizontalRelativeAlignment.Outside:
						{
							tableFragment.HorizontalAlignment = PositionKind2.Outside;
						}
							break;
					}
				}

				GrapeCity.Documents.Word.TableVerticalPosition vertical = tablePosition.Vertical;
				tableFragment.VerticalOffset = vertical.Offset;
				switch (vertical.RelativeTo)
				{
					case GrapeCity.Documents.Word.TableVerticalRelativePosition.Paragraph:
					{
						tableFragment.VerticalRelativeTo = RelativeKind2.Text;
					}
						break;
					case GrapeCity.Documents.Word.TableVerticalRelativePosition.Margin:
					{
						tableFragment.VerticalRelativeTo = RelativeKind2.Margin;
					}
						break;
					case GrapeCity.Documents.Word.TableVerticalRelativePosition.Page:
					{
						tableFragment.VerticalRelativeTo = RelativeKind2.Page;
					}
						break;
				}

				if (vertical.Type == GrapeCity.Documents.Word.TablePositionType.Points)
				{
					tableFragment.VerticalAlignment = PositionKind2.Start;
				}
				else
				{
					switch (vertical.Alignment)
					{
						// Inline and Top both map to Start.
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Inline:
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Top:
						{
							tableFragment.VerticalAlignment = PositionKind2.Start;
						}
							break;
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Bottom:
						{
							tableFragment.VerticalAlignment = PositionKind2.End;
						}
							break;
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Center:
						{
							tableFragment.VerticalAlignment = PositionKind2.Center;
						}
							break;
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Inside:
						{
							tableFragment.VerticalAlignment = PositionKind2.Inside;
						}
							break;
						case GrapeCity.Documents.Word.TableVerticalRelativeAlignment.Outside:
						{
							tableFragment.VerticalAlignment = PositionKind2.Outside;
						}
							break;
					}
				}
			}

			// 行
			List<RowLayout> e = b.Rows;
			int count = e.Count;
			if (count == 0)
			{
				return;
			}

			List<TableColumn> columns = tableFragment.Columns;
			int num = 0;
			int num2 = 0;
			bool flag = false;
			// Finds the widest row in grid units (num) and the first row reaching it (num2); a
			// GridSpan of 0 counts as 1. For example, rows with spans [1,2] and [1,1,1] both total
			// 3, and the strict comparison keeps row 0. Any row with no cells is noted in flag.
			for (int i = 0; i < count; i++)
			{
				List<CellLayout> f = e[i].Cells;
				int num3 = f.Count;
				if (num3 == 0)
				{
					flag = true;
				}

				int num4 = 0;
				for (int j = 0; j < num3; j++)
				{
					CellFormat format2 = f[j].Cell.Format;
					num4 += Math.Max(1, (int) format2.GridSpan);
				}

				if (num < num4)
				{
					num = num4;
					num2 = i;
				}
			}

			// When every row has no cells, num stays 0 and the method returns quietly. When only
			// some rows are empty, it throws below.
			if (num == 0)
			{
				return;
			}

			if (flag)
			{
				throw new Exception(Strings.BrokenTableStructure);
			}

			List<CellLayout> f2 = e[num2].Cells;
			int count2 = f2.Count;
			List<TableGridColumn> gridColumns = tableFragment.GridColumns;
			// Adds one grid column and one column per grid unit of the widest row, so columns ends
			// with num entries.
			for (int k = 0; k < count2; k++)
			{
				CellFormat format3 = f2[k].Cell.Format;
				uint num5 = Math.Max(1u, format3.GridSpan);
				if (num5 == 1u)
				{
					gridColumns.Add(new TableGridColumn(tableFragment));
					columns.Add(new TableColumn());
				}
				else
				{
					for (int l = 0; l < num5; l++)
					{
						gridColumns.Add(new TableGridColumn(tableFragment));
						columns.Add(new TableColumn());
					}
				}
			}
			// The extra trailing entry gives gridColumns num + 1 entries; gridRows likewise ends
			// with count + 1.
			gridColumns.Add(new TableGridColumn(tableFragment));

			List<TableGridRow> gridRows = tableFragment.GridRows;
			// Header rows are counted only while they are contiguous from the top. A heading row
			// counts while the run holds. A non-heading row ends the run, unless one of its grid
			// cells started in an earlier row (vertical merge); that row is then counted too and
			// the run continues.
			bool flag2 = true;
			for (int m = 0; m < count; m++)
			{
				gridRows.Add(new TableGridRow(tableFragment));
				GrapeCity.Documents.Word.Layout.TableRow tableRow = BuildTableRow(tableFragment, e[m], num);
				if (tableRow.HeadingRow)
				{
					if (flag2)
					{
						tableFragment.HeaderRowCount++;
					}
				}
				else if (flag2)
				{
					List<GrapeCity.Documents.Word.Layout.TableCell> cells = tableRow.Cells;
					flag2 = false;
					// The check reads num cells; BuildTableRow pads each row to the given column
					// count, so the index stays in range.
					for (int n = 0; n < num; n++)
					{
						if (cells[n].RowIndex != m)
						{
							flag2 = true;
							tableFragment.HeaderRowCount++;
							break;
						}
					}
				}
			}
			gridRows.Add(new TableGridRow(tableFragment));

			// 罫線
			TableBorderCollection borders = format.Borders;
			BorderLine nx = ColorConverter.ToBorderLine(borders.Left);
			BorderLine nx2 = ColorConverter.ToBorderLine(borders.Right);
			BorderLine nx3;
			BorderLine nx4;
			// In a right-to-left table, the left and right outer borders trade places.
			if (!tableFragment.IsBidi)
			{
				nx3 = nx;
				nx4 = nx2;
			}
			else
			{
				nx3 = nx2;
				nx4 = nx;
			}

			BorderLine nx5 = ColorConverter.ToBorderLine(borders.Top);
			BorderLine nx6 = ColorConverter.ToBorderLine(borders.Bottom);
			BorderLine nx7 = ColorConverter.ToBorderLine(borders.InsideHorizontal);
			BorderLine nx8 = ColorConverter.ToBorderLine(borders.InsideVertical);
			ApplyTableBorders(tableFragment, nx3, nx4, nx5, nx6, nx7, nx8);
			// A floating table is added as a TableRowItem and skips the keep-with-next check.
			if (tableFragment.IsFloating)
			{
				a.Add(new TableRowItem(tableFragment));
				return;
			}

			// Keep-with-next for the table comes from the last item of the first cell in the last
			// row; an empty item list leaves it false.
			bool h = false;
			List<LayoutItem2> list2 = tableFragment.Rows[count - 1].Cells[0].Items;
			if (list2.Count != 0)
			{
				h = list2[list2.Count - 1].KeepWithNext;
			}

			a.Add(new TableCellItem(tableFragment, h));
		}

		/// <summary>
		/// Builds row number rows.Count, adds it to the fragment, and returns it. The row's Cells
		/// list gets one entry per grid column, and a cell spanning several columns is repeated
		/// once for each. num tracks the next grid column to fill.
		/// </summary>
		private GrapeCity.Documents.Word.Layout.TableRow BuildTableRow(TableFragment a, RowLayout b, int c)
		{
			var rowFormat = b.Row.Format;
			var rows = a.Rows;
			int i = rows.Count;
			var row = new GrapeCity.Documents.Word.Layout.TableRow(b.Row, i){AllowBreakAcrossPages = rowFormat.AllowBreakAcrossPages, HeadingRow = rowFormat.HeadingFormat};

			// Auto clears HasHeight, Exact sets a fixed height, and AtLeast sets the height as a
			// minimum.
			switch (rowFormat.HeightRule)
			{
				case HeightRule.Auto:
				{
					row.HasHeight = false;
				}
					break;
				case HeightRule.Exact:
				{
					row.RowHeight = rowFormat.Height;
				}
					break;
				case HeightRule.AtLeast:
				{
					row.IsMinHeight = true;
					row.RowHeight = rowFormat.Height;
				}
					break;
			}

			List<CellLayout> g = b.Cells;
			List<GrapeCity.Documents.Word.Layout.TableCell> cells = row.Cells;
			CellFormat cellFormat = null;
			CellLayout rf2 = null;
			int num = 0;
			bool flag = a.IsBidi;
			for (int i2 = 0; i2 < g.Count; i2++)
			{
				rf2 = g[i2];
				cellFormat = rf2.Cell.Format;
				int num2 = Math.Max(1, (int) cellFormat.GridSpan);
				// A vertically continued cell reuses the cell directly above, for the columns both
				// cover. With the cell above at column 1 spanning 3, num 2 and this span 2, num3
				// is min(2, 1+3-2) = 2. RowSpan and the bottom border change only when the cell
				// above starts at num, so a wide cell is extended once. Any leftover span falls
				// through and gets a new cell.
				if(( cellFormat.VerticalMerge == GrapeCity.Documents.Word.MergeType.Continue) && (i != 0))
				{
					GrapeCity.Documents.Word.Layout.TableCell tableCell = rows[i - 1].Cells[num];
					int num3 = Math.Min(num2, tableCell.ColumnIndex + tableCell.ColumnSpan - num);
					if (tableCell.ColumnIndex == num)
					{
						SetCellBottomBorder(tableCell, cellFormat);
						tableCell.RowSpan++;
					}

					for (int k = 0; k < num3; k++)
					{
						cells.Add(tableCell);
					}

					num2 -= num3;
					num += num3;
				}
				else
				{
					// A horizontally continued cell widens the cell to its left, unless that cell
					// also fills the same column in the row above; in that case, a new cell is
					// created instead.
					if (( cellFormat.HorizontalMerge == GrapeCity.Documents.Word.MergeType.Continue)  && (num != 0))
					{
						GrapeCity.Documents.Word.Layout.TableCell tableCell2 = cells[num - 1];
						if (i == 0 || rows[i - 1].Cells[num - 1] != tableCell2)
						{
							// The merged cell takes the continuing cell's right border, and
							// continue skips creating a new cell.
							SetCellRightBorder(tableCell2, cellFormat, flag);
							tableCell2.ColumnSpan += num2;
							for (int l = 0; l < num2; l++)
							{
								cells.Add(tableCell2);
							}

							num += num2;
							continue;
						}
					}
				}

				if (num2 != 0)
				{
					GrapeCity.Documents.Word.Layout.TableCell tableCell3 = CreateTableCell(a, rf2, cellFormat, rf2.Children, flag);
					tableCell3.RowIndex = i;
					tableCell3.ColumnIndex = num;
					tableCell3.RowSpan = 1;
					tableCell3.ColumnSpan = num2;
					for (int j = 0; j < num2; j++)
					{
						cells.Add(tableCell3);
					}

					num += num2;
				}
			}

			// c becomes the grid columns still unfilled. A short row is padded with one
			// content-less cell spanning the rest, using the last cell's layout and format.
			// AppendTableFragment rejects rows with no cells, so rf2 is set here.
			c -= num;
			if (c > 0)
			{
				GrapeCity.Documents.Word.Layout.TableCell tableCell4 = CreateTableCell(a, rf2, cellFormat, null, flag);
				tableCell4.RowIndex = i;
				tableCell4.ColumnIndex = num;
				tableCell4.RowSpan = 1;
				tableCell4.ColumnSpan = c;
				for (int m = 0; m < c; m++)
				{
					cells.Add(tableCell4);
				}
			}
			rows.Add(row);
			return row;
		}

		/// <summary>
		/// The bottom edge of a vertically merged cell is the bottom of its last continued cell, so
		/// that cell's bottom border replaces it.
		/// </summary>
		private static void SetCellBottomBorder(GrapeCity.Documents.Word.Layout.TableCell a, CellFormat b)
		{
			a.BottomBorder = ColorConverter.ToBorderLine(b.Borders.Bottom);
		}

		/// <summary>
		/// In a bidi table, the logical right border is drawn on the left side.
		/// </summary>
		private static void SetCellRightBorder(GrapeCity.Documents.Word.Layout.TableCell a, CellFormat b, bool c)
		{
			CellBorderCollection borders = b.Borders;
			if (!c)
			{
				a.RightBorder = ColorConverter.ToBorderLine(borders.Right);
				return;
			}
			a.LeftBorder = ColorConverter.ToBorderLine(borders.Right);
		}

		/// <summary>
		/// Creates a layout cell with borders, padding, shading, width and alignment, and lays out
		/// the content list d into its Items. A null d produces a filler cell; filler cells also
		/// skip preferred width.
		/// </summary>
		private GrapeCity.Documents.Word.Layout.TableCell CreateTableCell(TableFragment a, CellLayout b, CellFormat c, List<ContentItem> d, bool e)
		{
			var tableCell = new GrapeCity.Documents.Word.Layout.TableCell(b.Cell);
			CellBorderCollection borders = c.Borders;
			// Bidi cells swap their left and right borders, matching the table-level swap.
			if (!e)
			{
				tableCell.LeftBorder = ColorConverter.ToBorderLine(borders.Left);
				tableCell.RightBorder = ColorConverter.ToBorderLine(borders.Right);
			}
			else
			{
				tableCell.RightBorder = ColorConverter.ToBorderLine(borders.Left);
				tableCell.LeftBorder = ColorConverter.ToBorderLine(borders.Right);
			}

			tableCell.Table = a;
			tableCell.TopBorder = ColorConverter.ToBorderLine(borders.Top);
			tableCell.BottomBorder = ColorConverter.ToBorderLine(borders.Bottom);
			tableCell.DiagonalDownBorder = ColorConverter.ToBorderLine(borders.TopLeftToBottomRight);
			tableCell.DiagonalUpBorder = ColorConverter.ToBorderLine(borders.TopRightToBottomLeft);
			tableCell.FitText = c.FitText;
			tableCell.WordWrap = c.WordWrap;
			if (c.HasPadding)
			{
				CellPadding padding = c.Padding;
				tableCell.Padding = new BoxSpacing(padding.Left, padding.Right, padding.Top, padding.Bottom);
			}

			tableCell.Shading = ColorConverter.ToShading(c.Shading);
			Color j = b.Table.ShadingColor;
			Color color = tableCell.Shading.GetColor();
			// The color passed to content comes from the cell shading if set, then the fragment
			// shading, then the table layout's BorderColor.
			if (color.IsEmpty)
			{
				color = a.Shading.GetColor();
				if (color.IsEmpty)
				{
					color = b.Table.BorderColor;
				}
			}

			if (d != null && c.HasPreferredWidth)
			{
				PreferredWidth preferredWidth = c.PreferredWidth;
				switch (preferredWidth.Type)
				{
					case GrapeCity.Documents.Word.PreferredWidthType.None:
					case GrapeCity.Documents.Word.PreferredWidthType.Auto:
					{
						tableCell.HasPreferredWidth = false;
					}
						break;
					case GrapeCity.Documents.Word.PreferredWidthType.Points:
					{
						tableCell.PreferredWidthValue = preferredWidth.Value;
						tableCell.IsPercentWidth = false;
					}
						break;
					case GrapeCity.Documents.Word.PreferredWidthType.Percent:
						tableCell.PreferredWidthValue = preferredWidth.Value;
						tableCell.IsPercentWidth = true;
						break;
				}
			}

			switch (c.VerticalAlignment)
			{
				case GrapeCity.Documents.Word.CellVerticalAlignment.Top:
				{
					tableCell.VerticalAlignment = VerticalAlignKind.Top;
				}
					break;
				case GrapeCity.Documents.Word.CellVerticalAlignment.Center:
				{
					tableCell.VerticalAlignment = VerticalAlignKind.Center;
				}
					break;
				case GrapeCity.Documents.Word.CellVerticalAlignment.Bottom:
				{
					tableCell.VerticalAlignment = VerticalAlignKind.Bottom;
				}
					break;
			}

			tableCell.Geometry = new GeometryValues();
			List<LayoutItem2> list = new List<LayoutItem2>();
			tableCell.Items = list;
			bool flag = false;
			if (d != null)
			{
				// Paragraphs receive the resolved color and the table layout's ShadingColor.
				// Nested tables receive them as BorderColor and ShadingColor before they recurse
				// into AppendTableFragment.
				for (int i = d.Count, k = 0; k < i; k ++)
				{
					ContentItem qp = d[k];
					var paragraph = qp as ParagraphLayout;
					if (paragraph != null)
					{
						paragraph.TextColor = color;
						paragraph.BackColor = j;
						// A paragraph followed by a non-paragraph has its same-as-next flags
						// cleared.
						if (k + 1 < i && !( d[k + 1] is ParagraphLayout ))
						{
							paragraph.SameFormatAsNext = false;
							paragraph.SameShadingAsNext = false;
							paragraph.SameSectionAsNext = false;
						}

						// When AppendParagraphItems returns false for a non-last item, or while
						// nothing has been added yet, a layout is built directly. Its style comes
						// from the paragraph, then the cell, then the table, and it is skipped if
						// none has a style.
						if (!AppendParagraphItems(list, paragraph, ref flag, ObjectPlacement.LeftAligned, true, false) && (k < i - 1 || list.Count == 0))
						{
							GrapeCity.Documents.Word.Style style = paragraph.Style;
							if (style == null)
							{
								style = b.Cell.GetStyle();
								if (style == null)
								{
									style = b.Table.Table.GetStyle();
								}
							}

							if (style != null)
							{
								TextLayout ia_ = CreateParagraphLayout(paragraph, ref flag, style, ObjectPlacement.LeftAligned, true);
								list.Add(new ParagraphItem(ia_, paragraph, false));
							}
						}
					}
					else
					{
						TableLayout re = qp as TableLayout;
						if (re != null)
						{
							re.BorderColor = color;
							re.ShadingColor = j;
							AppendTableFragment(list, re);
						}
					}
				}
			}

			// A cell that ends up with no items gets an empty paragraph from the cell or table
			// style, if either has one.
			if (list.Count == 0)
			{
				GrapeCity.Documents.Word.Style style2 = b.Cell.GetStyle();
				if (style2 == null)
				{
					style2 = b.Table.Table.GetStyle();
				}

				if (style2 != null)
				{
					TextLayout ia_2 = CreateEmptyParagraphLayout(b.Context, style2);
					list.Add(new ParagraphItem(ia_2, style2.ParagraphFormat, false, false));
				}
			}
			else
			{
				// The last paragraph item in the cell has its split and first-line and last-line
				// flags reset.
				ParagraphItem ro = list[list.Count - 1] as ParagraphItem;
				if (ro != null)
				{
					ro.IsSplit = false;
					ro.IsLastLine = false;
					ro.IsFirstLine = false;
				}
			}

			return tableCell;
		}
	}
}
