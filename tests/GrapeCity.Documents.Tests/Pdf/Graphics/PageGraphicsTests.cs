/*
 * Each Graphics of a page draws into its own content stream, which is added when the graphics is
 * disposed, and registers its fonts in the page's font resources. A second graphics turns Contents
 * from one stream into an array with the new stream last. It names its font F2 rather than reusing
 * F1 and keeps the earlier entries.
 */
using System.Drawing;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class PageGraphicsTests
    {
        [Fact]
        public void DrawingOnAPageAppendsContentAndFonts()
        {
            var page = Page.Create(new SizeF(612, 792));
            var dict = (IPdfDict)page.PdfObject;
            using (var g = page.Graphics)
                g.DrawString("Hello World", new TextFormat { Font = StandardFonts.Times, FontSize = 12 }, new PointF(72, 72));
            var contents = dict.Get<StreamPdfObject>(PdfName.Std.Contents);
            Assert.NotNull(contents);
            Assert.Matches(@"\(Hello World\)\s*Tj", Encoding.ASCII.GetString(contents.GetData()));
            // This font dictionary, read after the first draw, also holds F2 after the second
            // draw, so it is extended in place rather than replaced.
            var fonts = dict.Get<IPdfDict>(PdfName.Std.Resources).Get<IPdfDict>(PdfName.Std.Font);
            Assert.Equal("Times-Roman", fonts.Get<IPdfDict>(PdfName.GetOrCreate("F1")).GetName(PdfName.Std.BaseFont).Value);

            // A second graphics draws on top, in a second stream, and does not reuse the name F1.
            using (var g = page.Graphics)
                g.DrawString("Again", new TextFormat { Font = StandardFonts.Helvetica, FontSize = 10 }, new PointF(72, 100));
            var array = dict.Get<IPdfArray>(PdfName.Std.Contents);
            Assert.Equal(2, array.Array.Count);
            // The second graphics' stream is at index 1, and its Helvetica is selected as F2.
            Assert.Contains("/F2 10 Tf", Encoding.ASCII.GetString(((StreamPdfObject)array.Array[1]).GetData()));
            Assert.Equal("Helvetica", fonts.Get<IPdfDict>(PdfName.GetOrCreate("F2")).GetName(PdfName.Std.BaseFont).Value);
            Assert.Equal("Times-Roman", fonts.Get<IPdfDict>(PdfName.GetOrCreate("F1")).GetName(PdfName.Std.BaseFont).Value);

            // A graphics that draws nothing leaves the page as it was.
            page.Graphics.Dispose();
            Assert.Equal(2, dict.Get<IPdfArray>(PdfName.Std.Contents).Array.Count);
        }
    }
}
