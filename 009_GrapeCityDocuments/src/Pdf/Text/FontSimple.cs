using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// A simple font (Type1, TrueType, MMType1): one-byte codes, widths by code (FirstChar,
    /// Widths), an encoding from codes to glyph names, and a font descriptor.
    /// </summary>
    public class FontSimple : Font
    {
        private static readonly PdfName s_FirstChar = PdfName.GetOrCreate("FirstChar");
        private static readonly PdfName s_LastChar = PdfName.GetOrCreate("LastChar");
        private static readonly PdfName s_Widths = PdfName.GetOrCreate("Widths");
        private static readonly PdfName s_MissingWidth = PdfName.GetOrCreate("MissingWidth");

        private FontDescriptor m_Descriptor;
        private EncodingBase m_Encoding;
        private bool m_EncodingRead;
        private float?[] m_Widths;

        internal FontSimple(IPdfDict d) : base(d) { }

        internal FontSimple(PdfName subtype) : base(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Font);
            m_PdfObject.Set(PdfName.Std.Subtype, subtype);
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new FontSimple((IPdfDict)null);

        /// <summary>Gets or sets the font descriptor.</summary>
        public FontDescriptor Descriptor
        {
            get => FontDescriptor.Of(m_PdfObject, ref m_Descriptor);
            set
            {
                m_Descriptor = value;
                m_PdfObject.Set(PdfName.Std.FontDescriptor, value);
            }
        }

        /// <summary>Gets or sets the encoding (a name or an encoding dictionary); null when there is none.</summary>
        internal EncodingBase FontEncoding
        {
            get
            {
                if (!m_EncodingRead)
                {
                    m_EncodingRead = true;
                    m_Encoding = PdfObjectHelper.Get<EncodingBase, IPdfObject>(m_PdfObject, PdfName.Std.Encoding, null, EncodingBase.Wrap);
                }
                return m_Encoding;
            }
            set
            {
                m_EncodingRead = true;
                m_Encoding = value;
                m_PdfObject.Set(PdfName.Std.Encoding, (IPdfObject)value);
            }
        }

        /// <summary>The table of the encoding; for a font without one, the standard encoding (or none for a symbolic font).</summary>
        internal GlyphEncodingTable GetEncodingTable()
        {
            var encoding = FontEncoding;
            if (encoding != null)
                return encoding.GetEncodingTable();
            var fd = Descriptor;
            bool symbolic = fd != null && fd.Flags.HasValue && (fd.Flags.Value & FontDescriptorFlags.Symbolic) != 0 && (fd.Flags.Value & FontDescriptorFlags.Nonsymbolic) == 0;
            if (symbolic || BaseFont == "Symbol" || BaseFont == "ZapfDingbats")
                return null;
            return NamedEncodingBase.StandardEncodingWrapper.Instance.GetEncodingTable();
        }

        /// <summary>The widths by code, in thousandths of text space, read once from FirstChar and Widths.</summary>
        private float?[] Widths
        {
            get
            {
                if (m_Widths == null)
                {
                    m_Widths = new float?[256];
                    int first = m_PdfObject.GetInt(s_FirstChar, 0);
                    if (m_PdfObject.TryGet(s_Widths, out IPdfArray widths, true))
                    {
                        int n = widths.Count();
                        for (int i = 0; i < n && first + i < 256; i++)
                        {
                            if (first + i >= 0 && widths.TryGetFloat(i, out float w, true))
                                m_Widths[first + i] = w;
                        }
                    }
                }
                return m_Widths;
            }
        }

        internal override bool TryGetWidth(uint code, out float width)
        {
            if (code < 256 && Widths[code].HasValue)
            {
                width = Widths[code].Value;
                return true;
            }
            var fd = Descriptor;
            if (fd != null && fd.PdfObject is IPdfDict d && d.TryGetFloat(s_MissingWidth, out width))
                return true;
            width = 0f;
            return false;
        }

        /// <summary>Sets the width of a code, and writes FirstChar, LastChar and Widths anew.</summary>
        internal override bool TryAdjustWidth(uint code, float width)
        {
            if (code > 255)
                return false;
            var widths = Widths;
            widths[code] = width;
            int first = 0, last = 255;
            while (first < 256 && !widths[first].HasValue)
                first++;
            while (last >= 0 && !widths[last].HasValue)
                last--;
            var array = new PdfArray();
            for (int i = first; i <= last; i++)
                array.Add(new PdfNumber(widths[i] ?? 0f));
            m_PdfObject.Set(s_FirstChar, new PdfNumber(first));
            m_PdfObject.Set(s_LastChar, new PdfNumber(last));
            m_PdfObject.Set(s_Widths, array);
            return true;
        }

        internal override bool TryReadCode(PdfString s, ref int index, out uint code, out int codeLength)
        {
            if (index >= s.Count)
            {
                code = 0;
                codeLength = 0;
                return false;
            }
            code = s.Bytes[index++];
            codeLength = 1;
            return true;
        }

        /// <summary>An embedded font is drawn with its own program, not with a standard font.</summary>
        internal override bool IsStandardFontCandidate() => IsEmbedded;

        public override bool IsEmbedded => Descriptor != null && Descriptor.HasFontProgram;

        internal override ContentStreamSet UnderlyingFontData
        {
            get => Descriptor?.FontProgram;
            set
            {
                var fd = Descriptor;
                if (fd == null)
                {
                    if (value == null)
                        return;
                    Descriptor = fd = new FontDescriptor();
                }
                fd.FontProgram = value;
            }
        }

        /// <summary>Removes the font program, and the subset tag of the font's name.</summary>
        public override void RemoveEmbeddedData(EldeRaDocument doc)
        {
            var fd = Descriptor;
            if (fd != null && fd.HasFontProgram)
                BaseFont = fd.RemoveProgram(BaseFont);
        }

        public override FontDescriptor GetFontDescriptor() => Descriptor;

        /// <summary>
        /// The font of the embedded program (TrueType or OpenType data), or for a standard font
        /// not embedded the font of the machine that stands for it; else null.
        /// </summary>
        public override GrapeCity.Documents.Text.Font CreateNativeFont()
        {
            var font = Descriptor?.CreateProgramFont();
            if (font != null)
                return font;
            // A program the font loader does not read (a bare Type 1 or CFF) falls through to the
            // standard fonts.
            string baseFont = BaseFont;
            if (baseFont != null && StandardFonts.ByName.TryGetValue(baseFont, out var standard))
                return standard.Font;
            return null;
        }

        public override bool TryGetUnicode(uint pdfCode, out string unicode)
        {
            var toUnicode = ToUnicodeMap;
            if (toUnicode != null && toUnicode.TryGetText(pdfCode, out unicode) && !string.IsNullOrEmpty(unicode))
                return true;
            var table = GetEncodingTable();
            if (table != null && table.TryGetText(pdfCode, out unicode) && !string.IsNullOrEmpty(unicode))
                return true;
            // Without an encoding, printable codes stand for the characters of the same value.
            if (table == null && pdfCode >= 0x20 && pdfCode < 0x100)
            {
                unicode = new string((char)pdfCode, 1);
                return true;
            }
            unicode = null;
            return false;
        }

        public override bool TryGetPdfCode(string unicode, out uint pdfCode, out int pdfCodeLength)
        {
            var toUnicode = ToUnicodeMap;
            if (toUnicode != null && toUnicode.TryGetCode(unicode, out pdfCode, out pdfCodeLength))
                return true;
            var table = GetEncodingTable();
            if (table != null && table.TryGetCode(unicode, out pdfCode, out int used) && used == unicode.Length)
            {
                pdfCodeLength = 1;
                return true;
            }
            pdfCode = 0;
            pdfCodeLength = 0;
            return false;
        }

        private protected override FontRenderer CreateRenderer(EldeRaDocument doc)
        {
            var native = CreateNativeFont();
            bool embedded = native != null && IsEmbedded;
            if (native == null && doc != null)
                native = ResolveNativeFont(doc, false, true);
            return new SimpleFontRenderer(this, native, embedded);
        }

        /// <summary>
        /// Draws a simple font's codes with a font of the machine (its embedded program, or the one
        /// that stands for it): each code's glyph is found by its glyph name, its Unicode text, or
        /// for a symbolic TrueType font its code; advances are the font's Widths.
        /// </summary>
        private protected sealed class SimpleFontRenderer : FontRenderer
        {
            public readonly GrapeCity.Documents.Text.Font SourceFont;
            private readonly FontTables tables;

            /// <summary>Whether the font is drawn with its own embedded program (not a stand-in).</summary>
            private readonly bool Embedded;

            public SimpleFontRenderer(FontSimple owner, GrapeCity.Documents.Text.Font font, bool embedded) : base(owner)
            {
                SourceFont = font;
                Embedded = embedded;
                if (font != null)
                    tables = font.CreateFontTables(TableTag.cmap, TableTag.post, TableTag.hhea, TableTag.hmtx, TableTag.GlyfDraw, TableTag.CFF);
            }

            protected override RectangleF ComputeBounds()
            {
                var bbox = Owner.GetFontDescriptor()?.FontBBox;
                if (bbox.HasValue)
                {
                    var r = bbox.Value;
                    // As the other renderers' bounds: in ems, y up, the rectangle's Y its top edge.
                    return new RectangleF(r.X / 1000f, (r.Y + r.Height) / 1000f, r.Width / 1000f, r.Height / 1000f);
                }
                if (SourceFont != null)
                    return new RectangleF(0, SourceFont.AscentPdf / 1000f, 1f, (SourceFont.AscentPdf + SourceFont.DescentPdf) / 1000f);
                return new RectangleF(0, DefaultAscent, 1f, DefaultAscent + DefaultDescent);
            }

            /// <summary>
            /// The descriptor's metrics; a font without a descriptor (the standard 14) takes those
            /// of the font that stands for it.
            /// </summary>
            public override void GetMetrics(out float ascent, out float descent, out float capHeight)
            {
                if (Owner.GetFontDescriptor() == null && SourceFont != null)
                {
                    ascent = SourceFont.AscentPdf / 1000f;
                    descent = SourceFont.DescentPdf / 1000f;
                    capHeight = SourceFont.CapHeightPdf / 1000f;
                    return;
                }
                base.GetMetrics(out ascent, out descent, out capHeight);
            }

            protected override GlyphInfo2 CreateGlyph(uint pdfCode, int pdfCodeLength)
            {
                var owner = (FontSimple)Owner;
                var glyph = new GlyphInfo2();
                glyph.Code = pdfCode;
                if (!owner.TryGetUnicode(pdfCode, out glyph.Unicode))
                    glyph.Unicode = null;
                // A word space is a glyph that shows the space character (whatever its code).
                glyph.IsWordSpace = glyph.Unicode == " ";
                glyph.CharIndex = FindGlyph(owner, pdfCode, glyph.Unicode);
                glyph.GlyphIndex = glyph.CharIndex;
                if (owner.TryGetWidth(pdfCode, out float width))
                    glyph.Width = width / 1000f;
                else if (SourceFont != null)
                    glyph.Width = tables.GetGlyphWidth(glyph.CharIndex) / (float)SourceFont.UnitsPerEm;
                if (SourceFont != null)
                {
                    glyph.Scale = tables.GetGlyphWidth(glyph.CharIndex) / (float)SourceFont.UnitsPerEm;
                    glyph.Rise = tables.GetGlyphHeight(glyph.CharIndex) / (float)SourceFont.UnitsPerEm;
                    // The glyph's ink in ems (Y its top); a stand-in font's glyph is stretched to the PDF width.
                    if (tables.GlyfDrawData != null)
                        glyph.GlyphBounds = GetGlyphBounds(tables.GlyfDrawData, glyph.CharIndex, SourceFont.UnitsPerEm, Embedded || glyph.Scale <= 0f ? 1f : glyph.Width / glyph.Scale);
                    else if (tables.CompactFontData != null)
                        glyph.GlyphBounds = GetCffGlyphBounds(tables.CompactFontData, glyph.CharIndex);
                }
                glyph.Height = 1f;
                glyph.Ascent = DefaultAscent;
                return glyph;
            }

            /// <summary>
            /// The glyph of a code (PDF 1.7, 9.6.6.4): a font without an encoding (symbolic, as
            /// subsets are written) maps its codes in its own cmap, at 0xF000 + code in a (3,0) one
            /// or at the code; a font with one finds the glyph of the code's name (post), else of
            /// its Unicode text.
            /// </summary>
            private ushort FindGlyph(FontSimple owner, uint code, string unicode)
            {
                if (SourceFont == null)
                    return 0;
                var table = owner.GetEncodingTable();
                if (table == null || Embedded && owner.FontEncoding == null)
                {
                    ushort byCode = tables.MapChar(0xF000 + (int)code);
                    if (byCode == 0)
                        byCode = tables.MapChar((int)code);
                    if (byCode != 0 || table == null)
                        return byCode;
                }
                string name = table.GlyphNames[code & 0xFF];
                if (!string.IsNullOrEmpty(name) && name != ".notdef" && tables.TryGetGlyphIndex(name, out ushort byName) && byName != 0)
                    return byName;
                if (!string.IsNullOrEmpty(unicode))
                    return tables.MapChar(char.ConvertToUtf32(unicode, 0));
                return 0;
            }

            public override string GetDescription() => "FontSimple.SimpleFontRenderer. FontFamilyName=[" + (SourceFont?.FontFamilyName ?? Owner.BaseFont) + "]";

            public override void Draw(GcGraphics g, int count, Color color, Matrix3x2 textMatrix)
            {
                if (SourceFont != null)
                    g.DrawGlyphs(SourceFont, glyphIds, advances, unicodes, count, color, textMatrix);
            }

            public override void DrawPath(IPath path, int count)
            {
                if (SourceFont != null)
                    GlyphsRenderer.BuildGlyphsPath(path, SourceFont, glyphIds, advances, count);
            }

            /// <summary>
            /// Lays out a TJ array: each glyph advances by its width plus the character spacing (and
            /// the word spacing after code 32); numbers move back by thousandths of text space.
            /// </summary>
            public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array)
            {
                var state = renderer.d;
                float size = state.bn;
                float charSpacing = state.CharSpacing / size;
                float wordSpacing = state.WordSpacing / size;
                EnsureCapacity(CountCodes(array, 0));
                int index = 0;
                float total = 0f;
                for (int position = 0; position < array.Count; ++position)
                {
                    if (((IPdfArray)array).TryGet(position, out PdfString str, false))
                    {
                        int offset = 0;
                        while (Owner.TryReadGlyph(str, ref offset, out GlyphInfo2 glyph))
                        {
                            glyphIds[index] = glyph.CharIndex;
                            float advance = glyph.Width + charSpacing + (glyph.IsWordSpace ? wordSpacing : 0f);
                            advances[index] = advance;
                            unicodes[index] = glyph.Unicode;
                            total += advance;
                            ++index;
                        }
                    }
                    else if (((IPdfArray)array).TryGetFloat(position, out float adjustment, true))
                    {
                        float move = -adjustment / 1000f;
                        if (index > 0)
                            advances[index - 1] += move;
                        total += move;
                    }
                }
                if (state.TextMode != TextRenderingMode.Invisible)
                    renderer.DrawGlyph(this, index);
                renderer.MoveTextX(total * size * state.HorizontalScaling / 100f);
            }
        }
    }

    /// <summary>A Type 1 font (one of the standard 14 when it is not embedded).</summary>
    public class FontType1 : FontSimple
    {
        internal FontType1(IPdfDict d) : base(d) { }

        internal FontType1() : base(PdfName.Std.Type1) { }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new FontType1((IPdfDict)null);
    }

    /// <summary>A TrueType font.</summary>
    public class FontTrueType : FontSimple
    {
        internal FontTrueType(IPdfDict d) : base(d) { }

        internal FontTrueType() : base(PdfName.Std.TrueType) { }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new FontTrueType((IPdfDict)null);
    }

    /// <summary>A multiple master Type 1 font (an instance of it), read as a Type 1 font.</summary>
    public class MultipleMasterFont : FontType1
    {
        internal MultipleMasterFont(IPdfDict d) : base(d) { }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new MultipleMasterFont((IPdfDict)null);
    }
}
