/*
 * Wraps a PDF font dictionary and turns the strings and numbers of a text-showing array into
 * laid-out glyphs. Create picks a concrete subclass from the dictionary's Subtype or keys.
 * Subclasses supply code reading, widths, Unicode mapping and a FontRenderer, which is built
 * lazily and caches one GlyphInfo2 per character code. Layout reads codes through TryReadGlyph,
 * builds a HorizontalLayout or VerticalLayout of PositionedGlyph entries and can advance the text
 * position. ResolveNativeFont finds a rendering font from a fixed name table, then by family,
 * weight, stretch and italic taken from the descriptor and base font name. Layouts convert back to
 * PDF strings or arrays and to transformed quadrilaterals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Text;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Pdf.Text
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract partial class Font : PdfDictWrapper
	{
        /// <summary>
        /// Bit in the inherited m_PdfFlags recording that ToUnicodeMap has already been looked up,
        /// so an absent ToUnicode entry is not searched again on every access. c_flgMax holds the
        /// highest bit this class uses.
        /// </summary>
        private protected const int c_flgToUnicodeParsed = 0x0002;
        private protected const int c_flgMax = 0x0002;

        /// <summary>
        /// Cached ToUnicode map; it may still be null after the lookup, which is why a separate
        /// flag marks the lookup as done.
        /// </summary>
        private CMapEncoding _toUnicode;
		/// <summary>
		/// Built on demand by CreateRenderer in ApplyTextArray, GetMetrics and LayoutVertical, and
		/// cleared by ResetRenderer. TryReadGlyph and RenderBounds use it without creating it, so
		/// one of those creators must run first.
		/// </summary>
		private protected FontRenderer m_Renderer;

        /// <summary>
        /// Fallback metrics: GetMetrics substitutes ascent 0.8 and descent 0.2 when the renderer
        /// reports both as zero.
        /// </summary>
        internal const float DefaultMidline = 0.5f;
        internal const float DefaultAscent = 0.8f;
        internal const float DefaultDescent = 0.2f;

        #region constructors, static

		internal Font(IPdfDict d) : base(d) { }

        /// <summary>
        /// Subclass hook reporting the width of a character code; returns false when no width is
        /// known.
        /// </summary>
        internal abstract bool TryGetWidth(uint code, out float width);

        /// <summary>
        /// Reads one character code starting at index in s and moves index past its codeLength
        /// bytes. Returns false when no further code can be read, which ends the glyph loops in the
        /// layout methods; those loops rely on index advancing on each true result.
        /// </summary>
        internal abstract bool TryReadCode(PdfString s, ref int index, out uint code, out int codeLength);

        /// <summary>
        /// When this returns false, ResolveNativeFont first tries the fixed name-to-standard-font
        /// table before matching.
        /// </summary>
        internal abstract bool IsStandardFontCandidate();

        /// <summary>
        /// Kept as a bit in the inherited flag word rather than in a separate bool field.
        /// </summary>
        private bool ToUnicodeParsed
        {
            get { return BitFlags.HasAny(this.m_PdfFlags, c_flgToUnicodeParsed); }
            set { BitFlags.SetBits(ref this.m_PdfFlags, c_flgToUnicodeParsed, value); }
        }

		/// <summary>
		/// Suffix for a style: bold and italic give ",BoldItalic", bold only ",Bold", italic only
		/// ",Italic", neither an empty string.
		/// </summary>
		internal static string GetStyleSuffix(bool bold, bool italic)
		{
			if (bold && italic)
				return ",BoldItalic";
			else if (bold)
				return ",Bold";
			else if (italic)
				return ",Italic";
			return string.Empty;
		}

        /// <summary>
        /// Style markers searched for, in this order, in the part of a base font name after the
        /// family. A later rule never overrides a value an earlier one set, so "-Narrow-Bold" only
        /// adds Condensed once "Bold" has set the weight. Matching is a substring test, so "It"
        /// also matches inside "Italic".
        /// </summary>
        private static readonly List<StyleRule> s_FontNamePatterns = new List<StyleRule>(new StyleRule[]
        {
            new StyleRule("-BoldMT", FontWeight.Bold, null, null),
            new StyleRule("Bold", FontWeight.Bold, null, null),
            new StyleRule("Gras", FontWeight.Bold, null, null),
            new StyleRule("-Bd", FontWeight.Bold, null, null),
            new StyleRule("It", null, null, true),
            new StyleRule("Ob", null, null, true),
            new StyleRule("-Narrow-Bold", FontWeight.Bold, FontStretch.Condensed, null),
            new StyleRule("-Narrow", null, FontStretch.Condensed, null)
        });

		/// <summary>
		/// Fills whichever of the four ref values are still unset from a PostScript-style font
		/// name, leaving values already present unchanged. Example: "ABCDEF+Arial-BoldMT" drops
		/// everything through '+', the family scan stops at the hyphen giving "Arial", and the
		/// style part "-BoldMT" sets weight Bold; stretch and italic stay null.
		/// </summary>
		internal static void ParseFontName(string baseFontName, 
            ref string fontFamily, ref FontWeight? fontWeight, ref FontStretch? fontStretch, ref bool? fontItalic)
		{
			// Nothing to parse for an empty name, and nothing to fill when all four outputs are
			// already known.
			if (string.IsNullOrEmpty(baseFontName))
				return;
			if (!string.IsNullOrEmpty(fontFamily) && fontWeight.HasValue && fontStretch.HasValue && fontItalic.HasValue)
				return;

			// This name is handled apart from the general rules: all four values are set directly,
			// overwriting whatever the caller passed, and parsing stops.
			if (baseFontName == "MS-PGothic")
			{
                fontFamily = "MS PGothic";
                fontWeight = FontWeight.Normal;
                fontStretch = FontStretch.Normal;
                fontItalic = false;
				return;
			}

			// Remove 6-character prefix that should identify font subset for embedded fonts.
			int plusIndex = baseFontName.IndexOf('+');
			// Everything up to and including the first '+' is dropped; otherwise only a leading
			// '/' is removed, so "/Helvetica" becomes "Helvetica".
			if (plusIndex >= 0)
				baseFontName = baseFontName.Substring(plusIndex + 1);
			else if (baseFontName.StartsWith("/"))
				baseFontName = baseFontName.Substring(1);

			// find the family name
            int familyEnd = 0;

            // For names starting with "MS-" the scan begins after that hyphen so it stays in the
            // family. Example: "MS-Gothic,Bold" scans "Gothic" up to ',', giving family "MS
            // Gothic" after Replace and style part ",Bold", which sets weight Bold.
            if (baseFontName.StartsWith("MS-"))
            {
                familyEnd = "MS-".Length;
            }

            // The family runs over letters, digits and whitespace and ends at the first other
            // character, such as '-' or ','.
            while (familyEnd < baseFontName.Length && (char.IsLetterOrDigit(baseFontName[familyEnd]) || char.IsWhiteSpace(baseFontName[familyEnd])))
                ++familyEnd;
			// A separator was found, so the rest is searched for style markers; with no separator
			// the whole name becomes the family and no style is derived.
			if (familyEnd < baseFontName.Length)
			{
                // A family the caller already has is kept; only the style part is parsed then.
                if (string.IsNullOrEmpty(fontFamily))
                    fontFamily = baseFontName.Substring(0, familyEnd).Replace("-", " ");

                string stylePart = baseFontName.Substring(familyEnd);

                // Every rule is tested, not only the first match, and each value is taken only
                // while it is still null.
                foreach(StyleRule d in s_FontNamePatterns)
                {
                    if (stylePart.Contains(d.Suffix))
                    {
                        if (d.Italic.HasValue && !fontItalic.HasValue)
                        {
                            fontItalic = d.Italic;
                        }
                        if (d.Stretch.HasValue && !fontStretch.HasValue)
                        {
                            fontStretch = d.Stretch;
                        }
                        if (d.Weight.HasValue && !fontWeight.HasValue)
                        {
                            fontWeight = d.Weight;
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(fontFamily))
				fontFamily = baseFontName.Replace("-", " ");
		}

		/// <summary>
		/// Picks the wrapper class from the Subtype name. When Subtype matches none of the five
		/// known values, a FontDescriptor entry yields a simple font and a DescendantFonts entry a
		/// composite Type0 font; otherwise the result is null.
		/// </summary>
		internal static Font Create(EldeRaDocument doc, IPdfDict d)
		{
			PdfName subtype = d.Get<PdfName>(PdfName.Std.Subtype, true);
			if (subtype == PdfName.Std.Type1)
				return new FontType1(d);

			if (subtype == PdfName.Std.TrueType)
				return new FontTrueType(d);

			if (subtype == PdfName.Std.Type0)
				return new FontType0(d);

			if (subtype == PdfName.Std.Type3)
				return new FontType3(d);

            if (subtype == PdfName.Std.MMType1)
                return new MultipleMasterFont(d);

			// Checked before DescendantFonts, so a dictionary with both keys and no recognized
			// Subtype becomes FontSimple.
			if (d.ContainsKey(PdfName.Std.FontDescriptor))
				return new FontSimple(d);

			if (d.ContainsKey(PdfName.Std.DescendantFonts))
				return new FontType0(d);

			return null;
		}

        /// <summary>
        /// Default for fonts whose widths cannot be adjusted: reports failure and changes nothing;
        /// subclasses may override.
        /// </summary>
        internal virtual bool TryAdjustWidth(uint code, float width)
        {
            return false;
        }

        /// <summary>
        /// Reads the next code from s and maps it to a glyph through the renderer, which must
        /// already exist. On failure glyph is null and the caller's loop stops.
        /// </summary>
        internal bool TryReadGlyph(PdfString s, ref int index, out GlyphInfo2 glyph)
        {
            if (!TryReadCode(s, ref index, out uint code, out int codeLength))
            {
                glyph = null;
                return false;
            }
            // The same code returns the same cached GlyphInfo2 object, so any change to it is seen
            // by every layout that shares this renderer.
            glyph = m_Renderer.GetGlyph(code, codeLength);
            return true;
        }

        #endregion

        #region Properties

		/// <summary>
		/// Reads the ToUnicode entry at most once. The flag is set before the read, so when the
		/// entry is absent this and later calls return null without another lookup.
		/// </summary>
		internal CMapEncoding ToUnicodeMap
		{
			get
			{
				if (!ToUnicodeParsed)
				{
					ToUnicodeParsed = true;
					this._toUnicode = PdfObjectHelper.Get<CMapEncoding, IPdfObject>(m_PdfObject, PdfName.Std.ToUnicode, null, CMapEncoding.Create);
				}
				return this._toUnicode;
			}
			set
			{
				// Setting replaces the cache and writes the entry to the dictionary, and marks it
				// read so a later get returns this value without rereading.
				ToUnicodeParsed = true;
				this._toUnicode = value;
				this.m_PdfObject.Set(PdfName.Std.ToUnicode, (IPdfObject)value);
			}
		}

		/// <summary>
		/// Gets the base font name as a PDF name.
		/// </summary>
		public PdfName propBaseFont
		{
            get { return m_PdfObject.Get<PdfName>(PdfName.Std.BaseFont, true); }
		}

		/// <summary>
		/// Bounds computed by the renderer; the renderer must have been created before this is
		/// read.
		/// </summary>
		internal RectangleF RenderBounds
		{
			get { return m_Renderer.Bounds; }
		}

		/// <summary>
		/// Base font name.
		/// </summary>
		public string BaseFont
		{
            get { return m_PdfObject.GetName(PdfName.Std.BaseFont, null); }
			set { m_PdfObject.SetName(PdfName.Std.BaseFont, value, null); }
		}

		/// <summary>
		/// <c>true</c> whether the font is embedded, otherwise <c>false</c>.
		/// </summary>
		public abstract bool IsEmbedded { get; }

		/// <summary>
		/// Returns a stream with embedded font data, or <c>null</c> if the font is not embedded.
		/// </summary>
		/// <returns>Stream with embedded font data.</returns>
		public Stream GetEmbeddedData()
		{
			// Null when there is no descriptor; otherwise the descriptor decides whether stream
			// data exists.
			var fd = GetFontDescriptor();
			return fd?.GetStreamData();
        }

        /// <summary>
        /// Removes embedded font data from the font descriptor.
        /// </summary>
        /// <param name="doc">The EldeRaDocument that owns the font.</param>
        public abstract void RemoveEmbeddedData(EldeRaDocument doc);

		/// <summary>
		/// Horizontal by default; a subclass returning true makes Layout use LayoutVertical.
		/// </summary>
		internal virtual bool IsVertical
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region FontDescriptor related methods

		/// <summary>
		/// Gets font information if available. This information is from the embedded font data or from the font descriptor.
		/// </summary>
		/// <param name="fontFamily">Output value of font family name.</param>
		/// <param name="fontWeight">Output value of font weight.</param>
		/// <param name="fontStretch">Output value of stretch weight.</param>
		/// <param name="fontItalic">Output value of italic attribute.</param>
		public void GetFontAttributes(out string fontFamily,
            out FontWeight? fontWeight, out FontStretch? fontStretch, out bool? fontItalic)
		{
			// All outputs start null so ParseFontName treats them as unknown. Descriptor values
			// take priority; parsing the descriptor's FontName and then BaseFont only fills what
			// is still missing.
			fontFamily = null;
			fontWeight = null;
            fontStretch = null;
            fontItalic = null;

			var fd = this.GetFontDescriptor();
			if (fd != null)
			{
				fontFamily = fd.FontFamily;
				fontWeight = fd.FontWeight;
				fontStretch = (FontStretch?)fd.FontStretch;
				// Any non-zero italic angle counts as italic; a missing angle leaves italic
				// unknown rather than false.
				fontItalic = fd.ItalicAngle.HasValue ? fd.ItalicAngle.Value != 0 : default(bool?);

				ParseFontName(fd.FontName, ref fontFamily, ref fontWeight, ref fontStretch, ref fontItalic);
            }
			// BaseFont is parsed only while some value is still unset, which includes the case of
			// no descriptor at all.
			if (string.IsNullOrEmpty(fontFamily) || !fontWeight.HasValue || !fontStretch.HasValue || !fontItalic.HasValue)
				ParseFontName(this.BaseFont, ref fontFamily, ref fontWeight, ref fontStretch, ref fontItalic);
		}

		/// <summary>
		/// Returns the font descriptor - a dictionary describing this font.
		/// </summary>
		/// <returns><see cref="FontDescriptor"/> object describing this font.</returns>
		public abstract FontDescriptor GetFontDescriptor();

		#endregion

		/// <summary>
		/// Returns <see cref="GrapeCity.Documents.Text.Font"/> used for rendering the font. 
		/// If the font is embedded or is one of standard 14 fonts, creates a native font from embedded data or standard font data.
		/// Otherwise, if font family name is available, tries to find suitable font in <see cref="EldeRaDocument.FontCollection"/>
		/// or in <see cref="GrapeCity.Documents.Text.FontCollection.SystemFonts"/>, if the former is empty.  
		/// </summary>
		public abstract GrapeCity.Documents.Text.Font CreateNativeFont();

		/// <summary>
		/// Tries to get the Unicode text for a PDF character code.
		/// </summary>
		/// <param name="pdfCode">The PDF character code.</param>
		/// <param name="unicode">Output Unicode text.</param>
		/// <returns><c>true</c> if the text was found, otherwise <c>false</c>.</returns>
		public abstract bool TryGetUnicode(uint pdfCode, out string unicode);

		/// <summary>
		/// Tries to get the PDF character code for Unicode text.
		/// </summary>
		/// <param name="unicode">The Unicode text.</param>
		/// <param name="pdfCode">Output PDF character code.</param>
		/// <param name="pdfCodeLength">Output length of the code in bytes.</param>
		/// <returns><c>true</c> if the code was found, otherwise <c>false</c>.</returns>
		public abstract bool TryGetPdfCode(string unicode, out uint pdfCode, out int pdfCodeLength);

		/// <summary>
		/// Subclass factory for the renderer that turns codes into glyphs and draws them; called
		/// lazily and again after ResetRenderer.
		/// </summary>
		private protected abstract FontRenderer CreateRenderer(EldeRaDocument doc);

		/// <summary>
		/// Finds a suitable font in <paramref name="doc"/>'s font collection, 
		/// or in <see cref="GrapeCity.Documents.Text.FontCollection.SystemFonts"/> if the document has no font collection.
		/// </summary>
		/// <param name="doc">The <see cref="EldeRaDocument"/> whose font collection to search for fonts.</param>
		/// <param name="allowStandardPdfFonts">Whether standard PDF fonts may be used if no other font was found.</param>
		/// <returns><see cref="GrapeCity.Documents.Text.Font"/> object associated with this font, or <c>null</c> if it was not possible to locate a suitable font.</returns>
		public GrapeCity.Documents.Text.Font FindNativeFont(EldeRaDocument doc, bool allowStandardPdfFonts = true)
		{
			// The public entry always collects the document's usage of this font, so the
			// replacement check below tests the characters actually used.
			return ResolveNativeFont(doc, true, allowStandardPdfFonts);
		}

		/// <summary>
		/// Resolves a rendering font in up to three steps: a replacement from the fixed name table
		/// when it supports every used code point above 32, then a match in the document's or
		/// system font collection, then, if allowed, the best of four Helvetica faces. Returns null
		/// when every step fails.
		/// </summary>
		internal GrapeCity.Documents.Text.Font ResolveNativeFont(EldeRaDocument doc, bool collectUsage, bool allowStandardPdfFonts)
		{
			Dictionary<uint, FontGlyphMap> usage;
			// Without usage collection the map is empty, so the replacement check passes as soon
			// as the name is found and both matchers receive an empty map.
			if (collectUsage)
				usage = doc.CollectFontUsage(this);
			else
				usage = new Dictionary<uint, FontGlyphMap>();

			// The name-table replacement is tried only when the font is not a standard-font
			// candidate.
			if (!IsStandardFontCandidate())
			{
				string baseFont = BaseFont;
				GrapeCity.Documents.Text.Font replacement;
				// Lookup uses the exact BaseFont string, so a prefixed name such as "ABCDEF+Arial"
				// finds no entry here.
				if (baseFont != null && s_algorithmicReplacementDictInternal.TryGetValue(baseFont, out replacement))
				{
					bool allSupported = true;
					// Code points up to 32 are not checked, and one unsupported code point rejects
					// the replacement. The break leaves only the inner loop, so the remaining maps
					// are still scanned after a failure.
					foreach (FontGlyphMap map in usage.Values)
					{
						// Maps whose b array is null add nothing to the check.
						if (map.b != null)
						{
							for (int i = 0; i < map.b.Length; i++)
							{
								int codePoint = map.b[i];
								if (codePoint > 32 && !replacement.ContainsCodePoint(codePoint))
								{
									allSupported = false;
									break;
								}
							}
						}
					}
					if (allSupported)
						return replacement;
				}
			}

			FontDescriptor fd = GetFontDescriptor();
			// Unknown attributes default to normal weight, normal stretch and upright before
			// matching.
			GetFontAttributes(out string fontFamily, out FontWeight? fontWeight, out FontStretch? fontStretch, out bool? fontItalic);
			FontWeight weight = fontWeight.HasValue ? fontWeight.Value : FontWeight.Normal;
			FontStretch stretch = fontStretch.HasValue ? fontStretch.Value : FontStretch.Normal;
			bool italic = fontItalic.HasValue ? fontItalic.Value : false;

			ContentStore store = doc.ActiveContentStore;
			// Only a null document collection falls back to the system fonts; an empty but
			// non-null collection is used as it is.
			IList<GrapeCity.Documents.Text.Font> fonts = doc.FontCollection;
			if (fonts == null)
				fonts = GrapeCity.Documents.Text.FontCollection.SystemFonts;

			GrapeCity.Documents.Text.Font result = store.y(fonts, fontFamily, weight, stretch, italic, usage, fd);
			// The four Helvetica faces are used only as a last resort and only when the caller
			// allows it.
			if (result == null && allowStandardPdfFonts)
				result = FontMatcher.Instance.SelectBestFont(s_StandardFontsInternal, fontFamily, weight, stretch, italic, usage, fd);
			return result;
		}

		/// <summary>
		/// Creates the renderer on first use, then lets it apply the positioning in the array a.
		/// </summary>
		internal void ApplyTextArray(PdfGraphicsRenderer rf, PdfArray a)
		{
			if (m_Renderer == null)
				m_Renderer = CreateRenderer(rf.Document);
			m_Renderer.ApplyPositioning(rf, a);
		}

		/// <summary>
		/// Dropping the renderer also drops its glyph cache and bounds; the next ApplyTextArray,
		/// GetMetrics or LayoutVertical call builds a fresh one.
		/// </summary>
		internal void ResetRenderer()
		{
			m_Renderer = null;
		}

		internal FontRenderer Renderer
		{
			get { return m_Renderer; }
		}

		/// <summary>
		/// Dispatches on IsVertical; both paths create the renderer if needed before reading any
		/// glyph.
		/// </summary>
		internal TextLayout2 Layout(ContentProcessor rd, PdfArray args, bool incTextLength)
		{
			if (this.IsVertical)
				return LayoutVertical(rd, args, incTextLength);
			return LayoutHorizontal(rd, args, incTextLength);
		}

		/// <summary>
		/// Takes the renderer's metrics with fallbacks: if ascent and descent are both zero they
		/// become 0.8 and 0.2, descent is always returned as a positive value, and a zero cap
		/// height becomes 0.5. Example: renderer values 0.9, -0.25 and 0 give 0.9, 0.25 and 0.5.
		/// </summary>
		internal void GetMetrics(EldeRaDocument doc, out float ascent, out float descent, out float capHeight)
		{
			if (m_Renderer == null)
				m_Renderer = CreateRenderer(doc);
			m_Renderer.GetMetrics(out ascent, out descent, out capHeight);
			// Only both values being zero triggers the defaults; a zero ascent with a non-zero
			// descent is kept as is.
			if (FloatComparer.AreEqual(ascent, 0f) && FloatComparer.AreEqual(descent, 0f))
			{
				ascent = DefaultAscent;
				descent = DefaultDescent;
			}
			descent = Math.Abs(descent);
			if (FloatComparer.AreEqual(capHeight, 0f)) capHeight = 0.5f;
		}

		/// <summary>
		/// Builds one PositionedGlyph per character code and per numeric element of a TJ-style
		/// array, summing advances and counting glyphs and word spaces for the text position
		/// update.
		/// </summary>
		private HorizontalLayout LayoutHorizontal(ContentProcessor rd, PdfArray a, bool incTextLength)
		{
			float ascent, descent, capHeight;
			GetMetrics(rd.Document, out ascent, out descent, out capHeight);

			HorizontalLayout res = new HorizontalLayout();

			res.Matrix = rd.c();
			res.Ascent = ascent;
			res.Descent = descent;
			res.Renderer = m_Renderer;

			// Character and word spacing are divided by fontTopPageSpace before being stored as
			// glyph offsets; word spacing is added only to glyphs flagged IsWordSpace.
			float fontTopPageSpace = rd.d.bn;
			float extraCharSpacingFontSpace = rd.d.CharSpacing / fontTopPageSpace;
			float extraWordSpacingFontSpace = rd.d.WordSpacing / fontTopPageSpace;

			int numCodeWords = 0, numSpaces = 0;
			float advancesSum = 0f;
			for (int i = 0; i < a.Count; i++)
			{
				if (a.TryGet(i, out PdfString str, false))
				{
					int strIndex = 0;
					// Offsets are kept apart from Advance and not added to advancesSum;
					// HorizontalDisplacement receives the glyph and space counts separately
					// instead.
					while (TryReadGlyph(str, ref strIndex, out GlyphInfo2 glyph))
					{
						var codeWord = new PositionedGlyph()
                        {
                            Advance = glyph.Width,
                            Offset = extraCharSpacingFontSpace + (glyph.IsWordSpace ? extraWordSpacingFontSpace : 0),
                            Glyph = glyph
						};
						res.Add(codeWord);
						advancesSum += glyph.Width;
						++numCodeWords;
						if (glyph.IsWordSpace)
							++numSpaces;
					}
				}
				else
				{
					// Any non-string element becomes a glyph-less entry, counted as 0 if it cannot
					// be read as a float. Numbers are thousandths and subtracted, so -250 gives an
					// advance of 0.25 and 100 gives -0.1.
					if (!a.TryGetFloat(i, out float adv, true))
						adv = 0f;
					adv = - adv / 1000f;
                    var codeWord = new PositionedGlyph()
                    {
                        Advance = adv
					};
					res.Add(codeWord);
					advancesSum += adv;
				}
			}
			
			// The text position moves only when requested, by the displacement computed from the
			// totals.
			if (incTextLength)
			{
				var dx = rd.HorizontalDisplacement(advancesSum, numCodeWords, numSpaces);
				rd.MoveTextX(dx);
			}

			return res;
		}

		/// <summary>
		/// Vertical counterpart: glyph heights are the advances, and the horizontal extent across
		/// the column is tracked from each glyph's bearing and width. No ascent or descent is read
		/// on this path.
		/// </summary>
		private VerticalLayout LayoutVertical(ContentProcessor rf, PdfArray a, bool incTextLength)
		{
			if (m_Renderer == null)
				m_Renderer = CreateRenderer(rf.Document);

			VerticalLayout res = new VerticalLayout();

			res.Matrix = rf.c();
			res.Renderer = m_Renderer;

			float fontTopPageSpace = rf.d.bn;
			float extraCharSpacingFontSpace = rf.d.CharSpacing / fontTopPageSpace;
			float extraWordSpacingFontSpace = rf.d.WordSpacing / fontTopPageSpace;

			int numCodeWords = 0, numSpaces = 0;
			float advancesSum = 0f;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            for (int i = 0; i < a.Count; i++)
			{
				if (a.TryGet(i, out PdfString str, false))
				{
					int strIndex = 0;
					while (TryReadGlyph(str, ref strIndex, out GlyphInfo2 glyph))
					{
                        // A glyph spans x from -Bearing to -Bearing + Width; bearing 0.5 and width
                        // 1 give -0.5 to 0.5.
                        minY = Math.Min(minY, -glyph.Bearing);
                        maxY = Math.Max(maxY, -glyph.Bearing + glyph.Width);

                        var codeWord = new PositionedGlyph()
                        {
                            Advance = glyph.Height,
                            Offset = extraCharSpacingFontSpace + (glyph.IsWordSpace ? extraWordSpacingFontSpace : 0),
                            Glyph = glyph
						};
						res.Add(codeWord);
						advancesSum += glyph.Height;
						++numCodeWords;
						if (glyph.IsWordSpace)
							++numSpaces;
                    }
                }
				else
				{
					if (!a.TryGetFloat(i, out float adv, true))
						adv = 0f;
					adv = - adv / 1000f;
                    var codeWord = new PositionedGlyph()
                    {
                        Advance = adv
					};
					res.Add(codeWord);
					advancesSum += adv;
				}
			}
            // With no glyphs in the array, Left stays float.MaxValue and Right float.MinValue.
            res.Left = minY;
            res.Right = maxY;
			if (incTextLength)
			{
				var dx = rf.VerticalDisplacement(advancesSum, numCodeWords, numSpaces);
				rf.MoveTextY(dx);
			}

			return res;
		}

        /// <summary>
        /// Last-resort candidates for ResolveNativeFont; only Helvetica faces are offered.
        /// </summary>
        private static readonly List<GrapeCity.Documents.Text.Font> s_StandardFontsInternal = new List<GrapeCity.Documents.Text.Font>()
        {
            StandardFonts.Helvetica,
            StandardFonts.HelveticaBold,
            StandardFonts.HelveticaBoldItalic,
            StandardFonts.HelveticaItalic
        };

        /// <summary>
        /// Exact base font names mapped to a standard face of matching style. Arial Narrow and
        /// Arial Black variants map to ordinary Helvetica faces, and the Symbol style variants all
        /// map to plain Symbol. Keys use the default comparer, so they match case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, GrapeCity.Documents.Text.Font> s_algorithmicReplacementDictInternal = new Dictionary<string, GrapeCity.Documents.Text.Font>()
        {
            {"ArialNarrow", StandardFonts.Helvetica},
            {"ArialNarrow-Bold", StandardFonts.HelveticaBold},
            {"ArialNarrow-BoldItalic", StandardFonts.HelveticaBoldItalic},
            {"ArialNarrow-Italic", StandardFonts.HelveticaItalic},
            {"ArialBlack", StandardFonts.Helvetica},
            {"ArialBlack-Bold", StandardFonts.HelveticaBold},
            {"ArialBlack-BoldItalic", StandardFonts.HelveticaBoldItalic},
            {"ArialBlack-Italic", StandardFonts.HelveticaItalic},
            {"Arial-Black", StandardFonts.Helvetica},
            {"Arial-Black-Bold", StandardFonts.HelveticaBold},
            {"Arial-Black-BoldItalic", StandardFonts.HelveticaBoldItalic},
            {"Arial-Black-Italic", StandardFonts.HelveticaItalic},
            {"Arial", StandardFonts.Helvetica},
            {"Arial-Bold", StandardFonts.HelveticaBold},
            {"Arial-BoldItalic", StandardFonts.HelveticaBoldItalic},
            {"Arial-Italic", StandardFonts.HelveticaItalic},
            {"Arial-BoldItalicMT", StandardFonts.HelveticaBoldItalic},
            {"Arial-BoldMT", StandardFonts.HelveticaBold},
            {"Arial-ItalicMT", StandardFonts.HelveticaItalic},
            {"ArialMT", StandardFonts.Helvetica},
            {"Courier-BoldItalic", StandardFonts.CourierBoldItalic},
            {"Courier-Italic", StandardFonts.CourierItalic},
            {"CourierNew", StandardFonts.Courier},
            {"CourierNew-Bold", StandardFonts.CourierBold},
            {"CourierNew-BoldItalic", StandardFonts.CourierBoldItalic},
            {"CourierNew-Italic", StandardFonts.CourierItalic},
            {"CourierNewPS-BoldItalicMT", StandardFonts.CourierBoldItalic},
            {"CourierNewPS-BoldMT", StandardFonts.CourierBold},
            {"CourierNewPS-ItalicMT", StandardFonts.CourierItalic},
            {"CourierNewPSMT", StandardFonts.Courier},
            {"Helvetica-BoldItalic", StandardFonts.HelveticaBoldItalic},
            {"Helvetica-Italic", StandardFonts.HelveticaItalic},
            {"Symbol-Bold", StandardFonts.Symbol},
            {"Symbol-BoldItalic", StandardFonts.Symbol},
            {"Symbol-Italic", StandardFonts.Symbol},
            {"TimesNewRoman", StandardFonts.Times},
            {"TimesNewRoman-Bold", StandardFonts.TimesBold},
            {"TimesNewRoman-BoldItalic", StandardFonts.TimesBoldItalic},
            {"TimesNewRoman-Italic", StandardFonts.TimesItalic},
            {"TimesNewRomanPS", StandardFonts.Times},
            {"TimesNewRomanPS-Bold", StandardFonts.TimesBold},
            {"TimesNewRomanPS-BoldItalic", StandardFonts.TimesBoldItalic},
            {"TimesNewRomanPS-BoldItalicMT", StandardFonts.TimesBoldItalic},
            {"TimesNewRomanPS-BoldMT", StandardFonts.TimesBold},
            {"TimesNewRomanPS-Italic", StandardFonts.TimesItalic},
            {"TimesNewRomanPS-ItalicMT", StandardFonts.TimesItalic},
            {"TimesNewRomanPSMT", StandardFonts.Times},
            {"TimesNewRomanPSMT-Bold", StandardFonts.TimesBold},
            {"TimesNewRomanPSMT-BoldItalic", StandardFonts.TimesBoldItalic},
            {"TimesNewRomanPSMT-Italic", StandardFonts.TimesItalic},
        };

        #region helper classes

        /// <summary>
        /// One entry of s_FontNamePatterns: a substring and the attributes it implies; a null
        /// attribute means the rule leaves that value alone.
        /// </summary>
        private class StyleRule
        {
            public string Suffix;
            public FontWeight? Weight;
            public FontStretch? Stretch;
            public bool? Italic;

            public StyleRule(string suffix, FontWeight? weight, FontStretch? stretch, bool? italic)
            {
                this.Suffix = suffix;
                this.Weight = weight;
                this.Stretch = stretch;
                this.Italic = italic;
            }
        }

        /// <summary>
        /// Per-code glyph data cached by FontRenderer.GetGlyph and shared by all layouts using that
        /// renderer. Width is the advance used by horizontal layout and Height the advance used by
        /// vertical layout; Code and CodeLength are what ToPdfString writes back.
        /// </summary>
        internal class GlyphInfo2
        {
            public uint Code;
            /// <summary>
            /// Set by GetGlyph after CreateGlyph, from the length of the first read of this code.
            /// </summary>
            public int CodeLength;
            /// <summary>
            /// Null or empty text is written as "?" by TextLayout2.GetText.
            /// </summary>
            public string Unicode;

            public float Width;

            /// <summary>
            /// If this is Unicode code for a space character
            /// </summary>
            public bool IsWordSpace;

            public float Height;
            /// <summary>
            /// Vertical layout places the glyph across the column from -Bearing to -Bearing +
            /// Width.
            /// </summary>
            public float Bearing;
            public float Ascent;

            public uint GlyphIndex;
            public ushort CharIndex;

            public float Scale;

            public float Rise;

            public RectangleF GlyphBounds;
        }
        internal class NamedValue
        {
            public string Text;
        }
        internal abstract partial class FontRenderer
        {
            /// <summary>
            /// Initial length of the per-glyph work arrays; EnsureCapacity replaces them with
            /// larger ones when needed.
            /// </summary>
            private const int c_CodeWidthsSize = 100;
            /// <summary>
            /// The font whose descriptor supplies the default metrics in GetMetrics.
            /// </summary>
            public readonly Font Owner;

            protected ushort[] glyphIds = new ushort[c_CodeWidthsSize];
            protected string[] unicodes = new string[c_CodeWidthsSize];
            protected float[] advances = new float[c_CodeWidthsSize];
            /// <summary>
            /// Glyph cache keyed by code value alone, so codes of different byte lengths with the
            /// same value share one entry.
            /// </summary>
            private Dictionary<uint, GlyphInfo2> dictPdfCode2Glyph = new Dictionary<uint, GlyphInfo2>();
            /// <summary>
            /// Computed once by ComputeBounds on first access to Bounds.
            /// </summary>
            private RectangleF? _bounds;

            public FontRenderer(Font f)
            {
                Owner = f;
            }

            /// <summary>
            /// Union of the boxes of all glyphs that parse to a non-empty result, scaled by
            /// CharSpaceToEmX on both axes; empty when none does. The rectangle's Y holds the top,
            /// and its height is top minus bottom.
            /// </summary>
            protected static RectangleF GetCffBounds(CffTable cff)
            {
                float left = float.MaxValue;
                float right = float.MinValue;
                float bottom = float.MaxValue;
                float top = float.MinValue;

                bool hasGlyphs = false;
                foreach (var glyphProgram in cff.CharStrings)
                {
                    // Null glyphs and glyphs that parse to nothing add nothing to the box.
                    if (glyphProgram == null || glyphProgram.ParseSafe(cff).Length == 0)
                        continue;

                    hasGlyphs = true;
                    left = Math.Min(left, glyphProgram.XMin);
                    right = Math.Max(right, glyphProgram.XMax);
                    bottom = Math.Min(bottom, glyphProgram.YMin);
                    top = Math.Max(top, glyphProgram.YMax);
                    // Only the extents are needed, so each parsed outline is released right after
                    // its box is read.
                    glyphProgram.DropOutline(cff);
                }
                if (!hasGlyphs)
                    return RectangleF.Empty;

                return new RectangleF(left * cff.CharSpaceToEmX, 
                    top * cff.CharSpaceToEmX, 
                    (right - left) * cff.CharSpaceToEmX, 
                    (top - bottom) * cff.CharSpaceToEmX);
            }

            /// <summary>
            /// Same union over the Type1 glyphs, scaled by ScaleX on both axes with Y holding the
            /// top; no glyphs gives an empty rectangle.
            /// </summary>
            protected static RectangleF GetType1Bounds(Type1Font font)
            {
                if (font.Glyphs.Length == 0)
                    return RectangleF.Empty;

                float left = float.MaxValue;
                float right = float.MinValue;
                float bottom = float.MaxValue;
                float top = float.MinValue;

                for (int i = 0; i < font.Glyphs.Length; i++)
                {
                    var gl = font.Glyphs[i];
                    left = Math.Min(left, gl.Left);
                    right = Math.Max(right, gl.Right);
                    bottom = Math.Min(bottom, gl.Bottom);
                    top = Math.Max(top, gl.Top);
                }

                return new RectangleF(left * font.ScaleX, top * font.ScaleX, 
                    (right - left) * font.ScaleX, 
                    (top - bottom) * font.ScaleX);
            }

            /// <summary>
            /// Box of one CFF glyph in the same top-based form; an id past the end, a null program
            /// or an empty parse give an empty rectangle.
            /// </summary>
            protected static RectangleF GetCffGlyphBounds(CffTable cff, ushort glyphId)
            {
                if (glyphId >= cff.CharStrings.Length)
                    return RectangleF.Empty;

                CffTable.CharString glyphProgram = cff.CharStrings[glyphId];
                if (glyphProgram == null)
                    return RectangleF.Empty;
                if (glyphProgram.ParseSafe(cff).Length == 0)
                    return RectangleF.Empty;

                var rect = new RectangleF(
                    glyphProgram.XMin * cff.CharSpaceToEmX, 
                    glyphProgram.YMax * cff.CharSpaceToEmX, 
                    (glyphProgram.XMax - glyphProgram.XMin) * cff.CharSpaceToEmX, 
                    (glyphProgram.YMax - glyphProgram.YMin) * cff.CharSpaceToEmX);

                glyphProgram.DropOutline(cff);

                return rect;
            }

            /// <summary>
            /// Type1 counterpart for one glyph; a null glyph gives an empty rectangle.
            /// </summary>
            protected static RectangleF GetType1GlyphBounds(Type1Font font, ushort glyphId)
            {
                var glyph = font.Glyphs[glyphId];
                if (glyph == null)
                    return RectangleF.Empty;
                return new RectangleF(glyph.Left * font.ScaleX, glyph.Top * font.ScaleX, 
                    (glyph.Right - glyph.Left) * font.ScaleX, 
                    (glyph.Top - glyph.Bottom) * font.ScaleX);
            }

            /// <summary>
            /// Maps a one-byte code to the character with the same value as a one-character string;
            /// codes below 0x20 give null.
            /// </summary>
            protected static string ToChar(byte code)
            {
                if (code < 0x20)
                    return null;
                return new string((char)code, 1);
            }

            /// <summary>
            /// Sums the Count of each string element from startIndex to the end; numeric elements
            /// add nothing.
            /// </summary>
            protected static int CountCodes(PdfArray tj, int startIndex)
            {
                int numCodeWords = 0;
                for (; startIndex < tj.Count; startIndex++)
                {
                    if (tj.TryGet(startIndex, out PdfString str, false))
                        numCodeWords += str.Count;
                }

                return numCodeWords;
            }

            /// <summary>
            /// Grows all five arrays together when glyphIds is too small. Old contents are not
            /// copied, so callers must refill the arrays after a call that grows them.
            /// </summary>
            protected void EnsureCapacity(int size)
            {
                if (glyphIds.Length >= size)
                    return;
                glyphIds = new ushort[size];
                unicodes = new string[size];
                advances = new float[size];
                offsets = new float[size];
                heights = new float[size];
            }

            /// <summary>
            /// Sized like the arrays above and reallocated together with them in EnsureCapacity.
            /// </summary>
            protected float[] offsets = new float[c_CodeWidthsSize];
            protected float[] heights = new float[c_CodeWidthsSize];

            /// <summary>
            /// Returns the cached glyph for a code or creates it once through CreateGlyph; a later
            /// call with the same code but another length gets the first glyph unchanged.
            /// </summary>
            public GlyphInfo2 GetGlyph(uint pdfCode, int pdfCodeLength)
            {
                if (dictPdfCode2Glyph.TryGetValue(pdfCode, out var glyph))
                    return glyph;

                glyph = this.CreateGlyph(pdfCode, pdfCodeLength);

                glyph.CodeLength = pdfCodeLength;

                dictPdfCode2Glyph.Add(pdfCode, glyph);

                return glyph;
            }

            protected abstract RectangleF ComputeBounds();

            protected abstract GlyphInfo2 CreateGlyph(uint pdfCode, int pdfCodeLength);

            /// <summary>
            /// All three start at zero and take the descriptor's values when one exists;
            /// Font.GetMetrics then applies its fallbacks to any zeros.
            /// </summary>
            public virtual void GetMetrics(out float ascent, out float descent, out float capHeight)
            {
                ascent = 0f;
                descent = 0f;
                capHeight = 0f;

                var fd = Owner.GetFontDescriptor();
                if (fd != null)
                    fd.GetMetrics(out ascent, out descent, out capHeight);
            }

            public abstract void Draw(GcGraphics g, int fontSize, Color color, Matrix3x2 textMatrix);

            public abstract void DrawPath(IPath path, int fontSize);

            public RectangleF Bounds
            {
                get
                {
                    if (!_bounds.HasValue)
                        _bounds = ComputeBounds();
                    return _bounds.Value;
                }
            }

            /// <summary>
            /// False by default; subclasses can report that they use vertical metrics.
            /// </summary>
            public virtual bool UsesVerticalMetrics
            {
                get
                {
                    return false;
                }
            }

            public abstract string GetDescription();

            public abstract void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray args);

            /// <summary>
            /// Returns the live cache itself, so callers see later additions.
            /// </summary>
            public Dictionary<uint, GlyphInfo2> Glyphs
            {
                get { return this.dictPdfCode2Glyph; }
            }
        }

        /// <summary>
        /// One layout entry: Glyph is null for a numeric adjustment, whose Advance holds the
        /// converted amount; Offset holds extra character and word spacing.
        /// </summary>
        internal class PositionedGlyph
        {
            public float Advance;
            public float Offset;
            public GlyphInfo2 Glyph;
        }

        /// <summary>
        /// Ordered entries from one text array, with the matrix applied to every quad corner and
        /// the renderer that produced the glyphs. Width sums add Advance plus Offset of each entry,
        /// so spacing and adjustments shift all later positions.
        /// </summary>
        internal abstract class TextLayout2 : List<PositionedGlyph>
        {
            public Matrix3x2 Matrix;
            public FontRenderer Renderer;

            public abstract GrapeCity.Documents.Common.Quadrilateral GetQuad();
            public abstract GrapeCity.Documents.Common.Quadrilateral GetQuad(int startIndex, int numCodeWords);
            public abstract TextLayout2 Clone();
            public abstract GrapeCity.Documents.Common.Quadrilateral GetQuadAt(int index);

            /// <summary>
            /// Re-encodes a range as PDF: a plain string when the range has no adjustment entries,
            /// otherwise an array of numbers and strings. Example: glyph A, an adjustment of 0.25
            /// and glyph B give [&lt;A&gt; -250 &lt;B&gt;]. Offsets are not written out.
            /// </summary>
            public IPdfObject ToPdfObject(int startIndex, int numCodeWords)
            {
                if (FindIndex(startIndex, numCodeWords, x => x.Glyph == null) >= 0)
                {
                    // we must output word offsets
                    var arr = new PdfArray();
                    int i = startIndex, endIndex = startIndex + numCodeWords;
                    while (i < endIndex)
                    {
                        // Each adjustment in a run is written as its own number; runs are not
                        // merged.
                        while (i < endIndex && this[i].Glyph == null)
                        {
                            arr.Add(new PdfNumber(-this[i].Advance * 1000f));
                            ++i;
                        }
                        if (i < endIndex)
                        {
                            // Consecutive glyph entries are gathered into one string.
                            int idxOfTextStart = i;
                            do
                            {
                                ++i;
                            } while (i < endIndex && this[i].Glyph != null);

                            arr.Add(ToPdfString(idxOfTextStart, i - idxOfTextStart));
                        }
                    }

                    return arr;
                }
                return ToPdfString(startIndex, numCodeWords);
            }

            /// <summary>
            /// Writes each code big-endian in exactly CodeLength bytes: code 0x1234 with length 2
            /// gives 0x12, 0x34, and with length 1 only 0x34. Every entry in the range must have a
            /// glyph.
            /// </summary>
            private PdfString ToPdfString(int startIndex, int numCodeWords)
            {
                int numBytes = 0;
                for (int i = startIndex; i < startIndex + numCodeWords; i++)
                    numBytes += this[i].Glyph.CodeLength;

                byte[] ba = new byte[numBytes];
                int ind = startIndex;
                int baIndex = 0;
                for (; ind < startIndex + numCodeWords; ind++)
                {
                    var cw = this[ind];
                    uint pdfCode = cw.Glyph.Code;
                    int pdfCodeLength = cw.Glyph.CodeLength;
                    int shift = (pdfCodeLength - 1) * 8;
                    for (int progress = 0; progress < pdfCodeLength; progress++)
                    {
                        ba[baIndex] = (byte)((pdfCode >> shift) & 0xFF);
                        shift -= 8;
                        ++baIndex;
                    }
                }
                return new PdfString(ba);
            }

            /// <summary>
            /// Total advance of the layout including spacing offsets and adjustments, before Matrix
            /// is applied.
            /// </summary>
            public float GetTotalWidth()
            {
                float sum = 0f;
                for (int idx = 0; idx < Count; idx++)
                {
                    sum += this[idx].Advance + this[idx].Offset;
                }
                return sum;
            }

            /// <summary>
            /// Same sum over a range, which must lie within the list.
            /// </summary>
            public float GetWidth(int startCodeWordIndex, int numCodeWords)
            {
                float sum = 0f;
                for (int idx = startCodeWordIndex; idx < startCodeWordIndex + numCodeWords; idx++)
                {
                    sum += this[idx].Advance + this[idx].Offset;
                }
                return sum;
            }

            /// <summary>
            /// Concatenates the glyphs' Unicode text, skipping adjustment entries and writing "?"
            /// for glyphs without text.
            /// </summary>
            public string GetText()
            {
                StringBuilder unicodeStr = new StringBuilder();
                foreach (PositionedGlyph g in this)
                {
                    if (g.Glyph != null)
                    {
                        if (string.IsNullOrEmpty(g.Glyph.Unicode))
                            unicodeStr.Append("?");
                        else
                            unicodeStr.Append(g.Glyph.Unicode);
                    }
                }
                return unicodeStr.ToString();
            }
        }

        /// <summary>
        /// Horizontal layout: positions run along x from 0, and each quad spans from Ascent above
        /// to Descent below the baseline.
        /// </summary>
        internal class HorizontalLayout : TextLayout2
        {
            #region fields

            public float Ascent;
            public float Descent;

            #endregion

            #region implementing abstract methods

            /// <summary>
            /// x starts at the width sum of the entries before startIndex; widths 0.5, 0.25 and 0.5
            /// with startIndex 1 and count 2 give x from 0.5 to 1.25. Corners are passed
            /// bottom-left, top-left, top-right, bottom-right before transform.
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuad(int startIndex, int numCodeWords)
            {
                float initialCaretPosX = GetWidth(0, startIndex);

                var drawTextCaretOrigin = new PointF(initialCaretPosX, Ascent);
                var drawTextEnd = new PointF(initialCaretPosX, -Descent);

                var advanceThroughString = GetWidth(startIndex, numCodeWords);
                var drawTextBaselineEnd = new PointF(initialCaretPosX + advanceThroughString, Ascent);
                var drawTextEndP = new PointF(drawTextBaselineEnd.X, -Descent);

                return new Quadrilateral(
                    Matrix.Transform(drawTextEnd),
                    Matrix.Transform(drawTextCaretOrigin),
                    Matrix.Transform(drawTextBaselineEnd),
                    Matrix.Transform(drawTextEndP)
                    );
            }

            /// <summary>
            /// Whole-layout version, with x running from 0 to the total width.
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuad()
            {
                var drawTextCaretOrigin = new PointF(0, Ascent);
                var drawTextEnd = new PointF(0, -Descent);

                var advanceThroughString = GetTotalWidth();
                var drawTextBaselineEnd = new PointF(advanceThroughString, Ascent);
                var drawTextEndP = new PointF(drawTextBaselineEnd.X, -Descent);

                return new Quadrilateral(
                Matrix.Transform(drawTextEnd),
                Matrix.Transform(drawTextCaretOrigin),
                Matrix.Transform(drawTextBaselineEnd),
                Matrix.Transform(drawTextEndP)
                );
            }

            /// <summary>
            /// Copies the settings but no entries, so the clone starts empty.
            /// </summary>
            public override TextLayout2 Clone()
            {
                return new HorizontalLayout
                {
                    Ascent = Ascent,
                    Descent = Descent,
                    Renderer = Renderer,
                    Matrix = Matrix
                };
            }

            #endregion

            /// <summary>
            /// Quad of the single entry at index, using its own Advance plus Offset; for an
            /// adjustment entry this covers the gap it makes.
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuadAt(int index)
            {
                float initialCaretPosX = GetWidth(0, index);

                var drawTextCaretOrigin = new PointF(initialCaretPosX, Ascent);
                var drawTextEnd = new PointF(initialCaretPosX, -Descent);

                var drawTextBaselineEnd = new PointF(initialCaretPosX + this[index].Advance + this[index].Offset, Ascent);
                var drawTextEndP = new PointF(drawTextBaselineEnd.X, -Descent);

                return new Quadrilateral(
                    Matrix.Transform(drawTextEnd),
                    Matrix.Transform(drawTextCaretOrigin),
                    Matrix.Transform(drawTextBaselineEnd),
                    Matrix.Transform(drawTextEndP)
                );
            }
        }

        /// <summary>
        /// Vertical layout: positions run along y from 0, and Left and Right give the extent across
        /// the column found by LayoutVertical.
        /// </summary>
        internal class VerticalLayout : TextLayout2
        {
            #region fields

            public float Left;
            public float Right;

            #endregion

            #region implementing abstract methods

            /// <summary>
            /// Like the horizontal clone, copies the settings but no entries.
            /// </summary>
            public override TextLayout2 Clone()
            {
                return new VerticalLayout
                {
                    Left = Left,
                    Right = Right,
                    Renderer = Renderer,
                    Matrix = Matrix
                };
            }

            /// <summary>
            /// y runs from the width sum before startCodeWordIndex to that sum plus the range's
            /// own; corners are passed as (Left, end), (Left, start), (Right, start), (Right, end).
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuad(int startCodeWordIndex, int numCodeWords)
            {
                float initialCaretPosY = GetWidth(0, startCodeWordIndex);

                var drawTextCaretOrigin = new PointF(Left, initialCaretPosY);
                var drawTextEnd = new PointF(Right, initialCaretPosY);

                var advanceThroughString = initialCaretPosY + GetWidth(startCodeWordIndex, numCodeWords);
                var drawTextBaselineEnd = new PointF(Right, advanceThroughString);
                var drawTextEndP = new PointF(Left, drawTextBaselineEnd.Y);

                return new Quadrilateral(
                    Matrix.Transform(drawTextEndP),
                    Matrix.Transform(drawTextCaretOrigin),
                    Matrix.Transform(drawTextEnd),
                    Matrix.Transform(drawTextBaselineEnd)
                );
            }

            /// <summary>
            /// Whole-layout version, with y running from 0 to the total width.
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuad()
            {
                var drawTextCaretOrigin = new PointF(Left, 0);
                var drawTextEnd = new PointF(Right, 0);

                var advanceThroughString = GetTotalWidth();
                var drawTextBaselineEnd = new PointF(Right, advanceThroughString);
                var drawTextEndP = new PointF(Left, drawTextBaselineEnd.Y);

                return new Quadrilateral(
                    Matrix.Transform(drawTextEndP),
                    Matrix.Transform(drawTextCaretOrigin),
                    Matrix.Transform(drawTextEnd),
                    Matrix.Transform(drawTextBaselineEnd)
                );
            }

            #endregion

            /// <summary>
            /// Single-entry counterpart along y, using the entry's Advance plus Offset.
            /// </summary>
            public override GrapeCity.Documents.Common.Quadrilateral GetQuadAt(int index)
            {
                float initialCaretPosY = GetWidth(0, index);

                var drawTextCaretOrigin = new PointF(Left, initialCaretPosY);
                var drawTextEnd = new PointF(Right, initialCaretPosY);

                var drawTextBaselineEnd = new PointF(Right, initialCaretPosY + this[index].Advance + this[index].Offset);
                var drawTextEndP = new PointF(Left, drawTextBaselineEnd.Y);

                return new Quadrilateral(
                    Matrix.Transform(drawTextEndP),
                    Matrix.Transform(drawTextCaretOrigin),
                    Matrix.Transform(drawTextEnd),
                    Matrix.Transform(drawTextBaselineEnd)
                );
            }
        }
        #endregion
    }
}
