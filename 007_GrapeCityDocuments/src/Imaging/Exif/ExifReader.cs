using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Imaging.Exif
{
    /// <summary>
    /// Reads the values of Exif entries: ReadBytes(stream, count) loads the bytes of one entry's
    /// values, and the other reads decode them.
    /// </summary>
    internal sealed class ExifReader
    {
        private byte[] _buffer = Array.Empty<byte>();
        private int _length;

        /// <summary>
        /// True when the Exif block is little-endian ("II"), false for big-endian ("MM").
        /// </summary>
        public bool LittleEndian { get; set; }

        /// <summary>
        /// Loads count bytes from the stream's position; fewer when the stream ends first.
        /// </summary>
        public void ReadBytes(Stream stream, int count)
        {
            if (_buffer.Length < count)
                _buffer = new byte[count];
            int n = 0;
            while (n < count)
            {
                int r = stream.Read(_buffer, n, count - n);
                if (r <= 0)
                    break;
                n += r;
            }
            _length = n;
        }

        /// <summary>
        /// The first count loaded bytes (at most as many as were loaded).
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            var r = new byte[Math.Min(count, _length)];
            Array.Copy(_buffer, r, r.Length);
            return r;
        }

        public sbyte[] ReadSBytes(int count)
        {
            var r = new sbyte[Math.Min(count, _length)];
            for (int i = 0; i < r.Length; i++)
                r[i] = (sbyte)_buffer[i];
            return r;
        }

        /// <summary>
        /// The loaded bytes as ASCII text, ending at the first NUL.
        /// </summary>
        public string ReadAsciiString(int count)
        {
            int n = Math.Min(count, _length);
            int end = Array.IndexOf(_buffer, (byte)0, 0, n);
            return Encoding.ASCII.GetString(_buffer, 0, end < 0 ? n : end);
        }
    }
}
