/*
 * Draws one line of 12-point Times at (72, 72) through EldeRaGraphics into a bare content stream.
 * It then checks the font operator, the shown string, the text matrix and the font resource the
 * graphics builds.
 */
using System.Drawing;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class DrawStringTests
    {
        [Fact]
        public void HelloWorldInTimesOneInchFromTheTopLeft()
        {
            var ms = new MemoryStream();
            EldeRaGraphics g;
            // The content is read only after the using block has disposed the graphics.
            using (g = new EldeRaGraphics(new ContentWriter(null, ms, null, false), new SizeF(612, 792)))
                g.DrawString("Hello World", new TextFormat { Font = StandardFonts.Times, FontSize = 12 }, new PointF(72, 72));
            var content = Encoding.ASCII.GetString(ms.ToArray());
            Assert.Contains("/F1 12 Tf", content);
            Assert.Contains("(Hello World)", content);
            // The baseline lies the font's ascent below the top, 72 points from the top of the page.
            Assert.Matches(@"1 0 0 1 72 7(0\d|1\d)(\.\d+)? Tm", content);
            var fonts = g.BuildFontResources();
            var f1 = (GrapeCity.Documents.Pdf.Spec.IPdfDict)fonts.Dict[GrapeCity.Documents.Pdf.Spec.PdfName.GetOrCreate("F1")];
            Assert.Equal("Times-Roman", GrapeCity.Documents.Pdf.Spec.IPdfDictExt.GetName(f1, GrapeCity.Documents.Pdf.Spec.PdfName.Std.BaseFont).Value);
        }
    }
}
