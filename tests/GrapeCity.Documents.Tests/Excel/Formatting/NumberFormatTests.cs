/*
 * Checks the text Excel shows for numbers, dates, text and logical values under their number
 * formats, through the same aky and aki chain on a fresh NumberFormatCache. It also checks the
 * colour a section gives, the number and implied format read from a CSV field through b, and the
 * file form of text with escapes.
 */
using System;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Formatting
{
    // The text a cell shows for its value under its number format (job 008 prints a sheet's
    // cells so), in the invariant culture.
    public class NumberFormatTests
    {
        private static string Show(string code, object value)
        {
            return new NumberFormatCache().aky(code, FormatContext.Invariant).aki(value);
        }

        /// <summary>
        /// 1/3 keeps ten decimal digits, and 123456789012 turns into 1.23457E+11. The double 2.675
        /// sits a hair below 2.675, yet 0.00 must still show 2.68. The trailing comma in #,##0,"K"
        /// divides by 1000, so 1234567 shows as 1,235K.
        /// </summary>
        [Theory]
        [InlineData("General", 1234.5, "1234.5")]
        [InlineData("General", 1.0 / 3, "0.3333333333")]
        [InlineData("General", 123456789012.0, "1.23457E+11")]
        [InlineData("0.00", 2.675, "2.68")]
        [InlineData("#,##0", 1234567.4, "1,234,567")]
        [InlineData("#,##0.00", -1234.567, "-1,234.57")]
        [InlineData("#.##", 0.5, ".5")]
        [InlineData("000-0000", 5551234.0, "555-1234")]
        [InlineData("0.0%", 0.1234, "12.3%")]
        [InlineData("#,##0,\"K\"", 1234567.0, "1,235K")]
        [InlineData("0.00E+00", 12345.0, "1.23E+04")]
        [InlineData("# ?/?", 1.5, "1 1/2")]
        [InlineData("$#,##0.00_);($#,##0.00)", -5.0, "($5.00)")]
        [InlineData("0;-0;\"zero\";@", 0.0, "zero")]
        [InlineData("[>=100]\"big\";\"small\"", 150.0, "big")]
        [InlineData("_(* #,##0.00_);_(* (#,##0.00);_(* \"-\"??_);_(@_)", -1234.5, "  (1,234.50)")]
        [InlineData("[$€-407] #,##0.00", 1234.5, "€ 1,234.50")]
        [InlineData("#,##0.00 [$€-1]", 1234.5, "1,234.50 €")]
        public void Numbers(string code, double value, string expected)
        {
            // In the accounting code, -1234.5 uses the second section, whose padding codes give
            // the two leading spaces. [$€-407] and [$€-1] print only the symbol, before or after
            // the number.
            Assert.Equal(expected, Show(code, value));
        }

        /// <summary>
        /// 45292.75 is 6 PM on that day, and 0.5 + 1/86400 is one second past noon. [mm] counts
        /// 0.125 of a day as 180 whole minutes instead of wrapping at 60.
        /// </summary>
        [Theory]
        // Serial 45292 is 1 January 2024; m is the month unless it follows hours or precedes seconds.
        [InlineData("yyyy-mm-dd", 45292.0, "2024-01-01")]
        [InlineData("d-mmm-yy", 45292.0, "1-Jan-24")]
        [InlineData("dddd, mmmm d", 45292.0, "Monday, January 1")]
        [InlineData("h:mm AM/PM", 45292.75, "6:00 PM")]
        [InlineData("hh:mm:ss", 0.5 + 1.0 / 86400, "12:00:01")]
        [InlineData("[h]:mm", 1.5, "36:00")]
        [InlineData("m/d/yyyy", 60.0, "2/29/1900")]
        [InlineData("m/d/yyyy h:mm", 45292.5, "1/1/2024 12:00")]
        [InlineData("mmm-yy", 45292.0, "Jan-24")]
        [InlineData("[mm]:ss", 0.125, "180:00")]
        public void DatesAndTimes(string code, double value, string expected)
        {
            Assert.Equal(expected, Show(code, value));
        }

        [Fact]
        public void TextLogicalAndColours()
        {
            Assert.Equal("Name: Ann", Show("\"Name: \"@", "Ann"));
            Assert.Equal("Ann", Show("0.00", "Ann"));
            Assert.Equal("TRUE", Show("0.00", true));
            // A DateTime gives the same text as its serial, 45292, gives above.
            Assert.Equal("2024-01-01", Show("yyyy-mm-dd", new DateTime(2024, 1, 1)));
            // One format object answers both text and colour. -5 uses the [Red] section, while 5
            // uses the first section, which names no colour, so akj gives null.
            var f = new NumberFormatCache().aky("0;[Red]-0", FormatContext.Invariant);
            Assert.True(f.rt);
            Assert.Equal("-5", f.aki(-5.0));
            Assert.Equal(ColorName.Red, f.akj(-5.0));
            Assert.Null(f.akj(5.0));
        }

        [Theory]
        // A CSV field's number and the format it was written in.
        [InlineData("12%", 0.12, "0%")]
        [InlineData(" $1,234.50 ", 1234.5, "\"$\"#,##0.00")]
        [InlineData("(5)", -5.0, null)]
        [InlineData("1.5E+3", 1500.0, "0.0E+00")]
        [InlineData("2024-01-01", 45292.0, "mm/dd/yyyy")]
        public void TypedNumbers(string text, double number, string format)
        {
            // The brackets make positions 1 and Length - 2 the field's first and last characters,
            // the same span that 0 and Length - 1 cover in TextThatIsNoNumber.
            var chars = ("[" + text + "]").ToCharArray();
            Assert.True(new NumberFormatCache().b(chars, 1, chars.Length - 2, out double value, out string code, FormatContext.Invariant));
            // The 9 compares the numbers to nine decimal places.
            Assert.Equal(number, value, 9);
            // The cases expect these results: the spaced dollar amount reads as 1234.5 with $ as a
            // quoted literal; (5) reads as -5 with a null format; the date reads as its serial
            // 45292 with mm/dd/yyyy.
            Assert.Equal(format, code);
        }

        [Fact]
        public void TextThatIsNoNumber()
        {
            // Words after the number, and a group of only two digits after the comma, both make
            // the field no number.
            var chars = "12 apples".ToCharArray();
            Assert.False(new NumberFormatCache().b(chars, 0, chars.Length - 1, out _, out _, FormatContext.Invariant));
            chars = "1,23".ToCharArray();
            Assert.False(new NumberFormatCache().b(chars, 0, chars.Length - 1, out _, out _, FormatContext.Invariant));
        }

        [Fact]
        public void FileTextEscapesRoundTrip()
        {
            // A control character and a literal "_x0041_" survive the file form.
            string text = "a\u0001b_x0041_c";
            // The expected form writes the control character as _x0001_ and escapes the leading
            // underscore of the literal _x0041_ as _x005F_, so Decode gives the text back instead
            // of reading an escape.
            string escaped = GrapeCity.Documents.Excel.AutoIo.ColorConverter.b(text);
            Assert.Equal("a_x0001_b_x005F_x0041_c", escaped);
            Assert.Equal(text, GrapeCity.Documents.Excel.AutoIo.ColorConverter.Decode(escaped));
        }
    }
}
