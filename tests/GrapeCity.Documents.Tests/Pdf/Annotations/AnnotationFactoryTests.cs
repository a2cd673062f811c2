/*
 * Checks that annotations read from dictionaries are wrapped by their Subtype, unknown subtypes
 * keeping their name and null giving null. It then checks that a page built from a dictionary with
 * an Annots array lists those annotations and links each one back to the page.
 */
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class AnnotationFactoryTests
    {
        [Fact]
        public void AnnotationsReadAreWrappedByTheirSubtype()
        {
            // Builds a dictionary holding only a Subtype name, the one entry the factory needs
            // here.
            PdfDict Dict(string subtype)
            {
                var d = new PdfDict();
                d.Set(PdfName.Std.Subtype, PdfName.GetOrCreate(subtype));
                return d;
            }
            Assert.IsType<LinkAnnotation>(AnnotationBase.Create(null, Dict("Link")));
            Assert.IsType<WidgetAnnotation>(AnnotationBase.Create(null, Dict("Widget")));
            // Stamp has no wrapper here, so its subtype name is kept on the unknown wrapper.
            var other = Assert.IsType<UnknownAnnotation>(AnnotationBase.Create(null, Dict("Stamp")));
            Assert.Equal("Stamp", other.SubtypeName);
            // A null dictionary yields null, not an exception.
            Assert.Null(AnnotationBase.Create(null, null));
        }
    }
}

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class PageAnnotationsReadTests
    {
        [Fact]
        public void AnnotationsOfAPageReadAreListed()
        {
            var pageDict = new PdfDict();
            pageDict.Set(PdfName.Std.Type, PdfName.Std.Page);
            var annots = new PdfArray();
            var link = new PdfDict();
            link.Set(PdfName.Std.Subtype, PdfName.GetOrCreate("Link"));
            annots.Add(link);
            var text = new PdfDict();
            text.Set(PdfName.Std.Subtype, PdfName.GetOrCreate("Text"));
            annots.Add(text);
            pageDict.Set(PdfName.GetOrCreate("Annots"), annots);
            var page = new GrapeCity.Documents.Pdf.Page(pageDict);
            Assert.Equal(2, page.Annotations.Count);
            Assert.IsType<LinkAnnotation>(page.Annotations[0]);
            // Each listed annotation points back at the page that lists it.
            Assert.Same(page, page.Annotations[1].Page);
            // Listing them does not change the array.
            Assert.Equal(2, annots.Array.Count);
        }
    }
}
