/*
 * Draws two lines of text, covers the first with a redaction mark and redacts the document. It
 * then checks that only the covered text is gone, the mark is removed, and the overlay is painted
 * where the text was.
 */
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class RedactionTests
    {
        [Fact]
        public void TextUnderTheMarkIsRemovedAndTheMarkGoes()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add();
            using (var g = page.Graphics)
            {
                var tf = new TextFormat { Font = StandardFonts.Times, FontSize = 12 };
                g.DrawString("Secret", tf, new PointF(72, 72));
                g.DrawString("Public", tf, new PointF(72, 400));
            }
            // Counts text-showing operators on the page, so that removed text shows up as a drop
            // in the count.
            int TextOps() => page.GetOperators(null, 72, 72, true).Count(op => op is ShowTextBase);
            Assert.Equal(2, TextOps());

            // The mark covers the first line only (PDF space: y up from the bottom of the page).
            var box = page.MediaBox;
            // In PDF space the mark spans box.Height - 100 to box.Height - 60, which is 60 to 100
            // from the top, around the first line at 72 and well clear of the second at 400.
            var redact = new RedactAnnotation { Rect = new RectangleF(60, box.Height - 100, 200, 40), OverlayFillColor = Color.Black };
            page.Annotations.Add(redact);
            doc.Redact();

            Assert.Equal(1, TextOps());
            Assert.DoesNotContain(redact, page.Annotations);
            // The overlay is painted where the text was.
            Assert.Contains(page.GetOperators(null, 72, 72, true), op => op is IVisualOperator v && !(op is ShowTextBase) && v.GetBounds() is RectangleF r && r.IntersectsWith(new RectangleF(60, 60, 200, 40)));
        }
    }
}
