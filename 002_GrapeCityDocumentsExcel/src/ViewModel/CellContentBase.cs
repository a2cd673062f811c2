/*
 * Turns one cell's numeric value into a drawable text shape for page rendering, and holds the cell
 * position, format, insets and page settings that subclasses set before drawing. BuildCellLayout
 * ties it together: it resolves the cell format and alignment, then cuts the content bounds down
 * for borders, indent and rotation. It then picks a path: the number-layout builder, shrink-to-fit
 * font scaling, or plain formatting. If the text does not fit, it falls back to a run of '#'
 * characters. The phonetic helpers build a TextLayout2 of ruby-style runs from the workbook's
 * phonetic data when the culture uses it, and colour it from the number format.
 */
using System;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal abstract class CellContentBase : LayoutBase
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger<CellContentBase>();
		
		private object _value;
		private int _column;
		private int _row;
		private double _left;
		private double _top;
		private CellContext _owner;
		private PageSettings _pageOptions;
		private IconSetEntry? _mode;
		private string _formatText;
		private CellFormat _format;
		private double _rightInset;
		private double _bottomInset;
		public CellComment Border;
		/// <summary>
		/// Holds -1 until EmWidth first measures the default font, then caches that size for the
		/// life of the object.
		/// </summary>
		private double _fixedEmSize = -1;

		protected CellContentBase()
		{
		}

		public object CellValue
		{
			get => _value;
			set => _value = value;
		}

		public int Column
		{
			get => _column;
			set => _column = value;
		}

		public int Row
		{
			get => _row;
			set => _row = value;
		}

		public double Left
		{
			get => _left;
			set => _left = value;
		}

		public double Top
		{
			get => _top;
			set => _top = value;
		}

		public CellContext Owner
		{
			get => _owner;
			set => _owner = value;
		}

		public PageSettings PageOptions
		{
			get => _pageOptions;
			set => _pageOptions = value;
		}

		public IconSetEntry? Mode
		{
			get => _mode;
			set => _mode = value;
		}

		public string FormatText
		{
			get => _formatText;
			set => _formatText = value;
		}

		public CellFormat Format
		{
			get => _format;
			set => _format = value;
		}

		public double RightInset
		{
			get => _rightInset;
			set => _rightInset = value;
		}

		public double BottomInset
		{
			get => _bottomInset;
			set => _bottomInset = value;
		}

		internal WorkbookContext Book => Owner.Context;
		protected ICellRenderer SheetModel => Owner.Sheet.Renderer;

		/// <summary>
		/// Measured once from the sheet renderer's default font and then reused;
		/// AdjustBoundsForAlignment multiplies it by the indent level to get the indent distance.
		/// </summary>
		protected double EmWidth
		{
			get
			{
				if (_fixedEmSize < 0)
					_fixedEmSize = Book.Workbook.EmSizeFromFont(SheetModel.DefaultFont);
				return _fixedEmSize;
			}
		}

		public virtual RectF Bounds
		{
			// The width excludes RightInset, so every bounds derived from this (content, text and
			// overflow frames) already stops short of the right inset.
			get => new RectF(Left, Top, base.Width - RightInset, base.Height);
			set => throw new NotSupportedException();
		}

		/// <summary>
		/// Falls back to workbook cell format 0 when the cell has none, so callers can assume a
		/// non-null format as long as the workbook supplies that entry.
		/// </summary>
		protected CellFormat ResolveFormat(CellContentBase coverBase)
		{
			var ci = coverBase.Format;
			if (ci == null)
				ci = Book.Workbook.GetCellFormat(0);
			return ci;
		}

		protected MeasuredSize CreateFontMetrics(CellFontInfo ci)
		{
			return SheetModel.GetTextMetrics(ci.Name, ci.Size, ci.Bold, ci.Italic);
		}

		internal static TextContent CreateFontSettings(CellFontInfo ci)
		{
			return new TextContent{FontName = ci.Name, FontBold = ci.Bold, FontItalic = ci.Italic, FontUnderline = ci.Underline, FontStrikethrough = ci.Strikethrough};
		}

		public ColorValue ApplyBlackAndWhite(ColorValue c)
		{
			if (PageOptions.BlackAndWhite)
				return ColorValue.Black;
			else
				return c;
		}

		/// <summary>
		/// Explicit alignments are returned as set; only General is resolved. With rotation 45 it
		/// gives Left, with 135 Right, and 90 or 180 leave it General. Other rotations, 0 among
		/// them, ask the number formatter for the value's category. A Stretch category gives Right
		/// for a double, Left for a string and Center for anything else. If the cell has no format
		/// or no alignment, the result stays General.
		/// </summary>
		internal HorizontalAlignment ResolveHorizontalAlignment(CellContentBase coverBase, string format, object value)
		{
			var ha = HorizontalAlignment.General;
			var ci = coverBase.Format;
			if (ci != null && ci.Alignment != null)
			{
				ha = ci.Alignment.Horizontal;
				if (ha == HorizontalAlignment.General)
				{
					if (ci.Alignment.TextRotation == 255.0)
						ha = HorizontalAlignment.Center; // Special case: vertical text rotation
					else if (ci.Alignment.TextRotation > 0 && ci.Alignment.TextRotation < 90)
						ha = HorizontalAlignment.Left;
					else if (ci.Alignment.TextRotation > 90 && ci.Alignment.TextRotation < 180)
						ha = HorizontalAlignment.Right;
					else if (ci.Alignment.TextRotation != 90.0 && ci.Alignment.TextRotation != 180.0)
					{
						switch(Book.Workbook.GetFormatter(format ?? "General").GetAlignmentCategory(value))
						{
							case FormatAlignment.Left:
								ha = HorizontalAlignment.Left;
								break;
							case FormatAlignment.Center:
								ha = HorizontalAlignment.Center;
								break;
							case FormatAlignment.Right:
								ha = HorizontalAlignment.Right;
								break;
							case FormatAlignment.Stretch:
								if (value is double)
									ha = HorizontalAlignment.Right;
								else if (value is string)
									ha = HorizontalAlignment.Left;
								else
									ha = HorizontalAlignment.Center;

								break;
						}
					}
				}
			}
			return ha;
		}
		
		/// <summary>
		/// Bottom is the default whenever the cell has no format or no alignment object.
		/// </summary>
		protected VerticalAlignment ResolveVerticalAlignment(CellContentBase coverBase)
		{
			var va = VerticalAlignment.Bottom;
			if ((coverBase.Format != null) && (coverBase.Format.Alignment != null))
				va = coverBase.Format.Alignment.Vertical;
			return va;
		}

		/// <summary>
		/// Returns null unless the culture uses phonetic text and the active sheet is a Worksheet
		/// whose cell flags include this cell. It also needs a non-negative pivot index at the
		/// cell. If there is phonetic data but no runs, it returns a layout with font settings and
		/// no label.
		/// </summary>
		protected TextLayout2 GetRichText()
		{
			var sheet = Book.ActiveSheet as Worksheet;
			if (!IsPhoneticCulture() || sheet == null ||
					!sheet.CellFlags.Contains(Row, Column))
				return null;

			var index = sheet.Pivots.GetIndex(Row, Column);
			if (index < 0)
				return null;

			var phonetic = sheet.Book.PhoneticData.Get(index);
			if (phonetic == null || phonetic.Runs == null || phonetic.Runs.Count == 0)
				return CreateTextLayout(phonetic);

			// Prefers the phonetic entry's own text and only falls back to the shared string at
			// the same index when that text is empty.
			var text = string.IsNullOrEmpty(phonetic.Text)
				? sheet.Book.SharedStrings.GetText(index)
				: phonetic.Text;
			if (string.IsNullOrEmpty(text))
				return null;

			var layout = CreateTextLayout(phonetic);
			layout.Label = text;
			foreach (var run in phonetic.Runs)
			{
				// Skips runs with no text, with an end at or before the start, or with an end too
				// large for an int.
				if (string.IsNullOrEmpty(run.Text) || run.End <= run.Start || run.End > int.MaxValue)
					continue;

				int startIndex = (int)run.Start;
				int textLength = (int)run.End - startIndex;
				// A run must lie inside the label. With a 5-character label, start 3 and end 6
				// give length 3, and 3 + 3 > 5, so that run is dropped.
				if (startIndex + textLength > text.Length)
					continue;

				layout.Items.Add(new TextItem()
				{
					StartIndex = startIndex,
					Length = textLength,
					Value = run.Text,
				});
			}
			return layout;
		}

		private bool IsPhoneticCulture()
		{
			var culture = Owner?.Sheet?.Workbook?.Culture;
			return culture != null && (culture.UsesPhonetic || culture.IsKorean);
		}

		private TextLayout2 CreateTextLayout(StringItem phonetic)
		{
			var layout = new TextLayout2();
			int fontIndex = -1;
			bool hasProperties = (phonetic != null && phonetic.Properties != null);
			if (hasProperties)
			{
				layout.Alignment = phonetic.Properties.Alignment;
				layout.Script = phonetic.Properties.Script;
				// An index above int.MaxValue becomes uint.MaxValue, which the int cast in the
				// default unchecked context turns into -1. GetFont then falls back to the first
				// font.
				fontIndex = (int)(phonetic.Properties.FontIndex > int.MaxValue ? uint.MaxValue : phonetic.Properties.FontIndex);
			}
			layout.Format = hasProperties
				? GetFont(fontIndex)
				: GetDefaultFont();
			return layout;
		}

		/// <summary>
		/// Leaves the size untouched for a null layout or format and for a zero, negative, NaN or
		/// infinite scale.
		/// </summary>
		protected static void ScaleFontSize(TextLayout2 layout, double scale)
		{
			if (layout == null || layout.Format == null
					|| scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale))
				return;
			layout.Format.Size *= scale;
		}

		protected void ApplyRichText(TextShape shape, int level, NumberFormatter formatter = null, object value = null)
		{
			shape.Layout = GetRichText();
			if (shape.Layout != null)
			{
				shape.Layout.Level = level;
				ApplyFormatColor(shape.Layout, formatter, value);
			}
		}

		/// <summary>
		/// A colour from the number format only applies when the formatter defines colours and the
		/// cell style has no explicit font colour. A null or transparent result also leaves the
		/// layout as it is.
		/// </summary>
		private void ApplyFormatColor(TextLayout2 layout, NumberFormatter formatter, object value)
		{
			if (formatter == null || !formatter.HasColor || HasExplicitColor())
				return;
			FormatCode? color = formatter.GetColor(value);
			if (color == null || color == FormatCode.Transparent)
				return;
			// Converts the palette colour to an RGB theme colour and normalizes it before it
			// replaces the layout's font colour.
			var c = Owner.Sheet.Workbook.Settings.Styles.Palette.CreateColor((int)color.Value, 0d);
			var themeColor = new ThemeColor2 { Mode = ColorMode.RGB, Rgb = c.Rgb };
			themeColor.Normalize();
			layout.Format.Color = themeColor;
		}

		private bool HasExplicitColor()
		{
			var font = Book.ActiveSheet.Cache2.GetStyle(Row, Column).Format.Font;
			return font != null && (font.Flags & StyleFlags.Color) == StyleFlags.Color;
		}

		/// <summary>
		/// Counts tabs among the first countOfTab characters and deducts them from the caller's
		/// counter. For example, countOfTab 3 with "a\tb\tc" sees one tab and leaves 2. The
		/// returned text passes through TrimNewLines, with tabs kept.
		/// </summary>
		protected static string ExpandTabs(string text, ref int countOfTab)
		{
			if (countOfTab > 0 && !string.IsNullOrEmpty(text) && text.Contains("\t"))
			{
				int tabCnt = 0;
				var length = Math.Min(countOfTab, text.Length);    // 最大countOfTab個
				for (var i = 0; i < length; i++)
				{
					if (text[i] == '\t') tabCnt++;
				}
				countOfTab -= tabCnt;
			}
			return VisibilityNames.TrimNewLines(text);
		}

		/// <summary>
		/// An out-of-range index, including -1, uses the first palette font. The font is cloned, so
		/// resolving its colour to RGB does not change the palette entry.
		/// </summary>
		private CellFontInfo GetFont(int fontIndex)
		{
			var fonts = Owner.Sheet.Workbook.Settings.Styles.Palette.Fonts;
			if (fonts.Length == 0)
				return null;
			var ft = (0 <= fontIndex && fontIndex < fonts.Length) ? fonts[fontIndex].Clone() : fonts[0].Clone();
			ft.Color = ResolveColor(ft.Color);
			return ft;
		}

		/// <summary>
		/// Starts from a clone of the first palette font and, for Japanese, Chinese or Korean
		/// cultures, replaces its name, size, family, charset and scheme before resolving the
		/// colour.
		/// </summary>
		private CellFontInfo GetDefaultFont()
		{
			var fontInfos = Owner.Sheet.Workbook.Settings.Styles.Palette.Fonts;
			if (fontInfos.Length == 0)
				return null;
			var ft = fontInfos[0].Clone();
			var culture = Owner.Sheet.Workbook.Culture;
			if (culture == null)
				return ft;
			if (culture.IsJapanese)
			{ // Japaneseのみ適用
				ft.Name = "游ゴシック";
				ft.Size = 6;
				ft.Family = 2;
				ft.Charset = 128;
				ft.Scheme = ThemeFont.Minor;
			}
			else if (culture.IsChinese)
			{ // 簡体字のみ適用
				ft.Name = "等线";
				ft.Size = 9;
				ft.Family = 2;
				ft.Charset = 134;
				ft.Scheme = ThemeFont.Minor;
			}
			else if (culture.IsKorean)
			{ // Koreanのみ適用
				ft.Name = "맑은 고딕";
				ft.Size = 8;
				ft.Family = 2;
				ft.Charset = 129;
				ft.Scheme = ThemeFont.Minor;
			}
			ft.Color = ResolveColor(ft.Color);
			return ft;
		}

		/// <summary>
		/// RGB colours are returned as they are. Mode 0 maps to the default text colour and other
		/// modes are resolved by the workbook; the tint is copied in both cases.
		/// </summary>
		protected ThemeColor2 ResolveColor(ThemeColor2 color)
		{
			if (color.Mode == ColorMode.RGB)
				return color;
			var ft = new ThemeColor2();
			ft.Tint = color.Tint;
			ft.Mode = ColorMode.RGB;
			if (color.Mode == 0)
				ft.Rgb = DefaultColors.Text.Rgb;
			else
				ft.Rgb = Owner.Sheet.Workbook.ResolveColor(color).Rgb;
			return ft;
		}

		/// <summary>
		/// A non-positive formatLength returns null. A custom (non-General) format string is
		/// formatted with no width check, and the caller later measures the result. General
		/// formatting fits the number to availableWidth, and a width of zero or below means no
		/// limit. A null result from the General formatter becomes "#" and sets isAsterisk, which
		/// callers take as too wide.
		/// </summary>
		private string FormatNumber(double val, int formatLength, double charWidth, double availableWidth, CellFormat cellInfo, out bool isCustomFormat, out bool isAsterisk)
		{
			if (formatLength <= 0)
			{
				isCustomFormat = false;
				isAsterisk = false;
				return null;
			}

			var fi = Book.Workbook.GetFormatter(cellInfo.FormatString);
			if (!string.IsNullOrEmpty(cellInfo.FormatString)
				&& !string.Equals(cellInfo.FormatString, "General", StringComparison.OrdinalIgnoreCase))
			{
				isCustomFormat = true;
				isAsterisk = false;
				return fi.FormatValue(val);
			}

			isCustomFormat = false;
			var measure = new TextWidthMeasure(charWidth, availableWidth <= 0);
			var text = fi.GetFormatterForGeneral().Format(val, measure, availableWidth);
			isAsterisk = (text == null);
			return text ?? "#";
		}
		
		/// <summary>
		/// charCount is the cell's indent level, and each level indents by one EmWidth. Rotations
		/// 90 and 180 only shrink by a quarter of the digit width. 255 also indents vertically
		/// according to the vertical alignment. Other rotations indent horizontally.
		/// </summary>
		protected virtual RectF AdjustBoundsForAlignment(RectF re, MeasuredSize ti, HorizontalAlignment horAlign, VerticalAlignment vertAlign, double currentRotation, int charCount, bool shrinkToFit)
		{
			charCount = Math.Max(0, charCount);

			if (Book.Workbook.Settings.CompatibilityText != null &&
			    Book.Workbook.Settings.CompatibilityText.BoxHack)
				ti.Width = 4.5d;

			if ((currentRotation == 90.0) || (currentRotation == 180.0))
				re.AdjustRect(-ti.Width / 4);
			else if (currentRotation == 255.0)
			{
				re.AdjustRect(-ti.Width / 4);
				if (vertAlign == VerticalAlignment.Bottom)
					re.AdjustWH(0, 0, 0, -EmWidth * charCount);
				else if (vertAlign == VerticalAlignment.Top)
					re.AdjustWH(0, -EmWidth * charCount, 0, 0);
				else if (vertAlign == VerticalAlignment.Distributed)
					re.AdjustWH(0, -EmWidth * charCount, 0, -EmWidth * charCount);
			}
			else
			{
				if (shrinkToFit && (currentRotation == 0.0))
					re.AdjustWH(-GetIndentWidth(ResolveFormat(this).Font.Size), 0, 0, 0);
				re.AdjustRect(-ti.Width / 4, -ti.Height / 6);
				if (horAlign == HorizontalAlignment.Left)
					re.AdjustWH(-EmWidth * charCount, 0, 0, 0);
				else if (horAlign == HorizontalAlignment.Right)
					re.AdjustWH(0, 0, -EmWidth * charCount, 0);
				else if (horAlign == HorizontalAlignment.Distributed)
				{
					var indentSize = EmWidth * charCount;
					// Caps a distributed indent at half the space left beside the text. With
					// EmWidth 10, indent 5, width 80 and digit width 8, the 100 needed exceeds 72,
					// so each side gets 36.
					if (indentSize*2 > re.Width - ti.Width)
					{
						indentSize = (re.Width - ti.Width) / 2;
						re.AdjustWH(-indentSize, 0, -indentSize, 0);
					}
					else
						re.AdjustWH(-indentSize, 0, -indentSize, 0);
				}
			}
			// A positive BottomInset is taken off through the first AdjustWH argument, the one the
			// Left indent also uses.
			if (BottomInset > 0.0)
				re.AdjustWH(-BottomInset, 0, 0, 0);

			return re;
		}

		/// <summary>
		/// Formats according to the layout mode, then fits the result to the frame width using the
		/// font's measurer. A mode outside the three handled is logged and thrown as
		/// InvalidOperationException.
		/// </summary>
		private string FormatWithLayout(double val, CellFormat cellInfo, RectF re, NumberFormat formatMode)
		{
			var ti = new PageLayoutProvider(SheetModel, cellInfo.Font);
			FormattedText formatted;

			switch (formatMode.Mode)
			{
				case FormatLayoutMode.TextLayout:
					formatted = formatMode.Format(val);
					break;
				case FormatLayoutMode.DateTimeLayout:
					formatted = formatMode.Format(val, false);
					break;
				case FormatLayoutMode.GeneralLayout:
					formatted = formatMode.Format(val, ti, re.Width);
					break;
				default:
					Logger.LogError("Internal Error: Format mode is not accounting mode.");
					throw new InvalidOperationException("Internal Error: Format mode is not accounting mode.");
			}
			return FormatTextFitter.Fit(formatted, ti, re.Width);
		}

		/// <summary>
		/// CellValue must hold a boxed double, otherwise the cast throws. A null return means
		/// nothing is drawn.
		/// </summary>
		protected RenderItem BuildCellLayout()
		{
			double value = (double)CellValue;
			CellFormat format = null;
			// A zero is hidden when zeros are not displayed, unless the format has a non-blank
			// third section. "0;-0;\"zero\"" still renders, while "0.00" returns null.
			if (value == 0d && !Book.SheetView.DisplayZeros)
			{
				format = ResolveFormat(this);
				if (string.IsNullOrWhiteSpace(format.FormatString))
					return null;
				string[] sections = format.FormatString.Split(';');
				if (sections.Length < 3 || string.IsNullOrWhiteSpace(sections[2]))
					return null;
			}
			if (format == null)
				format = ResolveFormat(this);

			MeasuredSize digitSize = CreateFontMetrics(format.Font);
			double charWidth = digitSize.Width;
			// The default alignment is assigned to the resolved format object itself, so it stays
			// on that shared format.
			if (format.Alignment == null)
				format.Alignment = new BorderStyle();
			int indent = format.Alignment.IndentLevel;
			double rotation = format.Alignment.TextRotation;
			HorizontalAlignment horAlign = ResolveHorizontalAlignment(this, format.FormatString, CellValue);
			VerticalAlignment vertAlign = ResolveVerticalAlignment(this);
			RectF contentBounds = GetContentBounds();
			RectF textBounds = AdjustBoundsForAlignment(contentBounds, digitSize, horAlign, vertAlign, rotation, indent, Mode.HasValue);
			bool wraps = (format.Alignment != null && format.Alignment.WrapText)
				|| horAlign == HorizontalAlignment.Distributed || horAlign == HorizontalAlignment.Justify
				|| vertAlign == VerticalAlignment.Distributed || vertAlign == VerticalAlignment.Justify;
			string text = null;
			bool isCustomFormat = false;
			NumberFormat numberFormat = null;
			bool hasLayoutFormat = NumberLayoutBuilder.TryGetFormat(format.FormatString, value, Book.Workbook, ref numberFormat);
			bool shrinkToFit = format.Alignment != null && format.Alignment.ShrinkToFit && horAlign != HorizontalAlignment.Fill;
			bool isHorizontal = Math.Abs(rotation) < 1e-15;
			bool forceHashes = false;

			// The layout builder is tried only for single-line, unshrunk, unrotated text. If it
			// overflows, the method falls through to the paths below with hashes forced.
			if (hasLayoutFormat && !wraps && !shrinkToFit && isHorizontal)
			{
				var builder = new NumberLayoutBuilder
				{
					Format = numberFormat,
					Body = CreateFontSettings(format.Font),
					FontSize = format.Font.Size,
					Color = ApplyBlackAndWhite(Book.Workbook.ResolveColor(format.Font.Color)),
					HorizontalAlign = horAlign,
					VerticalAlign = vertAlign,
					Frame = textBounds,
					AltFrame = contentBounds,
					Text = FormatText,
					Value = value,
					Measurer = new PageLayoutProvider(SheetModel, format.Font),
					TypeCode = TypeCode.Double
				};
				RenderItem item = builder.Build();
				if (builder.Overflowed)
					forceHashes = true;
				else
					return item;
			}

			bool tooWide = false;
			if (shrinkToFit)
			{
				// Shrink-to-fit formats with no width limit, because the font is scaled down
				// afterwards rather than the text being cut.
				text = FormatNumber(value, 100, charWidth, -1d, format, out isCustomFormat, out tooWide);
				if (wraps)
				{
					return new TextShape
					{
						Text = text,
						Body = CreateFontSettings(format.Font),
						FontSize = format.Font.Size,
						Color = ApplyBlackAndWhite(Book.Workbook.ResolveColor(format.Font.Color)),
						HorizontalAlign = horAlign,
						VerticalAlign = vertAlign,
						Frame = textBounds,
						AltFrame = contentBounds,
						// On a TextShape IsBold is the wrap switch and IsItalic the shrink-to-fit
						// switch (PdfShapeRenderer.5.cs), both on here.
						IsBold = true,
						Angle = rotation,
						IsItalic = true,
						FontName = FormatText
					};
				}

				MeasuredSize textSize = SheetModel.MeasureText(text, format.Font, null, false, 0d, null);
				var shape = new TextShape();
				shape.Text = text;
				shape.Body = CreateFontSettings(format.Font);
				// Scales the font so the measured text fills the frame. For example, size 11 text
				// measuring 100 in a 50-wide frame is drawn at 5.5. An empty frame dimension
				// blanks the text.
				if (rotation == 90d || rotation == 180d)
				{
					if (textBounds.Height == 0d)
						shape.Text = string.Empty;
					else if (textSize.Width < textBounds.Height)
						shape.FontSize = format.Font.Size;
					else
						shape.FontSize = format.Font.Size * textBounds.Height / textSize.Width;
				}
				else if (rotation == 255d)
				{
					if (textBounds.Height == 0d)
						shape.Text = string.Empty;
					else
						shape.FontSize = format.Font.Size * textBounds.Height / (textSize.Height * 1.1 * text.Length);
				}
				else if (textBounds.Width == 0d)
					shape.Text = string.Empty;
				else if (textSize.Width < textBounds.Width)
					shape.FontSize = format.Font.Size;
				else
					shape.FontSize = format.Font.Size * textBounds.Width / textSize.Width;

				shape.Color = ApplyBlackAndWhite(Book.Workbook.ResolveColor(format.Font.Color));
				shape.HorizontalAlign = horAlign;
				shape.VerticalAlign = vertAlign;
				shape.Frame = textBounds;
				shape.AltFrame = contentBounds;
				shape.Angle = rotation;
				shape.FontName = FormatText;
				return shape;
			}

			// The character budget is truncated, so a 50-wide frame with 7-wide digits allows 7
			// characters.
			int maxChars = (int)(textBounds.Width / charWidth);
			// Reached with a layout format only when wrapping applies or the builder overflowed. A
			// null fit result forces hashes.
			if (hasLayoutFormat && isHorizontal)
			{
				text = FormatWithLayout(value, format, textBounds, numberFormat);
				if (text == null)
				{
					forceHashes = true;
					text = "#";
				}
				else
					maxChars = text.Length;
			}
			else if (indent > 0 || horAlign == HorizontalAlignment.Fill)
				text = FormatNumber(value, 100, charWidth, -1d, format, out isCustomFormat, out tooWide);
			else
				text = FormatNumber(value, maxChars, charWidth, textBounds.Width, format, out isCustomFormat, out tooWide);

			if (string.IsNullOrEmpty(text))
				return null;

			// Custom-format text is measured with the real font. Rotation 255 is never treated as
			// too wide here. General text is judged by its character count against maxChars.
			if (isCustomFormat)
			{
				double textWidth = SheetModel.MeasureText(text, format.Font, null, false, 0d, null).Width;
				if (rotation == 90d || rotation == 180d)
				{
					if (textWidth > textBounds.Height)
						tooWide = true;
				}
				else if (rotation != 255d && textWidth > textBounds.Width)
					tooWide = true;
			}
			else if (text.Length > maxChars)
				tooWide = true;

			if (forceHashes)
				tooWide = true;

			if (!tooWide)
			{
				return new TextShape
				{
					Text = text,
					Body = CreateFontSettings(format.Font),
					FontSize = format.Font.Size,
					Color = ApplyBlackAndWhite(Book.Workbook.ResolveColor(format.Font.Color)),
					HorizontalAlign = horAlign,
					VerticalAlign = vertAlign,
					Frame = textBounds,
					AltFrame = contentBounds,
					Angle = rotation,
					FontName = FormatText
				};
			}

			// The hash fallback uses the content bounds, not the indented text bounds, so it may
			// be wider than the frame the number failed to fit.
			RectF overflowBounds = AdjustBoundsForOverflow(contentBounds, charWidth, Mode.HasValue);
			double hashWidth = SheetModel.MeasureText("#", format.Font, null, false, 0d, null).Width;
			// The number of hashes is how many fit along the text direction. An overflow width of
			// 30 with a 7-wide '#' gives "####", and if none fit, nothing is drawn.
			if (rotation == 90d || rotation == 180d)
				maxChars = (int)(overflowBounds.Height / hashWidth);
			else
				maxChars = (int)(overflowBounds.Width / hashWidth);
			if (maxChars == 0)
				return null;

			// In Overflow fit mode the formatted text is kept and drawn in the overflow frame
			// instead of being replaced by hashes.
			if (Book.Workbook.Settings.NumbersFitMode != NumbersFitMode.Overflow)
				text = new string('#', maxChars);

			return new TextShape
			{
				Text = text,
				Body = CreateFontSettings(format.Font),
				FontSize = format.Font.Size,
				Color = ApplyBlackAndWhite(Book.Workbook.ResolveColor(format.Font.Color)),
				HorizontalAlign = horAlign,
				VerticalAlign = vertAlign,
				Frame = overflowBounds,
				AltFrame = contentBounds,
				Angle = rotation,
				FontName = FormatText
			};
		}

		/// <summary>
		/// 描画する位置の基準点を算出する。
		/// </summary>
		/// <returns>基準となる座標</returns>
		internal RectF GetContentBounds()
		{
			// Shrinks Bounds on each side by the border thickness from GetBorderInsets.
			var holder = GetBorderInsets();
			return new RectF(Bounds.X + holder.Left, Bounds.Y + holder.Top, Bounds.Width - holder.Left - holder.Right, Bounds.Height - holder.Top - holder.Bottom);
		}

		/// <summary>
		/// 罫線の幅情報を取得する。
		/// </summary>
		/// <returns>罫線の幅情報</returns>
		internal Thickness GetBorderInsets()
		{
			// A missing Border or margin gives zero thickness; otherwise the margin string is
			// parsed into a Thickness.
			Thickness holder = new Thickness(0);
			if (Border != null && Border.Margin != null)
			{
				holder = Thickness.Parse(Border.Margin);
			}
			return holder;
		}

		/// <summary>
		/// When negativeLeftOverhang is set, the left indent width for the cell's font size is
		/// subtracted first. The frame is then inset by a quarter of textWidth.
		/// </summary>
		protected RectF AdjustBoundsForOverflow(RectF source, double textWidth, bool negativeLeftOverhang)
		{
			RectF bounds = source;
			if (negativeLeftOverhang)
				bounds.AdjustWH(-GetIndentWidth(ResolveFormat(this).Font.Size), 0, 0, 0);
			bounds.AdjustRect(-textWidth / 4, 0);

			return bounds;
		}

		/// <summary>
		/// Returns 14 units scaled by the font size over 11, with sizes below 10 treated as 10.
		/// Size 11 gives 14 and size 8 gives about 12.73.
		/// </summary>
		internal static double GetIndentWidth(double px)
		{
			var scale = Math.Max(10d, px) / 11d;
			var widthOf12 = 12 * scale;
			var widthOf2 = 2 * scale;
			return Math.Max(0, widthOf12 + widthOf2);
		}

		/// <summary>
		/// A fixed-pitch measurer for General formatting: each character or run counts as Width.
		/// With Width 7, "123.45" measures 42. Unlimited lets the formatter ignore the available
		/// width.
		/// </summary>
		private class TextWidthMeasure : IWidthMeasure
		{
			readonly double _width;
			readonly bool   _unlimited;

			public TextWidthMeasure(double width, bool unlimited)
			{
				_width = width;
				_unlimited = unlimited;
			}

			public double Width
			{
				get { return _width; }
			}

			public bool Unlimited
			{
				get { return _unlimited; }
			}

			public double MeasureWidth(string str)
			{
				if (string.IsNullOrEmpty(str))
					return 0;
				return Width * str.Length;
			}

			public double MeasureWidth(TextRunList runs)
			{
				if (runs == null || runs.Count == 0)
					return 0;
				return Width * runs.Count;
			}
		}
	}
}
