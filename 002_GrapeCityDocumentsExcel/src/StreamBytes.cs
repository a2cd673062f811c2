using System;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reading a given number of bytes from a stream (the workbook's package header check and the
    /// package bytes a document keeps): the stream moves past what was read.
    /// </summary>
    internal static class StreamBytes
    {
        /// <summary>
        /// The next count bytes of the stream; fewer (the array as long as what was read) when the
        /// stream ends first.
        /// </summary>
        public static byte[] Read(Stream stream, int count)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (count <= 0)
            {
                return new byte[0];
            }
            byte[] buffer = new byte[count];
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            if (total < count)
            {
                Array.Resize(ref buffer, total);
            }
            return buffer;
        }
    }
}
