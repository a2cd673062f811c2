using System;
using System.Drawing;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    public unsafe partial class GcBitmap
    {
        /// <summary>
        /// Loads a PNG, JPEG, BMP or GIF image (frame frameIndex of a GIF), replacing the current
        /// image; cropRect keeps only that part of it.
        /// </summary>
        public void Load(Stream stream, int frameIndex = 0, Rectangle? cropRect = null)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Load(ms.ToArray(), frameIndex, cropRect);
            }
        }

        public void Load(string fileName, int frameIndex = 0, Rectangle? cropRect = null)
        {
            Load(File.ReadAllBytes(fileName), frameIndex, cropRect);
        }

        public void Load(byte[] data, int frameIndex = 0, Rectangle? cropRect = null)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (_disposed)
                throw new ObjectDisposedException(nameof(GcBitmap));
            DecodedImage img;
            switch (DetectFormat(data))
            {
                case ImageFileFormat.Png:
                    img = PngCodec.Decode(data);
                    break;
                case ImageFileFormat.Jpeg:
                    img = JpegDecoder.Decode(data);
                    break;
                case ImageFileFormat.Bmp:
                    img = BmpCodec.Decode(data);
                    break;
                case ImageFileFormat.Gif:
                    img = GifCodec.Decode(data, frameIndex);
                    break;
                default:
                    throw new InvalidDataException("The data is no PNG, JPEG, BMP or GIF image.");
            }
            var r = new Rectangle(0, 0, img.Width, img.Height);
            if (cropRect != null)
            {
                r.Intersect(cropRect.Value);
                if (r.Width <= 0 || r.Height <= 0)
                    throw new ArgumentException("The crop rectangle does not overlap the image.", nameof(cropRect));
            }
            CreateImage(r.Width, r.Height, img.Opaque, img.DpiX > 0f ? img.DpiX : 96f, img.DpiY > 0f ? img.DpiY : 96f);
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                    _pixels[(long)y * r.Width + x] = img.Pixels[(y + r.Top) * img.Width + x + r.Left];
        }

        internal static ImageFileFormat DetectFormat(byte[] d)
        {
            if (d.Length >= 8 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
                return ImageFileFormat.Png;
            if (d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF)
                return ImageFileFormat.Jpeg;
            if (d.Length >= 26 && d[0] == (byte)'B' && d[1] == (byte)'M')
                return ImageFileFormat.Bmp;
            if (d.Length >= 6 && d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F' && d[3] == (byte)'8')
                return ImageFileFormat.Gif;
            return ImageFileFormat.Unknown;
        }

        /// <summary>
        /// The pixels in bounds (all for null) as straight 0xAARRGGBB.
        /// </summary>
        private DecodedImage Snapshot(Rectangle? bounds)
        {
            EnsureImage();
            var r = Bounded(bounds);
            if (r.Width <= 0 || r.Height <= 0)
                throw new ArgumentException("The bounds do not overlap the bitmap.", nameof(bounds));
            var img = new DecodedImage(r.Width, r.Height) { Opaque = _opaque, DpiX = _dpiX, DpiY = _dpiY };
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                    img.Pixels[y * r.Width + x] = StraightAt((long)(y + r.Top) * _width + x + r.Left);
            return img;
        }

        private static void ToFile(string fileName, Action<Stream> save)
        {
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                save(fs);
        }

        /// <summary>
        /// Writes the bitmap, or the part in bounds, as a PNG image (RGB when Opaque, else RGBA).
        /// </summary>
        public void SaveAsPng(Stream stream, Rectangle? bounds = null)
        {
            PngCodec.Encode(Snapshot(bounds), stream);
        }

        public void SaveAsPng(string fileName, Rectangle? bounds = null)
        {
            ToFile(fileName, s => SaveAsPng(s, bounds));
        }

        /// <summary>
        /// Writes the bitmap, or the part in bounds, as a baseline JPEG image of the given quality
        /// (1 to 100); transparent pixels are put on white.
        /// </summary>
        public void SaveAsJpeg(Stream stream, Rectangle? bounds = null, int quality = 75)
        {
            JpegEncoder.Encode(Snapshot(bounds), stream, quality);
        }

        public void SaveAsJpeg(string fileName, Rectangle? bounds = null, int quality = 75)
        {
            ToFile(fileName, s => SaveAsJpeg(s, bounds, quality));
        }

        /// <summary>
        /// Writes the bitmap, or the part in bounds, as a 32-bit BMP image.
        /// </summary>
        public void SaveAsBmp(Stream stream, Rectangle? bounds = null)
        {
            BmpCodec.Encode(Snapshot(bounds), stream);
        }

        public void SaveAsBmp(string fileName, Rectangle? bounds = null)
        {
            ToFile(fileName, s => SaveAsBmp(s, bounds));
        }

        /// <summary>
        /// Writes the bitmap, or the part in bounds, as a GIF image of at most 256 colours.
        /// </summary>
        public void SaveAsGif(Stream stream, Rectangle? bounds = null)
        {
            GifCodec.Encode(Snapshot(bounds), stream);
        }

        public void SaveAsGif(string fileName, Rectangle? bounds = null)
        {
            ToFile(fileName, s => SaveAsGif(s, bounds));
        }
        /// <summary>
        /// Writes the bitmap, or the part in bounds, as an ICO file of one image stored as PNG
        /// (the directory gives 0 for a side of 256 pixels or more).
        /// </summary>
        public void SaveAsIco(Stream stream, Rectangle? bounds = null)
        {
            var png = new MemoryStream();
            SaveAsPng(png, bounds);
            var r = bounds ?? new Rectangle(0, 0, PixelWidth, PixelHeight);
            var w = new BinaryWriter(stream);
            w.Write((ushort)0);
            w.Write((ushort)1);
            w.Write((ushort)1);
            w.Write((byte)(r.Width >= 256 ? 0 : r.Width));
            w.Write((byte)(r.Height >= 256 ? 0 : r.Height));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((ushort)1);
            w.Write((ushort)32);
            w.Write((uint)png.Length);
            w.Write((uint)22);
            w.Write(png.ToArray());
            w.Flush();
        }

        public void SaveAsIco(string fileName, Rectangle? bounds = null)
        {
            ToFile(fileName, s => SaveAsIco(s, bounds));
        }
    }

    internal enum ImageFileFormat
    {
        Unknown,
        Png,
        Jpeg,
        Bmp,
        Gif,
    }

    /// <summary>
    /// A decoded image as straight 0xAARRGGBB pixels, row after row.
    /// </summary>
    internal sealed class DecodedImage
    {
        public readonly int Width;
        public readonly int Height;
        public readonly uint[] Pixels;
        public bool Opaque;
        public float DpiX;
        public float DpiY;

        public DecodedImage(int width, int height)
        {
            if (width <= 0 || height <= 0 || (long)width * height > int.MaxValue)
                throw new InvalidDataException("Bad image size.");
            Width = width;
            Height = height;
            Pixels = new uint[width * height];
        }
    }
}
