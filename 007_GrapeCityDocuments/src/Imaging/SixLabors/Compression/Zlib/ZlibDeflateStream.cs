using System;
using System.IO;
using System.IO.Compression;

namespace GrapeCity.Documents.Imaging.SixLabors.Compression.Zlib
{
    /// <summary>
    /// Writes one zlib stream (RFC 1950) to the output: the 2-byte header, the deflated data and,
    /// when disposed, the Adler-32 of the uncompressed bytes. The output stays open, so one
    /// buffer can take several streams; the checksum is reset for each new stream.
    /// </summary>
    internal sealed class ZlibDeflateStream : Stream
    {
        private readonly Adler32Checksum checksum;
        private readonly Stream output;
        private DeflateStream deflate;

        public ZlibDeflateStream(Adler32Checksum checksum, Stream output, DeflateCompressionLevel level)
        {
            this.checksum = checksum ?? Adler32Checksum.Create();
            this.output = output;
            this.checksum.Reset();

            // CMF: deflate with a 32K window; FLG: the level hint in its top two bits, and the
            // check bits that make CMF*256+FLG a multiple of 31.
            int lvl = (int)level;
            int hint = lvl < 2 ? 0 : lvl < 6 ? 1 : lvl == 6 ? 2 : 3;
            int cmf = 0x78;
            int flg = hint << 6;
            flg += 31 - ((cmf * 256 + flg) % 31);
            output.WriteByte((byte)cmf);
            output.WriteByte((byte)flg);

            CompressionLevel cl = lvl == 0 ? CompressionLevel.NoCompression
                : lvl < 4 ? CompressionLevel.Fastest
                : lvl < 7 ? CompressionLevel.Optimal
                : CompressionLevel.SmallestSize;
            deflate = new DeflateStream(output, cl, true);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => deflate != null;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (deflate == null)
                throw new ObjectDisposedException(nameof(ZlibDeflateStream));
            checksum.Update(buffer, offset, count);
            deflate.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            deflate?.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && deflate != null)
            {
                deflate.Dispose();
                deflate = null;
                uint v = checksum.Value;
                output.WriteByte((byte)(v >> 24));
                output.WriteByte((byte)(v >> 16));
                output.WriteByte((byte)(v >> 8));
                output.WriteByte((byte)v);
                output.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
