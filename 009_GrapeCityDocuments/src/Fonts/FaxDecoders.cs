using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The code tables of CCITT fax coding (ITU-T T.4 and T.6) and a bit reader over the coded
    /// data, shared by the Group 3 and Group 4 decoders. Rows are written 1 bit a pixel, most
    /// significant bit first, 1 for black.
    /// </summary>
    internal abstract class FaxDecoderBase
    {
        // Terminating codes (run lengths 0..63), then make-up codes (64..1728 step 64).
        private static readonly string[] WhiteCodes =
        {
            "00110101", "000111", "0111", "1000", "1011", "1100", "1110", "1111", "10011", "10100", "00111", "01000", "001000", "000011", "110100", "110101",
            "101010", "101011", "0100111", "0001100", "0001000", "0010111", "0000011", "0000100", "0101000", "0101011", "0010011", "0100100", "0011000", "00000010", "00000011", "00011010",
            "00011011", "00010010", "00010011", "00010100", "00010101", "00010110", "00010111", "00101000", "00101001", "00101010", "00101011", "00101100", "00101101", "00000100", "00000101", "00001010",
            "00001011", "01010010", "01010011", "01010100", "01010101", "00100100", "00100101", "01011000", "01011001", "01011010", "01011011", "01001010", "01001011", "00110010", "00110011", "00110100",
        };

        private static readonly string[] WhiteMakeupCodes =
        {
            "11011", "10010", "010111", "0110111", "00110110", "00110111", "01100100", "01100101", "01101000", "01100111", "011001100", "011001101", "011010010", "011010011",
            "011010100", "011010101", "011010110", "011010111", "011011000", "011011001", "011011010", "011011011", "010011000", "010011001", "010011010", "011000", "010011011",
        };

        private static readonly string[] BlackCodes =
        {
            "0000110111", "010", "11", "10", "011", "0011", "0010", "00011", "000101", "000100", "0000100", "0000101", "0000111", "00000100", "00000111", "000011000",
            "0000010111", "0000011000", "0000001000", "00001100111", "00001101000", "00001101100", "00000110111", "00000101000", "00000010111", "00000011000", "000011001010", "000011001011", "000011001100", "000011001101", "000001101000", "000001101001",
            "000001101010", "000001101011", "000011010010", "000011010011", "000011010100", "000011010101", "000011010110", "000011010111", "000001101100", "000001101101", "000011011010", "000011011011", "000001010100", "000001010101", "000001010110", "000001010111",
            "000001100100", "000001100101", "000001010010", "000001010011", "000000100100", "000000110111", "000000111000", "000000100111", "000000101000", "000001011000", "000001011001", "000000101011", "000000101100", "000001011010", "000001100110", "000001100111",
        };

        private static readonly string[] BlackMakeupCodes =
        {
            "0000001111", "000011001000", "000011001001", "000001011011", "000000110011", "000000110100", "000000110101", "0000001101100", "0000001101101", "0000001001010", "0000001001011", "0000001001100", "0000001001101", "0000001110010",
            "0000001110011", "0000001110100", "0000001110101", "0000001110110", "0000001110111", "0000001010010", "0000001010011", "0000001010100", "0000001010101", "0000001011010", "0000001011011", "0000001100100", "0000001100101",
        };

        // Make-up codes common to both colours (1792..2560 step 64).
        private static readonly string[] ExtendedMakeupCodes =
        {
            "00000001000", "00000001100", "00000001101", "000000010010", "000000010011", "000000010100", "000000010101", "000000010110", "000000010111", "000000011100", "000000011101", "000000011110", "000000011111",
        };

        private static readonly Dictionary<int, int> WhiteTable = BuildTable(WhiteCodes, WhiteMakeupCodes);
        private static readonly Dictionary<int, int> BlackTable = BuildTable(BlackCodes, BlackMakeupCodes);

        /// <summary>
        /// Maps (code length, code) packed as length &lt;&lt; 16 | code to the run length.
        /// </summary>
        private static Dictionary<int, int> BuildTable(string[] terminating, string[] makeup)
        {
            var table = new Dictionary<int, int>();
            for (int i = 0; i < terminating.Length; i++)
                table.Add(Key(terminating[i]), i);
            for (int i = 0; i < makeup.Length; i++)
                table.Add(Key(makeup[i]), (i + 1) * 64);
            for (int i = 0; i < ExtendedMakeupCodes.Length; i++)
                table.Add(Key(ExtendedMakeupCodes[i]), 1792 + i * 64);
            return table;
        }

        private static int Key(string code)
        {
            return code.Length << 16 | Convert.ToInt32(code, 2);
        }

        protected enum Mode
        {
            Pass,
            Horizontal,
            Vertical,
            Extension,
            EndOfLine,
            Error,
        }

        private byte[] data;
        private int bitPos;
        private int bitEnd;

        protected void SetData(byte[] source)
        {
            data = source;
            bitPos = 0;
            bitEnd = source.Length * 8;
        }

        protected bool AtEnd => bitPos >= bitEnd;

        protected int ReadBit()
        {
            if (bitPos >= bitEnd)
                return -1;
            int bit = (data[bitPos >> 3] >> (7 - (bitPos & 7))) & 1;
            bitPos++;
            return bit;
        }

        protected void AlignToByte()
        {
            bitPos = (bitPos + 7) & ~7;
        }

        /// <summary>
        /// Consumes an end-of-line code (eleven or more zeros, then a one) if the data goes on
        /// with one here; fill zeros before it go with it.
        /// </summary>
        protected bool SkipEndOfLine()
        {
            int pos = bitPos;
            int zeros = 0;
            while (pos < bitEnd && ((data[pos >> 3] >> (7 - (pos & 7))) & 1) == 0)
            {
                zeros++;
                pos++;
            }
            if (zeros >= 11 && pos < bitEnd)
            {
                bitPos = pos + 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one run of a colour: make-up codes, then the terminating code; -1 on a bad code.
        /// </summary>
        protected int ReadRun(bool black)
        {
            var table = black ? BlackTable : WhiteTable;
            int total = 0;
            while (true)
            {
                int code = 0;
                int length = 0;
                int run = -1;
                while (length < 13)
                {
                    int bit = ReadBit();
                    if (bit < 0)
                        return -1;
                    code = code << 1 | bit;
                    length++;
                    if (table.TryGetValue(length << 16 | code, out run))
                        break;
                    run = -1;
                }
                if (run < 0)
                    return -1;
                total += run;
                if (run < 64)
                    return total;
            }
        }

        /// <summary>
        /// Reads a two-dimensional mode code; for a vertical mode, offset gives b1's shift (-3..3).
        /// </summary>
        protected Mode ReadMode(out int offset)
        {
            offset = 0;
            // 1 V0, 011 VR1, 010 VL1, 001 H, 0001 P, 000011 VR2, 000010 VL2, 0000011 VR3,
            // 0000010 VL3, 0000001xxx extension, 000000000001 EOL.
            int zeros = 0;
            int bit;
            while ((bit = ReadBit()) == 0)
            {
                zeros++;
                if (zeros > 12)
                    return Mode.Error;
            }
            if (bit < 0)
                return Mode.Error;
            switch (zeros)
            {
                case 0:
                    return Mode.Vertical;
                case 1:
                    bit = ReadBit();
                    if (bit < 0) return Mode.Error;
                    offset = bit == 1 ? 1 : -1;
                    return Mode.Vertical;
                case 2:
                    return Mode.Horizontal;
                case 3:
                    return Mode.Pass;
                case 4:
                    bit = ReadBit();
                    if (bit < 0) return Mode.Error;
                    offset = bit == 1 ? 2 : -2;
                    return Mode.Vertical;
                case 5:
                    bit = ReadBit();
                    if (bit < 0) return Mode.Error;
                    offset = bit == 1 ? 3 : -3;
                    return Mode.Vertical;
                case 6:
                    return Mode.Extension;
                default:
                    return zeros >= 11 ? Mode.EndOfLine : Mode.Error;
            }
        }

        /// <summary>
        /// Sets the black pixels [from, to) of a row in the output.
        /// </summary>
        protected static void FillBlack(byte[] output, int rowOffset, int from, int to)
        {
            for (int x = from; x < to; x++)
                output[rowOffset + (x >> 3)] |= (byte)(0x80 >> (x & 7));
        }

        /// <summary>
        /// Decodes a row coded one-dimensionally (alternating white and black runs, white first);
        /// changes receives the positions where the colour changes. False on a bad code.
        /// </summary>
        protected bool DecodeRow1D(byte[] output, int rowOffset, int width, List<int> changes)
        {
            changes.Clear();
            int pos = 0;
            bool black = false;
            while (pos < width)
            {
                int run = ReadRun(black);
                if (run < 0)
                    return false;
                int end = Math.Min(width, pos + run);
                if (black)
                    FillBlack(output, rowOffset, pos, end);
                pos = end;
                changes.Add(pos);
                black = !black;
            }
            return true;
        }

        /// <summary>
        /// Decodes a row coded against the reference row (the colour changes of the row above).
        /// False on a bad code.
        /// </summary>
        protected bool DecodeRow2D(byte[] output, int rowOffset, int width, List<int> reference, List<int> changes)
        {
            changes.Clear();
            int a0 = -1;
            bool black = false;
            while (a0 < width)
            {
                // b1: the first change on the reference row right of a0 to the colour opposite to
                // a0's; b2: the next change after it.
                int i = 0;
                while (i < reference.Count && (reference[i] <= a0 || (i & 1) != (black ? 1 : 0)))
                    i++;
                int b1 = i < reference.Count ? reference[i] : width;
                int b2 = i + 1 < reference.Count ? reference[i + 1] : width;
                int start = Math.Max(a0, 0);

                var mode = ReadMode(out int offset);
                switch (mode)
                {
                    case Mode.Pass:
                        if (black)
                            FillBlack(output, rowOffset, start, Math.Min(b2, width));
                        a0 = b2;
                        break;
                    case Mode.Horizontal:
                        {
                            int run1 = ReadRun(black);
                            if (run1 < 0)
                                return false;
                            int run2 = ReadRun(!black);
                            if (run2 < 0)
                                return false;
                            int a1 = Math.Min(width, start + run1);
                            int a2 = Math.Min(width, a1 + run2);
                            if (black)
                                FillBlack(output, rowOffset, start, a1);
                            else
                                FillBlack(output, rowOffset, a1, a2);
                            changes.Add(a1);
                            changes.Add(a2);
                            a0 = a2;
                            break;
                        }
                    case Mode.Vertical:
                        {
                            int a1 = b1 + offset;
                            if (a1 < start || a1 > width)
                                return false;
                            if (black)
                                FillBlack(output, rowOffset, start, a1);
                            changes.Add(a1);
                            a0 = a1;
                            black = !black;
                            break;
                        }
                    default:
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Decodes Group 3 fax data (ITU-T T.4): rows coded one-dimensionally (modified Huffman) or,
    /// with 2D coding, also against the row above, each row after an optional end-of-line code;
    /// or, for TIFF compression 2, modified Huffman rows that each start on a byte.
    /// </summary>
    internal class FaxMixedDecoder : FaxDecoderBase
    {
        private int compression = 3;
        private bool twoDimensional;
        private bool byteAligned;

        /// <summary>
        /// The number of rows that could not be decoded in the last run.
        /// </summary>
        public int FailedRows;

        /// <summary>
        /// Sets the coding: compression 3 (T.4, end-of-line codes) or 2 (modified Huffman rows
        /// without them); options bit 1 for 2D coding, bit 4 for rows (or their end-of-line codes)
        /// aligned on bytes.
        /// </summary>
        public void SetCoding(bool msbFirst, int compression, int options, int reserved)
        {
            this.compression = compression;
            twoDimensional = (options & 1) != 0;
            byteAligned = (options & 4) != 0;
        }

        /// <summary>
        /// Decodes data into height rows of width pixels; a row that fails is left white and
        /// counted in FailedRows, and decoding goes on at the next end-of-line code.
        /// </summary>
        public void DecodeImage(byte[] result, byte[] data, int width, int height)
        {
            Array.Clear(result, 0, result.Length);
            FailedRows = 0;
            SetData(data);
            int rowBytes = (width + 7) >> 3;
            var reference = new List<int>();
            var changes = new List<int>();
            for (int row = 0; row < height && !AtEnd; row++)
            {
                int rowOffset = row * rowBytes;
                if (rowOffset + rowBytes > result.Length)
                    break;
                bool ok;
                if (compression == 2)
                {
                    AlignToByte();
                    ok = DecodeRow1D(result, rowOffset, width, changes);
                }
                else
                {
                    bool eol = SkipEndOfLine();
                    if (!eol && byteAligned)
                        AlignToByte();
                    bool oneDimensional = true;
                    if (twoDimensional)
                        oneDimensional = ReadBit() == 1;
                    ok = oneDimensional || row == 0
                        ? DecodeRow1D(result, rowOffset, width, changes)
                        : DecodeRow2D(result, rowOffset, width, reference, changes);
                }
                if (!ok)
                {
                    FailedRows++;
                    Array.Clear(result, rowOffset, rowBytes);
                    changes.Clear();
                }
                var swap = reference;
                reference = changes;
                changes = swap;
            }
        }
    }

    /// <summary>
    /// Decodes Group 4 fax data (ITU-T T.6): every row coded against the row above, the first
    /// against an all-white row.
    /// </summary>
    internal class FaxGroup4Decoder : FaxDecoderBase
    {
        private readonly int columns;
        private bool byteAligned;

        public FaxGroup4Decoder(int fillOrder, int columns)
        {
            this.columns = columns;
        }

        /// <summary>
        /// Sets whether each row starts on a byte.
        /// </summary>
        public void SetByteAlign(bool encodedByteAlign)
        {
            byteAligned = encodedByteAlign;
        }

        /// <summary>
        /// Decodes rows [startRow, startRow + rowCount) into result; decoding stops at the end of
        /// the data, at the end-of-block code or at a bad code, leaving the remaining rows white.
        /// </summary>
        public void DecodeRows(byte[] result, byte[] data, int startRow, int rowCount)
        {
            SetData(data);
            int rowBytes = (columns + 7) >> 3;
            var reference = new List<int>();
            var changes = new List<int>();
            for (int row = startRow; row < startRow + rowCount && !AtEnd; row++)
            {
                int rowOffset = row * rowBytes;
                if (rowOffset + rowBytes > result.Length)
                    break;
                if (byteAligned)
                    AlignToByte();
                if (!DecodeRow2D(result, rowOffset, columns, reference, changes))
                {
                    Array.Clear(result, rowOffset, rowBytes);
                    break;
                }
                var swap = reference;
                reference = changes;
                changes = swap;
            }
        }
    }
}
