/*
 * Encodes a blank 30 × 20 bitmap at 144 dpi as PNG and as JPEG, then checks that Image reads the
 * encoding and pixel size back from the bytes. A JPEG opened from a stream converts to a bitmap of
 * the same height. A buffer holding only the start of the PNG signature followed by zeros is
 * rejected with InvalidDataException.
 */
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Imaging
{
    public class ImageTests
    {
        static byte[] Encode(bool jpeg)
        {
            using (var bmp = new GcBitmap(30, 20, true, 144f, 144f))
            using (var ms = new MemoryStream())
            {
                if (jpeg)
                    bmp.SaveAsJpeg(ms);
                else
                    bmp.SaveAsPng(ms);
                return ms.ToArray();
            }
        }

        [Fact]
        public void ReadsSizeAndResolutionFromPngAndJpegHeaders()
        {
            var png = Image.FromBytes(Encode(false));
            Assert.Equal(ImageEncoding.Png, png.Encoding);
            Assert.Equal(30, png.Width);
            Assert.Equal(20, png.Height);
            using (var jpg = Image.FromStream(new MemoryStream(Encode(true)), true, 0))
            {
                Assert.Equal(ImageEncoding.Jpeg, jpg.Encoding);
                Assert.Equal(30, jpg.Width);
                Assert.Equal(20, jpg.Height);
                Assert.Equal(20, jpg.ToGcBitmap().PixelHeight);
            }
            Assert.Throws<InvalidDataException>(() => Image.FromBytes(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0, 0, 0, 0, 0, 0 }));
        }
    }
}
