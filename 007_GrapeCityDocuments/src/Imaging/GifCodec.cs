/*
 * Decodes one chosen frame of a GIF by replaying every frame up to it on a canvas the size of the
 * logical screen. Decode walks the block stream and remembers the graphic control extension for
 * the next image. It LZW-decodes each image's palette indices with Lzw, places them (through
 * InterlacedRows when interlaced), and applies disposal before the next frame. Encode writes a
 * single-frame GIF89a: it quantizes each pixel into a fixed palette and packs the indices with
 * LzwEncode into 255-byte sub-blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Reads GIF images (each frame drawn over the ones before it, as its disposal says) and
    /// writes one-frame GIF images with a fixed palette of 6 x 7 x 6 colours and one transparent
    /// entry.
    /// </summary>
    internal static class GifCodec
    {
        public static DecodedImage Decode(byte[] d, int frameIndex)
        {
            // Screen width and height are little-endian words after the six-byte signature. Bit 7
            // of the flags says a global palette follows the 13-byte header, with 2 << (flags & 7)
            // entries; for example, 7 gives 256.
            int w = d[6] | (d[7] << 8), h = d[8] | (d[9] << 8);
            int flags = d[10];
            int pos = 13;
            uint[] global = null;
            if ((flags & 0x80) != 0)
            {
                global = ReadPalette(d, pos, 2 << (flags & 7));
                pos += 3 * (2 << (flags & 7));
            }
            // Marked non-opaque because transparent indices leave canvas pixels untouched.
            var img = new DecodedImage(w, h) { Opaque = false };
            int transparent = -1, disposal = 0, frame = 0;
            uint[] saved = null;
            while (pos < d.Length)
            {
                int b = d[pos++];
                if (b == 0x3B)
                    break;
                // Of the extensions, only a graphic control block (label F9, size at least 4) is
                // read. Its disposal is bits 2-4 of the packed byte, and bit 0 says the byte four
                // past the size is the transparent index. Every extension's sub-blocks are then
                // skipped up to the zero terminator.
                if (b == 0x21)
                {
                    int label = d[pos++];
                    if (label == 0xF9 && d[pos] >= 4)
                    {
                        disposal = (d[pos + 1] >> 2) & 7;
                        transparent = (d[pos + 1] & 1) != 0 ? d[pos + 4] : -1;
                    }
                    while (pos < d.Length && d[pos] != 0)
                        pos += d[pos] + 1;
                    pos++;
                    continue;
                }
                if (b != 0x2C)
                    throw new InvalidDataException("Bad GIF block.");
                // Image descriptor: frame position and size as little-endian words, then flags
                // where bit 7 means a local palette and bit 6 means interlacing.
                int fx = d[pos] | (d[pos + 1] << 8), fy = d[pos + 2] | (d[pos + 3] << 8);
                int fw = d[pos + 4] | (d[pos + 5] << 8), fh = d[pos + 6] | (d[pos + 7] << 8);
                int lf = d[pos + 8];
                pos += 9;
                uint[] palette = global;
                if ((lf & 0x80) != 0)
                {
                    palette = ReadPalette(d, pos, 2 << (lf & 7));
                    pos += 3 * (2 << (lf & 7));
                }
                int minCode = d[pos++];
                var data = new MemoryStream();
                while (pos < d.Length && d[pos] != 0)
                {
                    data.Write(d, pos + 1, d[pos]);
                    pos += d[pos] + 1;
                }
                pos++;
                // Restore-to-previous needs the canvas as it was before this frame is drawn.
                if (disposal == 3)
                    saved = (uint[])img.Pixels.Clone();
                // Indices are decoded up to fw * fh; any not reached stay 0.
                var indices = Lzw(data.ToArray(), minCode, fw * fh);
                var rows = (lf & 0x40) != 0 ? InterlacedRows(fh) : null;
                for (int i = 0; i < fw * fh && i < indices.Length; i++)
                {
                    int x = fx + i % fw, y = fy + (rows != null ? rows[i / fw] : i / fw);
                    int idx = indices[i];
                    // Pixels outside the screen, transparent indices and indices with no palette
                    // colour are skipped, so what lies below shows through.
                    if (x >= w || y >= h || idx == transparent || palette == null || idx >= palette.Length)
                        continue;
                    img.Pixels[y * w + x] = palette[idx];
                }
                // The wanted frame is returned before its own disposal is applied.
                if (frame == frameIndex)
                    return img;
                frame++;
                // Disposal 2 clears the frame's rectangle to 0, and disposal 3 puts back the
                // canvas saved before drawing. The control values are then reset because they
                // apply to one image only.
                if (disposal == 2)
                {
                    for (int y = fy; y < Math.Min(h, fy + fh); y++)
                        for (int x = fx; x < Math.Min(w, fx + fw); x++)
                            img.Pixels[y * w + x] = 0;
                }
                else if (disposal == 3 && saved != null)
                {
                    Array.Copy(saved, img.Pixels, saved.Length);
                }
                transparent = -1;
                disposal = 0;
            }
            if (frame == 0)
                throw new InvalidDataException("The GIF image has no frame.");
            // Here frame is the number of frames seen, so asking for index 5 of a three-frame GIF
            // reports 3.
            throw new ArgumentOutOfRangeException(nameof(frameIndex), "The GIF image has " + frame + " frames.");
        }

        /// <summary>
        /// Lists the canvas row of each stored row across GIF's four passes. For h = 10 the order
        /// is 0, 8, 4, 2, 6, 1, 3, 5, 7, 9.
        /// </summary>
        private static int[] InterlacedRows(int h)
        {
            var rows = new int[h];
            int n = 0;
            foreach (var (start, step) in new[] { (0, 8), (4, 8), (2, 4), (1, 2) })
                for (int y = start; y < h; y += step)
                    rows[n++] = y;
            return rows;
        }

        /// <summary>
        /// Reads n RGB triples into opaque ARGB words.
        /// </summary>
        private static uint[] ReadPalette(byte[] d, int pos, int n)
        {
            var p = new uint[n];
            for (int i = 0; i < n; i++)
                p[i] = 0xFF000000 | ((uint)d[pos + i * 3] << 16) | ((uint)d[pos + i * 3 + 1] << 8) | d[pos + i * 3 + 2];
            return p;
        }

        /// <summary>
        /// Codes are read least significant bit first, starting at minCode + 1 bits. Each table
        /// entry is stored as a prefix code plus a last byte, so a string is rebuilt backwards into
        /// stack and then copied out in reverse. Output stops at count bytes, and running out of
        /// data returns what was decoded so far.
        /// </summary>
        private static byte[] Lzw(byte[] data, int minCode, int count)
        {
            var output = new byte[count];
            int clear = 1 << minCode, eoi = clear + 1;
            var prefix = new int[4096];
            var suffix = new byte[4096];
            var length = new int[4096];
            for (int i = 0; i < clear; i++)
            {
                suffix[i] = (byte)i;
                length[i] = 1;
            }
            int size = minCode + 1, next = eoi + 1, prev = -1, o = 0;
            int bits = 0, buf = 0, p = 0;
            var stack = new byte[4096];
            while (o < count)
            {
                while (bits < size)
                {
                    if (p >= data.Length)
                        return output;
                    buf |= data[p++] << bits;
                    bits += 8;
                }
                int code = buf & ((1 << size) - 1);
                buf >>= size;
                bits -= size;
                if (code == clear)
                {
                    size = minCode + 1;
                    next = eoi + 1;
                    prev = -1;
                    continue;
                }
                if (code == eoi)
                    break;
                int cur = code;
                byte first;
                // A code at or past next is decoded from the previous code's string. With no
                // previous code, decoding ends here.
                if (code >= next)
                {
                    if (prev < 0)
                        break;
                    cur = prev;
                }
                int n = 0;
                int c = cur;
                while (c >= clear)
                {
                    stack[n++] = suffix[c];
                    c = prefix[c];
                }
                stack[n++] = suffix[c];
                first = suffix[c];
                if (code >= next)
                {
                    // The code being defined: the previous string plus its own first byte.
                    for (int i = n; i > 0; i--)
                        stack[i] = stack[i - 1];
                    stack[0] = first;
                    n++;
                }
                for (int i = n - 1; i >= 0 && o < count; i--)
                    output[o++] = stack[i];
                // Each code after the first adds the previous string plus the first byte of the
                // current one. The width grows as soon as next fills the current width, for
                // example from 9 to 10 bits when next reaches 512, and the table stops growing at
                // 4096.
                if (prev >= 0 && next < 4096)
                {
                    prefix[next] = prev;
                    suffix[next] = first;
                    length[next] = length[prev] + 1;
                    next++;
                    if (next == (1 << size) && size < 12)
                        size++;
                }
                prev = code;
            }
            return output;
        }

        /// <summary>
        /// The palette has 6 reds and 6 blues in steps of 51 and 7 greens (0, 42, 85, 127, 170,
        /// 212, 255). That makes 252 colours at index r * 42 + g * 6 + b. Index 252 is the
        /// transparent entry, and the rest pad the palette to 256.
        /// </summary>
        public static void Encode(DecodedImage img, Stream s)
        {
            var palette = new List<uint>();
            for (int r = 0; r < 6; r++)
                for (int g = 0; g < 7; g++)
                    for (int b = 0; b < 6; b++)
                        palette.Add(((uint)(r * 51) << 16) | ((uint)(g * 255 / 6) << 8) | (uint)(b * 51));
            int transparent = palette.Count;
            while (palette.Count < 256)
                palette.Add(0);
            var idx = new byte[img.Pixels.Length];
            bool anyTransparent = false;
            for (int i = 0; i < idx.Length; i++)
            {
                uint c = img.Pixels[i];
                // In a non-opaque image, alpha under 128 makes a pixel transparent. Other pixels
                // drop alpha and each channel is rounded to the nearest level; for example, red
                // 200 gives (200 * 5 + 127) / 255 = 4, that is 204.
                if (!img.Opaque && (c >> 24) < 128)
                {
                    idx[i] = (byte)transparent;
                    anyTransparent = true;
                    continue;
                }
                int r = (int)(((c >> 16) & 0xFF) * 5 + 127) / 255, g = (int)(((c >> 8) & 0xFF) * 6 + 127) / 255, b = (int)((c & 0xFF) * 5 + 127) / 255;
                idx[i] = (byte)(r * 42 + g * 6 + b);
            }
            var head = new List<byte>();
            head.AddRange(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
            // Logical screen descriptor: flags F7 declare a 256-entry global palette with 8-bit
            // colour resolution, followed by background index 0 and aspect 0.
            head.AddRange(new[] { (byte)img.Width, (byte)(img.Width >> 8), (byte)img.Height, (byte)(img.Height >> 8), (byte)0xF7, (byte)0, (byte)0 });
            foreach (var c in palette)
                head.AddRange(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c });
            // The graphic control extension is written only when some pixel is transparent. Flags
            // 1 set the transparency bit with disposal 0 and no delay.
            if (anyTransparent)
                head.AddRange(new byte[] { 0x21, 0xF9, 4, 1, 0, 0, (byte)transparent, 0 });
            // The image descriptor covers the whole screen from 0, 0 with no local palette and no
            // interlacing. The trailing 8 is the LZW minimum code size.
            head.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, (byte)img.Width, (byte)(img.Width >> 8), (byte)img.Height, (byte)(img.Height >> 8), 0, 8 });
            s.Write(head.ToArray(), 0, head.Count);
            var packed = LzwEncode(idx, 8);
            // LZW data goes out in sub-blocks of at most 255 bytes, followed by a zero block and
            // the trailer 3B.
            for (int p = 0; p < packed.Length; p += 255)
            {
                int n = Math.Min(255, packed.Length - p);
                s.WriteByte((byte)n);
                s.Write(packed, p, n);
            }
            s.WriteByte(0);
            s.WriteByte(0x3B);
        }

        /// <summary>
        /// Works like TiffLzw.Encode but packs codes least significant bit first. The width grows
        /// when next passes 1 &lt;&lt; size, at 513 for 9 bits. Once the table is full at 4096, a
        /// Clear is sent instead of adding an entry.
        /// </summary>
        private static byte[] LzwEncode(byte[] idx, int minCode)
        {
            var outp = new MemoryStream();
            int clear = 1 << minCode, eoi = clear + 1;
            int size = minCode + 1, next = eoi + 1;
            int buf = 0, bits = 0;
            void Emit(int code)
            {
                buf |= code << bits;
                bits += size;
                while (bits >= 8)
                {
                    outp.WriteByte((byte)buf);
                    buf >>= 8;
                    bits -= 8;
                }
            }
            var dict = new Dictionary<int, int>();
            Emit(clear);
            // Empty input still emits code 0 between Clear and EndOfInformation.
            int cur = idx.Length > 0 ? idx[0] : 0;
            for (int i = 1; i < idx.Length; i++)
            {
                int key = (cur << 8) | idx[i];
                if (dict.TryGetValue(key, out int code))
                {
                    cur = code;
                    continue;
                }
                Emit(cur);
                if (next < 4096)
                {
                    dict[key] = next++;
                    if (next > (1 << size) && size < 12)
                        size++;
                }
                else
                {
                    Emit(clear);
                    dict.Clear();
                    size = minCode + 1;
                    next = eoi + 1;
                }
                cur = idx[i];
            }
            Emit(cur);
            Emit(eoi);
            // The leftover low bits form the final byte.
            if (bits > 0)
                outp.WriteByte((byte)buf);
            return outp.ToArray();
        }
    }
}
