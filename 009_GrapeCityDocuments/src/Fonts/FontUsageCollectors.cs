/*
 * Runs a content processor over a PDF content stream to gather one of two things: every font it
 * records, or, for one chosen font, each character code shown in text arrays. Font gathering
 * overrides RecordFontUsage and fills a set. Glyph gathering overrides ShowTextArray and fills a
 * dictionary keyed by code with the width, Unicode code points and a running count. The static
 * entry points wrap the stream in a ContentStream2 before starting the processor.
 */
namespace GrapeCity.Documents.Fonts
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using GrapeCity.Documents.Pdf;
	using GrapeCity.Documents.Pdf.Graphics;
	using GrapeCity.Documents.Pdf.Spec;
	using GrapeCity.Documents.Pdf.Text;
	using GrapeCity.Documents.Text;

	using PdfFont = GrapeCity.Documents.Pdf.Text.Font;

	internal class FontUsageCollector : ContentProcessor
	{
		private HashSet<PdfFont> fonts;
		public FontUsageCollector(ContentSource source, PageResources resources, HashSet<PdfFont> fonts) : base(source, System.Numerics.Matrix3x2.Identity, resources, RenderOptions.c, null)
		{
			this.fonts = fonts;
		}

		/// <summary>
		/// Calls the base first so its behaviour is kept; null fonts are then ignored.
		/// </summary>
		protected override void RecordFontUsage(PdfName name, PdfFont font, float size)
		{
			base.RecordFontUsage(name, font, size);
			// The set is shared with the caller and gains each non-null font once.
			if (font == null || this.fonts.Contains(font))
			{
				return;
			}
			this.fonts.Add(font);
		}

		/// <summary>
		/// Each call returns a new set, so a font used many times in the stream appears once.
		/// </summary>
		public static HashSet<PdfFont> CollectUsedFonts(EldeRaDocument doc, Stream stream, PageResources resources)
		{
			ContentStream2 source = new ContentStream2(doc, stream, false, resources);
			HashSet<PdfFont> hashSet = new HashSet<PdfFont>();
			new FontUsageCollector(source, resources, hashSet).dd();
			return hashSet;
		}
	}

	internal class GlyphUsageCollector : ContentProcessor
	{
		private PdfFont font;
		/// <summary>
		/// Keyed by character code; an entry is created the first time its code is shown in the
		/// target font.
		/// </summary>
		private Dictionary<uint, FontGlyphMap> glyphs;
		public GlyphUsageCollector(ContentSource source, PageResources resources, PdfFont font, Dictionary<uint, FontGlyphMap> glyphs) : base(source, System.Numerics.Matrix3x2.Identity, resources, RenderOptions.c, null)
		{
			this.font = font;
			this.glyphs = glyphs;
		}

		/// <summary>
		/// Only PdfString elements are decoded; the numeric position adjustments a TJ array may
		/// hold are skipped.
		/// </summary>
		protected override void ShowTextArray(PdfArray array)
		{
			// Only text shown while the target font is current is counted; the check is by
			// reference.
			if (!ReferenceEquals(this.u.bl, this.font))
			{
				return;
			}
			for (int i = 0; i < array.Count; i++)
			{
				PdfString pdfString = array[i] as PdfString;
				if (pdfString != null)
				{
					int position = 0;
					int length;
					uint code;
					// TryReadCode advances position. The loop stops at the first false return, so
					// nothing after that point in the string is counted.
					while (this.font.TryReadCode(pdfString, ref position, out code, out length))
					{
						FontGlyphMap glyph;
						// Width and Unicode are looked up once, when a code is first seen; later
						// occurrences only add to the count.
						if (!this.glyphs.TryGetValue(code, out glyph))
						{
							glyph = new FontGlyphMap();
							glyph.a = code;
							float value;
							if (this.font.TryGetWidth(code, out value))
							{
								// PDF glyph widths are in thousandths of text space, so 600 is
								// stored as 0.6.
								glyph.d = new float?(value / 1000f);
							}
							string text;
							if (this.font.TryGetUnicode(code, out text))
							{
								glyph.b = BitFlags.ToCodePoints(text);
							}
							this.glyphs.Add(code, glyph);
						}
						// Counts every occurrence, including the first, so c is the glyph's use
						// count.
						glyph.c += 1f;
					}
				}
			}
		}

		/// <summary>
		/// The dictionary is never cleared here, so calling this for several streams with the same
		/// dictionary sums the counts across them.
		/// </summary>
		public static void CollectGlyphUsages(EldeRaDocument doc, Stream stream, PageResources resources, PdfFont font, Dictionary<uint, FontGlyphMap> glyphs)
		{
			new GlyphUsageCollector(new ContentStream2(doc, stream, false, resources), resources, font, glyphs).dd();
		}
	}
}
