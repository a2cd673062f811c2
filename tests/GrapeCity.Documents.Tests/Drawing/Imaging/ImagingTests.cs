/*
 * Round-trips bitmaps through codecs and helpers and compares the pixels. PNG and BMP must keep a
 * mixed sample exactly, GIF within its palette, and JPEG within a small error per channel.
 * Hand-built PNG, ICO, Exif, zlib and JPEG 2000 box data must decode to known values. Sample and
 * PixelsOf are the shared fixtures: each test takes a fresh sample and compares flat pixel arrays
 * in row order. The licence test checks only how the serializer handles its JSON input.
 */
using System.IO.Compression;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Imaging.Exif;
using GrapeCity.Documents.Imaging.SixLabors.Compression.Zlib;
using GrapeCity.Documents.Jpeg2000;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Imaging
{
    public unsafe class ImagingTests
    {
        // A 5 x 3 bitmap with every kind of pixel: opaque colours, half and fully transparent.
        private static GcBitmap Sample()
        {
            // 5 × 3 at 144 by 72 dpi, so a round trip must keep the two resolutions apart.
            var b = new GcBitmap(5, 3, false, 144f, 72f);
            uint[] px = { 0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0x80FFFFFF, 0x00000000,
                          0xFF123456, 0xFF000000, 0xFFFFFFFF, 0x40102030, 0xFFABCDEF,
                          0xFF808080, 0xC0FF8000, 0xFF00FFFF, 0xFFFF00FF, 0xFF7F7F7F };
            // Pixels runs row by row, so index 5 starts the second row.
            for (int i = 0; i < px.Length; i++)
                b.Pixels[i] = px[i];
            return b;
        }

        private static uint[] PixelsOf(GcBitmap b)
        {
            var r = new uint[b.PixelWidth * b.PixelHeight];
            for (int i = 0; i < r.Length; i++)
                r[i] = b.Pixels[i];
            return r;
        }

        [Fact]
        public void PngBmpAndGifRoundTrip()
        {
            using var src = Sample();
            var ms = new MemoryStream();
            src.SaveAsPng(ms);
            using var png = new GcBitmap(ms.ToArray());
            // PNG keeps every pixel exactly, partial alpha included, and keeps the horizontal and
            // vertical resolutions separate.
            Assert.Equal(PixelsOf(src), PixelsOf(png));
            Assert.Equal(144f, png.DpiX, 1);
            Assert.Equal(72f, png.DpiY, 1);

            ms = new MemoryStream();
            src.SaveAsBmp(ms);
            using var bmp = new GcBitmap(ms.ToArray());
            // BMP also keeps every pixel exactly, including the half and fully transparent ones.
            Assert.Equal(PixelsOf(src), PixelsOf(bmp));

            // GIF keeps colours on its 6 x 7 x 6 grid and alpha as on or off.
            ms = new MemoryStream();
            src.SaveAsGif(ms);
            using var gif = new GcBitmap(ms.ToArray());
            var g = PixelsOf(gif);
            // Full red and white lie on the grid and survive. 0x80FFFFFF becomes opaque white,
            // 0x40102030 becomes fully transparent, and black stays black.
            Assert.Equal(0xFFFF0000u, g[0]);
            Assert.Equal(0xFFFFFFFFu, g[3]);
            Assert.Equal(0u, g[4]);
            Assert.Equal(0u, g[8]);
            Assert.Equal(0xFF000000u, g[6]);
        }

        [Fact]
        public void JpegRoundTripKeepsColoursAndSize()
        {
            using var src = new GcBitmap(37, 21, true);
            // Red rises by 6 per column up to 216 and green by 12 per row up to 240, with blue
            // fixed at 0x40. 37 × 21 is not a multiple of the 8 × 8 JPEG block.
            for (int y = 0; y < 21; y++)
                for (int x = 0; x < 37; x++)
                    src[x, y] = 0xFF000000 | (uint)(x * 6) << 16 | (uint)(y * 12) << 8 | 0x40;
            var ms = new MemoryStream();
            // Quality 95 on the writer, with each channel then held to within 8 of the source.
            src.SaveAsJpeg(ms, null, 95);
            using var jpg = new GcBitmap(new MemoryStream(ms.ToArray()));
            Assert.Equal(37, jpg.PixelWidth);
            Assert.Equal(21, jpg.PixelHeight);
            // JPEG stores no alpha, so the decoded bitmap is opaque.
            Assert.True(jpg.Opaque);
            for (int i = 0; i < 37 * 21; i++)
            {
                uint a = src.Pixels[i], b = jpg.Pixels[i];
                // s steps through 0, 8 and 16, which are blue, green and red; alpha is not
                // compared.
                for (int s = 0; s < 24; s += 8)
                    Assert.InRange(Math.Abs((int)((a >> s) & 0xFF) - (int)((b >> s) & 0xFF)), 0, 8);
            }
        }

        [Fact]
        public void PngPaletteInterlacedWithTransparencyDecodes()
        {
            // 3 x 3, 2-bit palette, Adam7; palette entry 1 is transparent by tRNS.
            int[,] idx = { { 0, 1, 2 }, { 2, 0, 1 }, { 1, 2, 0 } };
            var raw = new MemoryStream();
            // The seven Adam7 passes, each given as a start column and row plus a column and row
            // step.
            int[] sx = { 0, 4, 0, 2, 0, 1, 0 }, sy = { 0, 0, 4, 0, 2, 0, 1 }, dx = { 8, 8, 4, 4, 2, 2, 1 }, dy = { 8, 8, 8, 4, 4, 2, 2 };
            for (int p = 0; p < 7; p++)
                for (int y = sy[p]; y < 3; y += dy[p])
                {
                    var xs = new List<int>();
                    for (int x = sx[p]; x < 3; x += dx[p])
                        xs.Add(idx[y, x]);
                    // A pass with no column in this row writes no scanline, as PNG requires for
                    // empty reduced images; in a 3-wide image the second pass, starting at column
                    // 4, is always empty.
                    if (xs.Count == 0)
                        continue;
                    // Every scanline starts with filter type 0, meaning no filtering.
                    raw.WriteByte(0);
                    int bits = 0, n = 0;
                    foreach (var v in xs) { bits = (bits << 2) | v; n++; }
                    // The 2-bit indices fill the byte from the top. For the last pass's row 1, the
                    // indices 2, 0, 1 give 0b100001, which is shifted left by 2 to 0b10000100.
                    raw.WriteByte((byte)(bits << (8 - 2 * n)));
                }
            var z = new MemoryStream();
            // The IDAT payload is zlib data, and leaveOpen true keeps z readable after the
            // compressor is disposed.
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                zs.Write(raw.ToArray());
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            void Chunk(string t, byte[] body)
            {
                // Chunk lengths are big-endian and count the body only.
                png.Write(new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length });
                png.Write(System.Text.Encoding.ASCII.GetBytes(t));
                png.Write(body);
                png.Write(new byte[4]); // the reader does not check CRCs
            }
            Chunk("IHDR", new byte[] { 0, 0, 0, 3, 0, 0, 0, 3, 2, 3, 0, 0, 1 });
            Chunk("PLTE", new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255 });
            Chunk("tRNS", new byte[] { 255, 0 });
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", Array.Empty<byte>());
            using var b = new GcBitmap(png.ToArray());
            // tRNS gives entry 1 alpha 0, so it decodes to transparent green, while entry 2,
            // beyond the tRNS list, stays opaque.
            uint[] colours = { 0xFFFF0000, 0x0000FF00, 0xFF0000FF };
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(colours[idx[y, x]], b[x, y]);
            // The transparent pixels make the bitmap non-opaque.
            Assert.False(b.Opaque);
        }

        [Fact]
        public void IcoFramesDecode()
        {
            // Frame 1: a PNG; frame 2: a 2 x 2 24-bit DIB (rows bottom-up) whose AND mask hides the
            // top-left pixel.
            using var src = Sample();
            var png = new MemoryStream();
            src.SaveAsPng(png);
            var dib = new List<byte>();
            // The DIB header size is 40. The width is 2 and the height is 4, twice the image
            // height, because an ICO frame counts the colour rows and the mask rows together.
            dib.AddRange(BitConverter.GetBytes(40)); dib.AddRange(BitConverter.GetBytes(2)); dib.AddRange(BitConverter.GetBytes(4));
            // One plane and 24 bits per pixel, then 24 zero bytes complete the 40-byte header.
            dib.AddRange(new byte[] { 1, 0, 24, 0 }); dib.AddRange(new byte[24]);
            // Each row of two 3-byte pixels is padded from 6 to 8 bytes, a multiple of 4.
            dib.AddRange(new byte[] { 0, 0, 255, 255, 0, 0, 0, 0 });      // bottom row (BGR): red, blue
            dib.AddRange(new byte[] { 0, 255, 0, 255, 255, 255, 0, 0 });  // top row: green, white
            // The mask has 1 bit per pixel, with rows padded to 4 bytes. 0x80 in the top row's
            // first byte sets the bit of the top-left pixel, which makes it transparent.
            dib.AddRange(new byte[] { 0, 0, 0, 0, 0x80, 0, 0, 0 });       // mask, bottom row first
            var frames = new[] { png.ToArray(), dib.ToArray() };
            // ICO header: reserved 0, type 1, two images.
            var ico = new List<byte> { 0, 0, 1, 0, 2, 0 };
            // Frame data begins after the 6-byte header and one 16-byte directory entry per frame,
            // so the first frame starts at 6 + 32 = 38.
            int offset = 6 + 16 * frames.Length;
            foreach (var f in frames)
            {
                // The first eight directory bytes are left 0; the frame size and offset follow.
                ico.AddRange(new byte[8]);
                ico.AddRange(BitConverter.GetBytes(f.Length));
                ico.AddRange(BitConverter.GetBytes(offset));
                offset += f.Length;
            }
            foreach (var f in frames)
                ico.AddRange(f);
            using var icon = new GcIco(ico.ToArray());
            Assert.Equal(2, icon.Frames.Count);
            using var f1 = icon.Frames[0].ToGcBitmap();
            Assert.Equal(PixelsOf(src), PixelsOf(f1));
            using var f2 = icon.Frames[1].ToGcBitmap();
            // Read top row first: the masked top-left pixel is 0, followed by white, red and blue.
            Assert.Equal(new uint[] { 0, 0xFFFFFFFF, 0xFFFF0000, 0xFF0000FF }, PixelsOf(f2));
        }

        [Fact]
        public void GeometryAndBlending()
        {
            using var src = Sample();
            // A clockwise quarter turn makes the 5 × 3 bitmap 3 × 5.
            using var rot = src.FlipRotate(FlipRotateAction.Rotate90);
            Assert.Equal(3, rot.PixelWidth);
            Assert.Equal(5, rot.PixelHeight);
            Assert.Equal(src[0, 2], rot[0, 0]); // bottom-left goes to top-left
            Assert.Equal(src[4, 0], rot[2, 4]);
            // The clip rectangle reaches past the 5 × 3 bitmap and is cut to columns 3..4 and rows
            // 1..2, so clip[1, 1] is src[4, 2].
            using var clip = src.Clip(new System.Drawing.Rectangle(3, 1, 5, 5));
            Assert.Equal(2, clip.PixelWidth);
            Assert.Equal(src[4, 2], clip[1, 1]);

            using var dst = new GcBitmap(2, 1, false);
            dst.Clear(0xFF0000FF);
            using var over = new GcBitmap(2, 1, false);
            over.Clear(0x80FF0000);
            // Drawn at (1, 0), only over's first pixel lands on dst, at x = 1, so dst[0, 0] keeps
            // its blue.
            dst.AlphaBlend(over, 1, 0);
            Assert.Equal(0xFF0000FFu, dst[0, 0]);
            // Half red over blue gives 0x80 red and 0x7F blue.
            Assert.Equal(0xFF80007Fu, dst[1, 0]);

            using var big = new GcBitmap(4, 4, true);
            big.Clear(0xFF204060);
            using var small = big.Resize(2, 2, GrapeCity.Documents.Drawing.InterpolationMode.Downscale);
            // Averaging a uniform colour returns that colour.
            Assert.Equal(0xFF204060u, small[1, 1]);

            using var mask = src.ToGrayscaleBitmap(ColorChannel.Alpha);
            // Row 0, column 3 holds 0x80FFFFFF, so its alpha value is 0x80.
            Assert.Equal(0x80, mask[3, 0]);
            using var bl = src.ToBilevelBitmap(ColorChannel.Red);
            // Pixel 0 has red 0xFF, so its bit is set; pixel 1 is pure green with red 0, so its
            // bit is clear.
            Assert.True(bl[0, 0]);
            Assert.False(bl[1, 0]);
        }

        [Fact]
        public void ExifValuesWriteAndReadBack()
        {
            // Long values go to the data area at an even offset; short ones sit in the 4-byte field.
            var w = new ExifWriter(littleEndian: true);
            // Four leading bytes, so the first external value starts at offset 4.
            w.Write(0u);
            var text = new ExifAscii("Camera");
            var bytes = new ExifByte(new byte[] { 1, 2, 3, 4, 5 });
            var shortText = new ExifAscii("ab");
            text.WriteExternalData(w);
            bytes.WriteExternalData(w);
            shortText.WriteExternalData(w);
            Assert.Equal(4u, text.Offset);
            Assert.Equal(0, w.BufferOffset % 2);
            // The entries follow the external data. The first four bytes at entry hold the short
            // text inline, and the next four hold 12, the byte array's offset.
            long entry = w.BufferOffset;
            shortText.WriteEntry(w);
            bytes.WriteEntry(w);
            var block = w.ToArray();
            Assert.Equal(new byte[] { (byte)'a', (byte)'b', 0, 0 }, block.Skip((int)entry).Take(4).ToArray());
            Assert.Equal(12, BitConverter.ToInt32(block, (int)entry + 4)); // 4 + "Camera\0" = 11, padded to 12

            var stream = new MemoryStream(block);
            // The two numbers match the text's count including its terminator, 7, and its offset,
            // 4.
            var readText = ExifAscii.Create(7, 4);
            readText.ReadValue(stream, new ExifReader(), 0, block.Length);
            Assert.Equal("Camera", readText.Value);
            // Five bytes at offset 12, right after the padded text.
            var readBytes = ExifByte.Create(5, 12);
            readBytes.ReadValue(stream, new ExifReader(), 0, block.Length);
            // ToString joins the values with the current culture's list separator, so the expected
            // string swaps its commas for that separator.
            Assert.Equal("1, 2, 3, 4, 5".Replace(",", System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator), readBytes.ToString());
        }

        [Fact]
        public void ZlibStreamIsReadableAndChecksummed()
        {
            var data = new byte[10000];
            // 10000 bytes of the repeating pattern i·7 mod 251.
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7 % 251);
            var ms = new MemoryStream();
            var sum = Adler32Checksum.Create();
            // The stream writes zlib format, as the header check and the decoding by the library's
            // ZLibStream below confirm.
            using (var z = new ZlibDeflateStream(sum, ms, DeflateCompressionLevel.Level9))
                z.Write(data, 0, data.Length);
            var bytes = ms.ToArray();
            // The first two bytes of a zlib header, read as a big-endian 16-bit number, are a
            // multiple of 31.
            Assert.Equal(0, (bytes[0] * 256 + bytes[1]) % 31);
            var back = new MemoryStream();
            using (var zr = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress))
                zr.CopyTo(back);
            Assert.Equal(data, back.ToArray());
            // Adler-32 of "Wikipedia" is 0x11E60398.
            sum.Reset();
            // The checksum is reset first, so the state left by the compression does not affect
            // the known value.
            sum.Update(System.Text.Encoding.ASCII.GetBytes("Wikipedia"), 0, 9);
            Assert.Equal(0x11E60398u, sum.Value);
        }

        [Fact]
        public void LicenceRecordsParseAndNoKeyGrantsNothing()
        {
            // ParseLicense returns null for null input, for a JSON array and for text that is not
            // JSON.
            Assert.Null(LicenseSerializer.ParseLicense(null));
            Assert.Null(LicenseSerializer.ParseLicense("[1,2]"));
            Assert.Null(LicenseSerializer.ParseLicense("not json"));
            var info = new LicenseInfo { l = "id1", m = true, n = "o", t = new DateTime(2020, 1, 2, 3, 4, 5), s = new DateTime(2021, 5, 6), v = false,
                u = new[] { new ProductInfo { c = "N1", d = "C1" } } };
            // A full record holds "_s", "S" and the info's own JSON under "D", and the members
            // checked next come back with the values set above.
            var rec = LicenseSerializer.ParseLicense("{\"_s\":2,\"S\":\"sig\",\"D\":" + info.ToJson() + "}");
            Assert.Equal(2, rec.j);
            Assert.Equal("sig", rec.k);
            Assert.Equal("id1", rec.l.l);
            Assert.True(rec.l.m);
            Assert.Equal(new DateTime(2021, 5, 6), rec.l.s);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), rec.l.t);
            Assert.False(rec.l.v);
            Assert.Equal("C1", Assert.Single(rec.l.u).d);
            // An object with only "_s" parses into a record whose other members are null.
            var bare = LicenseSerializer.ParseLicense("{\"_s\":1}");
            Assert.Null(bare.k);
            Assert.Null(bare.l);
        }

        [Fact]
        public void Jp2BoxesWithAnExtendedLengthAreRead()
        {
            // A box of length 1 with a 64-bit length of 20 (16-byte header, 4-byte payload), then a plain 9-byte box.
            var data = new byte[] { 0, 0, 0, 1, (byte)'a', (byte)'b', (byte)'c', (byte)'d', 0, 0, 0, 0, 0, 0, 0, 20, 1, 2, 3, 4,
                                    0, 0, 0, 9, (byte)'e', (byte)'f', (byte)'g', (byte)'h', 5 };
            // ReadBoxes walks the boxes back to back: the first box ends at byte 20, where the
            // 9-byte box with its one payload byte begins.
            var boxes = BoxIO.ReadBoxes(data, 0, data.Length);
            Assert.Equal(2, boxes.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, boxes[0].Payload);
            Assert.Equal(new byte[] { 5 }, boxes[1].Payload);
        }
    }
}
