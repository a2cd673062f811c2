using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Graphics.Images
{
    /// <summary>
    /// Base class of images of a PDF (image XObjects and inline images): the sample grid (Width,
    /// Height, BitsPerComponent), whether it is a stencil mask, its Decode array, and the bitmap
    /// it decodes to.
    /// </summary>
    public abstract class PdfImageBase : PdfDictWrapper, IXObject
    {
        private static readonly PdfName s_Width = PdfName.GetOrCreate("Width");
        private static readonly PdfName s_Height = PdfName.GetOrCreate("Height");
        private static readonly PdfName s_ImageMask = PdfName.GetOrCreate("ImageMask");
        private static readonly PdfName s_Decode = PdfName.GetOrCreate("Decode");

        private protected PdfImageBase(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>Gets the width of the image in samples.</summary>
        public int Width => m_PdfObject.GetInt(s_Width, 0);

        /// <summary>Gets the height of the image in samples.</summary>
        public int Height => m_PdfObject.GetInt(s_Height, 0);

        /// <summary>Gets the bits of each colour component (1 for a stencil mask).</summary>
        public int BitsPerComponent => IsImageMask ? 1 : m_PdfObject.GetInt(PdfName.Std.BitsPerComponent, 8);

        /// <summary>Gets whether the image is a stencil mask, painted with the fill colour.</summary>
        public bool IsImageMask => m_PdfObject.GetBool(s_ImageMask, false);

        /// <summary>Gets the Decode array (a range per component); null when the image has none.</summary>
        internal float[] GetDecode() => m_PdfObject.GetFloatArray(s_Decode, true);

        /// <summary>
        /// Gets the key images are cached under while drawn: the object holding the image, so an
        /// image used many times is decoded once.
        /// </summary>
        internal object GetCacheKey() => PdfObject;

        /// <summary>
        /// Returns true when the other image is this one or holds the same samples: the same
        /// dictionary entries and the same data.
        /// </summary>
        internal bool SameSamples(PdfImageBase other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other) || ReferenceEquals(PdfObject, other.PdfObject))
                return true;
            if (Width != other.Width || Height != other.Height || BitsPerComponent != other.BitsPerComponent || IsImageMask != other.IsImageMask)
                return false;
            var a = GetRawData();
            var b = other.GetRawData();
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        /// <summary>Gets the samples as stored (encoded); null when the image holds none.</summary>
        private protected abstract byte[] GetRawData();

        /// <summary>
        /// Decodes the image to a bitmap. A stencil mask is painted with color; backColor shows
        /// where the image is transparent. ownsBitmap tells whether the caller must dispose it.
        /// </summary>
        internal abstract GrapeCity.Documents.Imaging.GcBitmap GetBitmap(Color color, Color backColor, out bool ownsBitmap);
    }
}
