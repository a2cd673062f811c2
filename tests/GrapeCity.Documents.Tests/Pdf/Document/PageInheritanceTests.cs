/*
 * Checks that a page's inherited getters follow Parent links up to the node that holds MediaBox,
 * CropBox or Rotate. They report that node through the out argument, or null when the page holds
 * the entry itself. A page without a Parent entry inherits through ParentNode once that is set.
 */
using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class PageInheritanceTests
    {
        [Fact]
        public void InheritedEntriesNameTheNodeTheyComeFrom()
        {
            var root = new PdfDict(PdfName.Std.Type, PdfName.Std.Pages,
                PdfName.Std.MediaBox, new PdfArray(0f, 0f, 595f, 842f), PdfName.Std.Rotate, new PdfNumber(90));
            var node = new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Parent, root);
            var dict = new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.Parent, node,
                PdfName.Std.CropBox, new PdfArray(10f, 20f, 110f, 220f));
            var page = Page.CreateLoaded(null, dict);

            // The media box sits two levels up, on root, past the intermediate node.
            Assert.Equal(new RectangleF(0, 0, 595, 842), page.GetInheritedMediaBox(out var from));
            Assert.Same(root, from);
            // The crop box array gives the lower-left and upper-right corners, so 10,20 to 110,220
            // gives a width of 100 and a height of 200.
            Assert.Equal(new RectangleF(10, 20, 100, 200), page.GetInheritedCropBox(out from));
            Assert.Null(from);
            Assert.Equal(90, page.GetInheritedRotate(out from));
            Assert.Same(root, from);

            // A page not yet linked by Parent inherits through the node it was put under.
            var loose = Page.CreateLoaded(null, new PdfDict(PdfName.Std.Type, PdfName.Std.Page));
            Assert.Null(loose.GetInheritedRotate(out from));
            loose.ParentNode = root;
            Assert.Equal(90, loose.GetInheritedRotate(out from));
            Assert.Same(root, from);
        }
    }
}
