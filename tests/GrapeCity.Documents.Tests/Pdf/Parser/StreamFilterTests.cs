using System.IO.Compression;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Parser
{
    public class StreamFilterTests
    {
        private static byte[] Zlib(byte[] data)
        {
            using var ms = new MemoryStream();
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                z.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        private static byte[] Decode(byte[] encoded, PdfDict dict, out PdfName imageFilter)
        {
            var result = StreamFilter.DecodeStream(new MemoryStream(encoded), encoded.Length, dict, out imageFilter, out _, out _, out _);
            Assert.NotNull(result);
            result.Position = 0;
            using var ms = new MemoryStream();
            result.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// The rows of a cross-reference stream go through the PNG Up predictor and Flate as the
        /// writer does; /Predictor 12 with /Columns undoes both.
        /// </summary>
        [Fact]
        public void FlateWithPngPredictorRoundTrip()
        {
            const int columns = 5;
            var rows = new byte[columns * 40];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = (byte)(i * 7 + i / columns);
            var encoded = Zlib(PredictorCodec.EncodePngUpRows(rows, rows.Length, columns));
            var parms = new PdfDict(PdfName.Std.Predictor, PdfNumber.Std.V12, PdfName.Std.Columns, new PdfNumber(columns));
            var dict = new PdfDict(PdfName.Std.Filter, PdfName.Std.FlateDecode, PdfName.Std.DecodeParms, parms);

            Assert.Equal(rows, Decode(encoded, dict, out var imageFilter));
            Assert.Null(imageFilter);
        }

        /// <summary>
        /// A chain of filters is applied in order; an image filter at its end is not applied but
        /// reported, and stands nowhere else in the chain.
        /// </summary>
        [Fact]
        public void FilterChainAndImageFilter()
        {
            var text = Encoding.ASCII.GetBytes("BT /F1 12 Tf 72 720 Td (Hello World) Tj ET");
            var hex = Encoding.ASCII.GetBytes(Convert.ToHexString(Zlib(text)) + ">");
            var chain = new PdfDict(PdfName.Std.Filter, new PdfArray(PdfName.Std.AHx, PdfName.Std.FlateDecode));
            Assert.Equal(text, Decode(hex, chain, out _));

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
            var image = new PdfDict(PdfName.Std.Filter, new PdfArray(PdfName.Std.FlateDecode, PdfName.Std.DCTDecode));
            Assert.Equal(jpeg, Decode(Zlib(jpeg), image, out var imageFilter));
            Assert.Equal(PdfName.Std.DCTDecode, imageFilter);

            var misplaced = new PdfDict(PdfName.Std.Filter, new PdfArray(PdfName.Std.DCTDecode, PdfName.Std.FlateDecode));
            Assert.Null(StreamFilter.DecodeStream(new MemoryStream(jpeg), jpeg.Length, misplaced, out _, out _, out _, out _));
        }

        /// <summary>
        /// LZW with a code that is defined by its own use (258 right after 65 gives "AA"),
        /// RunLength with literal and repeated runs, and ASCII85 with a short last group.
        /// </summary>
        [Fact]
        public void LzwRunLengthAscii85Decode()
        {
            // 9-bit codes: Clear, 'A', 258 ("AA"), 'B', EOD.
            int[] codes = { 256, 65, 258, 66, 257 };
            var lzw = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (var c in codes)
            {
                buffer = (buffer << 9) | c;
                bits += 9;
                while (bits >= 8)
                {
                    bits -= 8;
                    lzw.Add((byte)(buffer >> bits));
                }
            }
            lzw.Add((byte)(buffer << (8 - bits)));
            var dict = new PdfDict(PdfName.Std.Filter, PdfName.Std.LZWDecode);
            Assert.Equal("AAAB", Encoding.ASCII.GetString(Decode(lzw.ToArray(), dict, out _)));

            var rl = new byte[] { 2, (byte)'a', (byte)'b', (byte)'c', 254, (byte)'z', 128 };
            dict = new PdfDict(PdfName.Std.Filter, PdfName.Std.RunLengthDecode);
            Assert.Equal("abczzz", Encoding.ASCII.GetString(Decode(rl, dict, out _)));

            dict = new PdfDict(PdfName.Std.Filter, PdfName.Std.ASCII85Decode);
            Assert.Equal("Hello", Encoding.ASCII.GetString(Decode(Encoding.ASCII.GetBytes("87cURDZ~>"), dict, out _)));
        }
    }
}
