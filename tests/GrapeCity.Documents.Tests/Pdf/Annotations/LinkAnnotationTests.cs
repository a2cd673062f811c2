/*
 * Builds link annotations that target a URI and a destination, then checks their dictionaries. It
 * also builds a bordered link's appearance form and reads its content stream for the expected
 * stroke commands.
 */
using System.Drawing;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class LinkAnnotationTests
    {
        [Fact]
        public void LinkToAUriAndToAPage()
        {
            var page = Page.Create(new SizeF(612, 792));
            var link = new LinkAnnotation(new RectangleF(72, 700, 100, 14), new ActionURI("https://example.com/"));
            link.Contents = "example";
            link.Flags |= AnnotationFlags.Print;
            page.Annotations.Add(link);
            var d = (IPdfDict)link.PdfObject;
            Assert.Equal("Link", d.GetName(PdfName.Std.Subtype).AsString());
            // The Border entry is a three-number array.
            Assert.Equal(3, d.Get<IPdfArray>(PdfName.Std.Border).Array.Count);
            var uri = Assert.IsType<ActionURI>(link.Action);
            Assert.Equal("https://example.com/", uri.URI);
            Assert.Same(page, link.Page);

            // A link made with a destination gets Dest set and no Action.
            var toPage = new LinkAnnotation(new RectangleF(72, 600, 100, 14), new DestinationFit(2));
            page.Annotations.Add(toPage);
            Assert.IsType<DestinationFit>(toPage.Dest);
            Assert.Null(toPage.Action);
        }

        [Fact]
        public void BorderedLinkBuildsItsAppearanceForm()
        {
            var page = Page.Create(new SizeF(612, 792));
            var link = new LinkAnnotation(new RectangleF(72, 700, 100, 20), new ActionURI("https://example.com/"));
            page.Annotations.Add(link);
            // The border is set after the link is on its page; BuildAppearance then makes the form
            // from it.
            link.Border = new Border { Width = 2, Color = Color.Blue };
            link.BuildAppearance();
            var fxo = link.GetAppearanceXObject();
            Assert.NotNull(fxo);
            // The form's box starts at the origin with the link's size, 100 x 20.
            Assert.Equal(new RectangleF(0, 0, 100, 20), fxo.Bounds);
            // The graphics are flushed first, so that the stream data holds the drawn operators.
            fxo.FlushGraphics();
            var content = Encoding.ASCII.GetString(((StreamPdfObject)fxo.PdfObject).GetData());
            // The border is stroked in blue, a 2 point pen inside the 100 x 20 box.
            Assert.True(content.Contains("0 0 1 RG"), content);
            Assert.Contains("2 w", content);
            // S must stand alone between whitespace, so that a path is stroked.
            Assert.Matches(@"\sS\s", content);
        }
    }
}
