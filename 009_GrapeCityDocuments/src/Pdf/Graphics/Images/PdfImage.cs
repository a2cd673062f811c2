using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Graphics.Images
{
    /// <summary>
    /// Base of the images that stand as XObjects (as opposed to inline images): they can have
    /// associated files.
    /// </summary>
    public abstract class PdfImageObjectBase : PdfImageBase
    {
        private protected PdfImageObjectBase(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>Gets the document of the image.</summary>
        public abstract EldeRaDocument Doc { get; }

        /// <summary>Gets whether the image has associated files (a non-empty AF array).</summary>
        public bool HasAssociatedFiles => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;

        /// <summary>Gets the files associated with the image (AF), made when it has none.</summary>
        public AssociatedFiles AssociatedFiles => AssociatedFiles.CreateFromDict(Doc, m_PdfObject, PdfName.Std.AF, true);
    }

    /// <summary>
    /// An image XObject (PDF 1.7, 8.9.5): a stream of samples with its colour space, decode
    /// array, and masks (a stencil image mask, a colour key Mask array, or an SMask image of
    /// alpha values).
    /// </summary>
    public class PdfImage : PdfImageObjectBase
    {
        private static readonly PdfName s_Mask = PdfName.GetOrCreate("Mask");
        private static readonly PdfName s_SMask = PdfName.GetOrCreate("SMask");

        private readonly EldeRaDocument m_Doc;

        internal PdfImage(EldeRaDocument doc, IPdfDict dict) : base(dict)
        {
            m_Doc = doc;
        }

        /// <summary>Gets the document of the image.</summary>
        public override EldeRaDocument Doc => m_Doc;

        private protected override byte[] GetRawData()
        {
            if (m_PdfObject is PdfStreamObjectBase stream)
            {
                using (var raw = stream.GetRawStream())
                {
                    if (raw == null)
                        return null;
                    using (var ms = new MemoryStream())
                    {
                        raw.CopyTo(ms);
                        return ms.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>Gets the samples with the filters applied but an image filter (DCT, JPX), which is named in the info.</summary>
        private protected virtual PdfStreamInfo GetSamples() => (m_PdfObject as PdfStreamObjectBase)?.GetStreamInfo();

        internal override GcBitmap GetBitmap(Color color, Color backColor, out bool ownsBitmap)
        {
            ownsBitmap = true;
            using (var info = GetSamples())
            {
                if (info == null)
                    return null;
                var bitmap = ImageDecoding.Decode(m_Doc, m_PdfObject, info, Width, Height, color);
                if (bitmap != null)
                    ApplySoftMask(bitmap);
                return bitmap;
            }
        }

        /// <summary>Multiplies the alpha of the pixels by the samples of the SMask image (scaled to the image).</summary>
        private void ApplySoftMask(GcBitmap bitmap)
        {
            var smask = m_PdfObject.Get<IPdfDict>(s_SMask, true) as PdfStreamObjectBase;
            if (smask == null)
                return;
            int w = smask.GetInt(PdfName.GetOrCreate("Width"), 0);
            int h = smask.GetInt(PdfName.GetOrCreate("Height"), 0);
            if (w <= 0 || h <= 0)
                return;
            byte[] alpha;
            using (var info = smask.GetStreamInfo())
            {
                if (info == null || info.ImageFilter != null)
                    return;
                alpha = PdfImageReader.Instance.ReadBytes(m_Doc, new ImageSource(smask), info, w, h);
            }
            if (alpha == null || alpha.Length < w * h)
                return;
            ImageDecoding.MultiplyAlpha(bitmap, alpha, w, h);
        }
    }

    /// <summary>
    /// An image in a content stream (BI ... ID data EI): its entries with abbreviated keys and its
    /// data inline (PDF 1.7, 8.9.7).
    /// </summary>
    public class PdfInlineImage : PdfImageBase
    {
        private readonly EldeRaDocument m_Doc;
        private readonly byte[] m_Data;
        private readonly PdfDict m_Entries;

        /// <summary>Makes an inline image of the entries (as written, abbreviated keys and all) and its data as stored.</summary>
        internal PdfInlineImage(EldeRaDocument doc, PdfDict entries, byte[] data) : base(Expand(entries))
        {
            m_Doc = doc;
            m_Entries = entries;
            m_Data = data ?? Array.Empty<byte>();
        }

        /// <summary>Gets the data as stored (encoded by the filters of the entries).</summary>
        internal byte[] Data => m_Data;

        private protected override byte[] GetRawData() => m_Data;

        /// <summary>The abbreviations of the keys and values of inline images and their full names.</summary>
        private static readonly (string Short, string Full)[] s_Keys =
        {
            ("BPC", "BitsPerComponent"), ("CS", "ColorSpace"), ("D", "Decode"), ("DP", "DecodeParms"),
            ("F", "Filter"), ("H", "Height"), ("IM", "ImageMask"), ("I", "Interpolate"), ("W", "Width"),
        };

        private static readonly (string Short, string Full)[] s_Values =
        {
            ("G", "DeviceGray"), ("RGB", "DeviceRGB"), ("CMYK", "DeviceCMYK"), ("I", "Indexed"),
            ("AHx", "ASCIIHexDecode"), ("A85", "ASCII85Decode"), ("LZW", "LZWDecode"), ("Fl", "FlateDecode"),
            ("RL", "RunLengthDecode"), ("CCF", "CCITTFaxDecode"), ("DCT", "DCTDecode"),
        };

        private static string Full((string Short, string Full)[] table, string name)
        {
            foreach (var e in table)
                if (e.Short == name)
                    return e.Full;
            return name;
        }

        private static IPdfObject ExpandValue(IPdfObject value)
        {
            if (value is PdfName n)
                return PdfName.GetOrCreate(Full(s_Values, n.AsString()));
            if (value is PdfArray a && !(value is IPdfDict))
            {
                var copy = new PdfArray();
                foreach (var item in a.Array)
                    copy.Add(ExpandValue(item));
                return copy;
            }
            return value;
        }

        /// <summary>A stream dictionary with the full names of the keys and values.</summary>
        private static IPdfDict Expand(PdfDict entries)
        {
            var stream = new StreamPdfObject();
            if (entries != null)
                foreach (var kv in entries.Dict)
                    stream.Set(PdfName.GetOrCreate(Full(s_Keys, kv.Key.AsString())), ExpandValue(kv.Value));
            stream.Set(PdfName.Std.Type, PdfName.GetOrCreate("XObject"));
            stream.Set(PdfName.Std.Subtype, PdfName.GetOrCreate("Image"));
            return stream;
        }

        internal override GcBitmap GetBitmap(Color color, Color backColor, out bool ownsBitmap)
        {
            ownsBitmap = true;
            var stream = (StreamPdfObject)m_PdfObject;
            stream.SetData(new MemoryStream(m_Data, false));
            using (var info = stream.GetStreamInfo())
            {
                if (info == null)
                    return null;
                return ImageDecoding.Decode(m_Doc, m_PdfObject, info, Width, Height, color);
            }
        }

        /// <summary>Writes the image back as it stands in content: BI, the entries, ID, the data and EI.</summary>
        internal void WriteTo(ContentWriter wr)
        {
            wr.WriteOperator("BI");
            if (m_Entries != null)
            {
                foreach (var kv in m_Entries.Dict)
                {
                    wr.WriteName(kv.Key);
                    wr.Write(kv.Value);
                }
            }
            wr.WriteOperator("ID");
            wr.WriteByte(' ');
            wr.Write(m_Data);
            wr.StartNewLine();
            wr.WriteOperator("EI");
        }

        /// <summary>Returns true when both images are the same or hold the same entries and data.</summary>
        internal static bool SameImage(PdfInlineImage a, PdfInlineImage b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.m_Data.Length != b.m_Data.Length)
                return false;
            if (!a.m_Data.AsSpan().SequenceEqual(b.m_Data))
                return false;
            var da = a.m_Entries?.Dict;
            var db = b.m_Entries?.Dict;
            if (da == null || db == null)
                return da == db;
            if (da.Count != db.Count)
                return false;
            foreach (var kv in da)
                if (!db.TryGetValue(kv.Key, out var v) || v?.ToString() != kv.Value?.ToString())
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Turns the samples of an image into a bitmap: encoded images (DCT) through the bitmap
    /// codecs, stencil masks in the fill colour, the others through their colour space with the
    /// colour key mask.
    /// </summary>
    internal static class ImageDecoding
    {
        private static readonly PdfName s_Mask = PdfName.GetOrCreate("Mask");

        internal static GcBitmap Decode(EldeRaDocument doc, IPdfDict dict, PdfStreamInfo info, int width, int height, Color color)
        {
            if (width <= 0 || height <= 0)
                return null;
            var source = new ImageSource(dict);
            if (info.ImageFilter == PdfName.Std.CCITTFaxDecode)
            {
                // Fax data decodes to one bit a pixel: a stencil mask, or gray samples.
                if (dict.GetBool(PdfName.GetOrCreate("ImageMask"), false))
                    return StencilMask(CcittFaxFilter.Instance.ReadBytes(doc, source, info, width, height), width, height, color);
                return CcittFaxFilter.Instance.ReadBitmap(doc, source, info, width, height, null, ColorSpace2.DeviceGray, (uint)color.ToArgb(), 0u);
            }
            if (info.ImageFilter != null)
            {
                // DCT (and JPX) data is a whole image file of its own.
                var bitmap = new GcBitmap();
                bitmap.Load(info.Stream);
                return bitmap;
            }
            if (dict.GetBool(PdfName.GetOrCreate("ImageMask"), false))
            {
                // Sample 0 paints (with the Decode array [1 0], sample 1 does): ReadBytes maps
                // through the Decode array, so a painted pixel reads as 0.
                return StencilMask(PdfImageReader.Instance.ReadBytes(doc, source, info, width, height), width, height, color);
            }
            var space = ColorSpace2.Create(doc, dict.Get<IPdfObject>(PdfName.Std.ColorSpace, true)) ?? ColorSpace2.DeviceGray;
            ColorKeyMask colorKey = null;
            if (dict.Get<IPdfObject>(s_Mask, true) is IPdfArray keys && !(keys is IPdfDict))
            {
                var ranges = new int[keys.Array.Count];
                for (int i = 0; i < ranges.Length; i++)
                    ranges[i] = keys.Array[i].Resolve() is IPdfNumber n ? n.AsInt() : 0;
                colorKey = new ColorKeyMask(ranges);
            }
            return PdfImageReader.Instance.ReadBitmap(doc, source, info, width, height, colorKey, space, (uint)color.ToArgb(), 0u);
        }

        /// <summary>A stencil mask: the pixels whose sample reads 0 (after the Decode array) are painted in the color.</summary>
        private static GcBitmap StencilMask(byte[] bytes, int width, int height, Color color)
        {
            var mask = GeneralHelpers.CreateSizedBitmap(width, height, false);
            uint paint = (uint)color.ToArgb();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    mask[x, y] = bytes != null && i < bytes.Length && bytes[i] < 128 ? paint : 0u;
                }
            return mask;
        }

        /// <summary>Multiplies the alpha of each pixel by the mask sample over it (the mask is w x h samples, scaled to the bitmap).</summary>
        internal static void MultiplyAlpha(GcBitmap bitmap, byte[] alpha, int w, int h)
        {
            int bw = bitmap.PixelWidth, bh = bitmap.PixelHeight;
            bitmap.Opaque = false;
            for (int y = 0; y < bh; y++)
            {
                int my = (int)((long)y * h / bh);
                for (int x = 0; x < bw; x++)
                {
                    int mx = (int)((long)x * w / bw);
                    uint p = bitmap[x, y];
                    uint a = (p >> 24) * alpha[my * w + mx] / 255u;
                    bitmap[x, y] = (p & 0x00FFFFFFu) | (a << 24);
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Pdf
{
    using GrapeCity.Documents.Pdf.Graphics.Images;

    /// <summary>
    /// Makes the wrapper of an XObject stream by its Subtype: a form or an image.
    /// </summary>
    internal static class XObjectFactory
    {
        private static readonly PdfName s_Image = PdfName.GetOrCreate("Image");

        internal static PdfWrapperBase Create(EldeRaDocument doc, PdfStreamObjectBase stream)
        {
            if (stream == null)
                return null;
            var subtype = stream.Get<PdfName>(PdfName.Std.Subtype, true);
            if (subtype == FormXObject.s_Form)
                return new FormXObject(doc, stream);
            if (subtype == s_Image)
                return new PdfImage(doc, stream);
            return null;
        }
    }
}
