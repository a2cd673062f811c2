/*
 * Decodes a JPEG held in a byte array in two phases. Run walks the markers, storing quantization
 * and Huffman tables, JFIF density and the Adobe transform. ReadFrame sizes the coefficient
 * arrays, and ReadScan decodes each scan's entropy-coded blocks into them with the baseline
 * decoder or one of the four progressive ones. Progressive scans add bits to the same
 * coefficients, so nothing is transformed until all markers are read. Output then runs Transform
 * on every component and converts the upsampled samples to ARGB pixels. pos, the bit buffer and
 * eobrun are shared by all these steps, so they must run in this order.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Decodes baseline and progressive Huffman JPEG images (ITU T.81) with one, three (YCbCr or
    /// RGB) or four (CMYK, YCCK) components and any sampling factors.
    /// </summary>
    internal sealed class JpegDecoder
    {
        /// <summary>
        /// Coeffs holds 64 coefficients per block in row-major order, with blocks padded out to
        /// whole MCUs. Pred is the running DC value, reset at each scan and each restart.
        /// </summary>
        private sealed class Component
        {
            public int Id, H, V, Tq;
            public int BlocksPerLine, BlocksPerColumn;
            public int[] Coeffs;
            public int DcTable, AcTable;
            public int Pred;
            public byte[] Output;
        }

        private sealed class Huffman
        {
            // lookup[code length][code] would be large; codes are matched by length with the
            // canonical first-code and count tables instead.
            public readonly int[] MaxCode = new int[18];
            public readonly int[] ValPtr = new int[17];
            public readonly int[] MinCode = new int[17];
            public byte[] Values;

            /// <summary>
            /// Assigns canonical codes: codes of one length are consecutive, and moving to the next
            /// length adds one and doubles. For example, counts 0, 1, 5 give 00 for length 2 and
            /// 010 to 110 for length 3, so MinCode[3] = 2, MaxCode[3] = 6 and ValPtr[3] = 1.
            /// Lengths with no codes get MaxCode -1.
            /// </summary>
            public Huffman(byte[] counts, byte[] values)
            {
                Values = values;
                int code = 0, k = 0;
                for (int l = 1; l <= 16; l++)
                {
                    ValPtr[l] = k;
                    MinCode[l] = code;
                    code += counts[l - 1];
                    k += counts[l - 1];
                    MaxCode[l] = counts[l - 1] > 0 ? code - 1 : -1;
                    code <<= 1;
                }
                // Index 17 is a sentinel; DecodeHuffman stops at length 16.
                MaxCode[17] = int.MaxValue;
            }
        }

        /// <summary>
        /// ZigZag[i] is the row-major position of the i-th coefficient in zig-zag order. It is used
        /// both to place decoded coefficients and to load quantization tables.
        /// </summary>
        internal static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63,
        };

        private readonly byte[] d;
        private int pos;
        private readonly int[][] qt = new int[4][];
        private readonly Huffman[] dcTables = new Huffman[4];
        private readonly Huffman[] acTables = new Huffman[4];
        private Component[] comps;
        private int width, height, hMax, vMax, mcusPerLine, mcusPerColumn;
        private bool progressive;
        private int restartInterval;
        private bool adobe, jfif;
        /// <summary>
        /// -1 means no Adobe segment was seen.
        /// </summary>
        private int adobeTransform = -1;
        private float dpiX, dpiY;

        // bit reader state
        private int bitBuf, bitCount;
        /// <summary>
        /// Number of further blocks in a progressive AC band that are already past their end of
        /// block.
        /// </summary>
        private int eobrun;

        private JpegDecoder(byte[] data)
        {
            d = data;
        }

        public static DecodedImage Decode(byte[] data)
        {
            return new JpegDecoder(data).Run();
        }

        private int U16(int o) => (d[o] << 8) | d[o + 1];

        private DecodedImage Run()
        {
            // Starts after the two-byte start-of-image marker; stray bytes between segments are
            // skipped.
            pos = 2;
            bool frame = false;
            while (pos < d.Length)
            {
                if (d[pos] != 0xFF)
                {
                    pos++;
                    continue;
                }
                int marker = d[pos + 1];
                pos += 2;
                // These markers have no length: fill bytes (the second FF is reread as the start
                // of a marker), TEM and restart markers.
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    if (marker == 0xFF)
                        pos--;
                    continue;
                }
                if (marker == 0xD9)
                    break;
                // The length counts its own two bytes, so the payload runs from seg to end.
                int len = U16(pos);
                int seg = pos + 2, end = pos + len;
                if (end > d.Length)
                    throw new InvalidDataException("A JPEG segment runs past the end of the data.");
                switch (marker)
                {
                    case 0xE0:
                        if (len >= 14 && d[seg] == 'J' && d[seg + 1] == 'F' && d[seg + 2] == 'I' && d[seg + 3] == 'F')
                        {
                            jfif = true;
                            // JFIF unit 1 is dots per inch and unit 2 is dots per cm, converted by
                            // 2.54 (118 becomes about 299.7). Other units leave the DPI at 0.
                            int unit = d[seg + 7], xd = U16(seg + 8), yd = U16(seg + 10);
                            if (unit == 1 && xd > 0 && yd > 0) { dpiX = xd; dpiY = yd; }
                            else if (unit == 2 && xd > 0 && yd > 0) { dpiX = xd * 2.54f; dpiY = yd * 2.54f; }
                        }
                        break;
                    case 0xEE:
                        if (len >= 12 && d[seg] == 'A' && d[seg + 1] == 'd' && d[seg + 2] == 'o' && d[seg + 3] == 'b' && d[seg + 4] == 'e')
                        {
                            adobe = true;
                            // The transform byte is read as 0 for no transform, 1 for YCbCr and 2
                            // for YCCK.
                            adobeTransform = d[seg + 11];
                        }
                        break;
                    case 0xDB:
                        for (int p = seg; p < end;)
                        {
                            // A segment may hold several tables, and the top nibble picks 8- or
                            // 16-bit entries. Entries arrive in zig-zag order and are stored
                            // row-major.
                            int pq = d[p] >> 4, tq = d[p] & 15;
                            p++;
                            var t = new int[64];
                            for (int i = 0; i < 64; i++)
                            {
                                t[ZigZag[i]] = pq == 0 ? d[p] : U16(p);
                                p += pq == 0 ? 1 : 2;
                            }
                            qt[tq & 3] = t;
                        }
                        break;
                    case 0xC4:
                        for (int p = seg; p < end;)
                        {
                            // Class 0 is DC and anything else is AC. Sixteen counts of codes per
                            // length are followed by the symbol values.
                            int tc = d[p] >> 4, th = d[p] & 15;
                            var counts = new byte[16];
                            Array.Copy(d, p + 1, counts, 0, 16);
                            int n = 0;
                            foreach (var c in counts)
                                n += c;
                            var vals = new byte[n];
                            Array.Copy(d, p + 17, vals, 0, n);
                            p += 17 + n;
                            (tc == 0 ? dcTables : acTables)[th & 3] = new Huffman(counts, vals);
                        }
                        break;
                    case 0xDD:
                        restartInterval = U16(seg);
                        break;
                    case 0xC0:
                    case 0xC1:
                    case 0xC2:
                        if (frame)
                            throw new InvalidDataException("The JPEG image has more than one frame.");
                        frame = true;
                        // SOF0 and SOF1 are both read as sequential Huffman frames; SOF2 selects
                        // the progressive decoders.
                        progressive = marker == 0xC2;
                        ReadFrame(seg);
                        break;
                    case 0xC3:
                    case 0xC5: case 0xC6: case 0xC7:
                    case 0xC9: case 0xCA: case 0xCB:
                    case 0xCD: case 0xCE: case 0xCF:
                        throw new NotSupportedException("Lossless, hierarchical and arithmetic-coded JPEG images are not read.");
                    case 0xDA:
                        if (!frame)
                            throw new InvalidDataException("A JPEG scan comes before its frame.");
                        // The scan's entropy data follows its header, so pos jumps to the marker
                        // after that data instead of to end.
                        pos = ReadScan(seg);
                        continue;
                }
                pos = end;
            }
            if (!frame)
                throw new InvalidDataException("The JPEG image has no frame.");
            return Output();
        }

        private void ReadFrame(int p)
        {
            // Precision must be 8, and height comes before width in the frame header. Each MCU
            // covers 8 * hMax by 8 * vMax pixels. For example, with 4:2:0 and width 100, hMax is 2
            // and mcusPerLine is (100 + 15) / 16 = 7, so luma gets 14 blocks per line and chroma
            // 7.
            if (d[p] != 8)
                throw new NotSupportedException("JPEG images of " + d[p] + "-bit samples are not read.");
            height = U16(p + 1);
            width = U16(p + 3);
            int n = d[p + 5];
            if (width <= 0 || height <= 0)
                throw new InvalidDataException("The JPEG image has no size.");
            comps = new Component[n];
            p += 6;
            for (int i = 0; i < n; i++, p += 3)
            {
                comps[i] = new Component { Id = d[p], H = Math.Max(1, d[p + 1] >> 4), V = Math.Max(1, d[p + 1] & 15), Tq = d[p + 2] & 3 };
                hMax = Math.Max(hMax, comps[i].H);
                vMax = Math.Max(vMax, comps[i].V);
            }
            mcusPerLine = (width + 8 * hMax - 1) / (8 * hMax);
            mcusPerColumn = (height + 8 * vMax - 1) / (8 * vMax);
            foreach (var c in comps)
            {
                c.BlocksPerLine = mcusPerLine * c.H;
                c.BlocksPerColumn = mcusPerColumn * c.V;
                c.Coeffs = new int[c.BlocksPerLine * c.BlocksPerColumn * 64];
            }
        }

        /// <summary>
        /// Returns bits most significant first. FF 00 is a stuffed FF data byte. An FF followed by
        /// anything else is a marker and is not consumed, so the scan-end search in ReadScan still
        /// finds it.
        /// </summary>
        private int ReadBit()
        {
            if (bitCount == 0)
            {
                if (pos >= d.Length)
                    return 0;
                int b = d[pos];
                if (b == 0xFF)
                {
                    int next = pos + 1 < d.Length ? d[pos + 1] : 0;
                    if (next == 0)
                        pos += 2;
                    else
                        return 0; // a marker: the data ends here, the rest reads as zeros
                }
                else
                {
                    pos++;
                }
                bitBuf = b;
                bitCount = 8;
            }
            bitCount--;
            return (bitBuf >> bitCount) & 1;
        }

        private int Receive(int n)
        {
            int v = 0;
            while (n-- > 0)
                v = (v << 1) | ReadBit();
            return v;
        }

        private int ReceiveExtend(int n)
        {
            if (n == 0)
                return 0;
            int v = Receive(n);
            // Turns n raw bits into a signed value: values below 2^(n-1) are negative. For
            // example, n = 3 maps 2 to 2 - 8 + 1 = -5 and keeps 5 as 5.
            return v < (1 << (n - 1)) ? v - (1 << n) + 1 : v;
        }

        /// <summary>
        /// Reads one more bit per length and compares the code with the longest code of that
        /// length. The first fit indexes Values by its distance from MinCode. A code that matches
        /// none of the 16 lengths yields 0.
        /// </summary>
        private int DecodeHuffman(Huffman h)
        {
            if (h == null)
                throw new InvalidDataException("A JPEG scan uses a Huffman table that is not defined.");
            int code = 0;
            for (int l = 1; l <= 16; l++)
            {
                code = (code << 1) | ReadBit();
                if (code <= h.MaxCode[l])
                    return h.Values[h.ValPtr[l] + code - h.MinCode[l]];
            }
            return 0;
        }

        private int ReadScan(int p)
        {
            // Scan header: component count, then each component's id and DC/AC table selectors,
            // then spectral start and end and the successive-approximation high and low bits.
            int n = d[p];
            var scomps = new Component[n];
            p++;
            for (int i = 0; i < n; i++, p += 2)
            {
                int id = d[p];
                var c = Array.Find(comps, x => x.Id == id) ?? throw new InvalidDataException("A JPEG scan names an unknown component.");
                c.DcTable = d[p + 1] >> 4;
                c.AcTable = d[p + 1] & 15;
                scomps[i] = c;
            }
            int ss = d[p], se = d[p + 1], ah = d[p + 2] >> 4, al = d[p + 2] & 15;
            pos = p + 3;
            // The bit buffer, the EOB run and the DC predictors start fresh with each scan.
            bitCount = 0;
            eobrun = 0;
            foreach (var c in scomps)
                c.Pred = 0;

            // Baseline scans decode whole blocks. Progressive scans pick DC or AC by Ss, and first
            // pass or refinement by Ah.
            Action<Component, int> decodeBlock;
            if (!progressive)
                decodeBlock = DecodeBaseline;
            else if (ss == 0)
                decodeBlock = ah == 0 ? (c, o) => DcFirst(c, o, al) : (c, o) => DcRefine(c, o, al);
            else
                decodeBlock = ah == 0 ? (c, o) => AcFirst(c, o, ss, se, al) : (c, o) => AcRefine(c, o, ss, se, al);

            int total;
            bool single = n == 1;
            // A scan of one component codes only the blocks that hold image pixels, not the MCU
            // padding. For example, with width 17, hMax 2 and luma H 2, bw is ceil(17 / 8) = 3
            // while BlocksPerLine is 4, so the block offset uses BlocksPerLine as the row stride.
            if (single)
            {
                var c = scomps[0];
                int bw = (int)Math.Ceiling(Math.Ceiling(width * c.H / (double)hMax) / 8);
                int bh = (int)Math.Ceiling(Math.Ceiling(height * c.V / (double)vMax) / 8);
                total = bw * bh;
                for (int i = 0; i < total; i++)
                {
                    Restart(i);
                    int row = i / bw, col = i % bw;
                    decodeBlock(c, (row * c.BlocksPerLine + col) * 64);
                }
            }
            else
            {
                // Interleaved scans go MCU by MCU, each component contributing its H by V blocks
                // in raster order.
                total = mcusPerLine * mcusPerColumn;
                for (int m = 0; m < total; m++)
                {
                    Restart(m);
                    int mrow = m / mcusPerLine, mcol = m % mcusPerLine;
                    foreach (var c in scomps)
                        for (int v = 0; v < c.V; v++)
                            for (int h = 0; h < c.H; h++)
                                decodeBlock(c, ((mrow * c.V + v) * c.BlocksPerLine + mcol * c.H + h) * 64);
                }
            }
            // Find the marker that ends the scan.
            bitCount = 0;
            while (pos + 1 < d.Length && !(d[pos] == 0xFF && d[pos + 1] != 0 && (d[pos + 1] < 0xD0 || d[pos + 1] > 0xD7)))
                pos++;
            return pos;

            // Every restartInterval MCUs (or blocks, in a single-component scan) the data holds an
            // RSTn marker. The leftover bits are dropped, pos moves past the marker, and the DC
            // predictors and the EOB run restart.
            void Restart(int index)
            {
                if (restartInterval > 0 && index > 0 && index % restartInterval == 0)
                {
                    bitCount = 0;
                    while (pos + 1 < d.Length && !(d[pos] == 0xFF && d[pos + 1] >= 0xD0 && d[pos + 1] <= 0xD7))
                        pos++;
                    pos += 2;
                    eobrun = 0;
                    foreach (var c in scomps)
                        c.Pred = 0;
                }
            }
        }

        private void DecodeBaseline(Component c, int o)
        {
            // The DC value is a difference from the previous block's DC in this component. Each AC
            // symbol packs a zero run in its high nibble and a bit size in its low nibble. Size 0
            // with run 15 skips 16 zeros; any other run with size 0 ends the block.
            int t = DecodeHuffman(dcTables[c.DcTable]);
            c.Pred += ReceiveExtend(t);
            c.Coeffs[o] = c.Pred;
            var ac = acTables[c.AcTable];
            for (int k = 1; k < 64;)
            {
                int rs = DecodeHuffman(ac);
                int s = rs & 15, r = rs >> 4;
                if (s == 0)
                {
                    if (r < 15)
                        break;
                    k += 16;
                    continue;
                }
                k += r;
                if (k > 63)
                    break;
                c.Coeffs[o + ZigZag[k]] = ReceiveExtend(s);
                k++;
            }
        }

        private void DcFirst(Component c, int o, int al)
        {
            int t = DecodeHuffman(dcTables[c.DcTable]);
            c.Pred += ReceiveExtend(t);
            // Point transform: the first DC scan gives the value without its low al bits, so it is
            // shifted up. Later DcRefine scans fill in one bit each.
            c.Coeffs[o] = c.Pred << al;
        }

        private void DcRefine(Component c, int o, int al)
        {
            if (ReadBit() != 0)
                c.Coeffs[o] |= 1 << al;
        }

        /// <summary>
        /// An EOB symbol with run r ends this block and the next 2^r - 1 + (r extra bits) blocks.
        /// This block is counted at once, so eobrun holds only the blocks still to skip; for
        /// example, r = 2 with bits 01 skips 4 more.
        /// </summary>
        private void AcFirst(Component c, int o, int ss, int se, int al)
        {
            if (eobrun > 0)
            {
                eobrun--;
                return;
            }
            var ac = acTables[c.AcTable];
            for (int k = ss; k <= se;)
            {
                int rs = DecodeHuffman(ac);
                int s = rs & 15, r = rs >> 4;
                if (s == 0)
                {
                    if (r < 15)
                    {
                        eobrun = (1 << r) - 1 + Receive(r);
                        break;
                    }
                    k += 16;
                    continue;
                }
                k += r;
                if (k > 63)
                    break;
                c.Coeffs[o + ZigZag[k]] = ReceiveExtend(s) * (1 << al);
                k++;
            }
        }

        private void AcRefine(Component c, int o, int ss, int se, int al)
        {
            // p1 and m1 are plus and minus 2^al, the bit this pass adds. Unlike in AcFirst, eobrun
            // here includes the current block and is decremented at the end, after the block's
            // remaining coefficients are refined.
            int p1 = 1 << al, m1 = -1 << al;
            int k = ss;
            if (eobrun <= 0)
            {
                var ac = acTables[c.AcTable];
                for (; k <= se;)
                {
                    int rs = DecodeHuffman(ac);
                    int s = rs & 15, r = rs >> 4;
                    int value = 0;
                    if (s == 0)
                    {
                        if (r < 15)
                        {
                            eobrun = (1 << r) + Receive(r);
                            break;
                        }
                    }
                    else
                    {
                        // A new coefficient always has magnitude 2^al; one bit gives its sign.
                        value = ReadBit() != 0 ? p1 : m1;
                    }
                    // Skip r zero coefficients, refining the non-zero ones passed on the way.
                    while (k <= se)
                    {
                        int z = o + ZigZag[k];
                        if (c.Coeffs[z] != 0)
                        {
                            // If the correction bit is set and that bit isn't yet present, the
                            // magnitude grows by 2^al away from zero.
                            if (ReadBit() != 0 && (c.Coeffs[z] & p1) == 0)
                                c.Coeffs[z] += c.Coeffs[z] >= 0 ? p1 : m1;
                        }
                        else
                        {
                            // The zero where the run ends takes the new value. With run 15 and
                            // size 0 that value is 0, so 16 zero coefficients are passed.
                            if (r == 0)
                            {
                                if (value != 0)
                                    c.Coeffs[z] = value;
                                k++;
                                break;
                            }
                            r--;
                        }
                        k++;
                    }
                }
            }
            if (eobrun > 0)
            {
                // The rest of the band is past the end of block: only refinement bits remain.
                for (; k <= se; k++)
                {
                    int z = o + ZigZag[k];
                    if (c.Coeffs[z] != 0 && ReadBit() != 0 && (c.Coeffs[z] & p1) == 0)
                        c.Coeffs[z] += c.Coeffs[z] >= 0 ? p1 : m1;
                }
                eobrun--;
            }
        }

        /// <summary>C(u)/2 * cos((2x+1)u pi/16) at [x * 8 + u]: the 8-point DCT basis, shared with JpegEncoder.</summary>
        internal static readonly float[] CosTable = BuildCos();

        private static float[] BuildCos()
        {
            var t = new float[64];
            for (int x = 0; x < 8; x++)
                for (int u = 0; u < 8; u++)
                    t[x * 8 + u] = (float)((u == 0 ? Math.Sqrt(0.5) : 1.0) * Math.Cos((2 * x + 1) * u * Math.PI / 16) / 2);
            return t;
        }

        /// <summary>
        /// Dequantizes and inverse-transforms each block of a component into 8-bit samples.
        /// </summary>
        private void Transform(Component c)
        {
            // Coefficients and quantization entries are both row-major, so they are multiplied
            // index by index.
            var q = qt[c.Tq] ?? throw new InvalidDataException("A JPEG component uses a quantization table that is not defined.");
            int lineWidth = c.BlocksPerLine * 8;
            // One plane of BlocksPerLine * 8 columns, including the padding blocks.
            c.Output = new byte[lineWidth * c.BlocksPerColumn * 8];
            var blk = new float[64];
            var tmp = new float[64];
            for (int by = 0; by < c.BlocksPerColumn; by++)
            {
                for (int bx = 0; bx < c.BlocksPerLine; bx++)
                {
                    int o = (by * c.BlocksPerLine + bx) * 64;
                    for (int i = 0; i < 64; i++)
                        blk[i] = c.Coeffs[o + i] * q[i];
                    // rows then columns of the separable 2-D inverse DCT
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                        {
                            float s = 0;
                            for (int u = 0; u < 8; u++)
                                s += CosTable[x * 8 + u] * blk[y * 8 + u];
                            tmp[y * 8 + x] = s;
                        }
                    for (int x = 0; x < 8; x++)
                        for (int y = 0; y < 8; y++)
                        {
                            float s = 0;
                            for (int v = 0; v < 8; v++)
                                s += CosTable[y * 8 + v] * tmp[v * 8 + x];
                            // Adds the 128 level shift, rounds, and clamps to a byte.
                            int val = (int)Math.Round(s + 128f);
                            c.Output[(by * 8 + y) * lineWidth + bx * 8 + x] = (byte)Math.Clamp(val, 0, 255);
                        }
                }
            }
        }

        private DecodedImage Output()
        {
            foreach (var c in comps)
                Transform(c);
            // The image is opaque, and DPI stays 0 unless a JFIF segment gave it in inches or cm.
            var img = new DecodedImage(width, height) { Opaque = true, DpiX = dpiX, DpiY = dpiY };
            int n = comps.Length;
            // Three components are YCbCr unless an Adobe segment says transform 0, or unless there
            // is neither an Adobe nor a JFIF segment and the ids are the letters R, G, B. Four
            // components are converted only for Adobe transform 2 (YCCK).
            bool transform = n == 3 ? (adobe ? adobeTransform != 0 : true) : n == 4 && adobe && adobeTransform == 2;
            if (n == 3 && !adobe && !jfif && comps[0].Id == 'R' && comps[1].Id == 'G' && comps[2].Id == 'B')
                transform = false;
            var s = new int[4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int i = 0; i < n && i < 4; i++)
                    {
                        var c = comps[i];
                        // Nearest-neighbour upsampling: a component at half the maximum sampling
                        // reads sample x / 2, so x = 5 reads 2.
                        int sx = x * c.H / hMax, sy = y * c.V / vMax;
                        s[i] = c.Output[sy * c.BlocksPerLine * 8 + sx];
                    }
                    uint argb;
                    // With two components, the first is treated as gray.
                    if (n == 1 || n == 2)
                    {
                        uint g = (uint)s[0];
                        argb = 0xFF000000 | (g << 16) | (g << 8) | g;
                    }
                    else
                    {
                        int r, g, b;
                        if (transform)
                        {
                            // For example, Y 128, Cb 128, Cr 200 gives r = 128 + 1.402 * 72 ≈ 229,
                            // g ≈ 77 and b = 128.
                            float yy = s[0], cb = s[1] - 128f, cr = s[2] - 128f;
                            r = Clamp(yy + 1.402f * cr);
                            g = Clamp(yy - 0.344136f * cb - 0.714136f * cr);
                            b = Clamp(yy + 1.772f * cb);
                        }
                        else
                        {
                            r = s[0]; g = s[1]; b = s[2];
                        }
                        if (n == 4)
                        {
                            // Adobe stores CMYK inverted (255 - C ...), and YCCK turns into those
                            // inverted values as 255 minus the converted colour.
                            int k = s[3];
                            if (adobe)
                            {
                                if (transform)
                                {
                                    r = 255 - r; g = 255 - g; b = 255 - b;
                                }
                                // Both values are stored inverted, so multiplying gives the colour
                                // directly. For example, stored cyan 255 (no cyan) with stored K
                                // 128 gives red 128.
                                r = r * k / 255; g = g * k / 255; b = b * k / 255;
                            }
                            else
                            {
                                // Each channel is what remains after its ink and black; for
                                // example, C 0 and K 128 give red 127.
                                r = (255 - r) * (255 - k) / 255;
                                g = (255 - g) * (255 - k) / 255;
                                b = (255 - b) * (255 - k) / 255;
                            }
                        }
                        argb = 0xFF000000 | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
                    }
                    img.Pixels[y * width + x] = argb;
                }
            }
            return img;
        }

        /// <summary>
        /// Rounds by adding 0.5 and truncating, then clamps to 0..255.
        /// </summary>
        private static int Clamp(float v)
        {
            return Math.Clamp((int)(v + 0.5f), 0, 255);
        }
    }
}
