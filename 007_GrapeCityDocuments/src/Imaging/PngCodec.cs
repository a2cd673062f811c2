/*
 * Decodes a PNG byte array into a DecodedImage of 32-bit ARGB pixels, and encodes such an image
 * back to a stream. Decode walks the chunks once. It keeps the header fields, palette, tRNS and
 * resolution, and joins every IDAT body. It then inflates that zlib data in one go and hands it to
 * Unfilter, once for a plain image or once per Adam7 pass. Unfilter undoes each row's filter and
 * places pixels through ToArgb, which reads samples with Sample and scales them with To8. Encode
 * writes 8-bit RGB or RGBA rows, picks a filter per row, compresses them into one IDAT, and frames
 * every chunk through WriteChunk and Crc32.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Reads and writes PNG images: every colour type and bit depth, Adam7 interlacing, palette
    /// and tRNS transparency and the pHYs resolution; writes 8-bit RGB or RGBA with a filter
    /// chosen per row.
    /// </summary>
    internal static class PngCodec
    {
        /// <summary>
        /// Every PNG starts with these eight bytes: Decode compares them and Encode writes them
        /// first.
        /// </summary>
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Big-endian read: the byte at o is the most significant, which is how PNG stores all its
        /// integers.
        /// </summary>
        private static uint ReadUInt32(byte[] d, int o)
        {
            return ((uint)d[o] << 24) | ((uint)d[o + 1] << 16) | ((uint)d[o + 2] << 8) | d[o + 3];
        }

        public static DecodedImage Decode(byte[] data)
        {
            for (int i = 0; i < 8; i++)
                if (data[i] != Signature[i])
                    throw new InvalidDataException("No PNG signature.");
            // The header fields stay 0 until IHDR is seen, so a zero width or height after the
            // loop means no IHDR was found.
            int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            float dpiX = 0f, dpiY = 0f;
            // The IDAT bodies form one zlib stream split across chunks, so they are gathered here
            // and inflated only after the loop.
            var idat = new MemoryStream();
            int pos = 8;
            // Each chunk is a 4-byte length, a 4-byte type, the body and a 4-byte CRC; the loop
            // needs at least the length and the type.
            while (pos + 8 <= data.Length)
            {
                int len = (int)ReadUInt32(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                // A length above int.MaxValue turns negative after the cast, so len < 0 catches
                // it, along with any chunk that runs past the data.
                if (len < 0 || body + len > data.Length)
                    throw new InvalidDataException("A PNG chunk runs past the end of the data.");
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadUInt32(data, body);
                        height = (int)ReadUInt32(data, body + 4);
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        // Byte 12 is the interlace method; any non-zero value is handled as Adam7
                        // below.
                        interlace = data[body + 12];
                        break;
                    case "PLTE":
                        palette = new byte[len];
                        Array.Copy(data, body, palette, 0, len);
                        break;
                    case "tRNS":
                        trns = new byte[len];
                        Array.Copy(data, body, trns, 0, len);
                        break;
                    case "pHYs":
                        // Unit 1 is the metre: pixels per metre times 0.0254 is pixels per inch.
                        if (len >= 9 && data[body + 8] == 1)
                        {
                            // Example: 3780 pixels per metre times 0.0254 is 96.012, which rounds
                            // to 96.01.
                            dpiX = (float)Math.Round(ReadUInt32(data, body) * 0.0254, 2);
                            dpiY = (float)Math.Round(ReadUInt32(data, body + 4) * 0.0254, 2);
                        }
                        break;
                    case "IDAT":
                        idat.Write(data, body, len);
                        break;
                }
                // IEND ends the walk even if more bytes follow; chunk types not listed in the
                // switch are stepped over.
                if (type == "IEND")
                    break;
                // Steps past the body and the 4-byte CRC that follows it, without reading the CRC.
                pos = body + len + 4;
            }
            if (width <= 0 || height <= 0)
                throw new InvalidDataException("The PNG image has no IHDR chunk.");
            int channels;
            // Samples per pixel: grey 1, RGB 3, palette index 1, grey with alpha 2, RGBA 4.
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: throw new InvalidDataException("Bad PNG colour type " + colorType + ".");
            }
            if (colorType == 3 && palette == null)
                throw new InvalidDataException("The PNG image has no palette.");

            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var outp = new MemoryStream())
            {
                z.CopyTo(outp);
                raw = outp.ToArray();
            }

            var img = new DecodedImage(width, height) { DpiX = dpiX, DpiY = dpiY };
            // Only grey and RGB images without tRNS are marked opaque; palette and alpha types
            // never are, whatever their values.
            img.Opaque = (colorType == 0 || colorType == 2) && trns == null;
            // The byte distance the filters look back. Examples: RGBA at 8 bits gives 4 and RGB at
            // 16 bits gives 6. Grey at 1 bit gives 0, which is raised to 1 so the filters compare
            // with the previous byte.
            int bpp = Math.Max(1, channels * bitDepth / 8);
            // A shared read position: each Unfilter call advances it past its rows, so the next
            // pass starts where the previous one ended.
            int rp = 0;
            if (interlace == 0)
            {
                Unfilter(raw, ref rp, width, height, channels, bitDepth, bpp, 0, 0, 1, 1,
                    img, palette, trns, colorType);
            }
            else
            {
                // The start column and row (sx, sy) and the column and row steps (dx, dy) of the
                // seven Adam7 passes.
                int[] sx = { 0, 4, 0, 2, 0, 1, 0 }, sy = { 0, 0, 4, 0, 2, 0, 1 };
                int[] dx = { 8, 8, 4, 4, 2, 2, 1 }, dy = { 8, 8, 8, 4, 4, 2, 2 };
                for (int p = 0; p < 7; p++)
                {
                    // Pixels in a pass are the ceiling of (size minus start) over step. Example:
                    // width 10 in pass 2 (start 4, step 8) gives (10 - 4 + 7) / 8 = 1.
                    int pw = (width - sx[p] + dx[p] - 1) / dx[p];
                    int ph = (height - sy[p] + dy[p] - 1) / dy[p];
                    // An empty pass has no rows, not even filter bytes, so it is skipped without
                    // moving rp.
                    if (pw <= 0 || ph <= 0)
                        continue;
                    Unfilter(raw, ref rp, pw, ph, channels, bitDepth, bpp, sx[p], sy[p], dx[p], dy[p],
                        img, palette, trns, colorType);
                }
            }
            return img;
        }

        /// <summary>
        /// Rebuilds h filtered rows of w pixels and stores pixel x of row y at (x0 + x*dx, y0 +
        /// y*dy); with 0, 0, 1, 1 this is plain row order.
        /// </summary>
        private static void Unfilter(byte[] raw, ref int rp, int w, int h, int channels, int bitDepth, int bpp,
            int x0, int y0, int dx, int dy,
            DecodedImage img, byte[] palette, byte[] trns, int colorType)
        {
            // Row bytes round partial bytes up: 5 grey pixels at 2 bits take (10 + 7) / 8 = 2
            // bytes.
            int stride = (w * channels * bitDepth + 7) / 8;
            // prev starts at zero in every call, so the first row of the image, and of each pass,
            // sees zero bytes above it.
            var prev = new byte[stride];
            var cur = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                // Each row is one filter-type byte followed by stride bytes.
                if (rp + 1 + stride > raw.Length)
                    throw new InvalidDataException("The PNG image data is cut short.");
                int filter = raw[rp++];
                Array.Copy(raw, rp, cur, 0, stride);
                rp += stride;
                for (int i = 0; i < stride; i++)
                {
                    // a is the byte to the left, b the one above and c the one above-left, all
                    // already rebuilt; before the first pixel a and c are 0.
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int v;
                    switch (filter)
                    {
                        case 0: v = 0; break;
                        case 1: v = a; break;
                        case 2: v = b; break;
                        // The average is rounded down by the shift, as the filter requires.
                        case 3: v = (a + b) >> 1; break;
                        case 4:
                            {
                                int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                                // Paeth picks whichever neighbour is nearest a + b - c; ties
                                // prefer a, then b.
                                v = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                                break;
                            }
                        default: throw new InvalidDataException("Bad PNG filter type " + filter + ".");
                    }
                    // The byte cast wraps the sum modulo 256, which undoes the subtraction made
                    // when filtering.
                    cur[i] = (byte)(cur[i] + v);
                }
                int ty = y0 + y * dy;
                for (int x = 0; x < w; x++)
                    img.Pixels[ty * img.Width + x0 + x * dx] = ToArgb(cur, x, channels, bitDepth, palette, trns, colorType);
                // Swapping the buffers makes the row just rebuilt the row above, without copying
                // it.
                var t = prev; prev = cur; cur = t;
            }
        }

        /// <summary>
        /// Returns the index-th sample of a row. Depth 8 reads one byte, and depth 16 reads two
        /// bytes high byte first. Smaller depths are packed from the top bit: at depth 2, index 5
        /// is bit 10, so byte 1 is shifted right by 8 - 2 - 2 = 4 and masked with 3.
        /// </summary>
        private static int Sample(byte[] row, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 8: return row[index];
                case 16: return (row[index * 2] << 8) | row[index * 2 + 1];
                default:
                    {
                        int bit = index * bitDepth;
                        return (row[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
                    }
            }
        }

        /// <summary>
        /// Scales a sample to 0..255 by repeating its bits: 2-bit 3 times 85 and 4-bit 15 times 17
        /// both give 255, while a 16-bit value keeps its high byte.
        /// </summary>
        private static uint To8(int v, int bitDepth)
        {
            switch (bitDepth)
            {
                case 1: return v != 0 ? 255u : 0u;
                case 2: return (uint)(v * 85);
                case 4: return (uint)(v * 17);
                case 16: return (uint)(v >> 8);
                default: return (uint)v;
            }
        }

        /// <summary>
        /// Packs alpha into the top byte, then red, green and blue.
        /// </summary>
        private static uint ToArgb(byte[] row, int x, int channels, int bitDepth, byte[] palette, byte[] trns, int colorType)
        {
            switch (colorType)
            {
                case 0:
                    {
                        int s = Sample(row, x, bitDepth);
                        uint g = To8(s, bitDepth);
                        // For grey, tRNS holds one 16-bit value that is compared with the raw
                        // sample before scaling; a match makes the pixel transparent.
                        uint a = trns != null && trns.Length >= 2 && s == ((trns[0] << 8) | trns[1]) ? 0u : 255u;
                        return (a << 24) | (g << 16) | (g << 8) | g;
                    }
                case 2:
                    {
                        int r = Sample(row, x * 3, bitDepth), g = Sample(row, x * 3 + 1, bitDepth), b = Sample(row, x * 3 + 2, bitDepth);
                        // An RGB pixel is transparent only when all three raw samples match the
                        // tRNS triple.
                        uint a = trns != null && trns.Length >= 6 && r == ((trns[0] << 8) | trns[1])
                            && g == ((trns[2] << 8) | trns[3]) && b == ((trns[4] << 8) | trns[5]) ? 0u : 255u;
                        return (a << 24) | (To8(r, bitDepth) << 16) | (To8(g, bitDepth) << 8) | To8(b, bitDepth);
                    }
                case 3:
                    {
                        int i = Sample(row, x, bitDepth);
                        // An index past the end of the palette gives opaque black instead of
                        // throwing.
                        if (i * 3 + 2 >= palette.Length)
                            return 0xFF000000;
                        // tRNS gives the alpha of each palette entry in order; entries past its
                        // end are opaque.
                        uint a = trns != null && i < trns.Length ? trns[i] : 255u;
                        return (a << 24) | ((uint)palette[i * 3] << 16) | ((uint)palette[i * 3 + 1] << 8) | palette[i * 3 + 2];
                    }
                case 4:
                    {
                        uint g = To8(Sample(row, x * 2, bitDepth), bitDepth), a = To8(Sample(row, x * 2 + 1, bitDepth), bitDepth);
                        return (a << 24) | (g << 16) | (g << 8) | g;
                    }
                // Only colour type 6 reaches this branch, since Decode rejects unknown types
                // before unfiltering.
                default:
                    {
                        uint r = To8(Sample(row, x * 4, bitDepth), bitDepth), g = To8(Sample(row, x * 4 + 1, bitDepth), bitDepth);
                        uint b = To8(Sample(row, x * 4 + 2, bitDepth), bitDepth), a = To8(Sample(row, x * 4 + 3, bitDepth), bitDepth);
                        return (a << 24) | (r << 16) | (g << 8) | b;
                    }
            }
        }

        /// <summary>
        /// Always writes 8 bits per sample without interlacing, and adds an alpha channel only when
        /// the image is not Opaque; IHDR bytes 10 to 12 stay 0.
        /// </summary>
        public static void Encode(DecodedImage img, Stream stream)
        {
            bool alpha = !img.Opaque;
            int channels = alpha ? 4 : 3;
            int stride = img.Width * channels;
            stream.Write(Signature, 0, 8);

            var ihdr = new byte[13];
            WriteUInt32(ihdr, 0, (uint)img.Width);
            WriteUInt32(ihdr, 4, (uint)img.Height);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(stream, "IHDR", ihdr);

            // pHYs is written only when both resolutions are positive. Example: 96 / 0.0254 is
            // about 3779.53, stored as 3780 pixels per metre.
            if (img.DpiX > 0f && img.DpiY > 0f)
            {
                var phys = new byte[9];
                WriteUInt32(phys, 0, (uint)Math.Round(img.DpiX / 0.0254));
                WriteUInt32(phys, 4, (uint)Math.Round(img.DpiY / 0.0254));
                phys[8] = 1;
                WriteChunk(stream, "pHYs", phys);
            }

            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                // With leaveOpen set, disposing z flushes the last compressed data into ms while
                // ms stays readable for ToArray below.
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    var prev = new byte[stride];
                    var cur = new byte[stride];
                    // best and trial hold the filter-type byte at index 0 before the row, and are
                    // swapped rather than copied.
                    var best = new byte[stride + 1];
                    var trial = new byte[stride + 1];
                    for (int y = 0; y < img.Height; y++)
                    {
                        for (int x = 0; x < img.Width; x++)
                        {
                            // Pixels hold red in bits 16 to 23, green in 8 to 15, blue in 0 to 7
                            // and alpha in 24 to 31.
                            uint c = img.Pixels[y * img.Width + x];
                            int o = x * channels;
                            cur[o] = (byte)(c >> 16);
                            cur[o + 1] = (byte)(c >> 8);
                            cur[o + 2] = (byte)c;
                            if (alpha)
                                cur[o + 3] = (byte)(c >> 24);
                        }
                        // The filter with the smallest sum of absolute differences usually
                        // compresses best.
                        long bestSum = long.MaxValue;
                        for (int f = 0; f < 5; f++)
                        {
                            trial[0] = (byte)f;
                            long sum = 0;
                            for (int i = 0; i < stride; i++)
                            {
                                // Every sample is one byte, so channels is the look-back distance;
                                // prev is the unfiltered previous row, all zero for the first row.
                                int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                                int p;
                                switch (f)
                                {
                                    case 0: p = 0; break;
                                    case 1: p = a; break;
                                    case 2: p = b; break;
                                    case 3: p = (a + b) >> 1; break;
                                    default:
                                        {
                                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                                            p = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                                            break;
                                        }
                                }
                                // The filtered byte is the raw byte minus the predictor, modulo
                                // 256, which is the inverse of the addition in Unfilter.
                                byte v = (byte)(cur[i] - p);
                                trial[i + 1] = v;
                                // Each byte counts as its distance from zero when read as signed:
                                // 250 counts as 6 and 3 counts as 3.
                                sum += v < 128 ? v : 256 - v;
                            }
                            // The strict comparison keeps the lower filter number on ties.
                            if (sum < bestSum)
                            {
                                bestSum = sum;
                                var t = best; best = trial; trial = t;
                            }
                        }
                        z.Write(best, 0, stride + 1);
                        // prev must keep the raw row, not the filtered one, because the predictors
                        // of the next row use raw bytes.
                        var tt = prev; prev = cur; cur = tt;
                    }
                }
                compressed = ms.ToArray();
            }
            // All image data goes into a single IDAT chunk.
            WriteChunk(stream, "IDAT", compressed);
            WriteChunk(stream, "IEND", Array.Empty<byte>());
        }

        private static void WriteUInt32(byte[] d, int o, uint v)
        {
            d[o] = (byte)(v >> 24);
            d[o + 1] = (byte)(v >> 16);
            d[o + 2] = (byte)(v >> 8);
            d[o + 3] = (byte)v;
        }

        /// <summary>
        /// Writes length, type, body and a CRC that covers the type and body but not the length.
        /// </summary>
        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteUInt32(head, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            // The CRC starts from all ones and is inverted once after the body.
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFF);
            crc = Crc32(body, 0, body.Length, crc) ^ 0xFFFFFFFF;
            var tail = new byte[4];
            WriteUInt32(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        /// <summary>
        /// Built on first use and kept for every later call.
        /// </summary>
        private static uint[] crcTable;

        /// <summary>
        /// Continues a running CRC, so data can be fed in pieces; the caller supplies the starting
        /// value and applies the final inversion.
        /// </summary>
        private static uint Crc32(byte[] d, int off, int len, uint crc)
        {
            var table = crcTable;
            if (table == null)
            {
                table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            for (int i = 0; i < len; i++)
                crc = table[(crc ^ d[off + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
