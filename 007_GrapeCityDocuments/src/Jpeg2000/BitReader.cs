/*
 * Reads bit fields from a raw byte buffer, taking the most significant bit of each byte first.
 * Attach sets the buffer and rewinds to bit 0. ReadBits and SkipBits advance a shared bit position
 * without bounds checks, so reads must stay inside the buffer.
 */
namespace GrapeCity.Documents.Jpeg2000
{
    unsafe class BitReader
    {
        private byte* data;
        private uint bitPosition;
        internal BitReader()
        {
        }
        internal unsafe void Attach(byte* buffer)
        {
            data = buffer;
            bitPosition = 0;
        }
        internal void SkipBits(int count)
        {
            bitPosition += (uint)count;
        }
        /// <summary>
        /// The first bit read becomes the highest of the count result bits.
        /// </summary>
        internal int ReadBits(int count)
        {
            var bytes = data;
            var pos = bitPosition;
            int mask = (1 << (count - 1));
            int result = 0;
            for (int i = 0; i < count; i++)
            {
                if ((bytes[pos >> 3] & (1 << (7 - ((int)pos & 7)))) != 0)
                {
                    result |= mask;
                }
                mask >>= 1;
                pos++;
            }
            bitPosition = pos;
            return result;
        }
    }
}
