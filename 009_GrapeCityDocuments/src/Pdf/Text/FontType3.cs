using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// A Type 3 font: each glyph is a content stream (CharProcs, by the glyph name the encoding
    /// gives a code), drawn in glyph space mapped to text space by FontMatrix; Widths are in glyph
    /// space, and the glyphs' resources are the font's Resources.
    /// </summary>
    public class FontType3 : FontSimple
    {
        private static readonly PdfName s_CharProcs = PdfName.GetOrCreate("CharProcs");
        private static readonly PdfName s_FontMatrix = PdfName.GetOrCreate("FontMatrix");
        private static readonly PdfName s_FontBBox = PdfName.GetOrCreate("FontBBox");

        private PageResources m_Resources;
        private bool m_ResourcesRead;

        internal FontType3(IPdfDict d) : base(d) { }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new FontType3((IPdfDict)null);

        /// <summary>Gets the matrix from glyph space to text space (0.001 0 0 0.001 0 0 when missing).</summary>
        internal Matrix3x2 FontMatrix
        {
            get
            {
                if (m_PdfObject.TryGet(s_FontMatrix, out IPdfArray a, true) && a.Count() >= 6)
                {
                    var v = new float[6];
                    for (int i = 0; i < 6; i++)
                        a.TryGetFloat(i, out v[i], true);
                    return new Matrix3x2(v[0], v[1], v[2], v[3], v[4], v[5]);
                }
                return new Matrix3x2(0.001f, 0, 0, 0.001f, 0, 0);
            }
        }

        /// <summary>Gets the resources of the glyphs' content streams (null when the font has none).</summary>
        internal PageResources Resources
        {
            get
            {
                if (!m_ResourcesRead)
                {
                    m_ResourcesRead = true;
                    if (m_PdfObject.TryGet(PdfName.Std.Resources, out IPdfDict d, true))
                        m_Resources = PageResources.Wrap(null, d);
                }
                return m_Resources;
            }
        }

        /// <summary>The resources of the glyphs (the same as <see cref="Resources"/>).</summary>
        internal PageResources d => Resources;

        /// <summary>Gets the content stream of the glyph a code names, or null.</summary>
        internal PdfStreamObjectBase GetCharProc(uint code)
        {
            var table = GetEncodingTable();
            string name = table?.GlyphNames[code & 0xFF];
            if (string.IsNullOrEmpty(name) || !m_PdfObject.TryGet(s_CharProcs, out IPdfDict procs, true))
                return null;
            return procs.Get<IPdfObject>(PdfName.GetOrCreate(name), true)?.Resolve() as PdfStreamObjectBase;
        }

        /// <summary>Gives each glyph's content stream to a check, until one fails.</summary>
        internal void VisitGlyphStreams(Func<Stream, bool> check)
        {
            if (!m_PdfObject.TryGet(s_CharProcs, out IPdfDict procs, true))
                return;
            foreach (var key in new List<PdfName>(procs.Dict.Keys))
            {
                if (procs.Get<IPdfObject>(key, true)?.Resolve() is PdfStreamObjectBase proc)
                {
                    using (Stream s = proc.GetStream())
                    {
                        if (s != null && !check(s))
                            return;
                    }
                }
            }
        }

        /// <summary>Type 3 glyphs are never drawn with another font.</summary>
        internal override bool IsStandardFontCandidate() => true;

        public override bool IsEmbedded => true;

        public override GrapeCity.Documents.Text.Font CreateNativeFont() => null;

        private protected override FontRenderer CreateRenderer(EldeRaDocument doc) => new Type3Renderer(this);

        /// <summary>The content of a glyph.</summary>
        internal sealed class Type3Glyph
        {
            public byte[] Content;
        }

        /// <summary>Draws the glyphs by running their content streams (through the renderer's DrawType3Glyph).</summary>
        internal sealed class Type3Renderer : FontRenderer
        {
            public readonly Matrix3x2 FontMatrix;
            private readonly Dictionary<uint, Type3Glyph> m_Glyphs = new Dictionary<uint, Type3Glyph>();

            public Type3Renderer(FontType3 owner) : base(owner)
            {
                FontMatrix = owner.FontMatrix;
            }

            private FontType3 Font3 => (FontType3)Owner;

            protected override RectangleF ComputeBounds()
            {
                if (Font3.m_PdfObject.TryGet(s_FontBBox, out IPdfArray a, true) && a.Count() >= 4)
                {
                    var v = new float[4];
                    for (int i = 0; i < 4; i++)
                        a.TryGetFloat(i, out v[i], true);
                    var p1 = Vector2.Transform(new Vector2(v[0], v[1]), FontMatrix);
                    var p2 = Vector2.Transform(new Vector2(v[2], v[3]), FontMatrix);
                    float left = Math.Min(p1.X, p2.X), right = Math.Max(p1.X, p2.X);
                    float bottom = Math.Min(p1.Y, p2.Y), top = Math.Max(p1.Y, p2.Y);
                    return new RectangleF(left, top, right - left, top - bottom);
                }
                return new RectangleF(0, DefaultAscent, 1f, DefaultAscent + DefaultDescent);
            }

            protected override GlyphInfo2 CreateGlyph(uint pdfCode, int pdfCodeLength)
            {
                var glyph = new GlyphInfo2();
                glyph.Code = pdfCode;
                if (!Owner.TryGetUnicode(pdfCode, out glyph.Unicode))
                    glyph.Unicode = null;
                // A word space is a glyph that shows the space character (whatever its code).
                glyph.IsWordSpace = glyph.Unicode == " ";
                glyph.GlyphIndex = pdfCode;
                glyph.CharIndex = (ushort)pdfCode;
                // Widths are in glyph space: FontMatrix takes them to text space.
                if (Owner.TryGetWidth(pdfCode, out float width))
                    glyph.Width = width * FontMatrix.M11;
                glyph.Height = 1f;
                glyph.Ascent = DefaultAscent;
                return glyph;
            }

            /// <summary>The content of a code's glyph (an empty one when the font has none).</summary>
            public Type3Glyph GetType3Glyph(uint code)
            {
                if (!m_Glyphs.TryGetValue(code, out var glyph))
                {
                    glyph = new Type3Glyph();
                    var proc = Font3.GetCharProc(code);
                    if (proc != null)
                    {
                        using (Stream s = proc.GetStream())
                        {
                            if (s != null)
                            {
                                var ms = new MemoryStream();
                                s.CopyTo(ms);
                                glyph.Content = ms.ToArray();
                            }
                        }
                    }
                    m_Glyphs[code] = glyph;
                }
                return glyph;
            }

            public override string GetDescription() => "FontType3.Type3Renderer. BaseFont=[" + Owner.BaseFont + "]";

            /// <summary>Type 3 glyphs are drawn through their content streams, by ApplyPositioning.</summary>
            public override void Draw(GcGraphics g, int count, Color color, Matrix3x2 textMatrix)
            {
            }

            /// <summary>Type 3 glyphs have no outlines of their own to add to a path.</summary>
            public override void DrawPath(IPath path, int count)
            {
            }

            /// <summary>
            /// Runs each glyph's content at the current text position, then moves the text position
            /// by its width plus the spacing; numbers move back by thousandths of text space.
            /// </summary>
            public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array)
            {
                var state = renderer.d;
                float size = state.bn;
                float scaling = state.HorizontalScaling / 100f;
                for (int position = 0; position < array.Count; ++position)
                {
                    if (((IPdfArray)array).TryGet(position, out PdfString str, false))
                    {
                        int offset = 0;
                        while (Owner.TryReadGlyph(str, ref offset, out GlyphInfo2 glyph))
                        {
                            if (state.TextMode != TextRenderingMode.Invisible)
                                renderer.DrawType3Glyph(this, GetType3Glyph(glyph.Code));
                            float advance = glyph.Width * size + state.CharSpacing + (glyph.IsWordSpace ? state.WordSpacing : 0f);
                            renderer.MoveTextX(advance * scaling);
                        }
                    }
                    else if (((IPdfArray)array).TryGetFloat(position, out float adjustment, true))
                    {
                        renderer.MoveTextX(-adjustment / 1000f * size * scaling);
                    }
                }
            }
        }
    }
}
