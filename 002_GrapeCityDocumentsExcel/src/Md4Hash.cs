/*
 * Computes a 128-bit MD4 digest incrementally through the HashAlgorithm pipeline. HashCore
 * collects input into a 64-byte buffer and runs ProcessBlock on each full block, which folds it
 * into the four-word state. HashFinal builds the padding and bit length, pushes them through
 * HashCore so they are compressed like ordinary data, then writes the state out little-endian. It
 * ends by calling Initialize, so the same instance can hash another message.
 */
using System;
using System.Security.Cryptography;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Keeps all running state in instance fields, so one instance must not be fed two messages at
    /// the same time.
    /// </summary>
    internal sealed class Md4Hash : HashAlgorithm
    {
        /// <summary>
        /// Total bytes hashed so far; its value modulo 64 is the number of bytes waiting in buffer,
        /// and HashFinal uses it for the length field.
        /// </summary>
        private long byteCount;
        /// <summary>
        /// Scratch array for the sixteen little-endian 32-bit words of the block being compressed.
        /// </summary>
        private readonly uint[] words = new uint[16];
        /// <summary>
        /// Chaining state that every block updates; HashFinal turns it into the digest.
        /// </summary>
        private readonly uint[] state = new uint[4];
        /// <summary>
        /// Holds a partial block between HashCore calls.
        /// </summary>
        private byte[] buffer = new byte[64];

        public Md4Hash()
        {
            // Sets HashSize to 128 bits, matching the 16-byte array that HashFinal returns.
            base.HashSizeValue = 128;
            Initialize();
        }

        /// <summary>
        /// Restores the fixed starting state and clears the counter and buffer; the constructor
        /// calls it and so does HashFinal after producing a digest.
        /// </summary>
        public override void Initialize()
        {
            this.state[0] = 1732584193u;
            this.state[1] = 4023233417u;
            this.state[2] = 2562383102u;
            this.state[3] = 271733878u;
            this.byteCount = 0L;
            for (int i = 0; i < 64; i++)
            {
                this.buffer[i] = 0;
            }
        }

        /// <summary>
        /// Appends cbSize bytes, compressing whole blocks straight from the caller's array when
        /// they fill up, so only a tail of under 64 bytes is ever copied into buffer.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if (ibStart < 0)
            {
                throw new ArgumentOutOfRangeException("ibStart");
            }
            if (cbSize < 0)
            {
                throw new ArgumentOutOfRangeException("cbSize");
            }
            // Widens to long so that a large ibStart plus cbSize cannot overflow int and slip past
            // the bounds check.
            if ((long)ibStart + cbSize > array.Length)
            {
                throw new ArgumentOutOfRangeException("array");
            }
            // Reads the fill level before byteCount is advanced. Example: 50 bytes already hashed
            // gives num = 50, leaving num2 = 14 free bytes.
            int num = (int)(this.byteCount % 64L);
            this.byteCount += cbSize;
            int num2 = 64 - num;
            int i = 0;
            // Continuing the example with cbSize = 100: 14 bytes complete the buffered block,
            // bytes 14..77 form a second block, and the remaining 22 bytes go back into buffer,
            // which agrees with 150 % 64 = 22.
            if (cbSize >= num2)
            {
                Array.Copy(array, ibStart + i, this.buffer, num, num2);
                this.ProcessBlock(ref this.buffer, 0);
                i = num2;
                // Tests whether a full 64 bytes remain from position i, compressing them in place
                // without a copy.
                while (i + 64 - 1 < cbSize)
                {
                    this.ProcessBlock(ref array, ibStart + i);
                    i += 64;
                }
                // After a block has been completed, any tail starts at the front of buffer.
                num = 0;
            }
            // Also the only path when the input does not fill the buffer, such as cbSize = 0,
            // which changes nothing.
            if (i < cbSize)
            {
                Array.Copy(array, ibStart + i, this.buffer, num, cbSize - i);
            }
        }

        /// <summary>
        /// Padding is sized so that data plus padding plus the 8 length bytes reach a multiple of
        /// 64.
        /// </summary>
        protected override byte[] HashFinal()
        {
            int num = (int)(this.byteCount % 64L);
            // Example: 10 bytes pending gives 46 bytes of padding, making 10 + 46 + 8 = 64. With
            // 60 pending there is no room for the length, so 60 bytes of padding are used and the
            // total becomes 128.
            int num2 = ((num < 56) ? (56 - num) : (120 - num));

            byte[] array = new byte[num2 + 8];
            array[0] = 128;

            for (int i = 0; i < 8; i++)
            {
                // Writes the message length in bits, least significant byte first. It is taken
                // before HashCore adds the padding bytes to byteCount.
                array[num2 + i] = (byte)(this.byteCount * 8L >> 8 * i);
            }
            // Passing the padding through HashCore compresses the final one or two blocks with the
            // same code used for data.
            this.HashCore(array, 0, array.Length);
            byte[] array2 = new byte[16];
            for (int j = 0; j < 4; j++)
            {
                for (int k = 0; k < 4; k++)
                {
                    // Emits each state word least significant byte first, state[0] first.
                    array2[j * 4 + k] = (byte)(this.state[j] >> 8 * k);
                }
            }
            // Resets after the digest has been built so the instance starts clean for the next
            // message.
            Initialize();
            return array2;
        }

        /// <summary>
        /// Compresses one 64-byte block starting at offset into state, using three rounds of 16
        /// steps over the words.
        /// </summary>
        private void ProcessBlock(ref byte[] block, int offset)
        {
            for (int i = 0; i < 16; i++)
            {
                // Assembles bytes little-endian. Using + for the top byte gives the same result as
                // | because its bits do not overlap the lower three bytes.
                this.words[i] = ((uint)(block[offset++] & 255) | (uint)((block[offset++] & 255) << 8)
                    | (uint)((block[offset++] & 255) << 16))
                    + ((block[offset++] & 255u) << 24);
            }
            uint a = this.state[0];
            uint b = this.state[1];
            uint c = this.state[2];
            uint d = this.state[3];
            // Round 1 takes the words in order 0..15 and rotates by 3, 7, 11, 19 in turn.
            a = Md4Hash.Round1(a, b, c, d, this.words[0], 3);
            d = Md4Hash.Round1(d, a, b, c, this.words[1], 7);
            c = Md4Hash.Round1(c, d, a, b, this.words[2], 11);
            b = Md4Hash.Round1(b, c, d, a, this.words[3], 19);
            a = Md4Hash.Round1(a, b, c, d, this.words[4], 3);
            d = Md4Hash.Round1(d, a, b, c, this.words[5], 7);
            c = Md4Hash.Round1(c, d, a, b, this.words[6], 11);
            b = Md4Hash.Round1(b, c, d, a, this.words[7], 19);
            a = Md4Hash.Round1(a, b, c, d, this.words[8], 3);
            d = Md4Hash.Round1(d, a, b, c, this.words[9], 7);
            c = Md4Hash.Round1(c, d, a, b, this.words[10], 11);
            b = Md4Hash.Round1(b, c, d, a, this.words[11], 19);
            a = Md4Hash.Round1(a, b, c, d, this.words[12], 3);
            d = Md4Hash.Round1(d, a, b, c, this.words[13], 7);
            c = Md4Hash.Round1(c, d, a, b, this.words[14], 11);
            b = Md4Hash.Round1(b, c, d, a, this.words[15], 19);
            // Round 2 steps through the words by columns (0,4,8,12, then 1,5,9,13, and so on) with
            // rotations 3, 5, 9, 13.
            a = Round2(a, b, c, d, this.words[0], 3);
            d = Round2(d, a, b, c, this.words[4], 5);
            c = Round2(c, d, a, b, this.words[8], 9);
            b = Round2(b, c, d, a, this.words[12], 13);
            a = Round2(a, b, c, d, this.words[1], 3);
            d = Round2(d, a, b, c, this.words[5], 5);
            c = Round2(c, d, a, b, this.words[9], 9);
            b = Round2(b, c, d, a, this.words[13], 13);
            a = Round2(a, b, c, d, this.words[2], 3);
            d = Round2(d, a, b, c, this.words[6], 5);
            c = Round2(c, d, a, b, this.words[10], 9);
            b = Round2(b, c, d, a, this.words[14], 13);
            a = Round2(a, b, c, d, this.words[3], 3);
            d = Round2(d, a, b, c, this.words[7], 5);
            c = Round2(c, d, a, b, this.words[11], 9);
            b = Round2(b, c, d, a, this.words[15], 13);
            // Round 3 uses the order 0,8,4,12,2,10,6,14,1,9,5,13,3,11,7,15 with rotations 3, 9,
            // 11, 15.
            a = Round3(a, b, c, d, this.words[0], 3);
            d = Round3(d, a, b, c, this.words[8], 9);
            c = Round3(c, d, a, b, this.words[4], 11);
            b = Round3(b, c, d, a, this.words[12], 15);
            a = Round3(a, b, c, d, this.words[2], 3);
            d = Round3(d, a, b, c, this.words[10], 9);
            c = Round3(c, d, a, b, this.words[6], 11);
            b = Round3(b, c, d, a, this.words[14], 15);
            a = Round3(a, b, c, d, this.words[1], 3);
            d = Round3(d, a, b, c, this.words[9], 9);
            c = Round3(c, d, a, b, this.words[5], 11);
            b = Round3(b, c, d, a, this.words[13], 15);
            a = Round3(a, b, c, d, this.words[3], 3);
            d = Round3(d, a, b, c, this.words[11], 9);
            c = Round3(c, d, a, b, this.words[7], 11);
            b = Round3(b, c, d, a, this.words[15], 15);
            // Adds the block's result to the chaining state modulo 2^32, which is what makes the
            // state carry over from block to block.
            this.state[0] += a;
            this.state[1] += b;
            this.state[2] += c;
            this.state[3] += d;
        }

        /// <summary>
        /// Uses the bitwise choice of c or d selected by b, then rotates left. Every call passes a
        /// shift between 3 and 19, so 32 - shift stays in range.
        /// </summary>
        private static uint Round1(uint a, uint b, uint c, uint d, uint word, int shift)
        {
            uint num = a + ((b & c) | (~b & d)) + word;
            return num << shift | num >> 32 - shift;
        }

        private static uint Round2(uint a, uint b, uint c, uint d, uint word, int shift)
        {
            // (b & (c | d)) | (c & d) sets a bit wherever at least two of b, c and d have it set.
            uint num = a + ((b & (c | d)) | (c & d)) + word + 1518500249u;
            return num << shift | num >> 32 - shift;
        }

        private static uint Round3(uint a, uint b, uint c, uint d, uint word, int shift)
        {
            // Uses the parity of b, c and d plus a fixed additive constant, then rotates left.
            uint num = a + (b ^ c ^ d) + word + 1859775393u;
            return num << shift | num >> 32 - shift;
        }
    }
}
