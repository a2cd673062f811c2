using System.Drawing;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// A page drawn with the document's graphics is read by the operator model (paths and text
    /// shows where they were drawn, the page's text) and drawn on a bitmap where its graphics drew.
    /// </summary>
    public class PageRenderTests
    {
        [Fact]
        public void PageContentReadsBackAndRendersWhereItWasDrawn()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(100, 100));
            // Page graphics: y down from the top left, in points.
            page.Graphics.FillRectangle(new RectangleF(10, 10, 30, 20), Color.Red);
            page.Graphics.DrawLine(new PointF(50, 80), new PointF(90, 80), Color.Blue, 4);
            page.FlushGraphics();
            var back = page;

            var ops = OperatorListBuilder.Build(back, null, 72, 72, RenderOptions.Throw);
            var fill = ops.OfType<PathOperator>().First(p => p.Name == "f" || p.Name == "F" || p.Name == "f*");
            // In device space at 72 dpi the filled rectangle is where it was drawn.
            var bounds = fill.GetBounds().Value;
            Assert.Equal(10f, bounds.X, 1);
            Assert.Equal(10f, bounds.Y, 1);
            Assert.Equal(30f, bounds.Width, 1);

            var bitmap = new GcBitmap(100, 100, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                back.Draw(g, new RectangleF(0, 0, 100, 100), null, false, false, null, false, null);
            Assert.Equal(Color.Red.ToArgb(), (int)bitmap[25, 20]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[25, 50]);
            Assert.Equal(Color.Blue.ToArgb(), (int)bitmap[70, 80]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[70, 90]);
        }

        [Fact]
        public void TextShowsAreReadWithGlyphRuns()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(612, 792));
            page.Graphics.DrawString("Hello World", new TextFormat { Font = StandardFonts.Times, FontSize = 12 }, new PointF(72, 72));
            page.FlushGraphics();
            var ops = OperatorListBuilder.Build(page, null, 72, 72, RenderOptions.Throw);
            var shows = ops.OfType<ShowTextBase>().ToList();
            Assert.NotEmpty(shows);
            Assert.Equal("Hello World", string.Concat(shows.Select(s => s.GetText())));
            var q = shows[0].GetBounds().Value;
            Assert.InRange(q.X, 70, 74);
            Assert.InRange(q.Y, 60, 80);
            Assert.Contains("Hello World", page.GetText());
        }
    }
}
