/*
 * Checks font loading, glyph mapping, subsetting and kerning against the DejaVu Sans file at a
 * fixed system path, and a font collection built from its directory, so the tests need that font
 * installed. Tables are created on demand by tag, and each test passes the tags of the tables it
 * reads, such as cmap for MapChar and hmtx for widths.
 */
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Fonts
{
    public class FontTests
    {
        const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        [Fact]
        public void LoadsTrueTypeMetricsNamesAndGlyphMap()
        {
            var font = Font.FromFile(DejaVuSans, true);
            Assert.Equal("DejaVu Sans", font.FullFontName);
            Assert.Equal("DejaVu Sans", font.FontFamilyName);
            Assert.Equal(2048, font.UnitsPerEm);
            Assert.False(font.PostScript);
            // Both are expected to be positive, so the descender is reported as a distance below
            // the baseline rather than a negative coordinate.
            Assert.True(font.HorizontalAscender > 0 && font.HorizontalDescender > 0);

            var tables = font.CreateFontTables(TableTag.cmap, TableTag.hmtx, TableTag.post, TableTag.glyf);
            ushort a = tables.MapChar('A');
            Assert.NotEqual(0, a);
            Assert.Equal("A", tables.GetGlyphName(a));
            Assert.True(tables.TryGetGlyphIndex("A", out var byName) && byName == a);
            // A glyph of the font has an outline; an unmapped code point maps to .notdef.
            Assert.NotNull(tables.GlyphOutlines.Glyphs[a]);
            // U+10FFFD is a private-use code point that the font does not map, so it falls to
            // glyph 0.
            Assert.Equal(0, tables.MapChar(0x10FFFD));
            Assert.True(tables.GetGlyphWidth(a) > 0);
            Assert.True(font.ContainsCodePoint('A'));
            Assert.False(font.ContainsCodePoint(0x10FFFD));
        }

        [Fact]
        public void SubsetKeepsRequestedGlyphsAndIndices()
        {
            var font = Font.FromFile(DejaVuSans, true);
            var tables = font.CreateFontTables(TableTag.cmap, TableTag.hmtx, TableTag.glyf);
            ushort a = tables.MapChar('A');
            ushort b = tables.MapChar('B');
            int width = tables.GetGlyphWidth(a);

            // Only the glyph for 'A' is requested.
            var data = new FontWriter().GlyphsToArray(font, new HashSet<ushort> { a });
            // A single-glyph subset is expected to be under a quarter of the file's size.
            Assert.True(data.Length < new FileInfo(DejaVuSans).Length / 4);

            // Glyph indices are kept in the subset, so a and b still address the same slots: 'A'
            // keeps its outline and width, while 'B' has no outline.
            var sub = Font.FromArray(data, false);
            var st = sub.CreateFontTables(TableTag.hmtx, TableTag.glyf);
            Assert.Equal(font.UnitsPerEm, sub.UnitsPerEm);
            Assert.NotNull(st.GlyphOutlines.Glyphs[a]);
            Assert.Null(st.GlyphOutlines.Glyphs[b]);
            Assert.Equal(width, st.GetGlyphWidth(a));
        }

        [Fact]
        public void KernsPairsFromGposAndMovesTheLayoutsPen()
        {
            var font = Font.FromFile(DejaVuSans, true);
            var t = font.CreateFontTables(TableTag.cmap, TableTag.GPOS, TableTag.hmtx);
            short av = t.GlyphPositioning.GetKerning(t.MapChar('A'), t.MapChar('V'));
            // A negative value pulls V toward A.
            Assert.True(av < 0);

            var kerned = new TextLayout(72);
            kerned.Append("AV", new TextFormat { Font = font, FontSize = 20 });
            kerned.PerformLayout();
            var plain = new TextLayout(72);
            // Turning the kern feature off gives the unkerned width to compare against.
            plain.Append("AV", new TextFormat { Font = font, FontSize = 20, FontFeatures = new[] { new FontFeature(FeatureTag.kern, false) } });
            plain.PerformLayout();
            // The kerning value is in font units and scales by font size over units per em. For
            // example, -100 units at size 20 with 2048 units per em is -100 * 20 / 2048 ≈ -0.977,
            // compared to three decimals.
            Assert.Equal(plain.ContentWidth + av * 20f / font.UnitsPerEm, kerned.ContentWidth, 3);
        }

        [Fact]
        public void RejectsDataThatIsNoFont()
        {
            // Sixty-four zero bytes carry no recognisable font header.
            Assert.Throws<InvalidDataException>(() => Font.FromArray(new byte[64], false));
        }
    }
}

namespace GrapeCity.Documents.Tests.Drawing.Fonts
{
    public class FontCollectionTests
    {
        [Fact]
        public void FindsFamilyByStyleAndFallsBackForMissingCharacters()
        {
            var fc = new FontCollection();
            // More than four fonts are expected from the DejaVu directory.
            Assert.True(fc.RegisterDirectory("/usr/share/fonts/truetype/dejavu", false) > 4);

            var bold = fc.FindFamilyName("DejaVu Sans", true, false);
            Assert.True(bold.FontBold && !bold.FontItalic);
            // The lowercase name still finds the family, and without style arguments the regular
            // face is returned.
            var regular = fc.FindFamilyName("dejavu sans");
            Assert.False(regular.FontBold || regular.FontItalic);
            Assert.Null(fc.FindFamilyName("No Such Family"));

            // U+2200 (for all) is in DejaVu Sans; a font without it falls back to one that has it.
            var fallback = fc.ChooseFallbackFont(0x2200, null, false, false);
            Assert.True(fallback.ContainsCodePoint(0x2200));
            // No registered font has U+10FFFD, so no fallback is found.
            Assert.Null(fc.ChooseFallbackFont(0x10FFFD, null, false, false));

            // The system fonts stand in a metric-compatible family for a family they lack; a plain
            // collection does not.
            var arial = FontCollection.SystemFonts.FindFamilyName("Arial", true, false);
            // Any of these families is accepted, since the installed metric-compatible fonts vary
            // by system.
            Assert.Contains(arial.FontFamilyName, new[] { "Arial", "Liberation Sans", "Arimo", "DejaVu Sans" });
            Assert.True(arial.FontBold);
            Assert.Null(fc.FindFamilyName("Arial"));
            // Checked only when the Liberation Serif italic file is present.
            if (System.IO.File.Exists("/usr/share/fonts/truetype/liberation/LiberationSerif-Italic.ttf"))
            {
                var times = FontCollection.SystemFonts.FindFamilyName("Times New Roman", false, true);
                Assert.Equal("Liberation Serif", times.FontFamilyName);
                Assert.True(times.FontItalic && !times.FontBold);
            }
        }
    }
}
