/*
 * Moves data through raw unmanaged buffers at two levels: single bits, and fixed-size blocks of a
 * larger plane. BitReader and BitWriter walk a bit cursor most-significant-bit first, and
 * BitWriter only sets bits, so Reset must clear its buffer before writing. The copiers keep a
 * blockX/blockY cursor that advances one block to the right per call and wraps to the next block
 * row at the right edge, clipping or filling at the edges. The word/byte copiers address one byte
 * inside each 4-byte pixel, chosen by SetChannelOffset, which also rewinds the cursor.
 */
using GrapeCity.Documents.Drawing;
using System;

namespace GrapeCity.Documents.Buffers
{
    #region bit i/o

    unsafe class BitReader
    {
        byte* buffer;
        /// <summary>
        /// Absolute bit index from the buffer start; bit q is in byte q &gt;&gt; 3 under mask 1
        /// &lt;&lt; (7 - (q &amp; 7)), so bit 0 is the top bit of the first byte.
        /// </summary>
        uint bitPosition;

        internal BitReader() { }

        internal unsafe void Init(byte* data)
        {
            buffer = data;
            bitPosition = 0;
        }

        internal void SkipBits(int count)
        {
            bitPosition += (uint)count;
        }

        /// <summary>
        /// Reads count bits and packs them so the first bit read becomes the highest result bit;
        /// e.g. byte 0xB0 (10110000) at position 0 with count 3 gives 101 = 5 and leaves the cursor
        /// at 3. With count 0 the loop never runs and 0 is returned.
        /// </summary>
        internal unsafe int ReadBits(int count)
        {
            byte* p = buffer;
            uint q = bitPosition;
            int result = 0;
            int t = (1 << (count - 1));
            for (int i = 0; i < count; i++)
            {
                if ((p[q >> 3] & (1 << (7 - ((int)q & 7)))) != 0)
                {
                    result |= t;
                }
                t >>= 1;
                q++;
            }
            bitPosition = q;
            return result;
        }
    }

    unsafe class BitWriter
    {
        private readonly uint* buffer;
        uint bitPosition;
        internal unsafe BitWriter(uint* data) => buffer = data;

        /// <summary>
        /// Clears the buffer through ContourFlags.FillWords and rewinds, which is needed because
        /// WriteBits only ORs one bits in. byteCount is rounded up to whole words, e.g. 5 bytes
        /// gives 2 words.
        /// </summary>
        internal unsafe void Reset(int byteCount)
        {
            bitPosition = 0;
            ContourFlags.FillWords(buffer, (byteCount + 3) >> 2, 0);
        }

        internal void SkipBits(int count) { bitPosition += (uint)count; }

        /// <summary>
        /// Mask for each bit index within a 32-bit word: index 0 is 1 &lt;&lt; 7 and index 8 is 1
        /// &lt;&lt; 15, so on a little-endian machine bits land MSB-first in ascending byte order,
        /// the layout BitReader reads.
        /// </summary>
        private static readonly uint[] bitMasks ={
            (1u << 7),  (1u << 6),  (1u << 5),  (1u << 4),  (1u << 3),  (1u << 2),  (1u << 1),  (1u << 0),
            (1u << 15), (1u << 14), (1u << 13), (1u << 12), (1u << 11), (1u << 10), (1u << 9),  (1u << 8),
            (1u << 23), (1u << 22), (1u << 21), (1u << 20), (1u << 19), (1u << 18), (1u << 17), (1u << 16),
            (1u << 31), (1u << 30), (1u << 29), (1u << 28), (1u << 27), (1u << 26), (1u << 25), (1u << 24) };

        /// <summary>
        /// Writes the low count bits of value, highest first; e.g. value 5 with count 3 sets bits 0
        /// and 2, leaves bit 1 as it was, and advances the cursor by 3.
        /// </summary>
        internal unsafe void WriteBits(int value, int count)
        {
            uint* p = buffer;
            uint q = bitPosition;
            int s = 1 << (count - 1);
            for (int i = 0; i < count; i++)
            {
                if ((value & s) != 0)
                {
                    int* x = (int*)(p + (q >> 5));
                    *x |= (int)bitMasks[q & 31];
                }
                s >>= 1;
                q++;
            }
            bitPosition = q;
        }
    }

    unsafe class BytePlaneCopier
    {
        private readonly byte* source;
        private readonly byte* target;
        readonly int sourceWidth, sourceHeight, targetWidth, targetHeight;
        int blockX, blockY;

