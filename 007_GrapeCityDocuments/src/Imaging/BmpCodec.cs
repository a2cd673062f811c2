/*
 * Converts a BMP file held in memory into a DecodedImage whose pixels are 0xAARRGGBB values stored
 * top row first, and converts such an image back into a BMP. Decode reads the header fields with
 * little-endian helpers and settles the channel masks and the palette position. It then walks the
 * rows in file order, converting each pixel through the palette, its raw bytes or the masks. Field
 * scales each masked channel to a byte. Encode writes a fixed 122-byte header and then the rows as
 * they lie in memory.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Reads uncompressed BMP images (1, 4, 8, 24 and 32 bits, and 16/32 bits with bit fields),
    /// bottom-up or top-down; writes 32-bit BGRA with a V4 header so readers keep the alpha.
    /// </summary>
    internal static class BmpCodec
    {
        /// <summary>
        /// Both reads are little-endian; I32 can come out negative, and a negative height field is
        /// what marks a top-down image.
        /// </summary>
        private static int I32(byte[] d, int o) => d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24);
        private static int U16(byte[] d, int o) => d[o] | (d[o + 1] << 8);

        public static DecodedImage Decode(byte[] d)
        {
            int dataOffset = I32(d, 10);
            int headerSize = I32(d, 14);
            int width, height, bits, compression = 0, colors = 0;
            if (headerSize == 12)
            {
                width = U16(d, 18);
                // The 12-byte core header stores 16-bit fields; the cast keeps the sign, so a
                // negative height still means top-down.
                height = (short)U16(d, 20);
                bits = U16(d, 24);
            }
            else
            {
                width = I32(d, 18);
                height = I32(d, 22);
                bits = U16(d, 28);
                compression = I32(d, 30);
                colors = I32(d, 46);
            }
            bool topDown = height < 0;
            height = Math.Abs(height);
            // These defaults give 8 bits per channel in blue, green, red byte order, with no alpha
            // unless a mask or header supplies one.
            uint rMask = 0xFF0000, gMask = 0xFF00, bMask = 0xFF, aMask = 0;
            if (compression == 3 || compression == 6)
            {
                // Bit fields follow a 40-byte header; larger headers hold them in place.
                int m = 14 + 40;
                rMask = (uint)I32(d, m);
                gMask = (uint)I32(d, m + 4);
                bMask = (uint)I32(d, m + 8);
                // Compression 6, or a header of 56 bytes or more, carries a fourth mask, for
                // alpha, right after the blue one.
                if (compression == 6 || headerSize >= 56)
                    aMask = (uint)I32(d, m + 12);
            }
            else if (compression != 0)
            {
                throw new NotSupportedException("Compressed BMP images are not read.");
            }
            else if (bits == 16)
            {
                // Uncompressed 16-bit pixels use 5 bits per channel: 0x7FFF gives each channel 31,
                // which Field scales to 255.
                rMask = 0x7C00; gMask = 0x3E0; bMask = 0x1F;
            }
            else if (bits == 32 && headerSize >= 56)
            {
                // An uncompressed 32-bit image with a larger header takes its alpha mask from
                // offset 52 of the info header.
                aMask = (uint)I32(d, 14 + 52);
            }
            // Core-header palette entries are 3 bytes and the others 4; a 40-byte header with bit
            // fields has its 12 mask bytes ahead of the palette.
            int palEntry = headerSize == 12 ? 3 : 4;
            int palStart = 14 + headerSize + (compression == 3 && headerSize == 40 ? 12 : 0);
            // A colour count of zero means a full palette, for example 256 entries at 8 bits.
            if (bits <= 8 && colors == 0)
                colors = 1 << bits;

            var img = new DecodedImage(width, height);
            // Converts pixels per metre to dots per inch: 3780 × 0.0254 = 96.012, which rounds to
            // 96.01.
            int xppm = headerSize >= 40 ? I32(d, 38) : 0, yppm = headerSize >= 40 ? I32(d, 42) : 0;
            if (xppm > 0 && yppm > 0)
            {
                img.DpiX = (float)Math.Round(xppm * 0.0254, 2);
                img.DpiY = (float)Math.Round(yppm * 0.0254, 2);
            }
            img.Opaque = aMask == 0;
            // Rows are padded to a multiple of 4 bytes: a width of 10 at 24 bits needs 30 bytes,
            // so the stride is 32.
            int stride = ((width * bits + 31) / 32) * 4;
            bool anyAlpha = false;
            for (int y = 0; y < height; y++)
            {
                // With a positive height the file stores the bottom row first, so output row y
                // reads file row height - 1 - y.
                int row = dataOffset + (topDown ? y : height - 1 - y) * stride;
                // Only the bytes that a row's pixels use must be present; the padding after the
                // last row may be missing.
                if (row + (width * bits + 7) / 8 > d.Length)
                    throw new InvalidDataException("The BMP image data is cut short.");
                for (int x = 0; x < width; x++)
                {
                    uint c;
                    if (bits <= 8)
                    {
                        int bit = x * bits;
                        // Indices smaller than a byte are packed with the leftmost pixel in the
                        // high bits: at 4 bits, x = 2 reads the high nibble of byte 1 and x = 3
                        // reads its low nibble.
                        int idx = (d[row + (bit >> 3)] >> (8 - bits - (bit & 7))) & ((1 << bits) - 1);
                        // An index past the palette size takes the last palette entry instead.
                        int p = palStart + Math.Min(idx, colors - 1) * palEntry;
                        // Palette entries are stored as blue, green, red.
                        c = 0xFF000000 | ((uint)d[p + 2] << 16) | ((uint)d[p + 1] << 8) | d[p];
                    }
                    else if (bits == 24)
                    {
                        int p = row + x * 3;
                        c = 0xFF000000 | ((uint)d[p + 2] << 16) | ((uint)d[p + 1] << 8) | d[p];
                    }
                    else
                    {
                        uint v = bits == 16 ? (uint)U16(d, row + x * 2) : (uint)I32(d, row + x * 4);
                        uint a = aMask != 0 ? Field(v, aMask) : 255u;
                        // Records whether any pixel has non-zero alpha, for the check after the
                        // loop.
                        anyAlpha |= a != 0;
                        c = (a << 24) | (Field(v, rMask) << 16) | (Field(v, gMask) << 8) | Field(v, bMask);
                    }
                    // Output is always top row first, whatever the row order in the file.
                    img.Pixels[y * width + x] = c;
                }
            }
            // A 32-bit image whose alpha bytes are all 0 did not use them: it is opaque.
            if (aMask != 0 && !anyAlpha)
            {
                for (int i = 0; i < img.Pixels.Length; i++)
                    img.Pixels[i] |= 0xFF000000;
                img.Opaque = true;
            }
            return img;
        }

        /// <summary>
        /// The bits of v under mask, scaled to 0..255.
        /// </summary>
        private static uint Field(uint v, uint mask)
        {
            // With no mask the channel reads as 0.
            if (mask == 0)
                return 0;
            int shift = System.Numerics.BitOperations.TrailingZeroCount(mask);
            uint max = mask >> shift;
            // Example: mask 0x7C00 gives a shift of 10 and a max of 31; a field value of 16
            // becomes 16 × 255 / 31 = 131.
            return (uint)(((v & mask) >> shift) * 255 / max);
        }

        public static void Encode(DecodedImage img, Stream s)
        {
            // This is the V4 info header size; the masks written at 54 to 66 go with compression 3
            // (bit fields) and put alpha in the top byte.
            const int header = 108;
            int size = img.Width * img.Height * 4;
            var h = new byte[14 + header];
            void Put(int o, int v) { h[o] = (byte)v; h[o + 1] = (byte)(v >> 8); h[o + 2] = (byte)(v >> 16); h[o + 3] = (byte)(v >> 24); }
            h[0] = (byte)'B'; h[1] = (byte)'M';
            Put(2, 14 + header + size);
            Put(10, 14 + header);
            Put(14, header);
            Put(18, img.Width);
            // A negative height marks the rows as top-down, so the pixel array is written in
            // memory order without flipping.
            Put(22, -img.Height);
            h[26] = 1;
            h[28] = 32;
            Put(30, 3);
            Put(34, size);
            // Converts dots per inch to pixels per metre, using 96 when unset: 96 / 0.0254 rounds
            // to 3780.
            Put(38, (int)Math.Round((img.DpiX > 0 ? img.DpiX : 96f) / 0.0254));
            Put(42, (int)Math.Round((img.DpiY > 0 ? img.DpiY : 96f) / 0.0254));
            Put(54, 0xFF0000);
            Put(58, 0xFF00);
            Put(62, 0xFF);
            Put(66, unchecked((int)0xFF000000));
            Put(70, 0x73524742); // 'sRGB'
            s.Write(h, 0, h.Length);
            // A 32-bit row is always a multiple of 4 bytes, so no padding is written.
            var row = new byte[img.Width * 4];
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    uint c = img.Pixels[y * img.Width + x];
                    // An image marked opaque is written with alpha 255, whatever its stored top
                    // byte holds.
                    if (img.Opaque)
                        c |= 0xFF000000;
                    // Little-endian order writes each pixel as blue, green, red, alpha.
                    row[x * 4] = (byte)c;
                    row[x * 4 + 1] = (byte)(c >> 8);
                    row[x * 4 + 2] = (byte)(c >> 16);
                    row[x * 4 + 3] = (byte)(c >> 24);
                }
                s.Write(row, 0, row.Length);
            }
        }
    }
}
