/*
 * Keeps an image's encoded bytes and reads its pixel size and resolution from the format header,
 * without decoding it. The constructor detects the encoding from the leading magic bytes. It then
 * lets ReadHeader parse PNG, JPEG, GIF, BMP or TIFF. Other formats, or a header that yields no
 * positive size, fall back to a full decode with GcBitmap. With ImageBinding.File the bytes are
 * dropped after that parse, so GetData rereads the file on each call until Dispose. Resolution
 * stays 96 dpi unless the header or decoder supplies one.
 */
using System;
using System.IO;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// The format of the data of an <see cref="Image"/>.
    /// </summary>
    public enum ImageEncoding
    {
        Unknown,
        Png,
        Jpeg,
        Gif,
        Bmp,
        Tiff,
        Ico,
        Webp,
        Jpeg2000,
    }

    /// <summary>
    /// How an <see cref="Image"/> made from a file holds its data.
    /// </summary>
    public enum ImageBinding
    {
        /// <summary>The data is read into memory (<see cref="Image.InMemoryData"/>).</summary>
        InMemory,
        /// <summary>Only the file's path is kept; the data is read from the file when it is needed.</summary>
        File,
    }

    /// <summary>
    /// An image kept as its encoded data (PNG, JPEG, GIF, BMP, TIFF...), with its size and
    /// resolution read from the data's header. Documents embed the data as it is; it is decoded
    /// to pixels only when <see cref="ToGcBitmap"/> is called.
    /// </summary>
    public class Image : IImage, IDisposable
    {
        /// <summary>
        /// Filled either by ReadHeader or by the decoding fallback in the constructor.
        /// </summary>
        int _width, _height;
        float _dpiX = 96f, _dpiY = 96f;

        Image(byte[] data, int frameIndex)
        {
            InMemoryData = data ?? throw new ArgumentNullException(nameof(data));
            FrameIndex = frameIndex;
            // Encoding must be set before ReadHeader, because ReadHeader switches on it.
            Encoding = DetectEncoding(data);
            // A false result means the header was not handled or gave a zero size. Truncated data
            // throws InvalidDataException here instead of reaching the fallback.
            if (!ReadHeader(data))
            {
                // A format whose header is not read here is decoded to learn its size.
                using (var bmp = new GcBitmap(data, frameIndex))
                {
                    _width = bmp.PixelWidth;
                    _height = bmp.PixelHeight;
                    // A decoder DPI of zero or less keeps the 96 default.
                    if (bmp.DpiX > 0)
                        _dpiX = bmp.DpiX;
                    if (bmp.DpiY > 0)
                        _dpiY = bmp.DpiY;
                }
            }
        }

        /// <summary>An image of the encoded data (the array is kept, not copied).</summary>
        public static Image FromBytes(byte[] data, int frameIndex = 0) => new Image(data, frameIndex);

        /// <summary>An image of the data read from the stream's position to its end.</summary>
        public static Image FromStream(Stream stream, bool disposeStream = false, int frameIndex = 0)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            try
            {
                using (var ms = new MemoryStream())
                {
                    // Copies only from the stream's current position. ToArray gives an array of
                    // exactly the copied length.
                    stream.CopyTo(ms);
                    return new Image(ms.ToArray(), frameIndex);
                }
            }
            finally
            {
                // Runs even when the copy or the constructor throws.
                if (disposeStream)
                    stream.Dispose();
            }
        }

        public static Image FromFile(string path, int frameIndex = 0) => FromFile(path, ImageBinding.InMemory, frameIndex);

        /// <summary>An image of the file; with <see cref="ImageBinding.File"/> only its path is kept.</summary>
        public static Image FromFile(string path, ImageBinding binding, int frameIndex = 0)
        {
            // The whole file is read and parsed even for File binding, so size and resolution are
            // known before the bytes are dropped.
            var image = new Image(File.ReadAllBytes(path), frameIndex);
            // Stored as a full path, so later rereads do not depend on the current directory.
            image.FilePath = Path.GetFullPath(path);
            if (binding == ImageBinding.File)
                image.InMemoryData = null;
            return image;
        }

        /// <summary>The file the image was read from, or null.</summary>
        public string FilePath { get; private set; }

        /// <summary>The encoded data, from memory or from the file.</summary>
        public byte[] GetData()
        {
            if (InMemoryData != null)
                return InMemoryData;
            // Rereads the file on every call; in-memory data takes precedence.
            if (FilePath != null && !_disposed)
                return File.ReadAllBytes(FilePath);
            // Reached after Dispose, since Dispose nulls the data and sets _disposed.
            throw new ObjectDisposedException(nameof(Image));
        }

        /// <summary>The encoded data.</summary>
        public byte[] InMemoryData { get; private set; }

        public ImageEncoding Encoding { get; }

        /// <summary>The frame of a multi-frame image (GIF, TIFF) this image stands for.</summary>
        public int FrameIndex { get; }

        /// <summary>Width in pixels.</summary>
        public int Width => _width;

        /// <summary>Height in pixels.</summary>
        public int Height => _height;

        public float HorizontalResolution => _dpiX;

        public float VerticalResolution => _dpiY;

        /// <summary>Decodes the image to a bitmap.</summary>
        public GcBitmap ToGcBitmap() => new GcBitmap(GetData(), FrameIndex);

        bool _disposed;

        public void Dispose()
        {
            // For a file-bound image, _disposed is what stops further file reads in GetData.
            InMemoryData = null;
            _disposed = true;
        }

        static ImageEncoding DetectEncoding(byte[] d)
        {
            // Only the first four signature bytes are compared; the length test requires eight.
            if (d.Length >= 8 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return ImageEncoding.Png;
            if (d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF)
                return ImageEncoding.Jpeg;
            if (d.Length >= 6 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return ImageEncoding.Gif;
            if (d.Length >= 2 && d[0] == 'B' && d[1] == 'M')
                return ImageEncoding.Bmp;
            // "II" marks little-endian byte order and "MM" big-endian, each followed by 42 as a
            // 16-bit value in that order.
            if (d.Length >= 4 && ((d[0] == 'I' && d[1] == 'I' && d[2] == 42 && d[3] == 0) || (d[0] == 'M' && d[1] == 'M' && d[2] == 0 && d[3] == 42)))
                return ImageEncoding.Tiff;
            if (d.Length >= 4 && d[0] == 0 && d[1] == 0 && d[2] == 1 && d[3] == 0)
                return ImageEncoding.Ico;
            if (d.Length >= 12 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F' && d[8] == 'W' && d[9] == 'E' && d[10] == 'B' && d[11] == 'P')
                return ImageEncoding.Webp;
            // Matches the box type at offsets 4 to 7, not the box length before it.
            if (d.Length >= 12 && d[4] == 'j' && d[5] == 'P' && d[6] == ' ' && d[7] == ' ')
                return ImageEncoding.Jpeg2000;
            return ImageEncoding.Unknown;
        }

        /// <summary>
        /// Example: bytes 0x01 0x02 give 0x0201 = 513 little-endian and 0x0102 = 258 big-endian.
        /// </summary>
        static int U16(byte[] d, int p, bool le) => le ? d[p] | d[p + 1] << 8 : d[p] << 8 | d[p + 1];

        /// <summary>
        /// The result is an int, so values of 2^31 or more come out negative.
        /// </summary>
        static int U32(byte[] d, int p, bool le) => le ? d[p] | d[p + 1] << 8 | d[p + 2] << 16 | d[p + 3] << 24 : d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3];

        /// <summary>Reads the size and resolution from the header; false when the format's header is not known here.</summary>
        bool ReadHeader(byte[] d)
        {
            try
            {
                switch (Encoding)
                {
                    case ImageEncoding.Png:
                        // IHDR follows the 8-byte signature, 4-byte length and 4-byte type,
                        // putting width at 16 and height at 20.
                        _width = U32(d, 16, false);
                        _height = U32(d, 20, false);
                        // Each chunk is a 4-byte length, 4-byte type, the data and a 4-byte CRC,
                        // so the next chunk starts at p + 12 + len.
                        for (int p = 8; p + 8 <= d.Length;)
                        {
                            int len = U32(d, p, false);
                            // In pHYs, byte p + 16 equal to 1 means pixels per metre. Example:
                            // 3780 × 0.0254 = 96.012 dpi.
                            if (d[p + 4] == 'p' && d[p + 5] == 'H' && d[p + 6] == 'Y' && d[p + 7] == 's' && len >= 9 && d[p + 16] == 1)
                            {
                                _dpiX = U32(d, p + 8, false) * 0.0254f;
                                _dpiY = U32(d, p + 12, false) * 0.0254f;
                                break;
                            }
                            // pHYs must come before IDAT, so the search ends there.
                            if (d[p + 4] == 'I' && d[p + 5] == 'D' && d[p + 6] == 'A' && d[p + 7] == 'T')
                                break;
                            p += 12 + len;
                        }
                        return _width > 0 && _height > 0;
                    case ImageEncoding.Jpeg:
                        // Starts after the two-byte SOI marker and steps over any byte that is not
                        // 0xFF.
                        for (int p = 2; p + 4 <= d.Length;)
                        {
                            if (d[p] != 0xFF)
                            {
                                p++;
                                continue;
                            }
                            int marker = d[p + 1];
                            // SOI, TEM and RST0 to RST7 carry no length field, and 0xFF is fill.
                            // These advance without reading a length.
                            if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
                            {
                                p += marker == 0xFF ? 1 : 2;
                                continue;
                            }
                            int len = U16(d, p + 2, false);
                            // JFIF APP0: the units byte is at p + 11, and X and Y density are at p
                            // + 12 and p + 14.
                            if (marker == 0xE0 && len >= 14 && d[p + 4] == 'J' && d[p + 5] == 'F' && d[p + 6] == 'I' && d[p + 7] == 'F')
                            {
                                int units = d[p + 11];
                                int xd = U16(d, p + 12, false), yd = U16(d, p + 14, false);
                                if (units == 1 && xd > 0 && yd > 0) { _dpiX = xd; _dpiY = yd; }
                                else if (units == 2 && xd > 0 && yd > 0) { _dpiX = xd * 2.54f; _dpiY = yd * 2.54f; }
                            }
                            // SOF markers are C0 to CF, excluding C4 (DHT), C8 and CC (DAC). After
                            // the length and the precision byte come height, then width.
                            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                            {
                                _height = U16(d, p + 5, false);
                                _width = U16(d, p + 7, false);
                                return _width > 0 && _height > 0;
                            }
                            p += 2 + len;
                        }
                        // No SOF found, so the constructor decodes the image instead.
                        return false;
                    case ImageEncoding.Gif:
                        // The GIF logical screen size is little-endian at offsets 6 and 8,
                        // whatever the frame index.
                        _width = U16(d, 6, true);
                        _height = U16(d, 8, true);
                        return _width > 0 && _height > 0;
                    case ImageEncoding.Bmp:
                        _width = U32(d, 18, true);
                        // A negative BMP height marks top-down rows, so only its magnitude is the
                        // height.
                        _height = Math.Abs(U32(d, 22, true));
                        // Pixels-per-metre fields are read only when the data reaches byte 46;
                        // otherwise the default resolution stays.
                        int ppmX = d.Length >= 46 ? U32(d, 38, true) : 0, ppmY = d.Length >= 46 ? U32(d, 42, true) : 0;
                        if (ppmX > 0 && ppmY > 0)
                        {
                            _dpiX = ppmX * 0.0254f;
                            _dpiY = ppmY * 0.0254f;
                        }
                        return _width > 0 && _height > 0;
                    case ImageEncoding.Tiff:
                        return ReadTiffHeader(d);
                    default:
                        return false;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Also covers reads past the end inside ReadTiffHeader and the chunk and marker
                // walks.
                throw new InvalidDataException("The image data is truncated.");
            }
        }

        bool ReadTiffHeader(byte[] d)
        {
            bool le = d[0] == 'I';
            // Only the first IFD is read, so the size comes from it regardless of FrameIndex.
            int ifd = U32(d, 4, le);
            int n = U16(d, ifd, le);
            double resX = 0, resY = 0;
            // A ResolutionUnit of 2 means inches, and that is the default when the tag is absent.
            // A value of 3 means centimetres, scaled by 2.54.
            int unit = 2;
            for (int i = 0; i < n; i++)
            {
                // Entries are 12 bytes each, following the 2-byte entry count.
                int e = ifd + 2 + i * 12;
                int tag = U16(d, e, le);
                int type = U16(d, e + 2, le);
                // A SHORT (type 3) value sits in the first two bytes of the value field. For tags
                // 282 and 283 the 32-bit value is an offset to the rational.
                int value = type == 3 ? U16(d, e + 8, le) : U32(d, e + 8, le);
                switch (tag)
                {
                    case 256: _width = value; break;
                    case 257: _height = value; break;
                    case 282: resX = Rational(d, value, le); break;
                    case 283: resY = Rational(d, value, le); break;
                    case 296: unit = value; break;
                }
            }
            if (resX > 0 && resY > 0)
            {
                float k = unit == 3 ? 2.54f : 1f;
                _dpiX = (float)resX * k;
                _dpiY = (float)resY * k;
            }
            return _width > 0 && _height > 0;
        }

        static double Rational(byte[] d, int offset, bool le)
        {
            // Casting to uint keeps values of 2^31 or more positive. A zero denominator yields 0,
            // which counts as no resolution.
            long num = (uint)U32(d, offset, le), den = (uint)U32(d, offset + 4, le);
            return den == 0 ? 0 : (double)num / den;
        }
    }
}
