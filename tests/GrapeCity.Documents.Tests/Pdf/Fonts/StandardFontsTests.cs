using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class StandardFontsTests
    {
        [Fact]
        public void StandardFontsStandForMetricCompatibleFonts()
        {
            var times = StandardFonts.Times;
            Assert.Same(times, StandardFonts.Times);
            Assert.Equal("Liberation Serif", times.FontFamilyName);
            // The font knows the BaseFont it is written under.
            var info = (StandardFonts.StandardFont)times.Tag;
            Assert.Equal("Times-Roman", info.BaseFont);
            Assert.Same(times, StandardFonts.ByName["Times-Roman"].Font);
            Assert.NotSame(times, StandardFonts.HelveticaBold);
        }

        /// <summary>
        /// A font that is not embedded and is named in the replacement table (ArialNarrow) is
        /// drawn with its standard font, not with a font found by family on the machine.
        /// </summary>
        [Fact]
        public void NonEmbeddedArialNarrowIsDrawnWithHelvetica()
        {
            var font = new GrapeCity.Documents.Pdf.Text.FontTrueType { BaseFont = "ArialNarrow" };
            Assert.Same(StandardFonts.Helvetica, font.FindNativeFont(new EldeRaDocument()));
        }
    }
}
