/*
 * Exposes the formatting a range actually displays, as read-only values. Alignment, protection and
 * style values pass straight through to the wrapped RangeImpl. Borders, Font and Interior are
 * created on first use with this object as their IFormatTarget, so they read through GetFormat,
 * which fetches the range's style info once and caches it. Border edges are resolved per cell: a
 * merged area decides whether a cell owns a side, and a hidden neighbouring row or column brings
 * in the nearest visible cell's facing line through BorderLine.Max. ApplyFormat throws
 * NotSupportedException, so any write that reaches this target fails.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal class DisplayFormat : IDisplayFormat, IFormatTarget
	{
		readonly RangeImpl range;
		//cache
		CellFormat4 parent;
		BordersImpl borders;
		RangeFont font;
		InteriorImpl interior;

		public DisplayFormat(RangeImpl range)
		{
			this.range = range;
		}

		public bool AddIndent
		{
			get { return range.AddIndent; }
		}

		public bool FormulaHidden
		{
			get { return range.FormulaHidden; }
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get { return range.HorizontalAlignment; }
		}

		public int IndentLevel
		{
			get { return range.IndentLevel; }
		}

		public bool Locked
		{
			get { return range.Locked; }
		}

		public bool MergeCells
		{
			get { return range.MergeCells; }
		}

		public int Orientation
		{
			get { return range.Orientation; }
		}

		public ReadingOrder ReadingOrder
		{
			get { return range.ReadingOrder; }
		}

		public bool ShrinkToFit
		{
			get { return range.ShrinkToFit; }
		}

		public VerticalAlignment VerticalAlignment
		{
			get { return range.VerticalAlignment; }
		}

		public bool WrapText
		{
			get { return range.WrapText; }
		}

		public IBorders Borders
		{
			get
			{
				// Each of these wrappers is created once and reused, so repeated reads return the
				// same object.
				if (borders == null)
					borders = new BordersImpl(this, null);
				return borders;
			}
		}

		public IFont Font
		{
			get
			{
				if (font == null)
					font = new RangeFont(this, range.br_.ParentWorkbook);
				return font;
			}
		}

		public IInterior Interior
		{
			get
			{
				if (interior == null)
					interior = new InteriorImpl(this, ColorValue.ey);
				return interior;
			}
		}

		public string NumberFormat
		{
			get
			{
				string t = GetFormat().FormatCode;
				if (string.IsNullOrEmpty(t))
					t = "General";
				return t;
			}
		}

		public IStyle Style
		{
			get { return range.Style; }
		}

		public ICultureProvider OwnerContext
		{
			get { return range.br_.bs_; }
		}

		/// <summary>
		/// Resolves one side of a single cell as displayed. If the cell's own row or column is
		/// flagged hidden (GetBooleanCell for rows, GetLogicalCell for columns), only its own line
		/// counts. Otherwise at most one of the branches below applies, chosen by the requested
		/// side and whether the neighbour across it is hidden.
		/// </summary>
		BorderEdge resolveEdge(int row, int col, BordersIndex borderIndex)
		{
			var hidden = range.br_.bv_.GetBooleanCell(row, 1) == true || range.br_.bv_.GetLogicalCell(col, 1) == true;
			if (hidden)
				return toEdge(getBorderLine(row, col, borderIndex));

			BorderLine line = getBorderLine(row, col, borderIndex);
			// Example: for the left edge of column 5 with column 4 hidden, if GetPrevVisibleRow(4)
			// returns 2, the result is the heavier of column 5's left line and column 2's right
			// line. The col > 0 and row > 0 checks keep the neighbour index from going below 0.
			if (borderIndex == BordersIndex.EdgeLeft && col > 0 && range.br_.bv_.GetLogicalCell(col - 1, 1) == true)
			{
				var index = ((Worksheet2)range.br_.bv_).Columns.GetPrevVisibleRow(col - 1);
				// A negative index means no visible cell was found, so the cell's own line stands.
				if (index >= 0)
					line = BorderLine.Max(line, getBorderLine(row, index, BordersIndex.EdgeRight));
			}
			else if (borderIndex == BordersIndex.EdgeRight && col < 16384 && range.br_.bv_.GetLogicalCell(col + 1, 1) == true)
			{
				var index = ((Worksheet2)range.br_.bv_).Columns.GetNextVisibleRow(col + 1);
				if (index >= 0)
					line = BorderLine.Max(line, getBorderLine(row, index, BordersIndex.EdgeLeft));
			}
			else if (borderIndex == BordersIndex.EdgeTop && row > 0 && range.br_.bv_.GetBooleanCell(row - 1, 1) == true)
			{
				var index = ((Worksheet2)range.br_.bv_).Rows.GetPrevVisibleRow(row - 1);
				if (index >= 0)
					line = BorderLine.Max(line, getBorderLine(index, col, BordersIndex.EdgeBottom));
			}
			else if (borderIndex == BordersIndex.EdgeBottom && col < 1048576 && range.br_.bv_.GetBooleanCell(row + 1, 1) == true)
			{
				var index = ((Worksheet2)range.br_.bv_).Rows.GetNextVisibleRow(row + 1);
				if (index >= 0)
					line = BorderLine.Max(line, getBorderLine(index, col, BordersIndex.EdgeTop));
			}
			return toEdge(line);
		}

		BorderLine getBorderLine(int nRow, int nCol, BordersIndex bIndex)
		{
			// Starts as the cell itself and ends as the last area reported by GetAllCellsCovered,
			// so a cell inside a merge is judged by the merged bounds.
			var rgi = new CellRange5(nRow, nCol, 1, 1);
			foreach (var r in range.br_.GetAllCellsCovered(rgi))
			{
				rgi = r;
			}
			BorderLine result = null;

			// A side is returned only when the cell lies on that side of its merged area; a cell
			// inside a merge gets null, which toEdge turns into an empty edge.
			if (bIndex == BordersIndex.EdgeLeft)
			{
				if (nCol == rgi.Column)
					result = ((Worksheet2)range.br_.bv_).GetHorizontalBorder(false, new CellRange5(nRow, nCol, 1, 1), false).b(nRow, nCol);
			}
			else if (bIndex == BordersIndex.EdgeRight)
			{
				// EndColumn and EndRow are exclusive, so the last column is EndColumn - 1. A
				// cell's right line is read at the boundary nCol + 1, and its bottom line at nRow
				// + 1.
				if (nCol == rgi.EndColumn - 1)
					result = ((Worksheet2)range.br_.bv_).GetHorizontalBorder(false, new CellRange5(nRow, nCol, 1, 1), false).b(nRow, nCol + 1);
			}
			else if (bIndex == BordersIndex.EdgeTop)
			{
				if (nRow == rgi.StartRow)
					result = ((Worksheet2)range.br_.bv_).GetVerticalBorder(false, new CellRange5(nRow, nCol, 1, 1), false).b(nRow, nCol);
			}
			else if (bIndex == BordersIndex.EdgeBottom)
			{
				if (nRow == rgi.EndRow - 1)
					result = ((Worksheet2)range.br_.bv_).GetVerticalBorder(false, new CellRange5(nRow, nCol, 1, 1), false).b(nRow + 1, nCol);
			}
			return result;
		}

		BorderEdge toEdge(BorderLine line)
		{
			var x = default(BorderEdge);
			if (line != null)
			{
				// The line kind is shifted down by one to give the style, with 0 as the floor:
				// kind 3 gives style 2, and kinds 0 and 1 both give 0.
				int i = (int)line.Kind - 1;
				if (i < 0)
					i = 0;
				x.nbf = (BorderLineStyle)i;
				x.nbe = line.ColorInfo;
			}
			return x;
		}

		public BorderEdge GetEdge(BordersIndex bIndex)
		{
			// Only the first area of the range is used: left and top come from its top-left cell,
			// bottom and right from its bottom-right cell.
			var rgb = range.bn_[0];
			if (bIndex == BordersIndex.EdgeLeft || bIndex == BordersIndex.EdgeTop)
				return resolveEdge(rgb.Row, rgb.Column, bIndex);

			if (bIndex == BordersIndex.EdgeBottom || bIndex == BordersIndex.EdgeRight)
				return resolveEdge(rgb.EndRow - 1, rgb.EndColumn - 1, bIndex);

			if (bIndex == BordersIndex.InsideHorizontal)
			{
				// An inside line is read as the bottom (or right) edge of the top-left cell; there
				// is none when the area is one row (or one column) wide.
				if (rgb.RowCount == 1)
					return default(BorderEdge);
				return resolveEdge(rgb.Row, rgb.Column, BordersIndex.EdgeBottom);
			}

			if (bIndex == BordersIndex.InsideVertical)
			{
				if (rgb.ColumnCount == 1)
					return default(BorderEdge);
				return resolveEdge(rgb.Row, rgb.Column, BordersIndex.EdgeRight);
			}

			if (bIndex == BordersIndex.DiagonalDown || bIndex == BordersIndex.DiagonalUp)
				return getPart(GetFormat(), bIndex);

			return default(BorderEdge);
		}


		/// <summary>
		/// The two diagonals share slot h, which is returned only when that diagonal's own flag is
		/// set (i for down, j for up); otherwise the result is an empty edge.
		/// </summary>
		BorderEdge getPart(CellFormat4 format, BordersIndex index)
		{
			if (format.Border == null)
				return default(BorderEdge);

			switch (index)
			{
				case BordersIndex.DiagonalDown:
					if (format.Border.i)
						return format.Border.h;
					break;
				case BordersIndex.DiagonalUp:
					if (format.Border.j)
						return format.Border.h;
					break;
				case BordersIndex.EdgeBottom:
					return format.Border.nbc;
				case BordersIndex.EdgeLeft:
					return format.Border.naz;
				case BordersIndex.EdgeRight:
					return format.Border.nba;
				case BordersIndex.EdgeTop:
					return format.Border.nbb;
				case BordersIndex.InsideHorizontal:
					return format.Border.f;
				case BordersIndex.InsideVertical:
					return format.Border.g;
			}
			return default(BorderEdge);
		}


		public void ApplyFormat(CellFormat4 format, bool update = true)
		{
			// Displayed formatting cannot be written, so any write that reaches here, such as a
			// RangeFont setter, throws.
			throw new NotSupportedException();
		}

		public CellFormat4 GetFormat()
		{
			// Fetched once from the range's style info; nothing in this class refreshes it
			// afterwards.
			if (parent == null)
				parent = range.br_.GetStyleInfo(range.bo_);
			return parent;
		}

		public void ClearEdges(BorderSides sides)
		{
			range.br_.ParentWorkbook.Model.Events.ClearBorderSides(sides, parent);
		}

		public ColorValue ToColor(ThemeColor2 color)
		{
			// RGB values convert directly. Other kinds go through the workbook's model style
			// lookup, and default(ColorValue) is returned only when there is no range.
			if (color.Kind == ColorKind.RGB)
				return ColorValue.b(color.Value);
			if (range != null)
				return range.br_.ParentWorkbook.GetModelStyle(color);
			return default(ColorValue);
		}
	}
}
