using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;
using System.Numerics;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf
{
    public partial class EldeRaGraphics
    {
        private static readonly PdfName s_Font = PdfName.GetOrCreate("Font");
        private static readonly PdfName s_WinAnsiEncoding = PdfName.GetOrCreate("WinAnsiEncoding");

        /// <summary>The fonts drawn with, by the resource names the content uses for them.</summary>
        private readonly List<KeyValuePair<PdfName, GrapeCity.Documents.Text.Font>> m_Fonts = new List<KeyValuePair<PdfName, GrapeCity.Documents.Text.Font>>();

        /// <summary>Resource names the content must not give to its fonts (already used by the resources it joins).</summary>
        private HashSet<string> m_ReservedNames;

        /// <summary>Keeps a resource name from being given to a font this graphics draws with.</summary>
        internal void ReserveResourceName(string name)
        {
            (m_ReservedNames ??= new HashSet<string>()).Add(name);
        }

        /// <summary>Gets the resource name of a font, giving it the next free name (F1, F2...) at its first use.</summary>
        internal PdfName GetFontName(GrapeCity.Documents.Text.Font font)
        {
            foreach (var kv in m_Fonts)
                if (ReferenceEquals(kv.Value, font))
                    return kv.Key;
            PdfName name;
            int n = m_Fonts.Count + 1;
            do
                name = PdfName.GetOrCreate("F" + n++);
            while (IsFontNameTaken(name));
            m_Fonts.Add(new KeyValuePair<PdfName, GrapeCity.Documents.Text.Font>(name, font));
            return name;
        }

        /// <summary>
        /// Makes the Font entry of the resources of the content: each font used, under its name. A
        /// standard font is named by its BaseFont and not embedded; another font is named by its
        /// PostScript name as a TrueType font that the viewer finds on its machine. Text is encoded
        /// in WinAnsiEncoding.
        /// </summary>
        internal PdfDict BuildFontResources()
        {
            var fonts = new PdfDict();
            foreach (var kv in m_Fonts)
            {
                // An indirect object, as fonts are written (the page refers to it).
                var dict = new PdfDictObject();
                dict.Set(PdfName.Std.Type, s_Font);
                if (kv.Value.Tag is StandardFonts.StandardFont standard)
                {
                    dict.Set(PdfName.Std.Subtype, PdfName.Std.Type1);
                    dict.Set(PdfName.Std.BaseFont, PdfName.GetOrCreate(standard.BaseFont));
                }
                else
                {
                    dict.Set(PdfName.Std.Subtype, PdfName.Std.TrueType);
                    dict.Set(PdfName.Std.BaseFont, PdfName.GetOrCreate((kv.Value.PostScriptName ?? kv.Value.FullFontName ?? "Font").Replace(" ", string.Empty)));
                }
                dict.Set(PdfName.Std.Encoding, s_WinAnsiEncoding);
                fonts.Set(kv.Key, dict);
            }
            AddHandlerFontResources(fonts);
            return fonts;
        }

        /// <summary>
        /// Writes a glyph run with the PDF font its font's handler makes (drawn is set when it
        /// did); without the font handlers in the build nothing is written here.
        /// </summary>
        partial void WriteGlyphRunWithFontHandler(TextLayout textLayout, GlyphRun run, Matrix3x2 tm, ref bool drawn);

        /// <summary>Adds the PDF fonts of the font handlers used to the Font resources.</summary>
        partial void AddHandlerFontResources(PdfDict fonts);

        /// <summary>
        /// Begins a glyph run's text object: q, the fill colour, BT, the font at size 1 (the run's
        /// size is in the text matrix) and the text matrix.
        /// </summary>
        private void BeginGlyphRun(PdfName fontName, Color color, Matrix3x2 tm)
        {
            WriteOp("q");
            WriteColor(color, true);
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("BT");
            m_Writer.WriteName(fontName);
            m_Writer.WriteFloat(1f, 4);
            m_Writer.WriteOperator("Tf");
            WriteOp("Tm", tm.M11, tm.M12, tm.M21, tm.M22, tm.M31, tm.M32);
        }

        /// <summary>
        /// Draws a line of text with its top left corner at a point: the first baseline lies the
        /// font's ascent below it.
        /// </summary>
        public void DrawString(string text, TextFormat format, PointF point)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (format == null)
                throw new ArgumentNullException(nameof(format));
            var font = format.Font ?? throw new ArgumentException("The text format has no font.", nameof(format));
            // A font its handler writes (embedded, or not a standard font) goes through the layout's glyph runs.
            if (UsesFontHandler(font))
            {
                base.DrawString(text, format, point);
                return;
            }
            // The size in points: given in points, or in graphics units when the format says so.
            float sizeInUnits = format.FontSizeInGraphicUnits ? format.FontSize : format.FontSize * m_Resolution / 72f;
            float ascent = font.AscentPdf / 1000f * sizeInUnits;
            var m = ToPdfMatrix;
            var origin = ToPdf(new PointF(point.X, point.Y + ascent), m);
            float size = sizeInUnits * UnitInPoints();

            var name = GetFontName(font);
            WriteOp("q");
            WriteColor(format.ForeColor, true);
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("BT");
            m_Writer.WriteName(name);
            m_Writer.WriteFloat(size, 4);
            m_Writer.WriteOperator("Tf");
            WriteOp("Tm", 1, 0, 0, 1, origin.X, origin.Y);
            m_Writer.StartNewLine();
            m_Writer.WriteString(new PdfString(EncodeWinAnsi(text)));
            m_Writer.WriteOperator("Tj");
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("ET");
            WriteOp("Q");
        }

        /// <summary>
        /// Writes a run of a laid out text as PDF text (so that it can be extracted), not as glyph
        /// outlines: the run's font as a resource (a standard font by name), WinAnsi codes of each
        /// glyph's characters, and each glyph placed at its pen position from the layout (Td moves),
        /// so the viewer's widths for the font do not move the text. Runs filled with a brush,
        /// stroked or hollow are drawn as outlines by the base.
        /// </summary>
        protected override void InternalDrawGlyphRun(TextLayout textLayout, GlyphRun run, PointF baselineStart, Matrix3x2 transform)
        {
            var format = run.Format;
            var font = format?.Font;
            if (font == null || format.FillBrush != null || format.StrokePen != null || format.Hollow || run.Vertical)
            {
                base.InternalDrawGlyphRun(textLayout, run, baselineStart, transform);
                return;
            }
            float em = run.FontUnitsToSize * font.UnitsPerEm;
            if (!(em > 0f))
                return;
            float widthFactor = format.HasCharWidthFactor && !format.CharWidthFactorApplied ? format.CharWidthFactor : 1f;

            // Text space: x to the right, y up, one unit an em; placed at the run's baseline start.
            var toLayout = new Matrix3x2(em * widthFactor, 0, 0, -em, baselineStart.X, baselineStart.Y);
            float scale = 72f / m_Resolution;
            var toPdf = transform * Matrix3x2.CreateScale(scale) * new Matrix3x2(1, 0, 0, -1, 0, m_CanvasSize.Height * scale);
            var tm = toLayout * toPdf;

            // With a document, the font's handler may give the run its codes (an embedded font).
            bool drawn = false;
            WriteGlyphRunWithFontHandler(textLayout, run, tm, ref drawn);
            if (drawn)
                return;

            BeginGlyphRun(GetFontName(font), format.ForeColor, tm);

            // The pen position (in ems) of the last glyph written, and of the current glyph.
            float lastX = 0f, penX = 0f;
            int lastCodePoint = -1;
            float upem = font.UnitsPerEm;
            foreach (var g in run.Glyphs)
            {
                int count = 1 + Math.Max(0, g.ExtraCodePointCount);
                // A glyph after the first of a cluster that shows the same characters writes none.
                if (g.CodePointIndex != lastCodePoint)
                {
                    var text = textLayout.GetText(g.CodePointIndex, count);
                    if (!string.IsNullOrEmpty(text))
                    {
                        float x = penX + g.XPlacement / upem;
                        float y = g.YPlacement / upem;
                        WriteOp("Td", x - lastX, y);
                        m_Writer.StartNewLine();
                        m_Writer.WriteString(new PdfString(EncodeWinAnsi(text)));
                        m_Writer.WriteOperator("Tj");
                        // Td moves from the start of the last line; the vertical shift is undone
                        // with the next move.
                        lastX = x;
                        if (y != 0f)
                        {
                            WriteOp("Td", 0f, -y);
                        }
                    }
                    lastCodePoint = g.CodePointIndex;
                }
                penX += g.GlyphAdvance / upem;
            }
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("ET");
            WriteOp("Q");
        }

        private int m_MarkedContentDepth;

        /// <summary>
        /// Begins a marked-content sequence with a tag (BDC with the tag's properties inline, or
        /// BMC); each must be ended with <see cref="EndMarkedContent"/>.
        /// </summary>
        public void BeginMarkedContent(GrapeCity.Documents.Pdf.MarkedContent.TagBase tag)
        {
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));
            m_Writer.StartNewLine();
            m_Writer.WriteName(PdfName.GetOrCreate(tag.Name));
            var props = tag.GetProperties();
            if (props != null)
            {
                m_Writer.Write(props);
                m_Writer.WriteOperator("BDC");
            }
            else
            {
                m_Writer.WriteOperator("BMC");
            }
            m_MarkedContentDepth++;
        }

        /// <summary>Ends the marked-content sequence begun last (EMC).</summary>
        public void EndMarkedContent()
        {
            if (m_MarkedContentDepth <= 0)
                throw new InvalidOperationException("No marked content to end.");
            m_MarkedContentDepth--;
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("EMC");
        }

        /// <summary>Encodes text in WinAnsiEncoding (code page 1252); other characters become '?'.</summary>
        internal static byte[] EncodeWinAnsi(string text)
        {
            var bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c < 0x80 || (c >= 0xA0 && c <= 0xFF))
                    bytes[i] = (byte)c;
                else
                {
                    int k = Array.IndexOf(s_WinAnsi80, c);
                    bytes[i] = k >= 0 ? (byte)(0x80 + k) : (byte)'?';
                }
            }
            return bytes;
        }

        /// <summary>The characters of the codes 0x80 to 0x9F of WinAnsiEncoding ('\0' for none).</summary>
        private static readonly char[] s_WinAnsi80 =
        {
            '\u20AC', '\0', '\u201A', '\u0192', '\u201E', '\u2026', '\u2020', '\u2021', '\u02C6', '\u2030', '\u0160', '\u2039', '\u0152', '\0', '\u017D', '\0',
            '\0', '\u2018', '\u2019', '\u201C', '\u201D', '\u2022', '\u2013', '\u2014', '\u02DC', '\u2122', '\u0161', '\u203A', '\u0153', '\0', '\u017E', '\u0178',
        };
    }
}
