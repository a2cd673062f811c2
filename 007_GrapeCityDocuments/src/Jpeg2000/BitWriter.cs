/*
 * Packs bit fields into a buffer of 32-bit words, written through a shared bit position. Clear
 * must run first, because WriteBits only sets bits with OR and never clears them.
 */
namespace GrapeCity.Documents.Jpeg2000
{
    unsafe class BitWriter
    {
        private readonly static uint[] BitMasks = new uint[32]
        {
            0x80u, 0x40u, 0x20u, 0x10u, 8u, 4u, 2u, 1u,
            0x8000u, 0x4000u, 0x2000u, 0x1000u, 0x800u, 0x400u, 0x200u, 0x100u,
            0x800000u, 0x400000u, 0x200000u, 0x100000u, 0x80000u, 0x40000u, 0x20000u, 0x10000u,
            0x80000000u, 0x40000000u, 0x20000000u, 0x10000000u, 0x8000000u, 0x4000000u, 0x2000000u, 0x1000000u
        };

        private readonly uint* buffer;
        private uint bitPosition;

        internal BitWriter(uint* target)
        {
            buffer = target;
        }

        /// <summary>
        /// Zeroes enough whole words to cover byteCount bytes, rounding up; for example, 10 bytes
        /// clears 3 words.
        /// </summary>
        internal void Clear(int byteCount)
        {
            bitPosition = 0;
            GrapeCity.Documents.Buffers.ContourFlags.FillWords(buffer, (byteCount + 3) >> 2, 0);
        }

        internal void SkipBits(int count)
        {
            bitPosition += (uint)count;
        }

        /// <summary>
        /// Writes the low count bits of value, highest first. Zero bits are skipped, which relies
        /// on the buffer having been cleared.
        /// </summary>
        internal void WriteBits(int value, int count)
        {
            var words = buffer;
            uint pos = bitPosition;
            int mask = (1 << (count - 1));
            for (int i = 0; i < count; i++)
            {
                if ((value & mask) != 0)
                {
                    // pos >> 5 selects the word, and BitMasks supplies the mask for position pos &
                    // 31 within it.
                    words[pos >> 5] |= BitMasks[pos & 31];
                }
                mask >>= 1;
                pos++;
            }
            bitPosition = pos;
        }
    }
}
