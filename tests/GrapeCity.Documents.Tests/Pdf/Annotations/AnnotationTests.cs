/*
 * Adds an annotation to a page and checks that the page's Annots array holds it, that its Rect and
 * Print flag are stored, and that removing it empties the array and clears its page.
 */
using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class AnnotationTests
    {
        class TestAnnotation : AnnotationBase
        {
            public TestAnnotation() : base(PdfName.Std.Link) { }
        }

        [Fact]
        public void AnnotationsFollowThePageAnnotsArray()
        {
            var page = new Page(new PdfDict());
            var a = new TestAnnotation { Rect = new RectangleF(10, 20, 30, 40), Contents = "tip" };
            // Print is flag value 4 in the PDF annotation flags, which the F check below expects.
            a.Flags |= AnnotationFlags.Print;
            page.Annotations.Add(a);
            var annots = ((IPdfDict)page.PdfObject).Get<IPdfArray>(PdfName.GetOrCreate("Annots"));
            Assert.Same(a, annots.GetItem(0));
            Assert.Same(page, a.Page);
            // Rect is stored as lower left and upper right corners and read back the same.
            Assert.Equal(new RectangleF(10, 20, 30, 40), a.Rect);
            Assert.Equal(4, ((IPdfDict)a.PdfObject).GetInt(PdfName.Std.F, 0));
            page.Annotations.Remove(a);
            Assert.Equal(0, annots.Count());
            // Removal from the collection also clears the annotation's back link.
            Assert.Null(a.Page);
        }
    }
}
