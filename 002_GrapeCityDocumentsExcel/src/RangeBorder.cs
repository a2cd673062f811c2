/*
 * Reads and writes one border side of a cell format through an IFormatTarget. Every setter builds
 * a fresh BorderEdge that holds only the changed piece, with flags naming what it carries. It
 * places that edge in the BorderCollection slot chosen by the border index and hands it to the
 * target's ApplyFormat. Reads depend on how the object was built: given a RangeImpl, they look up
 * a corner cell of the range's first area; given a DisplayFormat target, they ask it for the
 * resolved edge; otherwise they read the target's own format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
	internal class RangeBorder : IBorder
	{
		private readonly IFormatTarget parent;
		private readonly BordersIndex borderIndex;
		/// <summary>
		/// Null when the range given to the constructor is not a RangeImpl; reads then go through
		/// the target instead of cell lookups, and applyPart skips its span checks.
		/// </summary>
		private readonly RangeImpl range;
		public Color Color
		{
			get
			{
				BorderEdge part = getPart();
				// A part whose color kind is None reports ColorValue.w instead of asking the
				// target to resolve it.
				if (part.nbe.Kind == ColorKind.None)
					return (Color)ColorValue.w;
				return (Color)parent.ToColor(part.nbe);
			}
			set
			{
				// The setter always writes an RGB color with every component flagged.
				var part = new BorderEdge();
				part.nbe = new ThemeColor2();
				part.nbe.Kind = ColorKind.RGB;
				part.nbe.Value = ((ColorValue)value).fl;
				part.nbe.Flags = ColorComponents.All;

				applyPart(part, true);
			}
		}

		public bool HasColor
		{
			// Unlike the other getters, this reads the target's own format through the
			// one-argument getPart. It therefore reports whether that format flags a color, not
			// what a cell shows.
			get { return (getPart(borderIndex).nbd & BorderPartFlags.Color) == BorderPartFlags.Color; }
		}

		/// <summary>
		/// Both diagonals map to slot h without checking their visibility flags, and any unlisted
		/// index falls back to the left edge.
		/// </summary>
		BorderEdge getPart(BordersIndex index)
		{
			BorderCollection border = parent.GetFormat().Border;
			if (border == null)
				return default(BorderEdge);
			switch (index)
			{
				case BordersIndex.DiagonalDown:
				case BordersIndex.DiagonalUp:
					return border.h;
				case BordersIndex.EdgeBottom:
					return border.nbc;
				case BordersIndex.EdgeLeft:
					return border.naz;
				case BordersIndex.EdgeRight:
					return border.nba;
				case BordersIndex.EdgeTop:
					return border.nbb;
				case BordersIndex.InsideHorizontal:
					return border.f;
				case BordersIndex.InsideVertical:
					return border.g;
				default:
					return border.naz;
			}
		}

		public int ColorIndex
		{
			get
			{
				BorderEdge part = getPart();
				// Auto reads as -4105, None as -4142, and index colors drop their offset of 7. Any
				// other kind, such as RGB or theme, reads as -2.
				if (part.nbe.Kind == ColorKind.Auto)
					return -4105;

				if (part.nbe.Kind == ColorKind.Index)
					return part.nbe.Value - 7;

				if (part.nbe.Kind == ColorKind.None)
					return -4142;

				return -2;
			}
			set
			{
				// -1 and -4142 are accepted but change nothing.
				if (value == -1 || (int)value == -4142)
					return;

				// Anything outside -1..65 throws, except -4105.
				if (value < -1 || value > 65)
				{
					if (value != -4105)
						throw new ArgumentOutOfRangeException(nameof(value), value, "Color index must be between -1 and 65, or Automatic/None.");
				}

				var part = new BorderEdge();
				part.nbe = new ThemeColor2();
				// Index 0 and -4105 are stored as an automatic color with no tint.
				if (value == 0 || value == -4105)
				{
					part.nbe.Kind = ColorKind.Auto;
					part.nbe.Value = 0;
					part.nbe.Tint = 0;
				}
				else
				{
					part.nbe.Kind = ColorKind.Index;
					// Example: index 5 is stored as Value 12, which the getter turns back into 5.
					part.nbe.Value = value + 7;
				}
				part.nbe.Flags = ColorComponents.All;

				applyPart(part, true);
			}
		}

		public BorderLineStyle LineStyle
		{
			get { return getPart().nbf; }
			set
			{
				BorderEdge part = new BorderEdge();
				part.nbf = value;
				// None calls aqe on the part instead of flagging Style; every other style is sent
				// with only the Style flag set.
				if (part.nbf == BorderLineStyle.None)
					part.aqe();
				else
					part.nbd = BorderPartFlags.Style;

				applyPart(part, true);
			}
		}

		public bool HasLineStyle
		{
			get { return (getPart(borderIndex).nbd & BorderPartFlags.Style) == BorderPartFlags.Style; }
		}

		public ThemeColor ThemeColor
		{
			get
			{
				BorderEdge part = getPart();
				if (part.nbe.Kind != ColorKind.Theme)
					return ThemeColor.None;
				return (ThemeColor)part.nbe.Value;
			}
			set
			{
				var part = new BorderEdge();
				part.nbe = new ThemeColor2();
				part.nbe.Kind = ColorKind.Theme;
				part.nbe.Value = (int)value;
				part.nbe.Flags = ColorComponents.All;

				applyPart(part, true);
			}
		}

		public double TintAndShade
		{
			get
			{
				BorderEdge part = getPart();
				// A None color reads as tint 0.
				if (part.nbe.Kind == ColorKind.None)
					return 0;
				return part.nbe.Tint;
			}
			set
			{
				// Bounds are inclusive, so -1 and 1 are both accepted.
				if (value < -1 || value > 1)
					throw new ArgumentOutOfRangeException(nameof(value), value, "TintAndShade must be between -1 and 1.");

				var part = new BorderEdge();
				part.nbe = new ThemeColor2();
				part.nbe.Tint = value;
				// Only the Tint flag is set, so the applied part carries the tint and nothing
				// else.
				part.nbe.Flags = ColorComponents.Tint;

				applyPart(part, true);
			}
		}

		public void Clear()
		{
			// Maps the index to its single matching side. An index outside the eight cases leaves
			// flags at None, and nothing is cleared.
			var flags = BorderSides.None;
			switch (borderIndex)
			{
				case BordersIndex.DiagonalDown:
					flags |= BorderSides.DiagonalDown;
					break;
				case BordersIndex.DiagonalUp:
					flags |= BorderSides.DiagonalUp;
					break;
				case BordersIndex.EdgeBottom:
					flags |= BorderSides.Bottom;
					break;
				case BordersIndex.EdgeLeft:
					flags |= BorderSides.Left;
					break;
				case BordersIndex.EdgeRight:
					flags |= BorderSides.Right;
					break;
				case BordersIndex.EdgeTop:
					flags |= BorderSides.Top;
					break;
				case BordersIndex.InsideHorizontal:
					flags |= BorderSides.Horizontal;
					break;
				case BordersIndex.InsideVertical:
					flags |= BorderSides.Vertical;
					break;
			}
			if (flags != BorderSides.None)
				parent.ClearEdges(flags);
		}

		public RangeBorder(IFormatTarget target, BordersIndex index, IRange cellRange)
		{
			parent = target;
			borderIndex = index;
			range = cellRange as RangeImpl;
		}

		static BorderEdge getPart(CellFormat4 format, BordersIndex index)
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

		BorderEdge getPartFromInnerRange(int nRow, int nCol, BordersIndex index)
		{
			// Reads the border stored in one cell's format, so neighbouring cells and merges play
			// no part.
			return getPart(range.br_.GetCellFormat(nRow, nCol), index);
		}

		BorderEdge getPart(int nRow, int nCol, BordersIndex index)
		{
			return getPart(range.br_.GetCellFormat(nRow, nCol), index);
		}

		BorderEdge getPart()
		{
			// With a RangeImpl, the first area is used and its corner cells are read directly.
			// EndRow and EndColumn are exclusive: for B2:D4, left, top and diagonals come from B2,
			// and bottom and right from D4.
			if (range != null)
			{
				var rgi = range.bn_[0];
				if (borderIndex == BordersIndex.EdgeLeft || borderIndex == BordersIndex.EdgeTop || borderIndex == BordersIndex.DiagonalUp || borderIndex == BordersIndex.DiagonalDown)
					return getPartFromInnerRange(rgi.Row, rgi.Column, borderIndex);
				else if (borderIndex == BordersIndex.EdgeBottom || borderIndex == BordersIndex.EdgeRight)
					return getPartFromInnerRange(rgi.EndRow - 1, rgi.EndColumn - 1, borderIndex);
				else if (borderIndex == BordersIndex.InsideHorizontal)
				{
					// An inside line is the top-left cell's bottom (or right) edge, and is empty
					// when the area is one row (or one column) wide.
					if (rgi.RowCount == 1)
						return default(BorderEdge);
					return getPartFromInnerRange(rgi.Row, rgi.Column, BordersIndex.EdgeBottom);
				}
				else if (borderIndex == BordersIndex.InsideVertical)
				{
					if (rgi.ColumnCount == 1)
						return default(BorderEdge);
					return getPartFromInnerRange(rgi.Row, rgi.Column, BordersIndex.EdgeRight);
				}
			}
			else
			{
				// Without a range, a DisplayFormat target supplies its resolved, visibility-aware
				// edge.
				DisplayFormat displayFormat = parent as DisplayFormat;
				if (displayFormat != null)
					return displayFormat.GetEdge(borderIndex);
			}

			// Reached without a range when the target is not a DisplayFormat, or with a range for
			// an index not handled above.
			return getPart(parent.GetFormat(), borderIndex);
		}

		private static BorderEdge selectLineStyle(BorderEdge first, BorderEdge second)
		{
			var list = new List<BorderLineStyle> { BorderLineStyle.None, BorderLineStyle.Hair, BorderLineStyle.DashDotDot, BorderLineStyle.DashDot, BorderLineStyle.Dotted, BorderLineStyle.Dashed, BorderLineStyle.Thin, BorderLineStyle.MediumDashDotDot, BorderLineStyle.SlantDashDot, BorderLineStyle.MediumDashDot, BorderLineStyle.MediumDashed, BorderLineStyle.Thick, BorderLineStyle.Medium, BorderLineStyle.Double };
			var value1 = list.IndexOf(second.nbf);
			var value2 = list.IndexOf(first.nbf);

			if (value1 > value2)
				return second;
			return first;
		}

		void applyPart(BorderEdge edge, bool update = true)
		{
			if (range != null)
			{
				// A range spanning int.MaxValue columns ignores writes to its right edge, and one
				// spanning int.MaxValue rows ignores writes to its bottom edge.
				if (range.bn_[0].ColumnCount == int.MaxValue && borderIndex == BordersIndex.EdgeRight)
					return;
				if (range.bn_[0].RowCount == int.MaxValue && borderIndex == BordersIndex.EdgeBottom)
					return;
			}
			var format = new CellFormat4();
			format.Border = new BorderCollection();
			// For diagonals, visible is false only when the part carries the Style flag with style
			// None, so setting a diagonal's style to None hides it. Other indexes compute true but
			// never use it.
			var visible = borderIndex != BordersIndex.DiagonalDown && borderIndex != BordersIndex.DiagonalUp || (edge.nbd & BorderPartFlags.Style) != BorderPartFlags.Style || edge.nbf != BorderLineStyle.None;
			switch (borderIndex)
			{
				case BordersIndex.DiagonalDown:
					format.Border.h = edge;
					format.Border.i = visible;
					// Diagonals share slot h. The i or j flag records visibility, and nay marks
					// which diagonal side this format touches.
					format.Border.nay |= BorderSides.DiagonalDown;
					break;
				case BordersIndex.DiagonalUp:
					format.Border.h = edge;
					format.Border.j = visible;
					format.Border.nay |= BorderSides.DiagonalUp;
					break;
				case BordersIndex.EdgeBottom:
					format.Border.nbc = edge;
					break;
				case BordersIndex.EdgeLeft:
					format.Border.naz = edge;
					break;
				case BordersIndex.EdgeRight:
					format.Border.nba = edge;
					break;
				case BordersIndex.EdgeTop:
					format.Border.nbb = edge;
					break;
				case BordersIndex.InsideHorizontal:
					format.Border.f = edge;
					break;
				case BordersIndex.InsideVertical:
					format.Border.g = edge;
					break;
			}
			// The update argument is passed through to the target unchanged.
			parent.ApplyFormat(format, update);
		}
	}
}
