/*
 * Lays out "Hi you" in a rectangle with the base DrawString and checks that each glyph is shown by
 * its own Tj, so joining the one-character strings gives the text back. The font is set at size 1
 * and the text matrix carries the 12-point scale. The matrix places x at the rectangle's left and
 * y at a baseline below the rectangle's top.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class TextLayoutAsTextTests
    {
        [Fact]
        public void LaidOutTextIsWrittenAsTextGlyphByGlyph()
        {
            var ms = new MemoryStream();
            using (var g = new EldeRaGraphics(new ContentWriter(null, ms, null, false), new SizeF(612, 792)))
            {
                // The base DrawString into a rectangle lays the text out and draws its runs.
                g.DrawString("Hi you", new TextFormat { Font = StandardFonts.Times, FontSize = 12 }, new RectangleF(72, 72, 400, 100));
            }
            var content = Encoding.ASCII.GetString(ms.ToArray());
            Assert.Contains("/F1 1 Tf", content);
            Assert.Contains("BT", content);
            // Each match is one character between parentheses, the space included, so the six
            // matches make "Hi you".
            var shown = Regex.Matches(content, @"\((.)\)\s*Tj");
            var text = new StringBuilder();
            foreach (Match m in shown)
                text.Append(m.Groups[1].Value);
            Assert.Equal("Hi you", text.ToString());
            // The text matrix scales an em to 12 points, y up, placed below the top left corner.
            var tm = Regex.Match(content, @"([-\d.]+) 0 0 ([-\d.]+) ([-\d.]+) ([-\d.]+) Tm");
            Assert.True(tm.Success, content);
            Assert.Equal(12f, float.Parse(tm.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 2);
            Assert.Equal(12f, float.Parse(tm.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), 2);
            Assert.Equal(72f, float.Parse(tm.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture), 2);
            float y = float.Parse(tm.Groups[4].Value, System.Globalization.CultureInfo.InvariantCulture);
            // The top lies at 792 - 72 = 720, and the baseline must be 8 to 14 points below it,
            // between 706 and 712.
            Assert.InRange(y, 792 - 72 - 14, 792 - 72 - 8);
        }
    }
}
