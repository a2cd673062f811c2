using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    // Images drawn on a PDF graphics: each image becomes an image XObject of the content's
    // resources (Im1, Im2...), placed with cm and painted with Do.
    public partial class EldeRaGraphics
    {
        private static readonly PdfName s_XObject = PdfName.GetOrCreate("XObject");
        private static readonly PdfName s_Image = PdfName.GetOrCreate("Image");
        private static readonly PdfName s_Width = PdfName.GetOrCreate("Width");
        private static readonly PdfName s_Height = PdfName.GetOrCreate("Height");
        private static readonly PdfName s_ColorSpace = PdfName.GetOrCreate("ColorSpace");
        private static readonly PdfName s_DeviceRGB = PdfName.GetOrCreate("DeviceRGB");
        private static readonly PdfName s_DeviceGray = PdfName.GetOrCreate("DeviceGray");
        private static readonly PdfName s_BitsPerComponent = PdfName.GetOrCreate("BitsPerComponent");
        private static readonly PdfName s_Filter = PdfName.GetOrCreate("Filter");
        private static readonly PdfName s_FlateDecode = PdfName.GetOrCreate("FlateDecode");
        private static readonly PdfName s_DCTDecode = PdfName.GetOrCreate("DCTDecode");

        /// <summary>The images drawn, by the resource names the content uses for them (each image once).</summary>
        private readonly List<KeyValuePair<PdfName, IPdfObject>> m_Images = new List<KeyValuePair<PdfName, IPdfObject>>();
        private readonly Dictionary<IImage, PdfName> m_ImageNames = new Dictionary<IImage, PdfName>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Draws the image as an image XObject on each rectangle the alignment gives, clipped to
        /// clipRect when given, with the opacity given. An image of a kind this graphics cannot
        /// read is drawn as the base graphics draws it.
        /// </summary>
        protected override void InternalDrawImage(IImage image, RectangleF destRect, RectangleF? clipRect, ImageAlign align, float opacity)
        {
            var name = GetImageName(image);
            if (name == null)
            {
                base.InternalDrawImage(image, destRect, clipRect, align, opacity);
                return;
            }
            // The image's natural size in this surface's units.
            float w = image.HorizontalResolution > 0 ? image.Width * Resolution / image.HorizontalResolution : image.Width;
            float h = image.VerticalResolution > 0 ? image.Height * Resolution / image.VerticalResolution : image.Height;
            var m = ToPdfMatrix;
            WriteOp("q");
            // PDF/A-1 allows no constant opacity below 1 either.
            var level = Doc?.ConformanceLevel ?? PdfAConformanceLevel.None;
            if (opacity < 1f && level != PdfAConformanceLevel.PdfA1a && level != PdfAConformanceLevel.PdfA1b)
                WriteImageOpacity(Math.Max(0f, opacity));
            if (clipRect.HasValue)
            {
                var c = clipRect.Value;
                var p0 = ToPdf(new PointF(c.Left, c.Top), m);
                var p1 = ToPdf(new PointF(c.Right, c.Top), m);
                var p2 = ToPdf(new PointF(c.Right, c.Bottom), m);
                var p3 = ToPdf(new PointF(c.Left, c.Bottom), m);
                WriteOp("m", p0.X, p0.Y);
                WriteOp("l", p1.X, p1.Y);
                WriteOp("l", p2.X, p2.Y);
                WriteOp("l", p3.X, p3.Y);
                WriteOp("h");
                WriteOp("W");
                WriteOp("n");
            }
            foreach (var r in align.GetImageRects(destRect, w, h))
            {
                // The unit square of the image space onto the rectangle: its top edge is the
                // image's first row.
                var unit = Matrix3x2.CreateScale(r.Width, -r.Height) * Matrix3x2.CreateTranslation(r.Left, r.Bottom) * m;
                WriteOp("q");
                WriteOp("cm", unit.M11, unit.M12, unit.M21, unit.M22, unit.M31, unit.M32);
                Writer.StartNewLine();
                Writer.WriteName(name);
                Writer.WriteOperator("Do");
                WriteOp("Q");
            }
            WriteOp("Q");
        }

        /// <summary>Sets the opacity of what is painted next (a graphics state with ca), until the enclosing Q.</summary>
        private void WriteImageOpacity(float opacity) => WriteAlpha(true, opacity);

        /// <summary>The resource name of an image, making its XObject at its first use; null when the image cannot be read.</summary>
        private PdfName GetImageName(IImage image)
        {
            if (m_ImageNames.TryGetValue(image, out var known))
                return known;
            // PDF/A-1 allows no transparency: there an image with alpha is laid on white.
            var level = Doc?.ConformanceLevel ?? PdfAConformanceLevel.None;
            var xobject = CreateImageXObject(image, level == PdfAConformanceLevel.PdfA1a || level == PdfAConformanceLevel.PdfA1b);
            if (xobject == null)
                return null;
            PdfName name;
            int n = m_Images.Count + 1;
            do
                name = PdfName.GetOrCreate("Im" + n++);
            while (m_ReservedNames != null && m_ReservedNames.Contains(name.AsString()));
            m_Images.Add(new KeyValuePair<PdfName, IPdfObject>(name, xobject));
            m_ImageNames[image] = name;
            return name;
        }

        /// <summary>
        /// The image XObject of an image: JPEG data as it is (DCTDecode); other images as their
        /// RGB samples (FlateDecode), with their alpha as a soft mask when they are not opaque
        /// (or, with noTransparency, laid on white).
        /// </summary>
        private static IPdfObject CreateImageXObject(IImage image, bool noTransparency)
        {
            if (image is GrapeCity.Documents.Drawing.Image picture && picture.Encoding == ImageEncoding.Jpeg)
            {
                var data = picture.GetData();
                if (data != null && picture.Width > 0 && picture.Height > 0)
                    return NewImageStream(picture.Width, picture.Height, s_DeviceRGB, s_DCTDecode, data);
            }
            GcBitmap bitmap = image as GcBitmap;
            bool owned = false;
            if (bitmap == null && image is GrapeCity.Documents.Drawing.Image other)
            {
                bitmap = other.ToGcBitmap();
                owned = true;
            }
            if (bitmap == null || bitmap.PixelWidth <= 0 || bitmap.PixelHeight <= 0)
                return null;
            try
            {
                int width = bitmap.PixelWidth, height = bitmap.PixelHeight;
                var rgb = new byte[width * height * 3];
                var alpha = new byte[width * height];
                bool opaque = true;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        uint argb = bitmap[x, y];
                        int i = y * width + x;
                        byte a = bitmap.Opaque ? (byte)255 : (byte)(argb >> 24);
                        byte r = (byte)(argb >> 16), g = (byte)(argb >> 8), b = (byte)argb;
                        // The samples of the XObject are straight colours (the mask applies the alpha).
                        if (bitmap.Premultiplied && a != 0 && a != 255)
                        {
                            r = (byte)Math.Min(255, r * 255 / a);
                            g = (byte)Math.Min(255, g * 255 / a);
                            b = (byte)Math.Min(255, b * 255 / a);
                        }
                        if (noTransparency && a != 255)
                        {
                            r = (byte)((r * a + 255 * (255 - a)) / 255);
                            g = (byte)((g * a + 255 * (255 - a)) / 255);
                            b = (byte)((b * a + 255 * (255 - a)) / 255);
                            a = 255;
                        }
                        rgb[3 * i] = r;
                        rgb[3 * i + 1] = g;
                        rgb[3 * i + 2] = b;
                        alpha[i] = a;
                        opaque &= a == 255;
                    }
                }
                var stream = NewImageStream(width, height, s_DeviceRGB, s_FlateDecode, Deflate(rgb));
                if (!opaque)
                    stream.Set(s_SMask, NewImageStream(width, height, s_DeviceGray, s_FlateDecode, Deflate(alpha)));
                return stream;
            }
            finally
            {
                if (owned)
                    bitmap.Dispose();
            }
        }

        private static StreamPdfObject NewImageStream(int width, int height, PdfName colorSpace, PdfName filter, byte[] data)
        {
            var stream = new StreamPdfObject(new MemoryStream(data, false));
            stream.Set(PdfName.Std.Type, s_XObject);
            stream.Set(PdfName.Std.Subtype, s_Image);
            stream.Set(s_Width, new PdfNumber(width));
            stream.Set(s_Height, new PdfNumber(height));
            stream.Set(s_ColorSpace, colorSpace);
            stream.Set(s_BitsPerComponent, new PdfNumber(8));
            stream.Set(s_Filter, filter);
            return stream;
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true))
                    z.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>Makes the XObject entry of the resources of the content: each image drawn, under its name; null when none was drawn.</summary>
        internal PdfDict BuildXObjectResources()
        {
            if (m_Images.Count == 0)
                return null;
            var xobjects = new PdfDict();
            foreach (var kv in m_Images)
                xobjects.Set(kv.Key, kv.Value);
            return xobjects;
        }
    }
}
