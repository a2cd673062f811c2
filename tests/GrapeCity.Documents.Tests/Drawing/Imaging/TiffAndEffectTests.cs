/*
 * Builds a two-frame TIFF in memory and checks its bytes by hand, then checks image effects on
 * bitmaps and grayscale masks. A colour frame is LZW-compressed and a bilevel frame is
 * PackBits-compressed, and the first frame must link to the second. Ifd reads each frame's tag
 * directory through the U16 and U32 little-endian readers. LzwDecode and an inline PackBits loop
 * turn the strips back into raw bytes so they can be compared with the source pixels. CcittEncoder
 * output is compared bit by bit with codes built from '0'/'1' strings. The effects test chains
 * grayscale, then dithering, then blur, and checks the glow and blur of a mask.
 */
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Imaging
{
    public unsafe class TiffAndEffectTests
    {
        /// <summary>
        /// Little-endian 16-bit read: the byte at o is the low byte, so the bytes 0x2A 0x00 give
        /// 42.
        /// </summary>
        private static int U16(byte[] d, long o) => d[o] | (d[o + 1] << 8);
        /// <summary>
        /// Little-endian 32-bit read; the cast to uint before widening keeps offsets with the top
        /// bit set positive instead of sign-extending them.
        /// </summary>
        private static long U32(byte[] d, long o) => (uint)(d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24));

        /// <summary>
        /// Reads one TIFF image file directory: a 2-byte entry count, that many 12-byte entries
        /// (tag, type, count, value), then the 4-byte offset of the next directory. A repeated tag
        /// keeps its last value.
        /// </summary>
        private static Dictionary<int, long> Ifd(byte[] d, long ifd, out long next)
        {
            var tags = new Dictionary<int, long>();
            int n = U16(d, ifd);
            for (int i = 0; i < n; i++)
            {
                // Each entry takes 12 bytes after the 2-byte count, so entry i starts at ifd + 2 +
                // 12·i.
                long e = ifd + 2 + i * 12;
                int type = U16(d, e + 2);
                // A single SHORT (type 3) sits in the first two bytes of the value field.
                // Everything else is read as a 32-bit value, which is the value itself for a
                // single LONG and an offset otherwise.
                tags[U16(d, e)] = type == 3 && U32(d, e + 4) == 1 ? U16(d, e + 8) : U32(d, e + 8);
            }
            // A next offset of 0 marks the last directory; the second frame's check depends on
            // that.
            next = U32(d, ifd + 2 + n * 12);
            return tags;
        }

        [Fact]
        public void MultiFrameTiffHoldsEachFrame()
        {
            using var rgba = new GcBitmap(300, 7, false, 150f, 150f);
            for (int i = 0; i < 300 * 7; i++)
                rgba.Pixels[i] = (uint)(i * 2654435761u) | 0x01000000u; // varied data, LZW tables grow past 9 bits
            using var bil = new BilevelBitmap(20, 3);
            // In the 20-pixel rows each row packs into 3 bytes, so setting x = 3 in row 1 lights
            // bit 0x80 >> 3 = 0x10 of byte 3. That is the value expected after PackBits decoding.
            bil[3, 1] = true;
            var ms = new MemoryStream();
            using (var w = new GcTiffWriter(ms, false, true))
            {
                w.AppendFrame(rgba, new TiffFrameSettings { Compression = TiffCompression.Lzw });
                w.AppendFrame(bil, new TiffFrameSettings { Compression = TiffCompression.PackBits });
                // CCITT Group 4 is refused for a colour frame with an ArgumentException. The
                // writer must stay usable, since it is still disposed normally and the file holds
                // just two frames.
                Assert.Throws<ArgumentException>(() => w.AppendFrame(rgba, new TiffFrameSettings { Compression = TiffCompression.CCITTG4 }));
            }
            // Read only after the using block has disposed the writer, so every frame and
            // directory has been flushed to the stream.
            var d = ms.ToArray();
            // 'I' at byte 0 marks little-endian byte order, and 42 at byte 2 is the TIFF magic
            // number.
            Assert.Equal((byte)'I', d[0]);
            Assert.Equal(42, U16(d, 2));
            // The first directory's offset is stored at byte 4.
            var t1 = Ifd(d, U32(d, 4), out long next);
            // TIFF tags: 256 image width, 259 compression (5 is LZW), 277 samples per pixel (4 for
            // RGBA), 338 extra samples.
            Assert.Equal(300, t1[256]);
            Assert.Equal(5, t1[259]);
            Assert.Equal(4, t1[277]);
            Assert.Equal(2, t1[338]);
            // The frame is taken as one strip: tag 273 gives its offset and tag 279 its byte
            // count.
            var strip = d.Skip((int)t1[273]).Take((int)t1[279]).ToArray();
            var raw = LzwDecode(strip, 300 * 7 * 4);
            Assert.Equal(300 * 7 * 4, raw.Length);
            uint c = rgba.Pixels[1234];
            // Each pixel is written as R, G, B, A, so the channels of the ARGB uint are shifted
            // out in that order.
            Assert.Equal(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)(c >> 24) }, raw.Skip(1234 * 4).Take(4).ToArray());

            var t2 = Ifd(d, next, out long end);
            // The second directory's next offset is 0, so it is the last frame.
            Assert.Equal(0, end);
            // 32773 is PackBits compression, and photometric 1 is checked for the bilevel frame.
            Assert.Equal(32773, t2[259]);
            Assert.Equal(1, t2[262]);
            var packed = d.Skip((int)t2[273]).Take((int)t2[279]).ToArray();
            var rows = new List<byte>();
            // PackBits: a header n from 0 to 127 copies the next n + 1 bytes as they are, and a
            // negative n repeats the next byte 1 − n times. For example, −2 followed by 0x00 gives
            // three zero bytes.
            for (int i = 0; i < packed.Length;)
            {
                int n = (sbyte)packed[i++];
                if (n >= 0) { rows.AddRange(packed.Skip(i).Take(n + 1)); i += n + 1; }
                else { rows.AddRange(Enumerable.Repeat(packed[i], 1 - n)); i++; }
            }
            // 3 rows × 3 bytes = 9 bytes; only byte 3 (row 1, x = 3) is set.
            Assert.Equal(new byte[] { 0, 0, 0, 0x10, 0, 0, 0, 0, 0 }, rows.ToArray());
        }

        [Fact]
        public void CcittCodesRunsAndModes()
        {
            // One row of 8: white 2, black 3, white 3.
            var row = new[] { new[] { false, false, true, true, true, false, false, false } };
            // Pads a bit string with zeros to whole bytes and packs it MSB first, so "0111" + "10"
            // + "1000" becomes 0111_1010 0000_0000.
            static byte[] Bits(string b)
            {
                b = b.PadRight((b.Length + 7) / 8 * 8, '0');
                return Enumerable.Range(0, b.Length / 8).Select(i => Convert.ToByte(b.Substring(i * 8, 8), 2)).ToArray();
            }
            // Modified Huffman: white 2 = 0111, black 3 = 10, white 3 = 1000.
            Assert.Equal(Bits("0111" + "10" + "1000"), CcittEncoder.Encode(row, 8, TiffCompression.Ccitt1D));
            // Group 3: an end-of-line code before the row.
            Assert.Equal(Bits("000000000001" + "0111" + "10" + "1000"), CcittEncoder.Encode(row, 8, TiffCompression.CcittG3Fax));
            // Group 4 against an all-white line: horizontal mode (001, white 2, black 3), then V0
            // to the end of the line, then two end-of-line codes.
            Assert.Equal(Bits("001" + "0111" + "10" + "1" + "000000000001" + "000000000001"), CcittEncoder.Encode(row, 8, TiffCompression.CcittG4Fax));
            // A second identical row is all V0 codes; a 3000-pixel white row needs 2560 + 384 + 56.
            Assert.Equal(Bits("001011110" + "1" + "1" + "1" + "1" + "000000000001000000000001"), CcittEncoder.Encode(new[] { row[0], row[0] }, 8, TiffCompression.CcittG4Fax));
            // A 3000-pixel white run is coded as the 2560 extended make-up code, then the 384
            // make-up code, then the 56 terminating code (2560 + 384 + 56 = 3000).
            Assert.Equal(Bits("000000011111" + "00110111" + "01011001"), CcittEncoder.Encode(new[] { new bool[3000] }, 3000, TiffCompression.Ccitt1D));
        }

        [Fact]
        public void GrayscaleDitherAndBlur()
        {
            using var b = new GcBitmap(16, 16, true);
            b.Clear(0xFF4080C0);
            b.ApplyEffect(GrayscaleEffect.Get(GrayscaleStandard.BT601));
            uint g = b.Pixels[0] & 0xFF;
            // With R = 0x40, G = 0x80, B = 0xC0, BT.601 gives 0.299·64 + 0.587·128 + 0.114·192 ≈
            // 116.16, which rounds to 116.
            Assert.Equal((uint)Math.Round(0.299 * 0x40 + 0.587 * 0x80 + 0.114 * 0xC0), g);
            b.ApplyEffect(DitheringEffect.Get(DitheringMethod.FloydSteinberg));
            int white = 0;
            for (int i = 0; i < 256; i++)
            {
                uint v = b.Pixels[i] & 0xFF;
                // After Floyd–Steinberg dithering every pixel is pure black or pure white.
                Assert.True(v == 0 || v == 255);
                white += v == 255 ? 1 : 0;
            }
            // The share of white pixels follows the gray level.
            Assert.InRange(white, (int)(256 * g / 255.0) - 8, (int)(256 * g / 255.0) + 8);

            using var e = new GcBitmap(9, 1, false);
            // A 9×1 bitmap with one opaque black pixel in the middle; blurring must spread its
            // alpha to its neighbours.
            e.Pixels[4] = 0xFF000000;
            e.ApplyEffect(GaussianBlurEffect.Get(3, GaussianBlurBorderMode.Crop));
            Assert.True((e.Pixels[4] >> 24) < 255 && (e.Pixels[3] >> 24) > 0);
            // The kernel is symmetric, so the pixels one step left and right of the centre get
            // equal alpha.
            Assert.Equal(e.Pixels[3] >> 24, e.Pixels[5] >> 24);

            // A glow widens (or narrows) the mask before blurring it.
            using var m = new GrayscaleBitmap(9, 9);
            m[4, 4] = 255;
            m.ApplyGlow(2, 0);
            // Widening by 2 grows the point into a square: (2, 6) is 2 away on both axes and
            // becomes 255, while (1, 4) is 3 away and stays 0.
            Assert.Equal(255, m[2, 6]);
            Assert.Equal(0, m[1, 4]);
            // A negative amount narrows the mask: the 5×5 square shrinks back to the centre pixel
            // alone.
            m.ApplyGlow(-2, 0);
            Assert.Equal(255, m[4, 4]);
            Assert.Equal(0, m[3, 4]);
            m.ApplyGaussianBlur(255, 2, GaussianBlurBorderMode.Crop);
            // Since the border counts as 255, blurring pulls the corner above 60 even though it
            // started at 0. The lone centre pixel drops below 255.
            Assert.True(m[0, 0] > 60 && m[4, 4] < 255); // the border counts as 255
        }

        /// <summary>
        /// Decodes TIFF-style LZW: codes are packed MSB first and start 9 bits wide, 256 clears the
        /// table, 257 ends the data, and new entries start at 258. It stops at code 257 or when the
        /// input runs out.
        /// </summary>
        private static byte[] LzwDecode(byte[] data, int expected)
        {
            var outp = new List<byte>(expected);
            var table = new List<byte[]>();
            int size = 9, pos = 0;
            long buf = 0;
            int bits = 0;
            byte[] prev = null;
            // Sets the table back to the 256 single-byte strings plus two null slots for the clear
            // and end codes, with 9-bit codes and no previous string.
            void Reset()
            {
                table.Clear();
                for (int i = 0; i < 256; i++)
                    table.Add(new[] { (byte)i });
                table.Add(null);
                table.Add(null);
                size = 9;
                prev = null;
            }
            Reset();
            while (true)
            {
                // Fills the bit buffer a byte at a time until a whole code is available; running
                // out of input ends decoding with what has been produced so far.
                while (bits < size)
                {
                    if (pos >= data.Length)
                        return outp.ToArray();
                    buf = (buf << 8) | data[pos++];
                    bits += 8;
                }
                // Takes the top `size` bits of the `bits` valid bits, so codes are read MSB first.
                int code = (int)((buf >> (bits - size)) & ((1 << size) - 1));
                bits -= size;
                if (code == 257)
                    break;
                if (code == 256)
                {
                    Reset();
                    continue;
                }
                byte[] entry;
                if (code < table.Count && table[code] != null)
                    entry = table[code];
                else if (prev != null && code == table.Count)
                {
                    entry = new byte[prev.Length + 1];
                    prev.CopyTo(entry, 0);
                    entry[prev.Length] = prev[0];
                }
                else
                    throw new InvalidDataException("Bad LZW code " + code + ".");
                outp.AddRange(entry);
                // Each code after the first adds the previous string plus the first byte of the
                // current one, as the encoder did.
                if (prev != null)
                {
                    var add = new byte[prev.Length + 1];
                    prev.CopyTo(add, 0);
                    add[prev.Length] = entry[0];
                    table.Add(add);
                }
                prev = entry;
                // Early change: the width grows one code before the table is full. For example,
                // once entry 510 is added the count is 511, 511 + 1 ≥ 512, so the next code is
                // read with 10 bits. The width stops at 12.
                if (table.Count + 1 >= (1 << size) && size < 12)
                    size++;
            }
            return outp.ToArray();
        }
    }
}
