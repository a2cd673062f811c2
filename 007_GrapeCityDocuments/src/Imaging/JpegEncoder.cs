/*
 * Encodes a decoded image into a baseline JPEG stream in one pass. Encode makes an encoder over
 * the target stream. Run writes the header segments, then walks the image in 8x8 blocks, converts
 * each pixel to level-shifted YCbCr and passes the Y, Cb and Cr blocks in turn to Block. Block
 * transforms, quantizes and Huffman-codes each block through Bits, which packs codes most
 * significant bit first into a buffer kept across all calls, so the end padding must come after
 * the last block and before the closing marker. The Huffman codes for the data are built from the
 * same tables the DHT segments declare, so a decoder rebuilds identical codes.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Writes baseline JPEG images (JFIF, YCbCr without subsampling) with the example tables of
    /// ITU T.81 Annex K, the quantization tables scaled by quality as the IJG does.
    /// </summary>
    internal sealed class JpegEncoder
    {
        /// <summary>
        /// Luminance base quantization table, 64 entries in natural row-major order as Block
        /// indexes them; ScaleTable derives the table actually used from it.
        /// </summary>
        private static readonly byte[] LumQ =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99,
        };

        /// <summary>
        /// Chrominance counterpart of LumQ, shared by the Cb and Cr components.
        /// </summary>
        private static readonly byte[] ChrQ =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
        };

        /// <summary>
        /// Each Bits table gives, for code lengths 1 to 16, how many symbols get a code of that
        /// length. The matching Vals table lists those symbols in code order, and BuildCodes and
        /// WriteDht both read them this way.
        /// </summary>
        private static readonly byte[] DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcChrBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        /// <summary>
        /// The counts of each AC table sum to 162, the number of entries in the matching Vals
        /// table; each AC symbol is (run &lt;&lt; 4) | size as Block forms it.
        /// </summary>
        private static readonly byte[] AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] AcChrBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

        private static readonly byte[] AcLumVals =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa,
        };

        private static readonly byte[] AcChrVals =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa,
        };

        /// <summary>
        /// Used both to order the DQT entries and to scan coefficients in Block, so the written
        /// tables and the coded data follow one order.
        /// </summary>
        private static readonly int[] ZigZag = JpegDecoder.ZigZag;

        private readonly Stream s;
        /// <summary>
        /// Pending output bits and how many there are, 0 to 7 between calls to Bits; they carry
        /// over between blocks and components.
        /// </summary>
        private int bitBuf, bitCount;

        private JpegEncoder(Stream s)
        {
            this.s = s;
        }

        /// <summary>
        /// Huffman codes and lengths by symbol, built from the counts and values of a table.
        /// </summary>
        private static (int[] code, int[] size) BuildCodes(byte[] bits, byte[] vals)
        {
            // Indexed by symbol byte; entries for symbols absent from vals stay 0.
            var code = new int[256];
            var size = new int[256];
            // Canonical assignment: codes of one length are consecutive, and moving to the next
            // length doubles the next code. For DcLumBits, length 2 gives symbol 0 the code 00,
            // length 3 gives symbols 1 to 5 the codes 010 to 110, and length 4 gives symbol 6 the
            // code 1110.
            int c = 0, k = 0;
            for (int l = 1; l <= 16; l++)
            {
                for (int i = 0; i < bits[l - 1]; i++)
                {
                    code[vals[k]] = c++;
                    size[vals[k]] = l;
                    k++;
                }
                c <<= 1;
            }
            return (code, size);
        }

        /// <summary>
        /// Scales a base table by quality in the IJG way: below 50 the factor is 5000 / quality,
        /// and from 50 up it is 200 - 2 * quality, as a percentage. At quality 75 the factor is 50,
        /// so an entry of 16 becomes (800 + 50) / 100 = 8; at 50 the table is unchanged. Results
        /// are clamped to 1 to 255, so no divisor is zero and each value fits an 8-bit DQT entry.
        /// </summary>
        private static int[] ScaleTable(byte[] t, int quality)
        {
            quality = Math.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var r = new int[64];
            for (int i = 0; i < 64; i++)
                r[i] = Math.Clamp((t[i] * scale + 50) / 100, 1, 255);
            return r;
        }

        /// <summary>
        /// Writes the whole image to stream from its current position; quality outside 1 to 100 is
        /// clamped.
        /// </summary>
        public static void Encode(DecodedImage img, Stream stream, int quality)
        {
            new JpegEncoder(stream).Run(img, quality);
        }

        /// <summary>
        /// A null body writes only the two marker bytes, as SOI and EOI need. Otherwise it writes a
        /// big-endian length that counts the two length bytes as well as the body.
        /// </summary>
        private void Marker(int m, byte[] body)
        {
            s.WriteByte(0xFF);
            s.WriteByte((byte)m);
            if (body == null)
                return;
            s.WriteByte((byte)((body.Length + 2) >> 8));
            s.WriteByte((byte)(body.Length + 2));
            s.Write(body, 0, body.Length);
        }

        private void Run(DecodedImage img, int quality)
        {
            var ql = ScaleTable(LumQ, quality);
            var qc = ScaleTable(ChrQ, quality);
            // Start of image, then a JFIF APP0 segment: version 1.1, density unit 1 (dots per
            // inch) holding the image's DPI or 96 when that is not positive, and no thumbnail.
            Marker(0xD8, null);
            int dx = (int)Math.Round(img.DpiX > 0 ? img.DpiX : 96f), dy = (int)Math.Round(img.DpiY > 0 ? img.DpiY : 96f);
            Marker(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 1, (byte)(dx >> 8), (byte)dx, (byte)(dy >> 8), (byte)dy, 0, 0 });
            // One DQT segment holds both tables. Bytes 0 and 65 give 8-bit precision with table
            // ids 0 and 1, and each is followed by its 64 entries in zigzag order.
            var dqt = new byte[130];
            dqt[0] = 0;
            dqt[65] = 1;
            for (int i = 0; i < 64; i++)
            {
                dqt[1 + i] = (byte)ql[ZigZag[i]];
                dqt[66 + i] = (byte)qc[ZigZag[i]];
            }
            Marker(0xDB, dqt);
            // Baseline SOF0: 8-bit samples, height and width as 16-bit big-endian values, and
            // three components with ids 1 to 3. No component is subsampled; Y uses quantization
            // table 0, and Cb and Cr use table 1.
            Marker(0xC0, new byte[]
            {
                8, (byte)(img.Height >> 8), (byte)img.Height, (byte)(img.Width >> 8), (byte)img.Width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1,
            });
            // The high nibble gives the class, 0 for DC and 1 for AC, and the low nibble the id, 0
            // for luminance and 1 for chrominance. The SOS below and the code tuples built after
            // it must match these ids.
            WriteDht(0x00, DcLumBits, DcVals);
            WriteDht(0x10, AcLumBits, AcLumVals);
            WriteDht(0x01, DcChrBits, DcVals);
            WriteDht(0x11, AcChrBits, AcChrVals);
            // SOS lists the three components in the interleaved order the loop writes them, with
            // spectral range 0 to 63 and no successive approximation.
            Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            var dcl = BuildCodes(DcLumBits, DcVals);
            var acl = BuildCodes(AcLumBits, AcLumVals);
            var dcc = BuildCodes(DcChrBits, DcVals);
            var acc = BuildCodes(AcChrBits, AcChrVals);
            var yb = new float[64];
            var cbb = new float[64];
            var crb = new float[64];
            // Last quantized DC value per component. Each block's DC is coded as the difference
            // from it, starting from 0.
            int py = 0, pcb = 0, pcr = 0;
            for (int by = 0; by < img.Height; by += 8)
            {
                for (int bx = 0; bx < img.Width; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        // Coordinates past the edge are clamped, so partial blocks repeat the last
                        // row and column.
                        int y = Math.Min(by + j, img.Height - 1);
                        for (int i = 0; i < 8; i++)
                        {
                            int x = Math.Min(bx + i, img.Width - 1);
                            // Pixels are packed with alpha in the top byte, then red, green and
                            // blue; when Opaque is set every alpha counts as 255.
                            uint c = img.Pixels[y * img.Width + x];
                            // Transparent parts go on white.
                            uint a = img.Opaque ? 255u : c >> 24;
                            // Blends each channel with white by alpha: with a = 0 the channel
                            // becomes 255, and with a = 128 a channel value of 0 becomes 255 * 127
                            // / 255 = 127.
                            float r = (((c >> 16) & 0xFF) * a + 255 * (255 - a)) / 255f;
                            float g = (((c >> 8) & 0xFF) * a + 255 * (255 - a)) / 255f;
                            float b = ((c & 0xFF) * a + 255 * (255 - a)) / 255f;
                            int k = j * 8 + i;
                            // Y is level-shifted by 128 here. Cb and Cr already come out centered
                            // on zero, which equals adding 128 and then shifting it away.
                            yb[k] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            cbb[k] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            crb[k] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    }
                    // Each block's components go in Y, Cb, Cr order to match the scan header.
                    py = Block(yb, ql, py, dcl, acl);
                    pcb = Block(cbb, qc, pcb, dcc, acc);
                    pcr = Block(crb, qc, pcr, dcc, acc);
                }
            }
            // Pad the last byte with 1 bits.
            if (bitCount > 0)
                Bits(0x7F, 8 - bitCount);
            Marker(0xD9, null);
        }

        private void WriteDht(int id, byte[] bits, byte[] vals)
        {
            // DHT body: the class and id byte, the 16 counts, then the symbols.
            var body = new byte[17 + vals.Length];
            body[0] = (byte)id;
            Array.Copy(bits, 0, body, 1, 16);
            Array.Copy(vals, 0, body, 17, vals.Length);
            Marker(0xC4, body);
        }

        private static readonly float[] CosTable = JpegDecoder.CosTable;

        /// <summary>
        /// Scratch buffers reused by every Block call. Each encoder serves a single Encode call, so
        /// no other call touches them.
        /// </summary>
        private readonly float[] tmp = new float[64];
        private readonly int[] quant = new int[64];

        /// <summary>
        /// Separable DCT with CosTable over rows then columns, quantization rounded to the nearest
        /// value, then Huffman coding of the DC difference and of the 63 AC coefficients in zigzag
        /// order. Returns the quantized DC, which the caller keeps as the predictor for that
        /// component's next block.
        /// </summary>
        private int Block(float[] blk, int[] q, int pred, (int[] code, int[] size) dc, (int[] code, int[] size) ac)
        {
            // forward DCT, rows then columns
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    float sum = 0;
                    for (int x = 0; x < 8; x++)
                        sum += CosTable[x * 8 + u] * blk[y * 8 + x];
                    tmp[y * 8 + u] = sum;
                }
            for (int u = 0; u < 8; u++)
                for (int v = 0; v < 8; v++)
                {
                    float sum = 0;
                    for (int y = 0; y < 8; y++)
                        sum += CosTable[y * 8 + v] * tmp[y * 8 + u];
                    // Both the coefficients and q are in natural order here; Math.Round rounds
                    // halves to even.
                    quant[v * 8 + u] = (int)Math.Round(sum / q[v * 8 + u]);
                }
            int diff = quant[0] - pred;
            int cat = Category(diff);
            Bits(dc.code[cat], dc.size[cat]);
            // A negative value is sent as value - 1 cut to cat bits. For example, diff = -3 has
            // cat 2, and -4 leaves the low bits 00, while +3 sends 11.
            if (cat > 0)
                Bits(diff < 0 ? diff - 1 : diff, cat);
            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int v = quant[ZigZag[k]];
                if (v == 0)
                {
                    run++;
                    continue;
                }
                // Runs longer than 15 zeros are split with ZRL (symbol 0xF0, sixteen zeros). A run
                // of 18 before a 3 sends one ZRL, then symbol 0x22 (run 2, size 2).
                while (run > 15)
                {
                    Bits(ac.code[0xF0], ac.size[0xF0]);
                    run -= 16;
                }
                int sz = Category(v);
                int sym = (run << 4) | sz;
                Bits(ac.code[sym], ac.size[sym]);
                Bits(v < 0 ? v - 1 : v, sz);
                run = 0;
            }
            // Trailing zeros become a single EOB (symbol 0), because ZRLs are only sent before a
            // nonzero coefficient.
            if (run > 0)
                Bits(ac.code[0], ac.size[0]);
            return quant[0];
        }

        /// <summary>
        /// Number of bits in the magnitude: 0 for 0, and 3 for both 5 and -5.
        /// </summary>
        private static int Category(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            while (v > 0)
            {
                n++;
                v >>= 1;
            }
            return n;
        }

        /// <summary>
        /// Appends the low count bits of value, most significant first, and flushes each full byte.
        /// A count of 0 writes nothing, and only the low eight bits of bitBuf are ever written.
        /// </summary>
        private void Bits(int value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                bitBuf = (bitBuf << 1) | ((value >> i) & 1);
                if (++bitCount == 8)
                {
                    s.WriteByte((byte)bitBuf);
                    // A 0xFF byte in entropy-coded data is followed by a stuffed 0.
                    if ((bitBuf & 0xFF) == 0xFF)
                        s.WriteByte(0);
                    bitBuf = 0;
                    bitCount = 0;
                }
            }
        }
    }
}
