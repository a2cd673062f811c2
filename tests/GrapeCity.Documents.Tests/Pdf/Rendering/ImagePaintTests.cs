using System.Drawing;
using System.IO;
using System.Text;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// Image XObjects named in a page's resources are decoded and painted into the unit square
    /// the CTM places: samples through their colour space, a colour key mask, an SMask's alpha.
    /// </summary>
    public class ImagePaintTests
    {
        private static PdfName N(string s) => PdfName.GetOrCreate(s);

        private static StreamPdfObject Image(int w, int h, string space, byte[] samples)
        {
            var image = new StreamPdfObject();
            image.SetData(new MemoryStream(samples));
            image.Set(N("Type"), N("XObject"));
            image.Set(N("Subtype"), N("Image"));
            image.Set(N("Width"), new PdfNumber(w));
            image.Set(N("Height"), new PdfNumber(h));
            image.Set(N("BitsPerComponent"), new PdfNumber(8));
            image.Set(N("ColorSpace"), N(space));
            return image;
        }

        private static GcBitmap Draw(StreamPdfObject image, string content)
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(40, 40));
            var xobjects = new PdfDict();
            xobjects.Set(N("Im1"), image);
            var resources = new PdfDict();
            resources.Set(N("XObject"), xobjects);
            var dict = (IPdfDict)page;
            dict.Set(PdfName.Std.Resources, resources);
            var contents = new StreamPdfObject();
            contents.SetData(new MemoryStream(Encoding.ASCII.GetBytes(content)));
            dict.Set(PdfName.Std.Contents, contents);

            var bitmap = new GcBitmap(40, 40, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                page.Draw(g, new RectangleF(0, 0, 40, 40), null, false, false, null, false, null);
            return bitmap;
        }

        [Fact]
        public void SamplesFillTheUnitSquareTopRowFirst()
        {
            // 2 x 2 RGB: red, green on the top row; blue, white below. Drawn 20 x 20 at the bottom left.
            var image = Image(2, 2, "DeviceRGB", new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 });
            var b = Draw(image, "q 20 0 0 20 0 0 cm /Im1 Do Q");
            // Sampled near the corners, where smoothing between the samples does not reach.
            Assert.Equal(Color.Red.ToArgb(), (int)b[1, 21]);
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), (int)b[18, 21]);
            Assert.Equal(Color.Blue.ToArgb(), (int)b[1, 38]);
            Assert.Equal(Color.White.ToArgb(), (int)b[18, 38]);
            // Outside the square the page stays white.
            Assert.Equal(Color.White.ToArgb(), (int)b[30, 10]);
        }

        [Fact]
        public void ColorKeyAndSoftMaskLetThePageShowThrough()
        {
            // Gray samples 0 (black) and 200; the Mask range [200 200] hides the second.
            var keyed = Image(2, 1, "DeviceGray", new byte[] { 0, 200 });
            keyed.Set(N("Mask"), new PdfArray(new IPdfObject[] { new PdfNumber(200), new PdfNumber(200) }));
            var b = Draw(keyed, "q 40 0 0 40 0 0 cm /Im1 Do Q");
            Assert.Equal(Color.Black.ToArgb(), (int)b[2, 20]);
            Assert.Equal(Color.White.ToArgb(), (int)b[37, 20]);

            // An SMask of alpha 0 over the left half.
            var masked = Image(2, 1, "DeviceGray", new byte[] { 0, 0 });
            masked.Set(N("SMask"), Image(2, 1, "DeviceGray", new byte[] { 0, 255 }));
            b = Draw(masked, "q 40 0 0 40 0 0 cm /Im1 Do Q");
            Assert.Equal(Color.White.ToArgb(), (int)b[2, 20]);
            Assert.Equal(Color.Black.ToArgb(), (int)b[37, 20]);
        }
    }
}
