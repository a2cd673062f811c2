using System;
using System.Collections.Generic;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The code tables of CCITT fax data (ITU T.4 and T.6) for decoding: run lengths of white and
    /// black by their codes (from the tables the encoder writes with), and the modes of
    /// two-dimensional rows. Rows are decoded into packed bits, most significant first, 1 for a
    /// black pixel.
    /// </summary>
    internal abstract class FaxDecoderBase
    {
        private static readonly Dictionary<int, int> s_White = BuildRuns(false);
        private static readonly Dictionary<int, int> s_Black = BuildRuns(true);

        /// <summary>The key of a code of some bits: its length above its value.</summary>
        private static int Key(int length, int value) => (length << 16) | value;

        private static int Key(string code)
        {
            int value = 0;
            foreach (char c in code)
                value = (value << 1) | (c == '1' ? 1 : 0);
            return Key(code.Length, value);
        }

        private static Dictionary<int, int> BuildRuns(bool black)
        {
            var runs = new Dictionary<int, int>();
            var term = black ? CcittEncoder.BlackTerm : CcittEncoder.WhiteTerm;
            var makeup = black ? CcittEncoder.BlackMakeup : CcittEncoder.WhiteMakeup;
            for (int i = 0; i < term.Length; i++)
                runs[Key(term[i])] = i;
            for (int i = 0; i < makeup.Length; i++)
                runs[Key(makeup[i])] = (i + 1) * 64;
            for (int i = 0; i < CcittEncoder.ExtendedMakeup.Length; i++)
                runs[Key(CcittEncoder.ExtendedMakeup[i])] = 1792 + i * 64;
            return runs;
        }

        private byte[] m_Data;
        private int m_Bit;
        private int m_End;
        protected byte[] m_Result;
        protected int m_Width;
        protected int m_RowBytes;

        /// <summary>Starts decoding; with lsbFirst the bits of each byte of the data run from the least significant (fill order 2).</summary>
        protected void Start(byte[] result, byte[] data, int offset, int width, bool lsbFirst)
        {
            m_Result = result;
            if (lsbFirst)
            {
                data = (byte[])data.Clone();
                for (int i = 0; i < data.Length; i++)
                {
                    int v = data[i], r = 0;
                    for (int k = 0; k < 8; k++, v >>= 1)
                        r = (r << 1) | (v & 1);
                    data[i] = (byte)r;
                }
            }
            m_Data = data;
            m_Bit = offset * 8;
            m_End = data.Length * 8;
            m_Width = width;
            m_RowBytes = (width + 7) >> 3;
        }

        protected bool AtEnd => m_Bit >= m_End;

        /// <summary>Reads one bit; -1 at the end of the data.</summary>
        protected int ReadBit()
        {
            if (m_Bit >= m_End)
                return -1;
            int b = (m_Data[m_Bit >> 3] >> (7 - (m_Bit & 7))) & 1;
            m_Bit++;
            return b;
        }

        /// <summary>Looks at the next count bits without reading them (zeros past the end).</summary>
        protected int PeekBits(int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                int pos = m_Bit + i;
                v = (v << 1) | (pos < m_End ? (m_Data[pos >> 3] >> (7 - (pos & 7))) & 1 : 0);
            }
            return v;
        }

        protected void Skip(int count) => m_Bit += count;

        /// <summary>Moves to the next byte boundary.</summary>
        protected void AlignToByte() => m_Bit = (m_Bit + 7) & ~7;

        /// <summary>
        /// Skips fill zeros and one end-of-line code (eleven or more zeros, then a 1) when one
        /// stands next; false when other data stands there.
        /// </summary>
        protected bool SkipEol()
        {
            int start = m_Bit;
            int zeros = 0;
            while (m_Bit < m_End && PeekBits(1) == 0)
            {
                m_Bit++;
                zeros++;
            }
            if (zeros >= 11 && m_Bit < m_End)
            {
                m_Bit++;
                return true;
            }
            m_Bit = start;
            return false;
        }

        /// <summary>Reads a run length of a colour: make-up codes and the terminating code; -1 on a bad code.</summary>
        protected int ReadRun(bool black)
        {
            var table = black ? s_Black : s_White;
            int total = 0;
            while (true)
            {
                int value = 0, length = 0, run = -1;
                while (run < 0 && length < 13)
                {
                    int bit = ReadBit();
                    if (bit < 0)
                        return -1;
                    value = (value << 1) | bit;
                    length++;
                    if (table.TryGetValue(Key(length, value), out int found))
                        run = found;
                }
                if (run < 0)
                    return -1;
                total += run;
                if (run < 64)
                    return total;
            }
        }

        /// <summary>Sets the pixels from..to (not included) of a row black.</summary>
        protected void FillBlack(int row, int from, int to)
        {
            from = Math.Max(from, 0);
            to = Math.Min(to, m_Width);
            int rowStart = row * m_RowBytes;
            for (int x = from; x < to; x++)
                m_Result[rowStart + (x >> 3)] |= (byte)(0x80 >> (x & 7));
        }

        /// <summary>
        /// Decodes a row of runs (one-dimensional coding) into the result; changes gets the
        /// positions where the colour changes. False on bad data.
        /// </summary>
        protected bool DecodeRow1D(int row, List<int> changes)
        {
            changes.Clear();
            int a0 = 0;
            bool black = false;
            while (a0 < m_Width)
            {
                int run = ReadRun(black);
                if (run < 0 || a0 + run > m_Width)
                    return false;
                if (black)
                    FillBlack(row, a0, a0 + run);
                a0 += run;
                changes.Add(a0);
                black = !black;
            }
            // The last position is the row's end, not a change.
            if (changes.Count > 0 && changes[changes.Count - 1] == m_Width)
                changes.RemoveAt(changes.Count - 1);
            return true;
        }

        /// <summary>
        /// Decodes a row coded against the one above it (two-dimensional coding: pass,
        /// horizontal and vertical modes); reference holds the changes of the row above and
        /// changes gets those of this row. False on bad data.
        /// </summary>
        protected bool DecodeRow2D(int row, List<int> reference, List<int> changes)
        {
            changes.Clear();
            int a0 = -1;
            bool black = false;
            while (a0 < m_Width)
            {
                // b1: the first change above, right of a0, to the colour opposite a0's; b2 the next.
                int i = 0;
                while (i < reference.Count && (reference[i] <= a0 || (i & 1) != (black ? 1 : 0)))
                    i++;
                int b1 = i < reference.Count ? reference[i] : m_Width;
                int b2 = i + 1 < reference.Count ? reference[i + 1] : m_Width;

                if (PeekBits(1) == 1)
                {
                    Skip(1);
                    if (!Vertical(row, ref a0, ref black, b1, changes))
                        return false;
                }
                else if (PeekBits(3) == 0b011)
                {
                    Skip(3);
                    b1 += 1;
                    if (!Vertical(row, ref a0, ref black, b1, changes))
                        return false;
                }
                else if (PeekBits(3) == 0b010)
                {
                    Skip(3);
                    b1 -= 1;
                    if (!Vertical(row, ref a0, ref black, b1, changes))
                        return false;
                }
                else if (PeekBits(3) == 0b001)
                {
                    Skip(3);
                    int start = Math.Max(a0, 0);
                    int run1 = ReadRun(black);
                    int run2 = run1 < 0 ? -1 : ReadRun(!black);
                    if (run2 < 0 || start + run1 + run2 > m_Width)
                        return false;
                    if (black)
                        FillBlack(row, start, start + run1);
                    else
                        FillBlack(row, start + run1, start + run1 + run2);
                    changes.Add(start + run1);
                    changes.Add(start + run1 + run2);
                    a0 = start + run1 + run2;
                }
                else if (PeekBits(4) == 0b0001)
                {
                    Skip(4);
                    if (black)
                        FillBlack(row, a0, b2);
                    a0 = b2;
                }
                else if (PeekBits(6) == 0b000011)
                {
                    Skip(6);
                    if (!Vertical(row, ref a0, ref black, b1 + 2, changes))
                        return false;
                }
                else if (PeekBits(6) == 0b000010)
                {
                    Skip(6);
                    if (!Vertical(row, ref a0, ref black, b1 - 2, changes))
                        return false;
                }
                else if (PeekBits(7) == 0b0000011)
                {
                    Skip(7);
                    if (!Vertical(row, ref a0, ref black, b1 + 3, changes))
                        return false;
                }
                else if (PeekBits(7) == 0b0000010)
                {
                    Skip(7);
                    if (!Vertical(row, ref a0, ref black, b1 - 3, changes))
                        return false;
                }
                else
                    return false;
            }
            // Positions at the row's end are no changes.
            changes.RemoveAll(c => c >= m_Width);
            return true;
        }

        /// <summary>Vertical mode: the next change of this row is at a1 (b1 moved by the mode's offset).</summary>
        private bool Vertical(int row, ref int a0, ref bool black, int a1, List<int> changes)
        {
            if (a1 < Math.Max(a0, 0) || a1 > m_Width)
                return false;
            if (black)
                FillBlack(row, a0, a1);
            changes.Add(a1);
            a0 = a1;
            black = !black;
            return true;
        }
    }

    /// <summary>
    /// Decodes Group 3 fax data: modified Huffman (compression 2: one-dimensional rows, each
    /// starting on a byte) or T.4 (compression 3: rows after end-of-line codes, with the
    /// two-dimensional option each tagged one- or two-dimensional). Rows that cannot be decoded
    /// are counted in <see cref="blx"/> and left white.
    /// </summary>
    internal sealed class FaxMixedDecoder : FaxDecoderBase
    {
        private int m_Compression = 3;
        private bool m_TwoDimensional;
        private bool m_ByteAlign;
        private bool m_LsbFirst;

        /// <summary>The number of rows that could not be decoded by the last <see cref="b"/>.</summary>
        public int blx;

        /// <summary>
        /// Sets how the data is coded: the bit order of its bytes, compression 2 (modified
        /// Huffman) or 3 (T.4), and the T.4 options: bit 0 for two-dimensional coding, bit 2 for
        /// end-of-line codes ending on byte boundaries (T.6 options do not apply to Group 3).
        /// </summary>
        public void a(bool msbFirst, int compression, int options, int t6Options)
        {
            m_LsbFirst = !msbFirst;
            m_Compression = compression;
            m_TwoDimensional = (options & 1) != 0;
            m_ByteAlign = (options & 4) != 0;
        }

        /// <summary>Decodes height rows of width pixels from data into result (packed rows, 1 for black).</summary>
        public void b(byte[] result, byte[] data, int width, int height)
        {
            Array.Clear(result, 0, result.Length);
            Start(result, data, 0, width, m_LsbFirst);
            blx = 0;
            var reference = new List<int>();
            var changes = new List<int>();
            for (int row = 0; row < height && !AtEnd; row++)
            {
                bool ok;
                if (m_Compression == 2)
                {
                    ok = DecodeRow1D(row, changes);
                    AlignToByte();
                }
                else
                {
                    if (m_ByteAlign)
                        AlignToByte();
                    SkipEol();
                    bool oneD = !m_TwoDimensional || ReadBit() == 1;
                    ok = oneD ? DecodeRow1D(row, changes) : DecodeRow2D(row, reference, changes);
                }
                if (!ok)
                {
                    blx++;
                    changes.Clear();
                    // Resynchronise at the next end-of-line code.
                    while (!AtEnd && PeekBits(12) != 1)
                        Skip(1);
                }
                reference.Clear();
                reference.AddRange(changes);
            }
        }
    }

    /// <summary>
    /// Decodes Group 4 fax data (T.6): every row coded against the one above it, the first
    /// against a white row.
    /// </summary>
    internal sealed class FaxGroup4Decoder : FaxDecoderBase
    {
        private readonly int m_Columns;
        private readonly bool m_LsbFirst;
        private bool m_ByteAlign;

        /// <summary>Makes a decoder of rows of columns pixels; fillOrder 2 for bytes whose bits run from the least significant (TIFF FillOrder).</summary>
        public FaxGroup4Decoder(int fillOrder, int columns)
        {
            m_Columns = columns;
            m_LsbFirst = fillOrder == 2;
        }

        /// <summary>Sets whether each row starts on a byte boundary (EncodedByteAlign).</summary>
        public void p(bool encodedByteAlign) => m_ByteAlign = encodedByteAlign;

        /// <summary>Decodes height rows from data (from the byte offset) into result (packed rows, 1 for black); rows after bad data stay white.</summary>
        public void g(byte[] result, byte[] data, int offset, int height)
        {
            Array.Clear(result, 0, result.Length);
            Start(result, data, offset, m_Columns, m_LsbFirst);
            var reference = new List<int>();
            var changes = new List<int>();
            for (int row = 0; row < height && !AtEnd; row++)
            {
                if (m_ByteAlign)
                    AlignToByte();
                if (!DecodeRow2D(row, reference, changes))
                    return;
                reference.Clear();
                reference.AddRange(changes);
            }
        }
    }
}
