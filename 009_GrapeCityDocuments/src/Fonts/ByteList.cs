using System;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A growable run of bytes whose buffer is read directly (Buffer holds Count bytes), reused
    /// between strings by Clear.
    /// </summary>
    internal class ByteList
    {
        public byte[] Buffer = new byte[16];
        public int Count;

        public void Add(byte value)
        {
            if (Count == Buffer.Length)
                Array.Resize(ref Buffer, Buffer.Length * 2);
            Buffer[Count++] = value;
        }

        /// <summary>
        /// A copy of the Count bytes.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[Count];
            Array.Copy(Buffer, result, Count);
            return result;
        }

        public void Clear()
        {
            Count = 0;
        }
    }
}
