/*
 * Reads and writes graphics state entries through the object that ColorValue.Create wraps around a
 * plain dictionary: the blend mode, the fill alpha and the stroke alpha. Later changes to the
 * dictionary show up in the properties, and setting a writes CA back into it.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class ExtGStateTests
    {
        [Fact]
        public void AlphaAndBlendModeEntries()
        {
            var dict = new PdfDict();
            // The first known name of a BM array counts; Compatible is Normal.
            dict.Set(PdfName.GetOrCreate("BM"), new PdfArray(PdfName.GetOrCreate("NoSuchMode"), PdfName.GetOrCreate("Multiply")));
            dict.Set(PdfName.GetOrCreate("ca"), new PdfNumber(1.5));
            var gs = ColorValue.Create(null, dict);
            Assert.Equal(PdfBlendMode.Multiply, gs.BlendMode);
            // The out-of-range ca of 1.5 is read as 1, and StrokeAlpha stays null while CA is
            // absent.
            Assert.Equal(1f, gs.FillAlpha);
            Assert.Null(gs.StrokeAlpha);
            gs.a = 0.25f;
            Assert.Equal(0.25, ((IPdfNumber)dict.Dict[PdfName.GetOrCreate("CA")]).Number, 3);
            dict.Set(PdfName.GetOrCreate("BM"), PdfName.GetOrCreate("Compatible"));
            Assert.Equal(PdfBlendMode.Normal, gs.BlendMode);
        }
    }
}
