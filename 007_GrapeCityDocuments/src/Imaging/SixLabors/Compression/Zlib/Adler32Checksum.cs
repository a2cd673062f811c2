namespace GrapeCity.Documents.Imaging.SixLabors.Compression.Zlib
{
    /// <summary>
    /// The Adler-32 checksum that ends a zlib stream (RFC 1950): two sums modulo 65521, the
    /// second over the running values of the first.
    /// </summary>
    internal sealed class Adler32Checksum
    {
        private const uint Modulus = 65521;

        private uint a = 1;
        private uint b;

        private Adler32Checksum()
        {
        }

        public static Adler32Checksum Create()
        {
            return new Adler32Checksum();
        }

        /// <summary>
        /// The checksum of the bytes seen since the last Reset.
        /// </summary>
        public uint Value => (b << 16) | a;

        public void Reset()
        {
            a = 1;
            b = 0;
        }

        public void Update(byte[] buffer, int offset, int count)
        {
            uint s1 = a, s2 = b;
            int end = offset + count;
            while (offset < end)
            {
                // 5552 is the largest run whose sums cannot overflow 32 bits before the modulo.
                int n = System.Math.Min(5552, end - offset);
                for (int i = 0; i < n; i++)
                {
                    s1 += buffer[offset++];
                    s2 += s1;
                }
                s1 %= Modulus;
                s2 %= Modulus;
            }
            a = s1;
            b = s2;
        }
    }
}
