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

        // Rounding to the picture's decimals carries into the integer part: 1.96 with "0.0" is 2.0.
        [Fact]
        public void NumericPictureRoundingCarriesIntoTheIntegerPart()
        {
            Assert.Equal("2.0", new NumberFormat("0.0", CultureInfo.InvariantCulture).Format(1.96));
        }

        // Each backslash escapes the one character after it, so a picture may quote its number
        // with escaped double quotes on both sides.
        [Fact]
        public void NumericPictureTakesEachEscapedQuote()
        {
            Assert.Equal("\"5\"", new NumberFormat("\\\"0\\\"", CultureInfo.InvariantCulture).Format(5));
        }

        // The \@ switch's time picture: m and mm are the minutes, AM/PM the half of the day.
        [Fact]
        public void TimePictureGivesMinutesAndAmPm()
        {
            var (text, error) = new DateFormatter(new System.DateTime(2026, 3, 12, 15, 5, 0), "h:mm AM/PM", CultureInfo.InvariantCulture).Execute();
            Assert.Null(error);
            Assert.Equal("3:05 PM", text);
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
