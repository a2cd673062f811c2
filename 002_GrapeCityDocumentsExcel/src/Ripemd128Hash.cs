/*
 * Computes a 128-bit digest by running each 64-byte block through two parallel lines of 64 steps
 * and folding both into a four-word chaining state. Buffering and the running length live in the
 * BlockHashAlgorithm base class, which this class reaches through bufferCount, totalLength,
 * buffer, OnHashStart, ProcessBlock and HashCore. Initialize clears those counters and drops the
 * state. OnHashStart allocates a fresh buffer and recreates the state only when it is null.
 * HashFinal appends 0x80, zeros and the bit length through base.HashCore, then writes the state
 * words out little-endian.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base class handles buffering. This class supplies the block compression, the starting
    /// state and the final padding.
    /// </summary>
    internal sealed class Ripemd128Hash : BlockHashAlgorithm
    {
        /// <summary>
        /// Null after Initialize, and created lazily by OnHashStart. A value left by an earlier
        /// message is reused as is unless Initialize runs in between.
        /// </summary>
        private uint[] state;

        /// <summary>
        /// Additive constants for the four rounds of each line. The first left round and the last
        /// right round use none, so only six constants exist.
        /// </summary>
        private const uint RightConstant1 = 1352829926u;

        private const uint LeftConstant2 = 1518500249u;

        private const uint RightConstant2 = 1548603684u;

        private const uint LeftConstant3 = 1859775393u;

        private const uint RightConstant3 = 1836072691u;

        private const uint LeftConstant4 = 2400959708u;

        public Ripemd128Hash()
        {
            // The digest is four 32-bit state words, which is 16 bytes.
            base.HashSizeValue = 128;
        }

        public override void Initialize()
        {
            // Clears the base-class fill level and byte total. Setting state to null makes the
            // next OnHashStart load the starting words.
            base.bufferCount = 0;
            base.totalLength = 0u;
            this.state = null;
        }

        protected override void OnHashStart()
        {
            // A new 64-byte buffer is allocated on every start, so leftover bytes from a previous
            // use cannot reach the new message.
            this.buffer = new byte[64];
            // The null check keeps an existing state. Only Initialize's null triggers a reload of
            // the fixed starting words.
            if (this.state == null)
            {
                this.state = new uint[] { 1732584193u, 4023233417u, 2562383102u, 271733878u };
            }
        }

        /// <summary>
        /// Same padding rule as for full blocks: the pending bytes plus padding plus 8 length bytes
        /// make a multiple of 64.
        /// </summary>
        protected override byte[] HashFinal()
        {
            // Multiplies by 8 so the length field counts bits rather than bytes.
            ulong num = base.totalLength * 8u;
            // Example: bufferCount 20 gives 36 padding bytes, so 20 + 36 + 8 = 64. A count of 56
            // or more does not leave room for the length, so 120 - count pushes the total to 128.
            int num2 = ((base.bufferCount < 56) ? (56 - base.bufferCount) : (120 - base.bufferCount));

            byte[] array = new byte[num2 + 8];
            array[0] = 128;
            // Places the length directly after the 0x80 byte and the zero fill, occupying the last
            // 8 bytes of array.
            Ripemd128Hash.WriteUInt64(num, array, num2);
            num2 += 8;
            // num2 now equals array.Length, so all padding and length bytes go through the base
            // class's HashCore.
            base.HashCore(array, 0, num2);
            byte[] result = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                // Byte i comes from word i >> 2 at bit (i & 3) * 8. Example: i = 5 takes bits
                // 8..15 of state[1].
                result[i] = (byte)(this.state[i >> 2] >> ((i & 3) * 8));
            }
            return result;
        }

        /// <summary>
        /// Compresses one 64-byte block at offset. It reads sixteen little-endian words, runs a
        /// left and a right line seeded from the same state, and then combines both lines into
        /// state.
        /// </summary>
        protected override void ProcessBlock(byte[] block, int offset)
        {
            uint x0 = ReadUInt32(block, offset);
            uint x1 = ReadUInt32(block, offset + 4);
            uint x2 = ReadUInt32(block, offset + 8);
            uint x3 = ReadUInt32(block, offset + 12);
            uint x4 = ReadUInt32(block, offset + 16);
            uint x5 = ReadUInt32(block, offset + 20);
            uint x6 = ReadUInt32(block, offset + 24);
            uint x7 = ReadUInt32(block, offset + 28);
            uint x8 = ReadUInt32(block, offset + 32);
            uint x9 = ReadUInt32(block, offset + 36);
            uint x10 = ReadUInt32(block, offset + 40);
            uint x11 = ReadUInt32(block, offset + 44);
            uint x12 = ReadUInt32(block, offset + 48);
            uint x13 = ReadUInt32(block, offset + 52);
            uint x14 = ReadUInt32(block, offset + 56);
            uint x15 = ReadUInt32(block, offset + 60);

            // Both lines begin from identical copies of the chaining state and never read each
            // other's variables until the final combine.
            uint leftA = this.state[0];
            uint leftB = this.state[1];
            uint leftC = this.state[2];
            uint leftD = this.state[3];
            uint rightA = leftA;
            uint rightB = leftB;
            uint rightC = leftC;
            uint rightD = leftD;

            // Left round 1 uses F with no constant and takes the words in order 0..15. Each step
            // updates one of A, D, C, B in rotation.
            leftA = Rotate(leftA + F(leftB, leftC, leftD) + x0, 11);
            leftD = Rotate(leftD + F(leftA, leftB, leftC) + x1, 14);
            leftC = Rotate(leftC + F(leftD, leftA, leftB) + x2, 15);
            leftB = Rotate(leftB + F(leftC, leftD, leftA) + x3, 12);
            leftA = Rotate(leftA + F(leftB, leftC, leftD) + x4, 5);
            leftD = Rotate(leftD + F(leftA, leftB, leftC) + x5, 8);
            leftC = Rotate(leftC + F(leftD, leftA, leftB) + x6, 7);
            leftB = Rotate(leftB + F(leftC, leftD, leftA) + x7, 9);
            leftA = Rotate(leftA + F(leftB, leftC, leftD) + x8, 11);
            leftD = Rotate(leftD + F(leftA, leftB, leftC) + x9, 13);
            leftC = Rotate(leftC + F(leftD, leftA, leftB) + x10, 14);
            leftB = Rotate(leftB + F(leftC, leftD, leftA) + x11, 15);
            leftA = Rotate(leftA + F(leftB, leftC, leftD) + x12, 6);
            leftD = Rotate(leftD + F(leftA, leftB, leftC) + x13, 7);
            leftC = Rotate(leftC + F(leftD, leftA, leftB) + x14, 9);
            leftB = Rotate(leftB + F(leftC, leftD, leftA) + x15, 8);

            // Left round 2 uses the choice function G with LeftConstant2 and the word order
            // 7,4,13,1,10,6,15,3,12,0,9,5,2,14,11,8.
            leftA = Rotate(leftA + G(leftB, leftC, leftD) + x7 + LeftConstant2, 7);
            leftD = Rotate(leftD + G(leftA, leftB, leftC) + x4 + LeftConstant2, 6);
            leftC = Rotate(leftC + G(leftD, leftA, leftB) + x13 + LeftConstant2, 8);
            leftB = Rotate(leftB + G(leftC, leftD, leftA) + x1 + LeftConstant2, 13);
            leftA = Rotate(leftA + G(leftB, leftC, leftD) + x10 + LeftConstant2, 11);
            leftD = Rotate(leftD + G(leftA, leftB, leftC) + x6 + LeftConstant2, 9);
            leftC = Rotate(leftC + G(leftD, leftA, leftB) + x15 + LeftConstant2, 7);
            leftB = Rotate(leftB + G(leftC, leftD, leftA) + x3 + LeftConstant2, 15);
            leftA = Rotate(leftA + G(leftB, leftC, leftD) + x12 + LeftConstant2, 7);
            leftD = Rotate(leftD + G(leftA, leftB, leftC) + x0 + LeftConstant2, 12);
            leftC = Rotate(leftC + G(leftD, leftA, leftB) + x9 + LeftConstant2, 15);
            leftB = Rotate(leftB + G(leftC, leftD, leftA) + x5 + LeftConstant2, 9);
            leftA = Rotate(leftA + G(leftB, leftC, leftD) + x2 + LeftConstant2, 11);
            leftD = Rotate(leftD + G(leftA, leftB, leftC) + x14 + LeftConstant2, 7);
            leftC = Rotate(leftC + G(leftD, leftA, leftB) + x11 + LeftConstant2, 13);
            leftB = Rotate(leftB + G(leftC, leftD, leftA) + x8 + LeftConstant2, 12);

            // Left round 3 uses H with LeftConstant3.
            leftA = Rotate(leftA + H(leftB, leftC, leftD) + x3 + LeftConstant3, 11);
            leftD = Rotate(leftD + H(leftA, leftB, leftC) + x10 + LeftConstant3, 13);
            leftC = Rotate(leftC + H(leftD, leftA, leftB) + x14 + LeftConstant3, 6);
            leftB = Rotate(leftB + H(leftC, leftD, leftA) + x4 + LeftConstant3, 7);
            leftA = Rotate(leftA + H(leftB, leftC, leftD) + x9 + LeftConstant3, 14);
            leftD = Rotate(leftD + H(leftA, leftB, leftC) + x15 + LeftConstant3, 9);
            leftC = Rotate(leftC + H(leftD, leftA, leftB) + x8 + LeftConstant3, 13);
            leftB = Rotate(leftB + H(leftC, leftD, leftA) + x1 + LeftConstant3, 15);
            leftA = Rotate(leftA + H(leftB, leftC, leftD) + x2 + LeftConstant3, 14);
            leftD = Rotate(leftD + H(leftA, leftB, leftC) + x7 + LeftConstant3, 8);
            leftC = Rotate(leftC + H(leftD, leftA, leftB) + x0 + LeftConstant3, 13);
            leftB = Rotate(leftB + H(leftC, leftD, leftA) + x6 + LeftConstant3, 6);
            leftA = Rotate(leftA + H(leftB, leftC, leftD) + x13 + LeftConstant3, 5);
            leftD = Rotate(leftD + H(leftA, leftB, leftC) + x11 + LeftConstant3, 12);
            leftC = Rotate(leftC + H(leftD, leftA, leftB) + x5 + LeftConstant3, 7);
            leftB = Rotate(leftB + H(leftC, leftD, leftA) + x12 + LeftConstant3, 5);

            leftA = Rotate(leftA + I(leftB, leftC, leftD) + x1 + LeftConstant4, 11);
            leftD = Rotate(leftD + I(leftA, leftB, leftC) + x9 + LeftConstant4, 12);
            leftC = Rotate(leftC + I(leftD, leftA, leftB) + x11 + LeftConstant4, 14);
            leftB = Rotate(leftB + I(leftC, leftD, leftA) + x10 + LeftConstant4, 15);
            leftA = Rotate(leftA + I(leftB, leftC, leftD) + x0 + LeftConstant4, 14);
            leftD = Rotate(leftD + I(leftA, leftB, leftC) + x8 + LeftConstant4, 15);
            leftC = Rotate(leftC + I(leftD, leftA, leftB) + x12 + LeftConstant4, 9);
            leftB = Rotate(leftB + I(leftC, leftD, leftA) + x4 + LeftConstant4, 8);
            leftA = Rotate(leftA + I(leftB, leftC, leftD) + x13 + LeftConstant4, 9);
            leftD = Rotate(leftD + I(leftA, leftB, leftC) + x3 + LeftConstant4, 14);
            leftC = Rotate(leftC + I(leftD, leftA, leftB) + x7 + LeftConstant4, 5);
            leftB = Rotate(leftB + I(leftC, leftD, leftA) + x15 + LeftConstant4, 6);
            leftA = Rotate(leftA + I(leftB, leftC, leftD) + x14 + LeftConstant4, 8);
            leftD = Rotate(leftD + I(leftA, leftB, leftC) + x5 + LeftConstant4, 6);
            leftC = Rotate(leftC + I(leftD, leftA, leftB) + x6 + LeftConstant4, 5);
            leftB = Rotate(leftB + I(leftC, leftD, leftA) + x2 + LeftConstant4, 12);

            // The right line applies the functions in reverse, I, H, G, F, each with its own word
            // order, rotations and constants, starting here with RightConstant1.
            rightA = Rotate(rightA + I(rightB, rightC, rightD) + x5 + RightConstant1, 8);
            rightD = Rotate(rightD + I(rightA, rightB, rightC) + x14 + RightConstant1, 9);
            rightC = Rotate(rightC + I(rightD, rightA, rightB) + x7 + RightConstant1, 9);
            rightB = Rotate(rightB + I(rightC, rightD, rightA) + x0 + RightConstant1, 11);
            rightA = Rotate(rightA + I(rightB, rightC, rightD) + x9 + RightConstant1, 13);
            rightD = Rotate(rightD + I(rightA, rightB, rightC) + x2 + RightConstant1, 15);
            rightC = Rotate(rightC + I(rightD, rightA, rightB) + x11 + RightConstant1, 15);
            rightB = Rotate(rightB + I(rightC, rightD, rightA) + x4 + RightConstant1, 5);
            rightA = Rotate(rightA + I(rightB, rightC, rightD) + x13 + RightConstant1, 7);
            rightD = Rotate(rightD + I(rightA, rightB, rightC) + x6 + RightConstant1, 7);
            rightC = Rotate(rightC + I(rightD, rightA, rightB) + x15 + RightConstant1, 8);
            rightB = Rotate(rightB + I(rightC, rightD, rightA) + x8 + RightConstant1, 11);
            rightA = Rotate(rightA + I(rightB, rightC, rightD) + x1 + RightConstant1, 14);
            rightD = Rotate(rightD + I(rightA, rightB, rightC) + x10 + RightConstant1, 14);
            rightC = Rotate(rightC + I(rightD, rightA, rightB) + x3 + RightConstant1, 12);
            rightB = Rotate(rightB + I(rightC, rightD, rightA) + x12 + RightConstant1, 6);

            // Right round 2 uses H with RightConstant2.
            rightA = Rotate(rightA + H(rightB, rightC, rightD) + x6 + RightConstant2, 9);
            rightD = Rotate(rightD + H(rightA, rightB, rightC) + x11 + RightConstant2, 13);
            rightC = Rotate(rightC + H(rightD, rightA, rightB) + x3 + RightConstant2, 15);
            rightB = Rotate(rightB + H(rightC, rightD, rightA) + x7 + RightConstant2, 7);
            rightA = Rotate(rightA + H(rightB, rightC, rightD) + x0 + RightConstant2, 12);
            rightD = Rotate(rightD + H(rightA, rightB, rightC) + x13 + RightConstant2, 8);
            rightC = Rotate(rightC + H(rightD, rightA, rightB) + x5 + RightConstant2, 9);
            rightB = Rotate(rightB + H(rightC, rightD, rightA) + x10 + RightConstant2, 11);
            rightA = Rotate(rightA + H(rightB, rightC, rightD) + x14 + RightConstant2, 7);
            rightD = Rotate(rightD + H(rightA, rightB, rightC) + x15 + RightConstant2, 7);
            rightC = Rotate(rightC + H(rightD, rightA, rightB) + x8 + RightConstant2, 12);
            rightB = Rotate(rightB + H(rightC, rightD, rightA) + x12 + RightConstant2, 7);
            rightA = Rotate(rightA + H(rightB, rightC, rightD) + x4 + RightConstant2, 6);
            rightD = Rotate(rightD + H(rightA, rightB, rightC) + x9 + RightConstant2, 15);
            rightC = Rotate(rightC + H(rightD, rightA, rightB) + x1 + RightConstant2, 13);
            rightB = Rotate(rightB + H(rightC, rightD, rightA) + x2 + RightConstant2, 11);

            // Right round 3 uses G with RightConstant3.
            rightA = Rotate(rightA + G(rightB, rightC, rightD) + x15 + RightConstant3, 9);
            rightD = Rotate(rightD + G(rightA, rightB, rightC) + x5 + RightConstant3, 7);
            rightC = Rotate(rightC + G(rightD, rightA, rightB) + x1 + RightConstant3, 15);
            rightB = Rotate(rightB + G(rightC, rightD, rightA) + x3 + RightConstant3, 11);
            rightA = Rotate(rightA + G(rightB, rightC, rightD) + x7 + RightConstant3, 8);
            rightD = Rotate(rightD + G(rightA, rightB, rightC) + x14 + RightConstant3, 6);
            rightC = Rotate(rightC + G(rightD, rightA, rightB) + x6 + RightConstant3, 6);
            rightB = Rotate(rightB + G(rightC, rightD, rightA) + x9 + RightConstant3, 14);
            rightA = Rotate(rightA + G(rightB, rightC, rightD) + x11 + RightConstant3, 12);
            rightD = Rotate(rightD + G(rightA, rightB, rightC) + x8 + RightConstant3, 13);
            rightC = Rotate(rightC + G(rightD, rightA, rightB) + x12 + RightConstant3, 5);
            rightB = Rotate(rightB + G(rightC, rightD, rightA) + x2 + RightConstant3, 14);
            rightA = Rotate(rightA + G(rightB, rightC, rightD) + x10 + RightConstant3, 13);
            rightD = Rotate(rightD + G(rightA, rightB, rightC) + x0 + RightConstant3, 13);
            rightC = Rotate(rightC + G(rightD, rightA, rightB) + x4 + RightConstant3, 7);
            rightB = Rotate(rightB + G(rightC, rightD, rightA) + x13 + RightConstant3, 5);

            // Right round 4 uses F with no additive constant, mirroring left round 1.
            rightA = Rotate(rightA + F(rightB, rightC, rightD) + x8, 15);
            rightD = Rotate(rightD + F(rightA, rightB, rightC) + x6, 5);
            rightC = Rotate(rightC + F(rightD, rightA, rightB) + x4, 8);
            rightB = Rotate(rightB + F(rightC, rightD, rightA) + x1, 11);
            rightA = Rotate(rightA + F(rightB, rightC, rightD) + x3, 14);
            rightD = Rotate(rightD + F(rightA, rightB, rightC) + x11, 14);
            rightC = Rotate(rightC + F(rightD, rightA, rightB) + x15, 6);
            rightB = Rotate(rightB + F(rightC, rightD, rightA) + x0, 14);
            rightA = Rotate(rightA + F(rightB, rightC, rightD) + x5, 6);
            rightD = Rotate(rightD + F(rightA, rightB, rightC) + x12, 9);
            rightC = Rotate(rightC + F(rightD, rightA, rightB) + x2, 12);
            rightB = Rotate(rightB + F(rightC, rightD, rightA) + x13, 9);
            rightA = Rotate(rightA + F(rightB, rightC, rightD) + x9, 12);
            rightD = Rotate(rightD + F(rightA, rightB, rightC) + x7, 5);
            rightC = Rotate(rightC + F(rightD, rightA, rightB) + x10, 15);
            rightB = Rotate(rightB + F(rightC, rightD, rightA) + x14, 8);

            // Each new word is an old state word plus one left and one right result, taken from
            // rotated positions. rightD briefly holds the new state[0] so that old state[0] can
            // still be read.
            rightD += leftC + this.state[1];
            // Old state[1] has already been used in the line above, so it can be overwritten now.
            this.state[1] = this.state[2] + leftD + rightA;
            this.state[2] = this.state[3] + leftA + rightB;
            // Reads the old state[0]. This is why state[0] is assigned last.
            this.state[3] = this.state[0] + leftB + rightC;
            // Stores the value prepared in rightD. Moving this before the state[3] line would feed
            // the new word into state[3] instead of the old one.
            this.state[0] = rightD;
        }

        /// <summary>
        /// Bitwise parity, used in the first left round and the last right round.
        /// </summary>
        private static uint F(uint x, uint y, uint z)
        {
            return x ^ y ^ z;
        }

        private static uint G(uint x, uint y, uint z)
        {
            // Selects bits of y where x is set and bits of z where it is clear.
            return (x & y) | (~x & z);
        }

        private static uint H(uint x, uint y, uint z)
        {
            // XORs z with x OR-ed with the complement of y.
            return (x | ~y) ^ z;
        }

        private static uint I(uint x, uint y, uint z)
        {
            // Selection controlled by z: takes x where z is set and y where it is clear.
            return (x & z) | (y & ~z);
        }

        /// <summary>
        /// Left rotation. Every call passes a shift between 5 and 15, so 32 - shift stays within
        /// 17..27.
        /// </summary>
        private static uint Rotate(uint value, int shift)
        {
            return value << shift | value >> 32 - shift;
        }

        private static uint ReadUInt32(byte[] data, int offset = 0)
        {
            // Reads four bytes least significant first. Example: bytes 01 02 03 04 give
            // 0x04030201.
            return (uint)((int)data[offset++] | (int)data[offset++] << 8) | (uint)((uint)data[offset++] << 16) | (uint)((uint)data[offset] << 24);
        }

        private static void WriteUInt64(ulong value, byte[] destination, int offset)
        {
            // BitConverter.GetBytes returns bytes in the machine's byte order. On a little-endian
            // host the length is therefore written least significant byte first, matching
            // ReadUInt32 and the digest output.
            Array.Copy(BitConverter.GetBytes(value), 0, destination, offset, 8);
        }
    }
}