        internal unsafe BytePlaneCopier(byte* source, int sourceWidth, int sourceHeight, byte* target, int targetWidth, int targetHeight)
        {
            this.source = source;
            this.target = target;
            this.sourceWidth = sourceWidth;
            this.sourceHeight = sourceHeight;
            this.targetWidth = targetWidth;
            this.targetHeight = targetHeight;
        }

        /// <summary>
        /// Pastes the block-sized source into the target plane at the cursor. With targetWidth 10
        /// and sourceWidth 4, blocks go to x 0, 4 and 8; at 8 the sum 12 reaches the edge, so only
        /// 2 columns are copied and the cursor wraps to x 0, one sourceHeight lower. Rows past
        /// targetHeight are dropped.
        /// </summary>
        internal unsafe void CopyRows()
        {
            int ng = blockX;
            int nh = blockY;
            int width = sourceWidth;
            if ((blockX = ng + width) >= targetWidth)
            {
                width = targetWidth - ng;
                blockY += sourceHeight;
                blockX = 0;
            }
            int rows = sourceHeight;
            if (nh + rows > targetHeight)
            {
                rows = targetHeight - nh;
            }
            byte* p = source;
            byte* q = target + (targetWidth * nh + ng);
            // ContourFlags.CopyBytes is used only when both row widths are multiples of 4;
            // otherwise each row goes through Buffer.MemoryCopy.
            if ((((sourceWidth | targetWidth) & 3) == 0))
            {
                for (int i = 0; i < rows; i++)
                {
                    ContourFlags.CopyBytes(p, q, width);
                    p += sourceWidth;
                    q += targetWidth;
                }
            }
            else
            {
                for (int i = 0; i < rows; i++)
                {
                    System.Buffer.MemoryCopy(p, q, width, width);
                    p += sourceWidth;
                    q += targetWidth;
                }
            }
        }

        /// <summary>
        /// Inverse of CopyRows: cuts a targetWidth × targetHeight block out of the source at the
        /// cursor. Columns past the right edge and rows past the bottom are filled with
        /// ContourFlags.FillBytes, so the target always gets full rows; e.g. sourceWidth 10 and
        /// targetWidth 4 at x 8 copies 2 columns and fills 2.
        /// </summary>
        internal unsafe void CopyRowsFiltered(bool storeDifferences)
        {
            int x = blockX;
            int y = blockY;
            int width = targetWidth;
            int padding = 0;
            int missingRows = 0;
            if ((blockX = x + width) >= sourceWidth)
            {
                padding = blockX - sourceWidth;
                width -= padding;
                blockY += targetHeight;
                blockX = 0;
            }
            int rows = targetHeight;
            if (y + rows > sourceHeight)
            {
                missingRows = y + rows - sourceHeight;
                rows -= missingRows;
            }
            byte* p = source + (sourceWidth * y + x);
            byte* q = target;
            if (storeDifferences)
            {
                // Each row keeps its first byte and stores every later byte as its difference from
                // the previous source byte, modulo 256; e.g. 10, 13, 11 becomes 10, 3, 254.
                for (int i = 0; i < rows; i++)
                {
                    *q = *p;
                    // The inner loop moves p across the row, so the start of the next row is saved
                    // first.
                    byte* np = p + sourceWidth;
                    q++;
                    for (int j = 1; j < width; j++)
                    {
                        byte* np2 = p + 1;
                        *q = (byte)(*np2 - *p);
                        p = np2;
                        q++;
                    }
                    if (padding > 0)
                    {
                        ContourFlags.FillBytes(q, padding, false);
                        q += padding;
                    }
                    p = np;
                }
            }
            else if ((((sourceWidth | targetWidth) & 3) == 0))
            {
                for (int i = 0; i < rows; i++)
                {
                    ContourFlags.CopyBytes(p, q, width);
                    if (padding > 0)
                    {
                        ContourFlags.FillBytes(q + width, padding, false);
                    }
                    p += sourceWidth;
                    q += targetWidth;
                }
            }
            else
            {
                for (int i = 0; i < rows; i++)
                {
                    System.Buffer.MemoryCopy(p, q, width, width);
                    if (padding > 0)
                    {
                        ContourFlags.FillBytes(q + width, padding, false);
                    }
                    p += sourceWidth;
                    q += targetWidth;
                }
            }
            if (missingRows > 0)
            {
                ContourFlags.FillBytes(q, targetWidth * missingRows, false);
            }
        }
    }

