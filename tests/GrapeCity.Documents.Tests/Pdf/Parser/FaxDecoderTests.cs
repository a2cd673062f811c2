/*
 * Round-trips a fixed 83 by 12 bilevel image through the library's CCITT encoder and the fax
 * decoders, and compares every pixel. The expected rows are arrays of flags, true for black. The
 * decoders write packed rows, one bit per pixel, high bit first, with a set bit for black.
 */
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Parser
{
    /// <summary>
    /// CCITT fax data (the CCITTFaxDecode filter of PDF images) coded by the library's TIFF fax
    /// encoder comes back as the same pixels from the decoders, 1D, Group 3 with end-of-line codes
    /// and Group 4.
    /// </summary>
    public class FaxDecoderTests
    {
        /// <summary>
        /// 83 is not a multiple of 8, so each packed row ends in a partial byte.
        /// </summary>
        private const int Width = 83;
        private const int Height = 12;

        // Runs of every length class: short, make-up (>= 64), a black start, all-white and
        // all-black rows.
        private static bool[][] MakeRows()
        {
            var rows = new bool[Height][];
            for (int y = 0; y < Height; y++)
            {
                rows[y] = new bool[Width];
                for (int x = 0; x < Width; x++)
                {
                    // Row 2 has a black run of 70 and row 3 a white run of 66, both over 64, so
                    // both need make-up codes. The other rows follow the formula: for y 4, x 0
                    // gives 12 / 6 = 2 (black) and x 1 gives 19 / 6 = 3 (white).
                    bool black = y switch
                    {
                        0 => false,
                        1 => true,
                        2 => x < 70,
                        3 => x >= 66,
                        _ => ((x * 7 + y * 3) / (y + 2)) % 2 == 0,
                    };
                    rows[y][x] = black;
                }
            }
            return rows;
        }

        private static void AssertPixels(bool[][] rows, byte[] result)
        {
            // 83 pixels take (83 + 7) / 8 = 11 bytes per row. Pixel 10 of a row is bit 0x80 >> 2 =
            // 0x20 of byte 1.
            int rowBytes = (Width + 7) / 8;
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    bool black = (result[y * rowBytes + x / 8] & (0x80 >> (x % 8))) != 0;
                    Assert.True(rows[y][x] == black, $"pixel {x},{y}");
                }
        }

        [Theory]
        [InlineData(TiffCompression.Ccitt1D, 2)]
        [InlineData(TiffCompression.CcittG3Fax, 3)]
        public void Group3RoundTrip(TiffCompression compression, int mode)
        {
            var rows = MakeRows();
            byte[] data = CcittEncoder.Encode(rows, Width, compression);
            var decoder = new FaxMixedDecoder();
            // The mode argument is 2 for plain 1D data and 3 for Group 3 with end-of-line codes,
            // paired with the compression used to encode.
            decoder.SetCoding(true, mode, 0, 0);
            var result = new byte[Height * ((Width + 7) / 8)];
            decoder.DecodeImage(result, data, Width, Height);
            // No row may have failed, so all 12 rows came through the decoder.
            Assert.Equal(0, decoder.FailedRows);
            AssertPixels(rows, result);
        }

        [Fact]
        public void Group4RoundTrip()
        {
            var rows = MakeRows();
            byte[] data = CcittEncoder.Encode(rows, Width, TiffCompression.CcittG4Fax);
            var decoder = new FaxGroup4Decoder(1, Width);
            // The Group 4 decoder is set not to expect rows aligned to bytes.
            decoder.SetByteAlign(false);
            var result = new byte[Height * ((Width + 7) / 8)];
            // DecodeRows fills rows 0 to Height - 1 of result from the coded data.
            decoder.DecodeRows(result, data, 0, Height);
            AssertPixels(rows, result);
        }
    }
}
