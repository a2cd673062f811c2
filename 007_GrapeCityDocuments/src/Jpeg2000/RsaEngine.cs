/*
 * Performs the raw RSA public-key operation with BigInteger arithmetic. SetKey must run before
 * ApplyPublicKey. It takes big-endian modulus and exponent bytes and rejects a modulus whose byte
 * count times eight differs from the constructor's key size. ApplyPublicKey returns input^exponent
 * mod modulus as big-endian bytes, left-padded to the modulus length.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Jpeg2000
{
    class RsaEngine
    {
        private BigInteger modulus;
        private BigInteger exponent;
        private int modulusLength;

        public RsaEngine()
            : this(2048)
        {
        }

        private int keySize = 2048;

        public RsaEngine(int keySize)
        {
            this.keySize = keySize;
        }

        public byte[] ApplyPublicKey(byte[] data)
        {
            BigInteger value = BigIntegerConverter.FromLittleEndian(data);
            BigInteger bigInteger = 
                BigInteger.ModPow(value, this.exponent, this.modulus);
            return this.ToFixedLength(bigInteger, this.ModulusLength);
        }

        public void SetKey(BufferPair key)
        {
            this.exponent = BigIntegerConverter.FromLittleEndian(key.Pixels);
            this.modulus = BigIntegerConverter.FromLittleEndian(key.Palette);
            // ModulusLength counts array bytes, including any leading zero byte, so a 2048-bit key
            // needs exactly 256 bytes.
            this.ModulusLength = key.Palette.Length;
            if (this.ModulusLength * 8 != this.keySize)
            {
                throw new ArgumentException(string.Format("RSA modulus length ({0} bits) does not match expected key size {1} bits.", this.ModulusLength * 8, this.keySize));
            }
        }

        public int ModulusLength
        {
            get
            {
                return this.modulusLength;
            }
            private set
            {
                this.modulusLength = value;
            }
        }

        /// <summary>
        /// Results shorter than length are right-aligned in a zeroed array, so a 255-byte value
        /// gains one leading zero; longer ones are returned as they are.
        /// </summary>
        private byte[] ToFixedLength(BigInteger value, int length)
        {
            byte[] bytes = BigIntegerConverter.ToUnsignedBytes(value);
            if (bytes.Length >= length)
            {
                return bytes;
            }
            byte[] result = new byte[length];
            Buffer.BlockCopy(bytes, 0, result, length - bytes.Length, bytes.Length);
            // The temporary unpadded bytes are zeroed after copying.
            Array.Clear(bytes, 0, bytes.Length);
            return result;
        }

        public bool VerifySignature(byte[] data, byte[] signature)
        {
            // The result of hasher.a goes to VerifyHash, which picks the DigestInfo OID from its
            // length.
            Sha256Hasher hasher = new Sha256Hasher();
            byte[] hash = hasher.a(data);
            return SignatureHelper.VerifyHash(this, hash, signature);
        }
    }
}