    /// <summary>
    /// Extracts one byte channel of a 4-byte-pixel plane into byte blocks; channelOffset picks the
    /// byte within each pixel.
    /// </summary>
    unsafe class WordToByteCopier
	{
        private readonly uint* source;
        private readonly byte* target;
        readonly int sourceWidth, sourceHeight, targetWidth, targetHeight;
        int blockX, blockY, channelOffset;

		internal unsafe WordToByteCopier(uint* source, int sourceWidth, int sourceHeight, byte* target, int targetWidth, int targetHeight)
		{
			this.source = source;
            this.target = target;
			this.sourceWidth = sourceWidth;
			this.sourceHeight = sourceHeight;
			this.targetWidth = targetWidth;
			this.targetHeight = targetHeight;
		}

		/// <summary>
		/// Also rewinds the cursor, so call it before each channel's run of CopyChannel calls.
		/// </summary>
		internal void SetChannelOffset(int offset)
		{
			this.channelOffset = offset;
			this.blockX = 0;
			this.blockY = 0;
		}

		internal unsafe void CopyChannel(bool storeDifferences)
		{
			int x = blockX;
			int y = blockY;
			int width = targetWidth;
			int padding = 0;
			int missingRows = 0;
			if ((blockX = x + width) >= sourceWidth)
			{
				padding = blockX - sourceWidth;
				width -= padding;
				blockY += targetHeight;
				blockX = 0;
			}
			// Pixel column to byte offset, since each source pixel is 4 bytes; sc is the row
			// stride in bytes.
			x <<= 2;
			int rows = targetHeight;
			if (y + rows > sourceHeight)
			{
				missingRows = y + rows - sourceHeight;
				rows -= missingRows;
			}
            int sc = sourceWidth << 2;
            byte* p = (byte*)source + (sc * y + x + channelOffset);
            byte* q = target;
			for (int i = 0; i < rows; i++)
			{
				if (!storeDifferences)
				{
					ContourFlags.ExtractChannel(p, q, width);
				}
				else
				{
					ContourFlags.ExtractChannelDifferences(p, q, 1, width);
				}
				if (padding > 0)
				{
					ContourFlags.FillBytes(q + width, padding, false);
				}
				p += sc;
				q += targetWidth;
			}
			if (missingRows > 0)
			{
				ContourFlags.FillBytes(q, targetWidth * missingRows, false);
			}
		}
	}

	/// <summary>
	/// Reverse of WordToByteCopier: writes a byte block into one channel of the target plane and
	/// clips at the edges like CopyRows, filling nothing.
	/// </summary>
	unsafe class ByteToWordCopier
	{
        private readonly byte* source;
        private readonly uint* target;
        readonly int sourceWidth, sourceHeight, targetWidth, targetHeight;
		int blockX, blockY, channelOffset;

        internal unsafe ByteToWordCopier(byte* source, int sourceWidth, int sourceHeight, uint* target, int targetWidth, int targetHeight)
		{
			this.source = source;
            this.target = target;
			this.sourceWidth = sourceWidth;
			this.sourceHeight = sourceHeight;
			this.targetWidth = targetWidth;
			this.targetHeight = targetHeight;
		}

		internal void SetChannelOffset(int offset)
		{
			this.channelOffset = offset;
			this.blockX = 0;
			this.blockY = 0;
		}

		internal unsafe void CopyChannel(bool storeDifferences)
		{
			int x = blockX;
			int y = blockY;
			int width = sourceWidth;
			if ((blockX = x + width) >= targetWidth)
			{
				width = targetWidth - x;
				blockY += sourceHeight;
				blockX = 0;
			}
			x <<= 2;
			int rows = sourceHeight;
			if (y + rows > targetHeight)
			{
				rows = targetHeight - y;
			}
            byte* p = source;
			int sc = targetWidth << 2;
            byte* q = (byte*)target + (sc * y + x + channelOffset);
			for (int i = 0; i < rows; i++)
			{
				if (!storeDifferences)
				{
					ContourFlags.InsertChannel(p, q, width);
				}
				else
				{
					ContourFlags.InsertChannelDifferences(p, q, 1, width);
				}
				p += sourceWidth;
				q += sc;
			}
		}
	}

	#endregion
}
