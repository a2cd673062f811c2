using System;
using System.IO;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Decodes images whose filter gives one bit a pixel (CCITT fax): the subclass decodes the
    /// data into rows of packed bits (1 = white, after its own inversion rules), and the samples
    /// are then read as a 1-bit image of one component.
    /// </summary>
    internal abstract class BitPackedDecoder : ImageDecoder
    {
        /// <summary>
        /// Decodes the data into rows of width bits each (padded to whole bytes), most significant
        /// bit first; invert asks for 0 and 1 to be swapped (a Decode array of [1 0]).
        /// </summary>
        protected abstract void DecodeStream(EldeRaDocument doc, PdfStreamInfo streamInfo, int width, int height, bool invert, out byte[] result);

        /// <summary>True when the Decode array of the image swaps 0 and 1 ([1 0]).</summary>
        private static bool IsInverted(ImageSource image)
        {
            var decode = image.GetDecode();
            return decode != null && decode.Length >= 2 && decode[0] > decode[1];
        }

        /// <summary>The packed rows as a stream of samples without a filter.</summary>
        private PdfStreamInfo Unpack(EldeRaDocument doc, PdfStreamInfo streamInfo, int width, int height, bool invert)
        {
            DecodeStream(doc, streamInfo, width, height, invert, out var bits);
            return new PdfStreamInfo(null, null, false, null, new MemoryStream(bits ?? Array.Empty<byte>(), false), bits?.Length ?? 0);
        }

        protected override byte[] DecodeBytes(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height)
        {
            // The inversion is done while decoding, so the samples are read without a Decode array.
            using (var samples = Unpack(doc, streamInfo, width, height, IsInverted(image)))
                return PdfImageReader.Instance.ReadBytes(doc, new ImageSource(PlainOneBit()), samples, width, height);
        }

        protected override GcBitmap DecodeBitmap(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height, ColorKeyMask colorKey, ColorSpace2 colorSpace, uint fillColor, uint maskedColor)
        {
            using (var samples = Unpack(doc, streamInfo, width, height, IsInverted(image)))
                return PdfImageReader.Instance.ReadBitmap(doc, new ImageSource(PlainOneBit()), samples, width, height, colorKey, colorSpace ?? ColorSpace2.DeviceGray, fillColor, maskedColor);
        }

        /// <summary>The entries of a 1-bit image of one component without a Decode array.</summary>
        private static IPdfDict PlainOneBit()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.BitsPerComponent, new PdfNumber(1));
            return dict;
        }
    }
}
