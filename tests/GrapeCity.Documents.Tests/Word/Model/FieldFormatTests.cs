using System.Globalization;
using GrapeCity.Documents.Fields;
using Xunit;

namespace GrapeCity.Documents.Tests.Word.Model
{
    public class FieldFormatTests
    {
        // The \# switch of a field: placeholders, grouping, rounding, sign literals and sections.
        [Theory]
        [InlineData("#,##0.00", 1234.567, "1,234.57")]
        [InlineData("00.0", 5.25, "05.3")]
        [InlineData("$###", 15, "$ 15")]
        [InlineData("x##", 1234, "234")]
        [InlineData("-0", 3, " 3")]
        [InlineData("+0", -3, "-3")]
        [InlineData("0;(0);'zero'", -7, "(7)")]
        [InlineData("0;(0);'zero'", 0, "zero")]
        public void NumericPictureFormatsValues(string picture, double value, string expected)
        {
            Assert.Equal(expected, new NumberFormat(picture, CultureInfo.InvariantCulture).Format(value));
        }

        // A picture the switch cannot take is refused with the reason.
        [Fact]
        public void NumericPictureWithUnclosedQuoteIsRefused()
        {
            var e = Assert.Throws<System.ArgumentException>(() => new NumberFormat("0'units", CultureInfo.InvariantCulture).Format(1));
            Assert.Equal(FieldMessages.FieldFormatUnmatchedQuote, e.Message);
        }
    }
}
