using System;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The entries of an image XObject that its samples are decoded with.
    /// </summary>
    internal sealed class ImageSource
    {
        /// <summary>The image's dictionary.</summary>
        internal readonly IPdfDict Dict;

        internal ImageSource(IPdfDict dict)
        {
            Dict = dict;
        }

        /// <summary>Gets the bits of a sample component: 1 for an image mask, else BitsPerComponent (8 when missing).</summary>
        internal int BitsPerComponent
        {
            get
            {
                if (Dict.GetBool(PdfName.GetOrCreate("ImageMask"), false))
                    return 1;
                return Dict.GetInt(PdfName.Std.BitsPerComponent, 8);
            }
        }

        /// <summary>Gets the Decode array; null when there is none.</summary>
        internal float[] GetDecode() => Dict.GetFloatArray(PdfName.GetOrCreate("Decode"));
    }

    /// <summary>
    /// Decodes the samples of an image (after its filters) either into one byte a pixel (masks
    /// and other single-component data) or into a 32-bit bitmap through its colour space.
    /// </summary>
    internal abstract class ImageDecoder
    {
        /// <summary>Decodes one-component samples into one byte (0..255) a pixel, rows not padded.</summary>
        internal byte[] ReadBytes(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height)
            => DecodeBytes(doc, image, streamInfo, width, height);

        /// <summary>
        /// Decodes samples into a bitmap; pixels matched by the colour key get maskedColor.
        /// </summary>
        internal GcBitmap ReadBitmap(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height, ColorKeyMask colorKey, ColorSpace2 colorSpace, uint fillColor, uint maskedColor)
            => DecodeBitmap(doc, image, streamInfo, width, height, colorKey, colorSpace, fillColor, maskedColor);

        protected abstract byte[] DecodeBytes(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height);

        protected abstract GcBitmap DecodeBitmap(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height, ColorKeyMask colorKey, ColorSpace2 colorSpace, uint fillColor, uint maskedColor);

        /// <summary>
        /// Gets, per component, the value of sample 0 and the step of one sample unit: from the
        /// Decode array when it holds 2 values a component, else from the colour space's default
        /// ranges.
        /// </summary>
        internal static DecodeRange[] GetDecodeRanges(float[] decode, ColorSpace2.ColorSpaceConverter colorSpace, int componentCount, int bitsPerComponent)
        {
            var ranges = new DecodeRange[componentCount];
            float maxSample = (float)((1L << bitsPerComponent) - 1);
            bool useDecode = decode != null && decode.Length >= 2 * componentCount;
            for (int i = 0; i < componentCount; i++)
            {
                float min, max;
                if (useDecode)
                {
                    min = decode[2 * i];
                    max = decode[2 * i + 1];
                }
                else
                    colorSpace.GetDefaultDecode(i, bitsPerComponent, out min, out max);
                ranges[i] = new DecodeRange(min, (max - min) / maxSample);
            }
            return ranges;
        }

        /// <summary>Gets the byte (0..255) of a sample whose value is min + sample * step, clamped to 0..1.</summary>
        internal static byte MapSample(int sample, float min, float step)
        {
            return ColorSpace2.ColorSpaceConverter.ToByte(min + sample * step);
        }
    }
}
