/*
 * Splits an icon or cursor file into per-image byte arrays and converts one image on demand into a
 * GcBitmap. The GcIco constructor checks the 6-byte header and the 16-byte directory entries, then
 * copies each image's bytes into a GcIcoFrame; nothing is decoded until ToGcBitmap is called. A
 * frame with the PNG signature goes to PngCodec. Any other frame is treated as a DIB: it is
 * wrapped in a BMP file header for BmpCodec and then gets its alpha from its own 32-bit bytes or
 * from the AND mask.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// An ICO (or CUR) file: its frames, each a PNG image or a device-independent bitmap with an
    /// AND mask.
    /// </summary>
    public sealed class GcIco : IDisposable
    {
        private readonly List<GcIcoFrame> _frames = new List<GcIcoFrame>();

        public GcIco(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // Bytes 0 and 1 and byte 3 must be zero, and byte 2 must be type 1 or 2; the length
            // check keeps the count read below within bounds.
            if (data.Length < 6 || data[0] != 0 || data[1] != 0 || (data[2] != 1 && data[2] != 2) || data[3] != 0)
                throw new InvalidDataException("The data is no ICO or CUR file.");
            // The image count is a 16-bit little-endian value; a count of zero gives an empty
            // Frames list.
            int count = data[4] | (data[5] << 8);
            for (int i = 0; i < count; i++)
            {
                int e = 6 + i * 16;
                if (e + 16 > data.Length)
                    throw new InvalidDataException("The ICO directory is cut short.");
                int size = data[e + 8] | (data[e + 9] << 8) | (data[e + 10] << 16) | (data[e + 11] << 24);
                int offset = data[e + 12] | (data[e + 13] << 8) | (data[e + 14] << 16) | (data[e + 15] << 24);
                // The sum is taken as long so that a large offset plus size cannot wrap past
                // int.MaxValue.
                if (offset < 0 || size <= 0 || (long)offset + size > data.Length)
                    throw new InvalidDataException("An ICO frame lies outside the data.");
                var frame = new byte[size];
                // Each frame owns its own copy, so later changes to the caller's array do not
                // affect the frames.
                Array.Copy(data, offset, frame, 0, size);
                _frames.Add(new GcIcoFrame(frame));
            }
        }

        public GcIco(Stream stream)
            : this(ReadAll(stream))
        {
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                // Reads from the stream's current position to its end and leaves the stream open.
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public IReadOnlyList<GcIcoFrame> Frames => _frames;

        public void Dispose()
        {
            // Only empties the list; frames already handed out keep their own data.
            _frames.Clear();
        }
    }

    /// <summary>
    /// One image of an ICO file.
    /// </summary>
    public sealed unsafe class GcIcoFrame
    {
        private readonly byte[] _data;

        internal GcIcoFrame(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// The frame as a new bitmap, with premultiplied colours when asked.
        /// </summary>
        public GcBitmap ToGcBitmap(bool premultiplied = false)
        {
            DecodedImage img;
            // Only the first two signature bytes are tested; anything else is read as a DIB.
            if (_data.Length >= 8 && _data[0] == 0x89 && _data[1] == (byte)'P')
            {
                img = PngCodec.Decode(_data);
            }
            else
            {
                img = DecodeDib();
            }
            // DPI falls back to 96 when the decoded image has none.
            var b = new GcBitmap(img.Width, img.Height, false, img.DpiX > 0 ? img.DpiX : 96f, img.DpiY > 0 ? img.DpiY : 96f);
            for (int i = 0; i < img.Pixels.Length; i++)
                b.Pixels[i] = img.Pixels[i];
            // Premultiplying happens after the straight-alpha pixels have been copied in.
            if (premultiplied)
                b.ConvertToPremultipliedColors();
            return b;
        }

        /// <summary>
        /// A DIB frame: a BITMAPINFOHEADER whose height counts the image and its 1-bit AND mask,
        /// the colour rows, then the mask rows (1 marks a transparent pixel).
        /// </summary>
        private DecodedImage DecodeDib()
        {
            var d = _data;
            int header = BitConverter.ToInt32(d, 0);
            int width = BitConverter.ToInt32(d, 4);
            // The stored height covers both the colour rows and the mask rows, so halving gives
            // the visible height: 64 becomes 32.
            int height = BitConverter.ToInt32(d, 8) / 2;
            int bits = BitConverter.ToInt16(d, 14);
            int colors = BitConverter.ToInt32(d, 32);
            if (bits <= 8 && colors == 0)
                colors = 1 << bits;
            int palette = bits <= 8 ? colors * 4 : 0;
            // Example: width 32 at 4 bits is 128 bits, which gives a 16-byte row.
            int xorStride = ((width * bits + 31) / 32) * 4;
            // A BMP file header in front, and the true height, let BmpCodec read the colour rows.
            var bmp = new byte[14 + header + palette + xorStride * height];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(14 + header + palette).CopyTo(bmp, 10);
            // Copies at most the header, palette and colour rows, leaving the mask out; for a
            // short frame the rest of the new array stays zero.
            Array.Copy(d, 0, bmp, 14, Math.Min(d.Length, header + palette + xorStride * height));
            // Replaces the doubled height in the copied header with the real one, still positive,
            // so BmpCodec reads the rows bottom-up.
            BitConverter.GetBytes(height).CopyTo(bmp, 14 + 8);
            var img = BmpCodec.Decode(bmp);
            bool hasAlpha = false;
            if (bits == 32)
            {
                // BmpCodec reads a 40-byte header's 32-bit rows as opaque; icons keep alpha there.
                int start = header;
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        // Rows are stored bottom-up, so output row y comes from stored row height
                        // - 1 - y; byte 3 of each blue, green, red, alpha pixel is the alpha.
                        uint a = d[start + (height - 1 - y) * xorStride + x * 4 + 3];
                        img.Pixels[y * width + x] = (img.Pixels[y * width + x] & 0xFFFFFF) | (a << 24);
                        hasAlpha |= a != 0;
                    }
            }
            int maskStart = header + palette + xorStride * height;
            // Mask rows are 1 bit per pixel, padded to 4 bytes: width 20 needs 3 bytes, so the
            // stride is 4.
            int maskStride = ((width + 31) / 32) * 4;
            // The mask is applied only when no 32-bit alpha was found and all of its rows are
            // present.
            if (!hasAlpha && maskStart + maskStride * height <= d.Length)
            {
                for (int y = 0; y < height; y++)
                {
                    int row = maskStart + (height - 1 - y) * maskStride;
                    for (int x = 0; x < width; x++)
                    {
                        // The leftmost pixel is in the high bit of each mask byte.
                        bool transparent = (d[row + (x >> 3)] & (0x80 >> (x & 7))) != 0;
                        uint c = img.Pixels[y * width + x];
                        // Masked pixels become fully transparent black, and all other pixels get
                        // alpha 255.
                        img.Pixels[y * width + x] = transparent ? 0u : c | 0xFF000000;
                    }
                }
            }
            // The image is always reported as possibly transparent, even when no pixel is.
            img.Opaque = false;
            return img;
        }
    }
}
