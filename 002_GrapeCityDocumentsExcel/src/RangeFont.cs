/*
 * Reads and writes font properties of a format through an IFormatTarget. Each getter reads
 * parent.GetFormat().Font and falls back to false, None or a new FontInfo2's default when no font
 * is present; each Has property tests one bit of the font's ncr mask. Each setter builds a new
 * CellFormat4 whose FontInfo2 holds only the changed field and sets the matching ncr bit, so
 * ApplyFormat can tell which fields to take. The Name and Size setters also refresh row wrap flags
 * when the target is a RangeFontTarget. Theme fonts get their names from the workbook theme
 * captured in the constructor.
 */
using System;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
	internal class RangeFont : IFont
	{
		readonly IFormatTarget parent;
		readonly Workbook workbook;
		/// <summary>
		/// Taken from the workbook model in the constructor and used only by the ThemeFont setter.
		/// </summary>
		readonly IThemeColorSource themeSource;

		public bool Bold
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return y.h;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.h = value;
				format.Font.ncr = FontProperties.Bold;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasBold
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Bold) == FontProperties.Bold;
			}
		}

		public Color Color
		{
			get
			{
				var y = parent.GetFormat().Font;
				// With no font, the color of a default FontInfo2 is resolved instead.
				ThemeColor2 color = y == null ? new FontInfo2().ncs : y.ncs;
				return (Color)parent.ToColor(color);
			}
			set
			{
				var color = new ThemeColor2();
				color.Kind = ColorKind.RGB;
				// The setter always writes an RGB color with every component flagged.
				color.Value = ((ColorValue)value).fl;
				color.Flags = ColorComponents.All;

				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.ncs = color;
				format.Font.ncr = FontProperties.Color;
				parent.ApplyFormat(format, true);

			}
		}

		public bool HasColor
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Color) == FontProperties.Color;
			}
		}

		public int ColorIndex
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				ThemeColor2 color = y == null ? new FontInfo2().ncs : y.ncs;

				// Auto and None both read as -4105, and index colors drop their offset of 7
				// (stored 10 reads as 3). Any other kind, such as RGB or theme, reads as -2.
				if (color.Kind == ColorKind.Auto || color.Kind == ColorKind.None)
					return -4105;

				if (color.Kind == ColorKind.Index)
					return color.Value - 7;

				return -2;
			}
			set
			{
				// -1 and -4142 are accepted but change nothing.
				if (value == -1 || value == -4142)
					return;

				// The upper limit here is 56, lower than the 65 allowed for border colors.
				if (value < -1 || value > 56)
				{
					if (value != -4105)
						throw new ArgumentOutOfRangeException("value", value, "Color index must be between -1 and 56, or Automatic.");
				}

				var color = new ThemeColor2();
				color.Kind = ColorKind.Index;
				// Example: 3 is stored as Value 10, while 0 and -4105 become an automatic color
				// with Value 0.
				if (value == -4105 || value == 0)
				{
					color.Kind = ColorKind.Auto;
					color.Value = 0;
				}
				else
				{
					color.Value = value + 7;
				}
				color.Flags = ColorComponents.All;

				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.ncs = color;
				format.Font.ncr = FontProperties.Color;
				parent.ApplyFormat(format, true);
			}
		}

		public bool Italic
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return y.i;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.i = value;
				format.Font.ncr = FontProperties.Italic;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasItalic
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Italic) == FontProperties.Italic;
			}
		}

		public string Name
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return new FontInfo2().ncu;
				return y.ncu;
			}
			set
			{
				// Null, empty or whitespace names are ignored without error.
				if (!string.IsNullOrWhiteSpace(value))
				{
					CellFormat4 format = new CellFormat4();
					format.Font = new FontInfo2();
					format.Font.ncu = value;
					// Name and Scheme are both flagged, and the ThemeFont assignment after it
					// applies a second format that sets the theme font to None.
					format.Font.ncr = FontProperties.Name | FontProperties.Scheme;
					parent.ApplyFormat(format, true);
					ThemeFont = ThemeFont.None;
					// Names starting with '@' skip the row layout refresh; value[0] exists because
					// blank names were rejected above.
					if (value[0] != '@')
						updateRowLayout();
				}
			}
		}

		public bool HasName
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Name) == FontProperties.Name;
			}
		}

		public bool Outline
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return y.n;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.n = value;
				format.Font.ncr = FontProperties.Outline;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasOutline
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Outline) == FontProperties.Outline;
			}
		}

		public bool Shadow
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return y.m;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.m = value;
				format.Font.ncr = FontProperties.Shadow;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasShadow
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Shadow) == FontProperties.Shadow;
			}
		}

		public double Size
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return new FontInfo2().r;
				return x.Font.r;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.r = value;
				format.Font.ncr = FontProperties.Size;
				parent.ApplyFormat(format, true);
				// A size change may alter row heights, so the rows' wrap flags are refreshed after
				// the format is applied.
				updateRowLayout();
			}
		}

		void updateRowLayout()
		{
			// Only a RangeFontTarget exposes the range (its b member) whose rows need updating;
			// other targets are left alone.
			if (!(parent is RangeFontTarget))
				return;
			var target = ((RangeFontTarget)parent).b;
			var sheet = target.br_.bv_ as Worksheet2;
			// GetCoverage answers for the whole row run. The wrap flag is then set to false only
			// when it returns true, and to true when it returns null or false.
			var state = sheet.Rows.ay.GetCoverage(target.Row, target.RowCount);
			sheet.Rows.SetWrapFlag(target.Row, target.RowCount, !state.HasValue || !state.Value);
		}

		public bool HasSize
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Size) == FontProperties.Size;
			}
		}

		public bool Strikethrough
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return false;
				return x.Font.k;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.k = value;
				format.Font.ncr = FontProperties.Strike;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasStrikethrough
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.Strike) == FontProperties.Strike;
			}
		}

		public bool Subscript
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return false;
				// Subscript and Superscript share field l, so setting one replaces the other.
				return x.Font.l == ScriptPosition.Subscript;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				// Setting false writes Baseline, which also clears a superscript.
				if (!value)
					format.Font.l = ScriptPosition.Baseline;
				else
					format.Font.l = ScriptPosition.Subscript;
				format.Font.ncr = FontProperties.VertAlign;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasVertAlign
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.VertAlign) == FontProperties.VertAlign;
			}
		}

		public bool Superscript
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return false;
				return x.Font.l == ScriptPosition.Superscript;
			}
			set
			{
				// Cannot clear subscript: when the text is subscript, setting false does nothing.
				if (!value && !Superscript && Subscript)
					return;

				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				if (!value)
					format.Font.l = ScriptPosition.Baseline;
				else
					format.Font.l = ScriptPosition.Superscript;
				format.Font.ncr = FontProperties.VertAlign;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasVertAlignFlag
		{
			get
			{
				FontInfo2 y = parent.GetFormat().Font;
				if (y == null)
					return false;
				return (y.ncr & FontProperties.VertAlign) == FontProperties.VertAlign;
			}
		}

		public ThemeColor ThemeColor
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				// Non-theme colors, and a missing font, read as ThemeColor.None.
				if (x.Font == null || x.Font.ncs.Kind != ColorKind.Theme)
					return ThemeColor.None;
				return (ThemeColor)x.Font.ncs.Value;
			}
			set
			{
				var color = new ThemeColor2();
				color.Kind = ColorKind.Theme;
				color.Value = (int)value;
				color.Flags = ColorComponents.All;

				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.ncs = color;
				format.Font.ncr = FontProperties.Color;
				parent.ApplyFormat(format, true);
			}
		}

		public double TintAndShade
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return 0;
				return x.Font.ncs.Tint;
			}
			set
			{
				if (value < -1 || value > 1)
					throw new ArgumentOutOfRangeException("value", value, "TintAndShade must be between -1 and 1.");

				// With a font present, its current color is reused with only the Tint flag added,
				// so kind and value stay. Without one, a theme color is built from the ThemeColor
				// property, which reads None in that case.
				var y = parent.GetFormat().Font;
				ThemeColor2 color;
				if (y != null)
				{
					color = y.ncs;
					color.Tint = value;
					color.Flags |= ColorComponents.Tint;
				}
				else
				{
					color = new ThemeColor2();
					color.Kind = ColorKind.Theme;
					color.Tint = value;
					color.Flags = ColorComponents.All;
					color.Value = (int)ThemeColor;
				}
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.ncs = color;
				format.Font.ncr = FontProperties.Color;
				parent.ApplyFormat(format, true);
			}
		}

		public UnderlineType Underline
		{
			get
			{
				CellFormat4 x = parent.GetFormat();
				if (x.Font == null)
					return UnderlineType.None;
				return x.Font.j;
			}
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.j = value;
				format.Font.ncr = FontProperties.Underline;
				parent.ApplyFormat(format, true);
			}
		}

		public bool HasUnderline
		{
			get
			{
				if (parent.GetFormat().Font == null)
					return false;
				return (parent.GetFormat().Font.ncr & FontProperties.Underline) == FontProperties.Underline;
			}
		}

		public RangeFont(IFormatTarget target, Workbook book)
		{
			parent = target;
			workbook = book;
			// book is dereferenced here, so it must not be null.
			themeSource = book.Model.Events.WorkbookTheme;
		}

		internal CellFormat4 Format
		{
			// Exposes the target's current format to other internal callers.
			get { return parent.GetFormat(); }
		}

		public ThemeFont ThemeFont
		{
			// A missing font reads with the FontInfo2 default.
			get { var y = parent.GetFormat().Font; return y == null ? new FontInfo2().g : y.g; }
			set
			{
				CellFormat4 format = new CellFormat4();
				format.Font = new FontInfo2();
				format.Font.g = value;
				// A theme font other than None also sets the name looked up in the theme store for
				// this workbook. The Scheme bit is set in every case, including None.
				if (value != ThemeFont.None)
				{
					format.Font.ncu = themeSource.ThemeStore.n[value, workbook];
					format.Font.ncr |= FontProperties.Name;
				}
				format.Font.ncr |= FontProperties.Scheme;
				parent.ApplyFormat(format, true);
			}
		}
	}
}
