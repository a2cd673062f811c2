/*
 * Builds a TIFF image in memory one frame at a time and copies it to the target stream only when
 * the writer is disposed. AppendFrame turns a GcBitmap, GrayscaleBitmap or BilevelBitmap into one
 * strip of raw samples and compresses it with Deflate, TiffLzw, PackBits or CcittEncoder. It then
 * appends the strip, the values too large for an entry, and an IFD, and patches the previous
 * next-IFD field so the IFDs form a chain that starts at the header. The buffer holds the whole
 * file from offset 0, so every buffer position is also a file offset. GcBitmap.SaveAsTiff wraps a
 * one-frame writer around the caller's stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A bitmap a TIFF frame can be made of: GcBitmap, GrayscaleBitmap or BilevelBitmap.
    /// </summary>
    public interface IGcBitmap
    {
        int PixelWidth { get; }
        int PixelHeight { get; }
        float DpiX { get; }
        float DpiY { get; }
    }

    public unsafe partial class GcBitmap : IGcBitmap
    {
        /// <summary>
        /// Writes the bitmap, or the part in bounds, as a one-frame TIFF image.
        /// </summary>
        public void SaveAsTiff(Stream stream, Rectangle? bounds = null, TiffFrameSettings frameSettings = null)
        {
            // Writes little-endian, with leaveOpen true so the caller's stream stays usable. The
            // image reaches the stream only when the using block disposes the writer.
            using (var w = new GcTiffWriter(stream, false, true))
            {
                if (bounds == null)
                {
                    w.AppendFrame(this, frameSettings);
                }
                else
                {
                    // AppendFrame copies the clipped pixels into its own array before it returns,
                    // so the clipped bitmap can be disposed before the writer writes anything.
                    using (var part = Clip(bounds.Value))
                        w.AppendFrame(part, frameSettings);
                }
            }
        }

        public void SaveAsTiff(string fileName, Rectangle? bounds = null, TiffFrameSettings frameSettings = null)
        {
            ToFile(fileName, s => SaveAsTiff(s, bounds, frameSettings));
        }
    }

    public unsafe partial class GrayscaleBitmap : IGcBitmap
    {
    }

    public unsafe partial class BilevelBitmap : IGcBitmap
    {
    }

    /// <summary>
    /// The compression of a TIFF frame, by its TIFF code. Some schemes have more than one name.
    /// </summary>
    public enum TiffCompression
    {
        None = 1,
        /// <summary>CCITT modified Huffman run lengths (bilevel only).</summary>
        Ccitt1D = 2,
        /// <summary>
        /// Each alias shares its value with the main name, so Enum.IsDefined in AppendFrame accepts
        /// it and it writes the same compression code.
        /// </summary>
        Rle = Ccitt1D,
        RLE = Ccitt1D,
        /// <summary>CCITT Group 3 fax (bilevel only).</summary>
        CcittG3Fax = 3,
        Ccitt3 = CcittG3Fax,
        CCITTG3 = CcittG3Fax,
        /// <summary>CCITT Group 4 fax (bilevel only).</summary>
        CcittG4Fax = 4,
        Ccitt4 = CcittG4Fax,
        CCITTG4 = CcittG4Fax,
        Lzw = 5,
        Deflate = 8,
        /// <summary>The compression used when none is given.</summary>
        Default = Deflate,
        PackBits = 32773,
    }

    /// <summary>
    /// The settings of one TIFF frame.
    /// </summary>
    public class TiffFrameSettings
    {
        public TiffCompression Compression { get; set; } = TiffCompression.Default;
    }

    /// <summary>
    /// Writes TIFF images of one or more frames (pages): 8-bit RGB or RGBA frames from a GcBitmap,
    /// 8-bit gray frames from a GrayscaleBitmap and 1-bit frames from a BilevelBitmap, each stored
    /// uncompressed, or with Deflate, LZW or PackBits (bilevel frames also CCITT). The file is written when the writer is
    /// disposed.
    /// </summary>
    public sealed class GcTiffWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly bool _leaveOpen;
        private readonly bool _bigEndian;
        /// <summary>
        /// The whole TIFF file as built so far; positions in it are the offsets written into tags
        /// and IFDs.
        /// </summary>
        private readonly MemoryStream _buffer = new MemoryStream();
        /// <summary>
        /// Offset of the four-byte field that must receive the next IFD's offset. It starts as 4,
        /// the first-IFD field of the header, and later points to the next-IFD field that ends the
        /// last frame's IFD.
        /// </summary>
        private long _lastNextIfdField = 4;
        private bool _disposed;

        /// <summary>
        /// The eight-byte header is written at once, so the first strip starts at offset 8. Its
        /// offset field stays zero until the first AppendFrame links its IFD there.
        /// </summary>
        public GcTiffWriter(Stream stream, bool bigEndian = false, bool leaveOpen = false)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _bigEndian = bigEndian;
            _leaveOpen = leaveOpen;
            // "II" or "MM", 42, then the offset of the first IFD, filled in by AppendFrame.
            if (bigEndian)
                _buffer.Write(new byte[] { (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 0 }, 0, 8);
            else
                _buffer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 0, 0, 0, 0 }, 0, 8);
        }

        /// <summary>
        /// The writer owns the FileStream it creates: leaveOpen is false, so Dispose closes the
        /// file. FileMode.Create truncates an existing file.
        /// </summary>
        public GcTiffWriter(string fileName, bool bigEndian = false)
            : this(new FileStream(fileName, FileMode.Create, FileAccess.Write), bigEndian, false)
        {
        }

        public int FrameCount { get; private set; }

        /// <summary>
        /// Writes the low 16 bits of v in the writer's byte order; higher bits are dropped.
        /// </summary>
        private void U16(Stream s, int v)
        {
            if (_bigEndian) { s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
            else { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); }
        }

        /// <summary>
        /// Writes the low 32 bits of v in the writer's byte order; for example, 0x0102
        /// little-endian becomes 02 01 00 00.
        /// </summary>
        private void U32(Stream s, long v)
        {
            if (_bigEndian) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
            else { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 24)); }
        }

        /// <summary>
        /// Adds a frame made of bitmap.
        /// </summary>
        public unsafe void AppendFrame(IGcBitmap bitmap, TiffFrameSettings frameSettings = null)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GcTiffWriter));
            if (bitmap == null)
                throw new ArgumentNullException(nameof(bitmap));
            // Only a null frameSettings falls back to Default, which is Deflate.
            var compression = frameSettings?.Compression ?? TiffCompression.Default;
            int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
            int samples, bits, photometric;
            byte[] raw;
            int stride;
            bool alpha = false;
            switch (bitmap)
            {
                // Colour frames: premultiplied, non-opaque pixels are unpremultiplied first
                // because the frame is tagged with unassociated alpha. Opaque bitmaps drop alpha
                // and get three samples per pixel.
                case GcBitmap gc:
                    {
                        var img = new DecodedImage(w, h);
                        for (long i = 0; i < (long)w * h; i++)
                            img.Pixels[i] = gc.Premultiplied && !gc.Opaque ? GcBitmap.Unpremultiply(gc.Pixels[i]) : gc.Pixels[i];
                        alpha = !gc.Opaque;
                        samples = alpha ? 4 : 3;
                        bits = 8;
                        photometric = 2;
                        stride = w * samples;
                        raw = new byte[stride * h];
                        for (int y = 0; y < h; y++)
                            for (int x = 0; x < w; x++)
                            {
                                // Pixels are ARGB words. Bits 16-23 go first as red, then green,
                                // then blue, and with alpha the top byte comes last. For example,
                                // 0x80FF4000 gives FF 40 00 80.
                                uint c = img.Pixels[y * w + x];
                                int o = y * stride + x * samples;
                                raw[o] = (byte)(c >> 16);
                                raw[o + 1] = (byte)(c >> 8);
                                raw[o + 2] = (byte)c;
                                if (alpha)
                                    raw[o + 3] = (byte)(c >> 24);
                            }
                        break;
                    }
                // Gray bytes are copied unchanged. An Inverted bitmap is tagged WhiteIsZero
                // (photometric 0) instead of BlackIsZero (1), so the meaning of the bytes is kept.
                case GrayscaleBitmap g:
                    samples = 1;
                    bits = 8;
                    photometric = g.Inverted ? 0 : 1;
                    stride = w;
                    raw = new byte[w * h];
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)g.Pixels, raw, 0, raw.Length);
                    break;
                // Packed 1-bit rows are copied with the bitmap's own Stride, so any row padding
                // goes into the strip too. The photometric value says which bit value is white.
                case BilevelBitmap b:
                    samples = 1;
                    bits = 1;
                    photometric = b.LowBitIsWhite ? 0 : 1;
                    stride = b.Stride;
                    raw = new byte[stride * h];
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)b.Bits, raw, 0, raw.Length);
                    break;
                default:
                    throw new ArgumentException("The bitmap is no GcBitmap, GrayscaleBitmap or BilevelBitmap.", nameof(bitmap));
            }
            // The compression is checked only after the pixels are gathered, but still before
            // anything reaches the buffer. Enum.IsDefined rejects numbers outside the enum, such
            // as 6, while the aliases pass.
            bool ccitt = compression == TiffCompression.Ccitt1D || compression == TiffCompression.CcittG3Fax || compression == TiffCompression.CcittG4Fax;
            if (ccitt && !(bitmap is BilevelBitmap))
                throw new ArgumentException("CCITT compression takes bilevel frames only.", nameof(frameSettings));
            if (!Enum.IsDefined(typeof(TiffCompression), compression))
                throw new ArgumentException("Unknown TIFF compression " + (int)compression + ".", nameof(frameSettings));

            // One strip per frame.
            byte[] data;
            switch (compression)
            {
                // ZLibStream writes the zlib header and checksum around the Deflate data. It must
                // be disposed before ms.ToArray so its last block is flushed, and its leaveOpen
                // argument keeps ms usable after that.
                case TiffCompression.Deflate:
                    using (var ms = new MemoryStream())
                    {
                        using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                            z.Write(raw, 0, raw.Length);
                        data = ms.ToArray();
                    }
                    break;
                case TiffCompression.Lzw:
                    data = TiffLzw.Encode(raw);
                    break;
                case TiffCompression.PackBits:
                    // PackBits packs each row separately using stride, so padding bytes at the end
                    // of bilevel rows never join the next row's runs.
                    data = PackBits(raw, stride, h);
                    break;
                case TiffCompression.Ccitt1D:
                case TiffCompression.CcittG3Fax:
                case TiffCompression.CcittG4Fax:
                    {
                        // Fax coding works on colours: black pixels are coded as black runs, and
                        // the frame says white is zero.
                        var bil = (BilevelBitmap)bitmap;
                        // Each row becomes one bool per pixel, exactly w wide, without the byte
                        // padding of Stride.
                        var rows = new bool[h][];
                        for (int y = 0; y < h; y++)
                        {
                            rows[y] = new bool[w];
                            for (int x = 0; x < w; x++)
                                rows[y][x] = !bil[x, y];
                        }
                        data = CcittEncoder.Encode(rows, w, compression);
                        photometric = 0;
                        break;
                    }
                default:
                    data = raw;
                    break;
            }

            var s = _buffer;
            // The previous call left Position at the next-IFD field it patched, so Position is
            // moved back to the end before the new strip is written.
            s.Position = s.Length;
            long dataOffset = s.Position;
            s.Write(data, 0, data.Length);
            // Pads to an even offset, so the values and the IFD that follow start on a word
            // boundary as TIFF requires.
            if ((s.Position & 1) != 0)
                s.WriteByte(0);

            // Values that do not fit an entry: bits per sample, resolutions.
            long bpsOffset = s.Position;
            // BitsPerSample gets one short per sample. Three or four shorts don't fit the
            // four-byte entry field, so they are stored here and the entry points to them.
            for (int i = 0; i < samples; i++)
                U16(s, bits);
            long xresOffset = s.Position;
            // Resolutions are rationals of two longs: dpi times 100 over 100. So 72 dpi is
            // 7200/100 and 150.5 is 15050/100, and a DPI of 0 or less becomes 96.
            U32(s, (long)Math.Round((bitmap.DpiX > 0 ? bitmap.DpiX : 96f) * 100));
            U32(s, 100);
            long yresOffset = s.Position;
            U32(s, (long)Math.Round((bitmap.DpiY > 0 ? bitmap.DpiY : 96f) * 100));
            U32(s, 100);

            // Entries stay in ascending tag order, as TIFF requires. Tag 254 marks every frame
            // after the first as a page (2). Tags 273 and 279 give the single strip's offset and
            // length, and 278 makes that strip cover all h rows. Tag 284 says samples are
            // interleaved and 296 says the resolution unit is the inch. Type 3 is short, 4 is long
            // and 5 is rational.
            var entries = new List<(int tag, int type, long count, long value)>
            {
                (254, 4, 1, FrameCount > 0 ? 2 : 0),
                (256, 4, 1, w),
                (257, 4, 1, h),
                (258, 3, samples, samples <= 2 ? bits : bpsOffset),
                (259, 3, 1, (int)compression),
                (262, 3, 1, photometric),
                (273, 4, 1, dataOffset),
                (277, 3, 1, samples),
                (278, 4, 1, h),
                (279, 4, 1, data.Length),
                (282, 5, 1, xresOffset),
                (283, 5, 1, yresOffset),
                (284, 3, 1, 1),
                (296, 3, 1, 2),
            };
            if (alpha)
                entries.Add((338, 3, 1, 2)); // unassociated alpha

            // Each IFD is a count, 12 bytes per entry, and a four-byte next-IFD offset. That
            // offset stays zero unless a later frame links itself there.
            long ifd = s.Position;
            U16(s, entries.Count);
            foreach (var (tag, type, count, value) in entries)
            {
                U16(s, tag);
                U16(s, type);
                U32(s, count);
                if (type == 3 && count == 1)
                {
                    // A short value sits in the first two bytes of the field.
                    U16(s, (int)value);
                    U16(s, 0);
                }
                else
                {
                    U32(s, value);
                }
            }
            long next = s.Position;
            U32(s, 0);

            // Link the new IFD from the header or from the last frame's IFD.
            s.Position = _lastNextIfdField;
            // Writes this IFD's offset into the remembered field, then remembers this IFD's own
            // next field so the next frame extends the chain.
            U32(s, ifd);
            _lastNextIfdField = next;
            FrameCount++;
        }

        /// <summary>
        /// A run header is 1 - run as a signed byte (-1 to -127 for 2 to 128 copies), followed by
        /// the repeated byte. A literal header is count - 1 (0 to 127), followed by that many
        /// bytes. For example, a row A A A B C packs as FE A 01 B C.
        /// </summary>
        private static byte[] PackBits(byte[] raw, int stride, int rows)
        {
            // Each row is packed on its own, as TIFF wants.
            var o = new MemoryStream();
            for (int r = 0; r < rows; r++)
            {
                int i = r * stride, end = i + stride;
                while (i < end)
                {
                    int run = 1;
                    // A run stops at the row end, at 128 bytes, or at a different byte.
                    while (i + run < end && run < 128 && raw[i + run] == raw[i])
                        run++;
                    if (run >= 2)
                    {
                        o.WriteByte((byte)(1 - run));
                        o.WriteByte(raw[i]);
                        i += run;
                        continue;
                    }
                    int lit = 1;
                    // A literal grows until two equal bytes could start a run, until it reaches
                    // 128 bytes, or until the row ends. A lone last byte of the row joins the
                    // literal.
                    while (i + lit < end && lit < 128 && !(i + lit + 1 < end && raw[i + lit] == raw[i + lit + 1]))
                        lit++;
                    o.WriteByte((byte)(lit - 1));
                    o.Write(raw, i, lit);
                    i += lit;
                }
            }
            return o.ToArray();
        }

        /// <summary>
        /// Copies the whole buffer to the stream in one write, flushes, and closes the stream
        /// unless leaveOpen is set. A second call does nothing, and AppendFrame throws once this
        /// has run.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _buffer.Position = 0;
            _buffer.CopyTo(_stream);
            _stream.Flush();
            if (!_leaveOpen)
                _stream.Dispose();
        }
    }

    /// <summary>
    /// TIFF's LZW: codes of 9 to 12 bits, most significant bit first, with the code size growing
    /// one code early; Clear is 256 and EndOfInformation 257.
    /// </summary>
    internal static class TiffLzw
    {
        /// <summary>
        /// Greedy LZW: cur is the code of the longest string matched so far, and the dictionary
        /// maps (prefix code &lt;&lt; 8 | next byte) to that string's code, so keys stay below
        /// 2^20. Each miss emits cur, adds the longer string, and starts again from the byte that
        /// missed.
        /// </summary>
        public static byte[] Encode(byte[] data)
        {
            var outp = new MemoryStream();
            int size = 9, next = 258;
            long buf = 0;
            int bits = 0;
            // Packs codes most significant bit first. buf keeps shifting left and whole bytes are
            // taken from the top of the bits not yet written; bits above those are never read
            // again.
            void Emit(int code)
            {
                buf = (buf << size) | (uint)code;
                bits += size;
                while (bits >= 8)
                {
                    outp.WriteByte((byte)(buf >> (bits - 8)));
                    bits -= 8;
                }
            }
            var dict = new Dictionary<int, int>();
            Emit(256);
            // Empty data yields only the Clear and EndOfInformation codes.
            if (data.Length > 0)
            {
                int cur = data[0];
                for (int i = 1; i < data.Length; i++)
                {
                    int key = (cur << 8) | data[i];
                    if (dict.TryGetValue(key, out int code))
                    {
                        cur = code;
                        continue;
                    }
                    Emit(cur);
                    dict[key] = next++;
                    // The reader switches to the wider code one code early.
                    if (next + 1 > (1 << size) && size < 12)
                        size++;
                    // With next starting at 258, the width has reached 12 long before this point.
                    // At 4094 a Clear code is sent at the current width, and both sides restart
                    // from 258 codes at 9 bits.
                    if (next >= 4094)
                    {
                        Emit(256);
                        dict.Clear();
                        next = 258;
                        size = 9;
                    }
                    cur = data[i];
                }
                // The last string is emitted, and next is advanced as the reader advances it after
                // this code, so EndOfInformation is written at the width the reader expects.
                Emit(cur);
                next++;
                if (next + 1 > (1 << size) && size < 12)
                    size++;
            }
            Emit(257);
            // The final partial byte is left-aligned and padded with zero bits.
            if (bits > 0)
                outp.WriteByte((byte)(buf << (8 - bits)));
            return outp.ToArray();
        }
    }
}
