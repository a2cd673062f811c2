using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Imaging.Exif
{
    /// <summary>
    /// Writes an Exif (TIFF) block to a buffer: the values longer than four bytes first, at
    /// BufferOffset, then the 4-byte value fields of the entries that point at them.
    /// </summary>
    internal sealed class ExifWriter
    {
        private readonly MemoryStream _buffer = new MemoryStream();

        public ExifWriter(bool littleEndian = false)
        {
            LittleEndian = littleEndian;
        }

        public bool LittleEndian { get; }

        /// <summary>
        /// The offset of the next byte from the start of the block.
        /// </summary>
        public long BufferOffset => _buffer.Position;

        public byte[] ToArray() => _buffer.ToArray();

        public void Write(byte value)
        {
            _buffer.WriteByte(value);
        }

        public void Write(sbyte value)
        {
            _buffer.WriteByte((byte)value);
        }

        public void Write(uint value)
        {
            if (LittleEndian)
            {
                Write((byte)value); Write((byte)(value >> 8)); Write((byte)(value >> 16)); Write((byte)(value >> 24));
            }
            else
            {
                Write((byte)(value >> 24)); Write((byte)(value >> 16)); Write((byte)(value >> 8)); Write((byte)value);
            }
        }

        /// <summary>
        /// Writes the first count values; with wordAlign an odd count is followed by a fill byte,
        /// so the next value starts on an even offset, as TIFF wants.
        /// </summary>
        public void Write(byte[] values, int count, bool wordAlign)
        {
            _buffer.Write(values, 0, count);
            if (wordAlign && (count & 1) != 0)
                _buffer.WriteByte(0);
        }

        public void Write(sbyte[] values, int count, bool wordAlign)
        {
            for (int i = 0; i < count; i++)
                _buffer.WriteByte((byte)values[i]);
            if (wordAlign && (count & 1) != 0)
                _buffer.WriteByte(0);
        }

        /// <summary>
        /// Writes count characters of text as ASCII; past the end of the text (its terminator)
        /// NULs are written.
        /// </summary>
        public void Write(string text, int count, bool wordAlign)
        {
            var bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            for (int i = 0; i < count; i++)
                _buffer.WriteByte(i < bytes.Length ? bytes[i] : (byte)0);
            if (wordAlign && (count & 1) != 0)
                _buffer.WriteByte(0);
        }

        /// <summary>
        /// Writes count fill bytes: NULs when zero is true, spaces when it is false.
        /// </summary>
        public void Fill(int count, bool zero)
        {
            for (int i = 0; i < count; i++)
                _buffer.WriteByte(zero ? (byte)0 : (byte)' ');
        }
    }
}
