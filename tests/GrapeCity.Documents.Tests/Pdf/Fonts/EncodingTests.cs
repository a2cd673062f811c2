using GrapeCity.Documents.Fonts;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class EncodingTests
    {
        /// <summary>
        /// Glyph names stand at the codes of each simple-font encoding and map to their
        /// characters; the codes of the standard Latin fonts hold every Latin glyph once.
        /// </summary>
        [Theory]
        [InlineData("WinAnsi", 0x80, "Euro", "€")]
        [InlineData("WinAnsi", 0xE9, "eacute", "é")]
        [InlineData("Standard", 0x27, "quoteright", "’")]
        [InlineData("Standard", 0xAE, "fi", "ﬁ")]
        [InlineData("Standard", 0xF5, "dotlessi", "ı")]
        [InlineData("MacRoman", 0x8E, "eacute", "é")]
        [InlineData("MacRoman", 0xD5, "quoteright", "’")]
        [InlineData("Symbol", 0x61, "alpha", "α")]
        [InlineData("Symbol", 0xE5, "summation", "∑")]
        public void GlyphNamesAtTheirCodes(string encoding, int code, string name, string text)
        {
            var names = (string[])typeof(StandardEncodings).GetField(encoding).GetValue(null);
            Assert.Equal(name, names[code]);
            Assert.True(StandardEncodings.TryGetChar(name, out var s));
            Assert.Equal(text, s);
        }

        [Fact]
        public void StandardLatinHoldsWinAnsiAndTheRestOfStandard()
        {
            var latin = StandardEncodings.StandardLatin;
            Assert.Equal("eacute", latin[0xE9]);
            foreach (var name in new[] { "fi", "fl", "Lslash", "dotlessi", "ring", "fraction" })
                Assert.Single(latin, n => n == name);
            Assert.True(StandardEncodings.TryGetChar("uni20AC", out var euro) && euro == "€");
            Assert.False(StandardEncodings.TryGetChar("nosuchglyph", out _));
        }

        /// <summary>
        /// A font's Encoding dictionary starts from its BaseEncoding (StandardEncoding when it
        /// has none) and applies the Differences; codes then give their text.
        /// </summary>
        [Theory]
        [InlineData("<</BaseEncoding /WinAnsiEncoding /Differences [128 /alpha /beta]>>", 0xE9, "é")]
        [InlineData("<</BaseEncoding /WinAnsiEncoding /Differences [128 /alpha /beta]>>", 0x81, "β")]
        [InlineData("<</Differences [39 /quotesingle]>>", 0x27, "'")]
        [InlineData("<</Differences [39 /quotesingle]>>", 0xAE, "ﬁ")]
        [InlineData("<</BaseEncoding /MacRomanEncoding>>", 0x8E, "é")]
        public void EncodingDictionaryAppliesDifferences(string syntax, int code, string text)
        {
            var reader = new PdfStreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(syntax)));
            reader.MoveTo(0);
            var encoding = new EncodingDictionaryWrapper((GrapeCity.Documents.Pdf.Spec.IPdfDict)reader.ReadDirectObject());
            Assert.True(encoding.GetEncodingTable().TryGetText((uint)code, out var s));
            Assert.Equal(text, s);
        }
    }
}
