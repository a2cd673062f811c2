/*
 * Turns a cell line's text runs into formatted text on a TextLayout and measures text for PDF
 * output. AppendRuns builds a TextFormat for each run, applies indent and margin, underline,
 * scaling and rotation, and sends text at rotation 255 through AppendVerticalText.
 * FindFontOrFallback resolves every font used here. MeasureFontUnit caches the size of "0" at size
 * 10 for each font name, bold and italic combination and scales it. MeasureTextSize uses that unit
 * to narrow its wrap width and adds a line height from GetFontLineHeight for each line. The
 * graphics, fontCollection and MeasureCache members are shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing.Shapes;
using GrapeCity.Documents.Excel.Misc;
using GrapeCity.Documents.Excel.ViewModel;
using Font = GrapeCity.Documents.Text.Font;
namespace GrapeCity.Documents.Excel.PDF;
internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
{
	
	private static readonly Microsoft.Extensions.Logging.ILogger Logger = AppLogger.CreateLogger<PdfShapeRenderer>();

	private static readonly double MinimumPadding = 6.0;

	private static readonly char[] BracketChars = new char[8] { '(', ')', '<', '>', '[', ']', '{', '}' };
	/// <summary>
	/// Returns the largest font size among the runs, after scaling and after a zero size is
	/// replaced by 11. The indent is written into layout.FirstLineIndent, so it affects only the
	/// first line.
	/// </summary>
	private float AppendRuns(CellBlock block, CellLine line, TextLayout layout, double rotation, double glyphAdvance, bool noRotation, double fontScale = 1.0)
	{
		float result = 0f;
		RunIndentInfo indentInfo = line.a;
		bool indentFirstRun = indentInfo.i;
		bool isRotated = rotation == 90.0 || rotation == 180.0 || rotation == 270.0 || rotation == 255.0;
		bool notCounterclockwise = rotation != 270.0;
		float indent = (float)indentInfo.h;
		float margin = (float)indentInfo.g;
		float totalIndent = indent + margin;
		// With a negative indent, the margin offset uses the sum, and only when that sum is
		// positive. Indent -10 and margin 4 give -6, so only FirstLineIndent changes by -10.
		// Indent -10 and margin 15 give an offset of 5.
		if (indent < 0f)
		{
			if (totalIndent <= 0f)
			{
				layout.FirstLineIndent += indent;
			}
			else
			{
				layout.FirstLineIndent += indent;
				AddMarginOffset(layout, totalIndent, isRotated, notCounterclockwise);
			}
		}
		else
		{
			// A zero or positive indent and the margin are each applied in full.
			layout.FirstLineIndent += indent;
			AddMarginOffset(layout, margin, isRotated, notCounterclockwise);
		}
		float runExtent = 0f;
		for (int i = 0; i < line.b.Count; i++)
		{
			CellRun run = line.b[i];
			// A fresh format for each run keeps one run's font, size or script from leaking into
			// the next, and turns off kerning and ligatures.
			TextFormat textFormat = new TextFormat
			{
				RecalcFontSizeForFallbackFonts = false,
				UseTypoMetrics = true,
				FontSizeInGraphicUnits = true,
				SkipNormalization = true
			};
			textFormat.FontFeatures = new FontFeature[2]
			{
				new FontFeature(FeatureTag.kern, false),
				new FontFeature(FeatureTag.liga, false)
			};
			FontFormat font = run.a.c;
			bool isVerticalFont = false;
			string familyName = font.nqm;
			// Every leading "@" is stripped before the font lookup and marks the run as a vertical
			// font: "@@Name" becomes "Name".
			while (familyName != null && familyName.StartsWith("@", StringComparison.Ordinal))
			{
				isVerticalFont = true;
				familyName = familyName.Substring(1);
			}
			textFormat.Font = FindFontOrFallback(fontCollection, familyName, font.h, font.i);
			textFormat.FontStyle = GetFontStyle(font.h, font.i);
			textFormat.Strikethrough = font.k;
			// Vertical-font runs and blocks whose eg.a is 255 get no underline; the accounting
			// variants map to plain single or double underline.
			if (!isVerticalFont && block.eg.a != 255.0)
			{
				switch (font.j)
				{
				case UnderlineType.Single:
				case UnderlineType.SingleAccounting:
					textFormat.Underline = true;
					break;
				case UnderlineType.Double:
				case UnderlineType.DoubleAccounting:
					textFormat.DoubleUnderline = true;
					break;
				}
			}
			textFormat.FontSize = (float)(font.r * fontScale);
			if (textFormat.FontSize == 0f)
			{
				textFormat.FontSize = 11f;
			}
			result = ((result > textFormat.FontSize) ? result : textFormat.FontSize);
			textFormat.ForeColor = (Color)CellAddress.b(font.nqk.npa);
			textFormat.Subscript = font.l == ScriptPosition.Subscript;
			textFormat.Superscript = font.l == ScriptPosition.Superscript;
			textFormat.GlyphAdvanceFactor = (float)glyphAdvance;
			// The first run gets padding when its negative indent is wider than the run itself.
			// The run's height is measured at rotation 255 and its width otherwise. With indent
			// -20 and width 12, hair spaces fill the missing 8, while vertical text gets one hair
			// space prepended.
			if (i == 0 && indentFirstRun && indent < 0f)
			{
				SizeF sizeF = graphics.MeasureString(run.b, textFormat);
				runExtent = ((rotation == 255.0) ? sizeF.Height : sizeF.Width);
				if (Math.Abs(indent) > runExtent)
				{
					if (rotation != 255.0)
					{
						run.b = PadWithHairSpaces(run.b, Math.Abs(indent) - runExtent, textFormat);
					}
					else
					{
						run.b = "\u200a" + run.b;
					}
				}
			}
			if (rotation == 255.0)
			{
				// Plain ASCII vertical text is widened by a fixed advance factor unless noRotation
				// is set.
				if (!noRotation && IsPlainAsciiText(run.b))
				{
					textFormat.GlyphAdvanceFactor = 1.49f;
				}
				AppendVerticalText(layout, run.b, textFormat);
			}
			else if (!noRotation)
			{
				if (rotation == 90.0)
				{
					textFormat.SidewaysInVerticalText = true;
				}
				else if (rotation == 270.0)
				{
					textFormat.SidewaysInVerticalText = true;
					layout.RotateSidewaysCounterclockwise = true;
				}
				layout.Append(run.b, textFormat);
			}
			else
			{
				layout.Append(run.b, textFormat);
			}
		}
		return result;
	}

	/// <summary>
	/// Each token gets its own cloned format: a single split character stays sideways, and
	/// everything else is set upright.
	/// </summary>
	private void AppendVerticalText(TextLayout layout, string value, TextFormat format)
	{
		string[] array = SplitTokens(value);
		foreach (string text in array)
		{
			TextFormat textFormat = CloneFormat(format);
			textFormat.UprightInVerticalText = (text.Length != 1 || !IsSplitChar(text[0]));
			layout.Append(text, textFormat);
		}
	}

	/// <summary>
	/// Tries the requested family, then Arial with the same bold and italic flags. The result is
	/// null if neither is found, and embedding is permitted on any font returned.
	/// </summary>
	public static Font FindFontOrFallback(IFontCollection fonts, string familyName, bool bold, bool italic)
	{
		Font font = fonts.FindFamilyName(familyName, bold, italic);
		if (font == null)
		{
			font = fonts.FindFamilyName("Arial", bold, italic);
		}
		if (font != null)
		{
			font.PermissionToEmbedGranted = true;
		}
		return font;
	}
	/// <summary>
	/// The cache key holds no size, because metrics scale linearly: a cached width of 5.6 at size
	/// 10 gives 8.4 for fontSize 15.
	/// </summary>
	public TextMetrics MeasureFontUnit(string fontName, double fontSize, bool bold, bool italic)
	{
		FontInfo key = new FontInfo
		{
			Name = fontName,
			Bold = bold,
			Italic = italic
		};
		SizeF value = default(SizeF);
		if (!MeasureCache.TryGetValue(key, out value))
		{
			TextFormat textFormat = new TextFormat
			{
				RecalcFontSizeForFallbackFonts = false,
				UseTypoMetrics = true,
				SkipNormalization = true
			};
			textFormat.FontFeatures = new FontFeature[2]
			{
				new FontFeature(FeatureTag.kern, false),
				new FontFeature(FeatureTag.liga, false)
			};
			textFormat.Font = FindFontOrFallback(fontCollection, key.Name, key.Bold, key.Italic);
			textFormat.FontSize = 10f;
			value = graphics.MeasureString("0", textFormat);
			MeasureCache.Add(key, value);
		}
		return new TextMetrics(value.Width * fontSize / 10.0, value.Height * fontSize / 10.0);
	}
	public TextMetrics MeasureTextSize(string text, FontFormat font, object richText = null, bool useDefaultMetrics = false, double maxWidth = 0.0, FontFormat lineFont = null)
	{
		TextLayout textLayout = graphics.CreateTextLayout();
		textLayout.LineBreakingRules = LineBreakingRules.Simplified;
		if (UseExtensionStrategy)
		{
			textLayout.TextExtensionStrategy = TextExtensionStrategy.EaExcel;
		}
		textLayout.FontCollection = fontCollection as FontCollection;
		TextMetrics unitSize = MeasureFontUnit(font.nqm, font.r, font.h, font.i);
		float lineHeight = GetFontLineHeight(lineFont, (float)font.r);
		if (maxWidth > 0.0)
		{
			// The wrap width is narrowed by half of unitSize.jbb: with maxWidth 100 and jbb 8, the
			// layout wraps at 96.
			textLayout.MaxWidth = (float)(maxWidth - unitSize.jbb / 2.0);
			textLayout.LineSpacingScaleFactor = 1.15f;
			textLayout.WrapMode = WrapMode.CharWrap;
		}
		// For comment rich text, each item's own font fields override the base font; a null
		// family, a null item font or a zero size falls back to the base. The returned height adds
		// lineHeight once for each laid-out line.
		if (richText is List<CommentItem>)
		{
			TextFormat textFormat = new TextFormat
			{
				RecalcFontSizeForFallbackFonts = false,
				UseTypoMetrics = true,
				SkipNormalization = true
			};
			textFormat.FontFeatures = new FontFeature[2]
			{
				new FontFeature(FeatureTag.kern, false),
				new FontFeature(FeatureTag.liga, false)
			};
			List<CommentItem> list = richText as List<CommentItem>;
			foreach (CommentItem item in list)
			{
				string family = ((item.noi != null && item.noi.nqm != null) ? item.noi.nqm : font.nqm);
				bool bold = ((item.noi != null) ? item.noi.h : font.h);
				bool italic = ((item.noi != null) ? item.noi.i : font.i);
				double size = ((item.noi != null && item.noi.r != 0.0) ? item.noi.r : font.r);
				textFormat.Font = FindFontOrFallback(fontCollection, family, bold, italic);
				textFormat.FontBold = bold;
				textFormat.FontItalic = italic;
				textFormat.FontSize = (float)size;
				// The copy is needed because textFormat is reused and changed for every item.
				textLayout.Append(item.noh, new TextFormat(textFormat));
			}
			textLayout.PerformLayout(true);
			float extraHeight = lineHeight * textLayout.Lines.Count;
			return new TextMetrics(textLayout.ContentRectangle.Width, textLayout.ContentRectangle.Height + extraHeight);
		}
		// With useDefaultMetrics, UseTypoMetrics and FontSizeInGraphicUnits are left off.
		TextFormat textFormat2 = (useDefaultMetrics ? new TextFormat
		{
			RecalcFontSizeForFallbackFonts = false,
			SkipNormalization = true
		} : new TextFormat
		{
			RecalcFontSizeForFallbackFonts = false,
			UseTypoMetrics = true,
			FontSizeInGraphicUnits = true,
			SkipNormalization = true
		});
		textFormat2.FontFeatures = new FontFeature[2]
		{
			new FontFeature(FeatureTag.kern, false),
			new FontFeature(FeatureTag.liga, false)
		};
		textFormat2.Font = FindFontOrFallback(fontCollection, font.nqm, font.h, font.i);
		textFormat2.FontStyle = GetFontStyle(font.h, font.i);
		textFormat2.Strikethrough = font.k;
		// Every underline kind, double included, measures as a single underline.
		textFormat2.Underline = (font.j != UnderlineType.None);
		textFormat2.FontSize = (float)font.r;
		// With no wrap width, the text is measured directly and one lineHeight is added.
		if (maxWidth == 0.0)
		{
			SizeF sizeF = graphics.MeasureString(text, textFormat2);
			return new TextMetrics(sizeF.Width, sizeF.Height + lineHeight);
		}
		textLayout.Append(text, textFormat2);
		textLayout.PerformLayout(true);
		float totalLineHeight = lineHeight * textLayout.Lines.Count;
		// The reported width is maxWidth itself, not the measured content width.
		return new TextMetrics(maxWidth, textLayout.ContentHeight + totalLineHeight);
	}

	private sealed class SegmentRect
	{
		public RectangleF Bounds;

		public bool IsRotated;

		public int StartIndex;

		public int EndIndex;

		public string Text;
	}
}
