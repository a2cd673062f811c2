/*
 * Checks the text a cell shows for a value under a number format. Each case builds a fresh
 * NumberFormatCache, gets a format from aky for the code in the invariant context, and compares
 * what aki gives for the value with Excel's text. Numbers, dates and times, and text or logical
 * values each have their own test.
 */
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Formatting
{
    // More of the texts job 008 prints for cell values under their number formats (invariant
    // culture), as Excel shows them.
    public class CellTextTests
    {
        private static string Show(string code, object value)
        {
            return new NumberFormatCache().aky(code, FormatContext.Invariant).aki(value);
        }

        /// <summary>
        /// General hides the binary noise of 0.1 + 0.2 and keeps 12345678901 whole. Code 0 rounds
        /// 2.5 to 3 and -2.5 to -3, away from zero. When a second section exists, -5 and -1234.5
        /// take their sign only from that section's own minus or parentheses, so no extra minus is
        /// added.
        /// </summary>
        [Theory]
        [InlineData("General", 0.30000000000000004, "0.3")]
        [InlineData("General", 0.00001, "0.00001")]
        [InlineData("General", 1E-10, "1E-10")]
        [InlineData("General", 12345678901.0, "12345678901")]
        [InlineData("General", -1.5, "-1.5")]
        [InlineData("0", 2.5, "3")]
        [InlineData("0", -2.5, "-3")]
        [InlineData("0.00%", 1.0, "100.00%")]
        [InlineData("#,##0;[Red]-#,##0", -5.0, "-5")]
        [InlineData("#,##0.00;(#,##0.00)", -1234.5, "(1,234.50)")]
        [InlineData("0.000", 1.0005, "1.001")]
        public void Numbers(string code, double value, string expected)
        {
            Assert.Equal(expected, Show(code, value));
        }

        /// <summary>
        /// Serial 45000 is 15 March 2023. Serial 60 shows as 29 February 1900, as Excel's 1900 date
        /// system counts it, so 61 is 1 March. A value of 0.75 is 18 hours, shown as 6:00 PM. [h]
        /// lets 1.5 days run on to 36 hours.
        /// </summary>
        [Theory]
        [InlineData("mmm d, yyyy", 45000.0, "Mar 15, 2023")]
        [InlineData("d-mmm-yy", 45000.0, "15-Mar-23")]
        [InlineData("yyyy-mm-dd", 1.0, "1900-01-01")]
        [InlineData("yyyy-mm-dd", 60.0, "1900-02-29")]
        [InlineData("yyyy-mm-dd", 61.0, "1900-03-01")]
        [InlineData("h:mm AM/PM", 0.75, "6:00 PM")]
        [InlineData("[h]:mm", 1.5, "36:00")]
        [InlineData("h:mm:ss", 0.5 + 1.0 / 86400, "12:00:01")]
        [InlineData("dddd", 45000.0, "Wednesday")]
        [InlineData("m/d/yyyy h:mm", 45000.25, "3/15/2023 6:00")]
        public void DatesAndTimes(string code, double value, string expected)
        {
            Assert.Equal(expected, Show(code, value));
        }

        [Fact]
        public void TextAndLogical()
        {
            // Under @, text passes through and can take a quoted prefix; true shows as TRUE; a
            // numbers-only code like 0.00 leaves text as it is.
            Assert.Equal("abc", Show("@", "abc"));
            Assert.Equal("xabc", Show("\"x\"@", "abc"));
            Assert.Equal("TRUE", Show("General", true));
            Assert.Equal("abc", Show("0.00", "abc"));
        }
    }
}
