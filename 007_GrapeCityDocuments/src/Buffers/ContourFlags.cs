namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// Raw memory helpers for pixel and byte-plane buffers: filling, copying, and moving one
    /// channel of 32-bit pixels into a byte plane and back (optionally as differences between
    /// neighbours, the form an image codec's filters use).
    /// </summary>
    internal static unsafe partial class ContourFlags
    {
        /// <summary>Fills <paramref name="count"/> 32-bit words with the value.</summary>
        internal static void FillWords(uint* target, int count, uint value)
        {
            for (int i = 0; i < count; i++)
                target[i] = value;
        }

        /// <summary>Copies <paramref name="count"/> bytes.</summary>
        internal static void CopyBytes(byte* source, byte* target, int count)
        {
            System.Buffer.MemoryCopy(source, target, count, count);
        }

        /// <summary>Fills <paramref name="count"/> bytes with 0, or with 0xFF when <paramref name="ones"/> is true.</summary>
        internal static void FillBytes(byte* target, int count, bool ones)
        {
            new System.Span<byte>(target, count).Fill(ones ? (byte)0xFF : (byte)0);
        }

        /// <summary>Takes every fourth byte (one channel of 32-bit pixels) into <paramref name="count"/> bytes.</summary>
        internal static void ExtractChannel(byte* source, byte* target, int count)
        {
            for (int i = 0; i < count; i++)
                target[i] = source[i << 2];
        }

        /// <summary>
        /// Like <see cref="ExtractChannel"/>, but stores each byte as its difference (modulo 256) from the
        /// channel value <paramref name="step"/> pixels to its left; the first ones are stored as they are.
        /// </summary>
        internal static void ExtractChannelDifferences(byte* source, byte* target, int step, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte v = source[i << 2];
                target[i] = i < step ? v : (byte)(v - source[(i - step) << 2]);
            }
        }

        /// <summary>Puts <paramref name="count"/> bytes back as every fourth byte (one channel of 32-bit pixels).</summary>
        internal static void InsertChannel(byte* source, byte* target, int count)
        {
            for (int i = 0; i < count; i++)
                target[i << 2] = source[i];
        }

        /// <summary>The reverse of <see cref="ExtractChannelDifferences"/>: adds each difference to the channel value <paramref name="step"/> pixels to its left.</summary>
        internal static void InsertChannelDifferences(byte* source, byte* target, int step, int count)
        {
            for (int i = 0; i < count; i++)
                target[i << 2] = i < step ? source[i] : (byte)(source[i] + target[(i - step) << 2]);
        }
    }
}
