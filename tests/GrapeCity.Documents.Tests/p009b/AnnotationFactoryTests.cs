using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.p009b
{
    public class AnnotationFactoryTests
    {
        [Fact]
        public void AnnotationsReadAreWrappedByTheirSubtype()
        {
            PdfDict Dict(string subtype)
            {
                var d = new PdfDict();
                d.Set(PdfName.Std.Subtype, PdfName.GetOrCreate(subtype));
                return d;
            }
            Assert.IsType<LinkAnnotation>(AnnotationBase.Create(null, Dict("Link")));
            Assert.IsType<WidgetAnnotation>(AnnotationBase.Create(null, Dict("Widget")));
            var other = Assert.IsType<UnknownAnnotation>(AnnotationBase.Create(null, Dict("Stamp")));
            Assert.Equal("Stamp", other.SubtypeName);
            Assert.Null(AnnotationBase.Create(null, null));
        }
    }
}
