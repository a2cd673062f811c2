using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class IndirectObjectsTests
    {
        [Fact]
        public void NewPagesAnnotationsFieldsAndElementsAreIndirect()
        {
            // They are referred to from several places (page tree, Annots and P, Fields and Kids,
            // K and P), so each must be written once with its own number, never inline.
            Assert.True(Page.Create(new SizeF(100, 100)).PdfObject.Indirect);
            Assert.True(new LinkAnnotation().PdfObject.Indirect);
            Assert.True(new WidgetAnnotation().PdfObject.Indirect);
            Assert.True(new TextField().PdfObject.Indirect);
            Assert.True(new StructElement("P").PdfObject.Indirect);
        }
    }
}
