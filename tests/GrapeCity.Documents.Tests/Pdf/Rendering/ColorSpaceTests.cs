/*
 * Checks how ColorSpace2 and its helpers turn PDF data into colours. Colour spaces built from PDF
 * names and arrays are converted to packed ARGB through GetConverter. Pattern spaces parse
 * scn-style operands into paints. Functions and image samples are decoded the way the colour paths
 * consume them. Every case builds its PDF objects in memory and passes null as the first argument
 * to Create. Expected values are written as 0xAARRGGBB, with alpha 0xFF for every decoded colour.
 */
using System.IO;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    public class ColorSpaceTests
    {
        /// <summary>
        /// Interns a PDF name through PdfName.GetOrCreate; every key and name in these tests goes
        /// through it.
        /// </summary>
        private static PdfName N(string s) => PdfName.GetOrCreate(s);

        /// <summary>
        /// Fails the test outright when the converter refuses the components, so callers only ever
        /// get a decoded colour; cases that expect a refusal call TryDecodeToArgb themselves.
        /// </summary>
        private static uint Convert(ColorSpace2 space, params float[] components)
        {
            Assert.True(space.GetConverter().TryDecodeToArgb(components, out uint color));
            return color;
        }

        /// <summary>
        /// Builds an exponential (type 2) function with exponent 1, so over Domain 0..1 each output
        /// is C0 + t * (C1 - C0); c0 and c1 need the same length.
        /// </summary>
        private static PdfDictObject Function2(float[] c0, float[] c1)
        {
            var f = new PdfDictObject();
            f.Set(N("FunctionType"), new PdfNumber(2));
            f.Set(N("Domain"), new PdfArray(0f, 1f));
            f.Set(N("C0"), new PdfArray(c0));
            f.Set(N("C1"), new PdfArray(c1));
            f.Set(N("N"), new PdfNumber(1));
            return f;
        }

        /// <summary>Device and CIE spaces: CMYK by 1 - min(1, c + k), Lab through XYZ to sRGB.</summary>
        [Fact]
        public void DeviceAndCieSpacesToRgb()
        {
            // With c = 1, red is 1 - min(1, 1 + 0) = 0 while green and blue stay 1, giving
            // 0xFF00FFFF.
            Assert.Equal(0xFF00FFFFu, Convert(ColorSpace2.Create(null, N("DeviceCMYK")), 1f, 0f, 0f, 0f));
            // k = 0.5 takes every channel to 0.5, and 0.5 * 255 = 127.5 rounds to 0x80.
            Assert.Equal(0xFF808080u, Convert(ColorSpace2.Create(null, N("DeviceCMYK")), 0f, 0f, 0f, 0.5f));
            var labDict = new PdfDictObject();
            labDict.Set(N("WhitePoint"), new PdfArray(0.9505f, 1f, 1.089f));
            var lab = ColorSpace2.Create(null, new PdfArray(N("Lab"), labDict));
            Assert.Equal(3, lab.ComponentCount);
            Assert.Equal(0xFFFFFFFFu, Convert(lab, 100f, 0f, 0f));
            // L = 50 gives Y = ((50 + 16) / 116)^3 ≈ 0.184, which the sRGB curve lifts to about
            // 0.466, and 0.466 * 255 ≈ 119 = 0x77; a and b of 0 keep it gray.
            Assert.Equal(0xFF777777u, Convert(lab, 50f, 0f, 0f));
            uint red = Convert(lab, 50f, 80f, 0f);
            // A positive a pushes towards red; the check only bounds red above 180 and blue below
            // 160 instead of pinning exact values.
            Assert.True(((red >> 16) & 255) > 180 && (red & 255) < 160);
        }

        /// <summary>Indexed looks colours up in its table; Separation and DeviceN go through their tint transform.</summary>
        [Fact]
        public void IndexedAndTintSpaces()
        {
            // Base DeviceRGB with hival 1 means the lookup string holds two 3-byte entries.
            var indexed = ColorSpace2.Create(null, new PdfArray(N("Indexed"), N("DeviceRGB"), new PdfNumber(1), new PdfString(new byte[] { 255, 0, 0, 0, 0, 255 })));
            Assert.Equal(0xFFFF0000u, Convert(indexed, 0f));
            Assert.Equal(0xFF0000FFu, Convert(indexed, 1f));
            // Index 7 is past hival and comes out as entry 1, so indices are clamped to the table.
            Assert.Equal(0xFF0000FFu, Convert(indexed, 7f));

            var spot = ColorSpace2.Create(null, new PdfArray(N("Separation"), N("Spot"), N("DeviceCMYK"), Function2(new[] { 0f, 0f, 0f, 0f }, new[] { 0f, 0f, 0f, 1f })));
            // Tint 0.5 through the function gives CMYK (0, 0, 0, 0.5), the same mid gray as the
            // direct CMYK case.
            Assert.Equal(0xFF808080u, Convert(spot, 0.5f));
            // TryParseColor reads content-stream operands from the given start index; tint 1 maps
            // to CMYK (0, 0, 0, 1), full black.
            var paint = spot.TryParseColor(new IPdfObject[] { new PdfNumber(1) }, 0, null);
            Assert.True(paint.TryGetColor(255, out var black));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 0), black);

            // A calculator function: two tints to RGB (1 - t1, 1 - t2, 1).
            var program = new StreamPdfObject(new MemoryStream(Encoding.ASCII.GetBytes("{ 1 exch sub exch 1 exch sub exch 1 }")));
            program.Set(N("FunctionType"), new PdfNumber(4));
            program.Set(N("Domain"), new PdfArray(0f, 1f, 0f, 1f));
            program.Set(N("Range"), new PdfArray(0f, 1f, 0f, 1f, 0f, 1f));
            var deviceN = ColorSpace2.Create(null, new PdfArray(N("DeviceN"), new PdfArray(N("A"), N("B")), N("DeviceRGB"), program));
            Assert.Equal(2, deviceN.ComponentCount);
            // Tints (1, 0) leave 1 - 1 = 0, then 1 - 0 = 1, then the pushed 1 on the stack, which
            // is cyan 0xFF00FFFF.
            Assert.Equal(0xFF00FFFFu, Convert(deviceN, 1f, 0f));

            var none = ColorSpace2.Create(null, new PdfArray(N("Separation"), N("None"), N("DeviceGray"), Function2(new[] { 1f }, new[] { 0f })));
            // A Separation named None paints nothing, so the converter reports failure even though
            // the tint transform is valid.
            Assert.False(none.GetConverter().TryDecodeToArgb(new[] { 1f }, out _));
        }

        /// <summary>A stitching function picks its part by Bounds and maps it through Encode; a sampled one interpolates its table.</summary>
        [Fact]
        public void StitchingAndSampledFunctions()
        {
            var stitch = new PdfDictObject();
            stitch.Set(N("FunctionType"), new PdfNumber(3));
            stitch.Set(N("Domain"), new PdfArray(0f, 1f));
            stitch.Set(N("Functions"), new PdfArray(Function2(new[] { 0f }, new[] { 1f }), Function2(new[] { 1f }, new[] { 0f })));
            stitch.Set(N("Bounds"), new PdfArray(0.5f));
            stitch.Set(N("Encode"), new PdfArray(0f, 1f, 0f, 1f));
            // A holder with no Function entry gives null rather than an empty list.
            var loaded = FunctionLoader.Read(null, new PdfDictObject { }, N("Function"), true);
            Assert.Null(loaded);
            var holder = new PdfDictObject();
            holder.Set(N("Function"), stitch);
            loaded = FunctionLoader.Read(null, holder, N("Function"), true);
            var f = loaded[0].GetEvaluator(1);
            var output = new float[1];
            // Bounds 0.5 splits the domain and Encode maps each half back to 0..1, so 0.25 becomes
            // 0.5 in the rising part (0 to 1) and yields 0.5.
            f.ij(new[] { 0.25f }, 0, output, 0, 1);
            Assert.Equal(0.5f, output[0], 3);
            // 0.75 encodes to 0.5 in the falling part (1 to 0), so the output is again 0.5.
            f.ij(new[] { 0.75f }, 0, output, 0, 1);
            Assert.Equal(0.5f, output[0], 3);
            // The bound itself belongs to the second part, so 0.5 encodes to 0 and the falling
            // function gives 1.
            f.ij(new[] { 0.5f }, 0, output, 0, 1);
            Assert.Equal(1f, output[0], 3);

            // 8-bit samples 0, 255, 51 over Domain [0 1]: 0.25 lies halfway between the first two.
            var sampled = new StreamPdfObject(new MemoryStream(new byte[] { 0, 255, 51 }));
            sampled.Set(N("FunctionType"), new PdfNumber(0));
            sampled.Set(N("Domain"), new PdfArray(0f, 1f));
            sampled.Set(N("Range"), new PdfArray(0f, 1f));
            sampled.Set(N("Size"), new PdfArray(new PdfNumber(3)));
            sampled.Set(N("BitsPerSample"), new PdfNumber(8));
            // Domain 0..1 spreads over sample indices 0..2; each output is the sample over 255,
            // scaled into Range, so 0.25 sits at index 0.5 and gives (0 + 255) / 2 / 255 = 0.5.
            var g = SoftMaskLoader.Load(sampled).GetEvaluator(1);
            g.ij(new[] { 0.25f }, 0, output, 0, 1);
            Assert.Equal(0.5f, output[0], 3);
            g.ij(new[] { 1f }, 0, output, 0, 1);
            // Input 1 lands on the last sample: 51 / 255 = 0.2.
            Assert.Equal(0.2f, output[0], 3);
            // With 3 instead of 1 as the argument no evaluator is returned, while Range declares a
            // single output.
            Assert.Null(SoftMaskLoader.Load(sampled).GetEvaluator(3));
        }

        /// <summary>Pattern operands: the name comes last; an uncoloured pattern takes its colour from the underlying space.</summary>
        [Fact]
        public void PatternOperands()
        {
            // Three RGB components come first and the pattern name last, the order used for an
            // uncoloured pattern.
            var operands = new IPdfObject[] { new PdfNumber(1), new PdfNumber(0), new PdfNumber(0), N("P1") };
            var uncoloured = ColorSpace2.Create(null, new PdfArray(N("Pattern"), N("DeviceRGB")));
            var tile = Assert.IsType<GrapeCity.Documents.Pdf.Wrappers.PdfArrayWrapper.TilePaint>(uncoloured.TryParseColor(operands, 0, null));
            Assert.Equal(N("P1"), tile.PatternName);
            Assert.True(tile.TryGetColor(255, out var red));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), red);
            // One component is too few for the underlying DeviceRGB, so parsing yields null.
            Assert.Null(uncoloured.TryParseColor(new IPdfObject[] { new PdfNumber(1), N("P1") }, 0, null));

            // The bare pattern space takes only a name; the resulting shading paint has no single
            // colour to report.
            var shading = Assert.IsType<PatternColorSpace.ShadingPaint>(ColorSpace2.PatternSpace.TryParseColor(new IPdfObject[] { N("Sh") }, 0, null));
            Assert.False(shading.TryGetColor(255, out _));
            // Paints made from different pattern names compare unequal.
            Assert.NotEqual<ColorSpace2.PatternPaint>(shading, ColorSpace2.PatternSpace.TryParseColor(new IPdfObject[] { N("Other") }, 0, null));
        }

        /// <summary>
        /// Wraps raw sample bytes in a stream info whose length is the byte count.
        /// </summary>
        private static PdfStreamInfo Samples(params byte[] data) => new PdfStreamInfo(null, null, false, null, new MemoryStream(data), data.Length);

        /// <summary>Samples are unpacked by bits per component, mapped through Decode, and keyed by the colour key mask.</summary>
        [Fact]
        public void ImageSamplesDecode()
        {
            // 1-bit gray with Decode [1 0]: bit 1 is black.
            var dict = new PdfDictObject();
            dict.Set(N("BitsPerComponent"), new PdfNumber(1));
            dict.Set(N("Decode"), new PdfArray(1f, 0f));
            using (var bmp = PdfImageReader.Instance.ReadBitmap(null, new ImageSource(dict), Samples(0b10100000), 3, 1, null, ColorSpace2.DeviceGray, 0, 0))
            {
                // With width 3 only the top three bits 1, 0, 1 are read; Decode [1 0] turns 1 into
                // 0 (black) and 0 into 1 (white), and the trailing bits are ignored.
                Assert.Equal(0xFF000000u, bmp[0, 0]);
                Assert.Equal(0xFFFFFFFFu, bmp[1, 0]);
                Assert.Equal(0xFF000000u, bmp[2, 0]);
            }

            // 2-bit indexed (default decode 0..3), sample 2 keyed out by the mask [2 2].
            var indexed = ColorSpace2.Create(null, new PdfArray(N("Indexed"), N("DeviceGray"), new PdfNumber(3), new PdfString(new byte[] { 0, 85, 170, 255 })));
            dict = new PdfDictObject();
            dict.Set(N("BitsPerComponent"), new PdfNumber(2));
            // 0b00011011 unpacks to the four 2-bit samples 0, 1, 2 and 3, each looked up in the
            // gray table.
            using (var bmp = PdfImageReader.Instance.ReadBitmap(null, new ImageSource(dict), Samples(0b00011011), 4, 1, new ColorKeyMask(new[] { 2, 2 }), indexed, 0, 0x12345678u))
            {
                Assert.Equal(0xFF000000u, bmp[0, 0]);
                Assert.Equal(0xFF555555u, bmp[1, 0]);
                // Sample 2 lies in the mask range 2..2, so this pixel holds the last ReadBitmap
                // argument instead of a table colour.
                Assert.Equal(0x12345678u, bmp[2, 0]);
                Assert.Equal(0xFFFFFFFFu, bmp[3, 0]);
            }

            // Bytes of a 4-bit mask with Decode [1 0]: 0 -> 255, 15 -> 0.
            dict = new PdfDictObject();
            dict.Set(N("BitsPerComponent"), new PdfNumber(4));
            dict.Set(N("Decode"), new PdfArray(1f, 0f));
            // Nibbles are read high first: 0x0F gives 0 and 15, and 0x70 gives 7 for the third
            // sample; inverted, 7 maps to (1 - 7 / 15) * 255 = 136.
            Assert.Equal(new byte[] { 255, 0, 136 }, PdfImageReader.Instance.ReadBytes(null, new ImageSource(dict), Samples(0x0F, 0x70), 3, 1));
        }
    }
}
