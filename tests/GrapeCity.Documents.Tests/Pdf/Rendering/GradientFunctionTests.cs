using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// The PDF functions gradients are written and painted with: a channel from one byte value
    /// to another (type 2), and through the values of the gradient's stops (type 3 over type 2).
    /// </summary>
    public class GradientFunctionTests
    {
        private static float Eval(SoftMaskLoader f, float x)
        {
            var output = new float[1];
            f.GetFunction(1).Evaluate(new[] { x }, 0, output, 0, 1);
            return output[0];
        }

        [Fact]
        public void StopsAreReachedAndInterpolatedBetween()
        {
            // 0 at x=0, 255 at the stop 0.25, 0 at the stop 0.5, 51 at x=1.
            var f = SoftMaskLoader.CreateStitched(null, 0, 51, new[] { 0.25f, 0.5f }, new byte[] { 255, 0 });
            Assert.Equal(0.5f, Eval(f, 0.125f), 3);
            Assert.Equal(1f, Eval(f, 0.25f), 3);
            Assert.Equal(0.5f, Eval(f, 0.375f), 3);
            Assert.Equal(0.1f, Eval(f, 0.75f), 3);
            // Inputs outside the domain are clipped to it.
            Assert.Equal(0.2f, Eval(f, 2f), 3);

            // The function is written as a stitching dictionary the reader loads back alike.
            var back = SoftMaskLoader.Load(f.PdfDict);
            Assert.Equal(3, f.PdfDict.GetInt(PdfName.GetOrCreate("FunctionType"), 0));
            Assert.Equal(Eval(f, 0.375f), Eval(back, 0.375f), 4);
        }

        [Fact]
        public void SampledTableOfOneInputIsATableLookup()
        {
            // A type 0 function (one input, one output, 8-bit samples) as soft mask transfer
            // functions are given: the inverting table 255..0.
            var samples = new byte[256];
            for (int i = 0; i < 256; i++)
                samples[i] = (byte)(255 - i);
            var stream = new StreamPdfObject();
            stream.SetData(new System.IO.MemoryStream(samples));
            stream.Set(PdfName.GetOrCreate("FunctionType"), new PdfNumber(0));
            stream.Set(PdfName.Std.Domain, new PdfArray(0f, 1f));
            stream.Set(PdfName.GetOrCreate("Range"), new PdfArray(0f, 1f));
            stream.Set(PdfName.Std.Size, new PdfArray(new IPdfObject[] { new PdfNumber(256) }));
            stream.Set(PdfName.GetOrCreate("BitsPerSample"), new PdfNumber(8));

            var f = SoftMaskLoader.Create(null, stream);
            Assert.IsType<SoftMaskLoader.IdentityTransferFunction>(f.GetFunction(1));
            Assert.Equal(samples, SoftMaskLoader.GetSamples(f.PdfDict));
            Assert.Equal(1f, Eval(f, 0f), 3);
            Assert.Equal(0f, Eval(f, 1f), 3);
            // Type 2 functions are evaluated, not looked up.
            Assert.IsNotType<SoftMaskLoader.IdentityTransferFunction>(SoftMaskLoader.CreateLinear(null, 0, 255).GetFunction(1));
        }
    }
}
