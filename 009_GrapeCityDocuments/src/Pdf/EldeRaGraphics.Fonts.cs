using System;
using System.Collections.Generic;
using System.Numerics;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf
{
    public partial class EldeRaGraphics
    {
        /// <summary>The PDF fonts made by font handlers, by the resource names the content uses for them.</summary>
        private readonly List<KeyValuePair<PdfName, GrapeCity.Documents.Pdf.Text.Font>> m_PdfFonts = new List<KeyValuePair<PdfName, GrapeCity.Documents.Pdf.Text.Font>>();

        /// <summary>Gets the resource name of a PDF font, giving it the next free name at its first use.</summary>
        private PdfName GetPdfFontName(GrapeCity.Documents.Pdf.Text.Font font)
        {
            foreach (var kv in m_PdfFonts)
                if (ReferenceEquals(kv.Value, font))
                    return kv.Key;
            PdfName name;
            int n = m_Fonts.Count + m_PdfFonts.Count + 1;
            do
                name = PdfName.GetOrCreate("F" + n++);
            while (IsFontNameTaken(name));
            m_PdfFonts.Add(new KeyValuePair<PdfName, GrapeCity.Documents.Pdf.Text.Font>(name, font));
            return name;
        }

        /// <summary>Whether a resource name is reserved or given to a font already (of either kind).</summary>
        private bool IsFontNameTaken(PdfName name)
        {
            if (m_ReservedNames != null && m_ReservedNames.Contains(name.AsString()))
                return true;
            return m_Fonts.Exists(kv => kv.Key == name) || m_PdfFonts.Exists(kv => kv.Key == name);
        }

        partial void AddHandlerFontResources(PdfDict fonts)
        {
            foreach (var kv in m_PdfFonts)
                fonts.Set(kv.Key, kv.Value.PdfObject);
        }

        /// <summary>
        /// Writes a run with the codes of its font's handler in the document: fonts other than the
        /// standard 14 (and those when they are embedded: StandardFontEmbedMode, PDF/A) get a PDF font of their own
        /// (embedded as the document's FontEmbedMode says), each glyph a code, and its text a
        /// ToUnicode entry. Each glyph is placed at its pen position from the layout (Td).
        /// </summary>
        /// <summary>
        /// Whether text in a font is written through its handler in the document: every font but
        /// the standard ones that are not embedded (those keep the plain path: named, WinAnsi codes).
        /// </summary>
        private bool UsesFontHandler(GrapeCity.Documents.Text.Font font)
        {
            var doc = Doc;
            if (doc == null || doc.FontHandlers == null)
                return false;
            return !(font.Tag is StandardFonts.StandardFont && doc.FontHandlers.GetFontHandler(font).ResolvedEmbedMode == FontEmbedMode.NotEmbed);
        }

        partial void WriteGlyphRunWithFontHandler(TextLayout textLayout, GlyphRun run, Matrix3x2 tm, ref bool drawn)
        {
            var font = run.Format.Font;
            if (!UsesFontHandler(font))
                return;
            FontBase embedder = Doc.FontHandlers.GetFontHandler(font).Embedder;
            var pdfFont = embedder.GetFont();
            var name = GetPdfFontName(pdfFont);

            BeginGlyphRun(name, run.Format.ForeColor, tm);

            float lastX = 0f, penX = 0f;
            float upem = font.UnitsPerEm;
            var code = new byte[4];
            // A right-to-left run holds its glyphs in logical order from its right end: they are
            // placed from the left last first.
            var glyphs = new List<GlyphInfo>(run.Glyphs);
            if (run.RightToLeft)
                glyphs.Reverse();
            foreach (var g in glyphs)
            {
                string text = g.ClusterStart ? textLayout.GetText(g.CodePointIndex, 1 + Math.Max(0, g.ExtraCodePointCount)) : null;
                GlyphEntry entry = embedder.ap(g.GlyphIndex, false) ?? embedder.aq(g.GlyphIndex, text, false);
                int length = 0;
                entry.WriteCode(code, ref length);
                float x = penX + g.XPlacement / upem;
                float y = g.YPlacement / upem;
                WriteOp("Td", x - lastX, y);
                m_Writer.StartNewLine();
                m_Writer.WriteString(new PdfString(code, 0, length) { Flags = PdfStringFlags.HexFormat });
                m_Writer.WriteOperator("Tj");
                lastX = x;
                if (y != 0f)
                    WriteOp("Td", 0f, -y);
                penX += g.GlyphAdvance / upem;
            }
            m_Writer.StartNewLine();
            m_Writer.WriteOperator("ET");
            WriteOp("Q");
            drawn = true;
        }
    }
}
