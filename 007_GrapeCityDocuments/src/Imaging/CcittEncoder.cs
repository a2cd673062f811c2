/*
 * Converts rows of bilevel pixels into a CCITT bit stream held in a memory buffer. The static
 * Encode creates one encoder per call. For each row it emits either a one-dimensional run-length
 * line (Code1D) or a two-dimensional line coded against the previous row (Code2D); both turn run
 * lengths into codes through PutRun and the tables. Put packs code strings bit by bit into _buf
 * and _count, so codes must be written in output order, and Align must close the stream before the
 * buffer is read. Each row array is expected to hold width pixels.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Codes bilevel rows as CCITT fax data (ITU T.4 and T.6), most significant bit first:
    /// modified Huffman run lengths (TIFF compression 2, each row starting on a byte), Group 3
    /// one-dimensional (compression 3, each row after an end-of-line code) and Group 4 (compression
    /// 4, each row coded against the one above it, ending with two end-of-line codes).
    /// </summary>
    internal sealed class CcittEncoder
    {
        // Terminating codes for runs 0 to 63 and make-up codes for 64 to 1728 (by 64), white then
        // black; then the make-up codes for 1792 to 2560 that both colours share.
        internal static readonly string[] WhiteTerm =
        {
            "00110101", "000111", "0111", "1000", "1011", "1100", "1110", "1111", "10011", "10100", "00111", "01000", "001000",
            "000011", "110100", "110101", "101010", "101011", "0100111", "0001100", "0001000", "0010111", "0000011", "0000100",
            "0101000", "0101011", "0010011", "0100100", "0011000", "00000010", "00000011", "00011010", "00011011", "00010010",
            "00010011", "00010100", "00010101", "00010110", "00010111", "00101000", "00101001", "00101010", "00101011", "00101100",
            "00101101", "00000100", "00000101", "00001010", "00001011", "01010010", "01010011", "01010100", "01010101", "00100100",
            "00100101", "01011000", "01011001", "01011010", "01011011", "01001010", "01001011", "00110010", "00110011", "00110100",
        };

        /// <summary>
        /// Indexed by run / 64 - 1, so index 0 is the code for 64 and the last of the 27 entries is
        /// the code for 1728.
        /// </summary>
        internal static readonly string[] WhiteMakeup =
        {
            "11011", "10010", "010111", "0110111", "00110110", "00110111", "01100100", "01100101", "01101000", "01100111",
            "011001100", "011001101", "011010010", "011010011", "011010100", "011010101", "011010110", "011010111", "011011000",
            "011011001", "011011010", "011011011", "010011000", "010011001", "010011010", "011000", "010011011",
        };

        internal static readonly string[] BlackTerm =
        {
            "0000110111", "010", "11", "10", "011", "0011", "0010", "00011", "000101", "000100", "0000100", "0000101", "0000111",
            "00000100", "00000111", "000011000", "0000010111", "0000011000", "0000001000", "00001100111", "00001101000",
            "00001101100", "00000110111", "00000101000", "00000010111", "00000011000", "000011001010", "000011001011",
            "000011001100", "000011001101", "000001101000", "000001101001", "000001101010", "000001101011", "000011010010",
            "000011010011", "000011010100", "000011010101", "000011010110", "000011010111", "000001101100", "000001101101",
            "000011011010", "000011011011", "000001010100", "000001010101", "000001010110", "000001010111", "000001100100",
            "000001100101", "000001010010", "000001010011", "000000100100", "000000110111", "000000111000", "000000100111",
            "000000101000", "000001011000", "000001011001", "000000101011", "000000101100", "000001011010", "000001100110",
            "000001100111",
        };

        internal static readonly string[] BlackMakeup =
        {
            "0000001111", "000011001000", "000011001001", "000001011011", "000000110011", "000000110100", "000000110101",
            "0000001101100", "0000001101101", "0000001001010", "0000001001011", "0000001001100", "0000001001101", "0000001110010",
            "0000001110011", "0000001110100", "0000001110101", "0000001110110", "0000001110111", "0000001010010", "0000001010011",
            "0000001010100", "0000001010101", "0000001011010", "0000001011011", "0000001100100", "0000001100101",
        };

        /// <summary>
        /// Indexed by (run - 1792) / 64; entry 12 codes 2560, the longest single make-up run.
        /// </summary>
        internal static readonly string[] ExtendedMakeup =
        {
            "00000001000", "00000001100", "00000001101", "000000010010", "000000010011", "000000010100", "000000010101",
            "000000010110", "000000010111", "000000011100", "000000011101", "000000011110", "000000011111",
        };

        /// <summary>
        /// The end-of-line code: Group 3 puts it before each row, and Group 4 ends its data with
        /// two of them.
        /// </summary>
        private const string Eol = "000000000001";
        private const string Pass = "0001";
        private const string Horizontal = "001";

        // Vertical mode codes by b1 - a1 + 3: VR3, VR2, VR1, V0, VL1, VL2, VL3.
        private static readonly string[] Vertical = { "0000011", "000011", "011", "1", "010", "000010", "0000010" };

        /// <summary>
        /// Holds the completed bytes; _buf gathers up to 7 pending bits, and _count says how many
        /// are pending.
        /// </summary>
        private readonly MemoryStream _out = new MemoryStream();
        private int _buf, _count;

        private void Put(string code)
        {
            foreach (char c in code)
            {
                // Bits go in most significant first, so the first character of a code ends up in
                // the high bit of its byte.
                _buf = (_buf << 1) | (c == '1' ? 1 : 0);
                if (++_count == 8)
                {
                    _out.WriteByte((byte)_buf);
                    _buf = 0;
                    _count = 0;
                }
            }
        }

        private void Align()
        {
            if (_count > 0)
            {
                // Pads the last partial byte with zero bits at the low end: three pending bits 101
                // become 10100000.
                _out.WriteByte((byte)(_buf << (8 - _count)));
                _buf = 0;
                _count = 0;
            }
        }

        private void PutRun(int run, bool black)
        {
            // Runs of 2624 or more are cut down by 2560 at a time. A run of 3000 emits the 2560
            // code, then the 384 make-up code, then the terminating code for 56; runs from 2560 to
            // 2623 go to the branch below.
            while (run >= 2624)
            {
                Put(ExtendedMakeup[12]);
                run -= 2560;
            }
            if (run >= 1792)
            {
                // Example: a run of 1800 emits the 1792 code and then the terminating code for 8.
                int m = run / 64 * 64;
                Put(ExtendedMakeup[(m - 1792) / 64]);
                run -= m;
            }
            else if (run >= 64)
            {
                int m = run / 64 * 64;
                // Example: a white run of 200 emits the 192 make-up code (index 2) and then the
                // terminating code for 8.
                Put((black ? BlackMakeup : WhiteMakeup)[m / 64 - 1]);
                run -= m;
            }
            // Every run ends with a terminating code, even a run of 0.
            Put((black ? BlackTerm : WhiteTerm)[run]);
        }

        /// <summary>
        /// The first position at or after start whose colour is not color (width when none).
        /// </summary>
        private static int FindDiff(bool[] line, int start, bool color)
        {
            // Stops at the end of the array, so the result can equal line.Length but never goes
            // past it.
            int i = start;
            while (i < line.Length && line[i] == color)
                i++;
            return i;
        }

        /// <summary>
        /// Codes the rows (true for black pixels) with the given TIFF compression (2, 3 or 4).
        /// </summary>
        public static byte[] Encode(bool[][] rows, int width, TiffCompression compression)
        {
            var e = new CcittEncoder();
            // For Group 4, the row above the first row is treated as all white.
            var reference = new bool[width];
            foreach (var line in rows)
            {
                if (compression == TiffCompression.CcittG4Fax)
                {
                    e.Code2D(line, reference, width);
                    // Each coded row becomes the reference for the next row.
                    reference = line;
                    continue;
                }
                if (compression == TiffCompression.CcittG3Fax)
                    e.Put(Eol);
                e.Code1D(line, width);
                // Modified Huffman starts every row on a byte boundary.
                if (compression == TiffCompression.Ccitt1D)
                    e.Align();
            }
            if (compression == TiffCompression.CcittG4Fax)
            {
                e.Put(Eol);
                e.Put(Eol);
            }
            // Pads the final byte; this writes nothing when no bits are pending, for example after
            // a Ccitt1D row.
            e.Align();
            return e._out.ToArray();
        }

        private void Code1D(bool[] line, int width)
        {
            // Every line starts with a white run, of length 0 when the first pixel is black, so
            // the colour alternation stays in step. Example: for width 8 with pixels W W B B B W W
            // W, the runs are white 2, black 3, white 3.
            int pos = 0;
            while (true)
            {
                int end = FindDiff(line, pos, false);
                PutRun(end - pos, false);
                pos = end;
                // Checking after each run stops once the row is covered, so no trailing
                // zero-length run is emitted, whichever colour ends the row.
                if (pos >= width)
                    break;
                end = FindDiff(line, pos, true);
                PutRun(end - pos, true);
                pos = end;
                if (pos >= width)
                    break;
            }
        }

        private void Code2D(bool[] line, bool[] reference, int width)
        {
            // a0 starts on an imaginary white pixel before the row, so a1 and b1 begin as the
            // first black pixels of the coding and reference lines, or width when there is none.
            int a0 = 0;
            int a1 = line.Length > 0 && line[0] ? 0 : FindDiff(line, 0, false);
            int b1 = reference.Length > 0 && reference[0] ? 0 : FindDiff(reference, 0, false);
            while (true)
            {
                // b2 is the next colour change after b1, or width once b1 has reached the end.
                int b2 = b1 < width ? FindDiff(reference, b1, reference[b1]) : width;
                // Pass mode is used when b2 lies left of a1; otherwise vertical or horizontal mode
                // is used.
                if (b2 >= a1)
                {
                    int d = b1 - a1;
                    // Vertical mode only covers an a1 within 3 pixels of b1; otherwise horizontal
                    // mode sends both runs, a0 to a1 and a1 to a2.
                    if (d < -3 || d > 3)
                    {
                        int a2 = a1 < width ? FindDiff(line, a1, line[a1]) : width;
                        Put(Horizontal);
                        // At the start of the line a0 stands on an imaginary white pixel.
                        bool a0Black = a0 + a1 != 0 && line[a0];
                        PutRun(a1 - a0, a0Black);
                        PutRun(a2 - a1, !a0Black);
                        a0 = a2;
                    }
                    else
                    {
                        // Since d = b1 - a1, an a1 right of b1 gives a negative d and an index
                        // from 0 to 2; for example a1 = 5 and b1 = 4 use index 2.
                        Put(Vertical[d + 3]);
                        a0 = a1;
                    }
                }
                else
                {
                    Put(Pass);
                    // Pass mode moves a0 to b2 without changing colour.
                    a0 = b2;
                }
                if (a0 >= width)
                    break;
                bool c = line[a0];
                // a1 is the next colour change after a0 on the coding line.
                a1 = FindDiff(line, a0, c);
                // These two scans find b1: they skip reference pixels of the other colour, then
                // pixels of a0's colour, landing on the first reference change to the colour
                // opposite a0's, right of a0.
                b1 = FindDiff(reference, a0, !c);
                b1 = FindDiff(reference, b1, c);
            }
        }
    }
}
