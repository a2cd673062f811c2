/*
 * Collects bytes in an array rented from ArrayPool and writes them to the stream in large blocks,
 * for producing XML text. Every write copies into the buffer at position and flushes the whole
 * buffer to the stream whenever it becomes full. Flush writes any pending bytes and then flushes
 * the stream. Dispose flushes, returns the array to the pool and disposes the stream unless
 * leaveOpen is true; after that the writer has no buffer, so all writes must come before it.
 */
using System;
using System.Buffers;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal class BufferedXmlWriter : IDisposable
    {
        /// <summary>
        /// Limit used when filling; the rented array may be longer, but the writer flushes at this
        /// count.
        /// </summary>
        private readonly int bufferSize;
        private int position;
        private byte[] buffer;
        private readonly Encoding encoding;
        private readonly byte[] newLine;
        private readonly System.IO.Stream stream;
        private readonly bool leaveOpen;
        /// <summary>
        /// 4 MiB, used unless a size is passed.
        /// </summary>
        private readonly int defaultBufferSize = 4194304;

        public BufferedXmlWriter(System.IO.Stream stream, bool leaveOpen = false)
        {
            bufferSize = defaultBufferSize;
            position = 0;
            buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
            encoding = Encoding.UTF8;
            newLine = encoding.GetBytes("\r\n");
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>
        /// This overload and the next leave leaveOpen false, so Dispose also disposes the stream.
        /// </summary>
        public BufferedXmlWriter(System.IO.Stream stream, int bufferSize)
        {
            this.bufferSize = bufferSize;
            position = 0;
            buffer = ArrayPool<byte>.Shared.Rent(this.bufferSize);
            encoding = Encoding.UTF8;
            this.stream = stream;
        }

        public BufferedXmlWriter(System.IO.Stream stream, Encoding encoding)
        {
            bufferSize = defaultBufferSize;
            position = 0;
            buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
            this.encoding = encoding;
            this.stream = stream;
        }

        /// <summary>
        /// Returns the array only when Dispose did not run; Dispose returns it itself and
        /// suppresses this finalizer.
        /// </summary>
        ~BufferedXmlWriter()
        {
            if (buffer != null)
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        public void Dispose()
        {
            // Flushing first gets pending bytes out before the stream may be disposed.
            this.Flush();
            if (buffer != null)
            {
                ArrayPool<byte>.Shared.Return(buffer);
                GC.SuppressFinalize(this);
                buffer = null;
            }

            if (leaveOpen == false)
            {
                stream.Dispose();
            }
        }

        public void Flush()
        {
            if (position > 0)
            {
                this.FlushBuffer();
            }
            stream.Flush();
        }

        private void FlushBuffer()
        {
            stream.Write(buffer, 0, position);
            position = 0;
        }

        public void WriteSpan(Span<byte> data)
        {
            int offset = 0;
            while (offset < data.Length)
            {
                // Copies at most the free space per pass; e.g. with bufferSize 8, position 6 and 5
                // bytes of data, 2 bytes fill the buffer, it is flushed, and the other 3 start at
                // position 0.
                int count = Math.Min(data.Length - offset, bufferSize - position);
                data.Slice(offset, count).CopyTo(buffer.AsSpan(position, count));
                position += count;
                offset += count;
                if (position == bufferSize)
                {
                    this.FlushBuffer();
                    position = 0;
                }
            }
        }

        public void WriteBytes(byte[] data)
        {
            int offset = 0;
            while (offset < data.Length)
            {
                int count = Math.Min(data.Length - offset, bufferSize - position);
                Buffer.BlockCopy(data, offset, buffer, position, count);
                position += count;
                offset += count;
                if (position == bufferSize)
                {
                    this.FlushBuffer();
                    position = 0;
                }
            }
        }

        public void WriteInt(int value)
        {
            // Digits are formatted with FormatContext.InvariantCulture, then encoded with the
            // writer's encoding.
            this.WriteBytes(encoding.GetBytes(value.ToString(FormatContext.InvariantCulture)));
        }

        public void WriteLong(long value)
        {
            this.WriteBytes(encoding.GetBytes(value.ToString(FormatContext.InvariantCulture)));
        }

        public void WriteString(string text)
        {
            this.WriteBytes(encoding.GetBytes(text));
        }

        public void WriteOptionalString(string text)
        {
            // Null or empty text writes nothing, whereas WriteString passes its text straight to
            // GetBytes.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            this.WriteBytes(encoding.GetBytes(text));
        }


        private static readonly byte[] EscapeChars = Encoding.UTF8.GetBytes("&<>'\"");
        public void WriteEscaped(byte[] data)
        {
            // Only data containing one of & < > ' " is decoded with the writer's encoding, escaped
            // by XmlEscape.EscapeXml and re-encoded; other data is copied as is.
            if (data.AsSpan().IndexOfAny(EscapeChars) >= 0)
            {
                WriteString(XmlEscape.EscapeXml(encoding.GetString(data)));
            }
            else
            {
                this.WriteBytes(data);
            }
        }
    }
}
