/*
 * Tests number parsing for typed cell input. A helper reads text under strict rules with fixed
 * separators and returns null on failure. Other tests relax those rules with user separators,
 * check the number format implied by culture-aware parsing, evaluate zh-CN time text through VALUE
 * in a workbook, and fold ja-JP text between wide and narrow forms in both directions.
 */
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Formatting
{
    public class TypedNumberTests
    {
        /// <summary>
        /// Null stands for a failed parse, so rejected inputs can be checked with Assert.Null.
        /// </summary>
        private static double? Strict(string text)
        {
            double value;
            return NumberParser2.TryParse(text, out value, '$', NumberParser2.Strictness.Strict, ',', '.', ',', '.') ? value : (double?)null;
        }

        // Cell input rules: signs, parentheses, currency before or after, groups of three,
        // exponent and one percent sign; anything else is no number.
        [Fact]
        public void StrictInputReadsCellNumbers()
        {
            Assert.Equal(1234.5, Strict(" 1,234.5 "));
            Assert.Equal(-5, Strict("-$5"));
            Assert.Equal(-5, Strict("$-5"));
            // Parentheses negate and the exponent applies first: (1.2E3) reads as -1200.
            Assert.Equal(-1200, Strict("(1.2E3)"));
            // One percent sign divides by 100: 12.5% gives 0.125.
            Assert.Equal(0.125, Strict("12.5%"));
            Assert.Equal(7, Strict("7$"));
            // Rejected because the group after the comma has two digits, not three.
            Assert.Null(Strict("12,34"));
            Assert.Null(Strict("5%%"));
            Assert.Null(Strict("$5%"));
            Assert.Null(Strict("1E"));
            Assert.Null(Strict("abc"));
        }

        // NUMBERVALUE's separators win over the culture's; group positions and percent counts relax.
        [Fact]
        public void UserSeparatorsAndRelaxedRules()
        {
            double value;
            // The strictness values are flags, so the two relaxations combine with a bitwise or.
            NumberParser2.Strictness relaxed = NumberParser2.Strictness.RemovePercentageCountChecks | NumberParser2.Strictness.RelaxUserGroupSeparatorPositionChecks;
            // Set beside the strict helper's arguments, this result shows the first two separator
            // characters act as the group and the decimal mark: "1.2.34,5" reads as 1234.5 despite
            // uneven groups.
            Assert.True(NumberParser2.TryParse("1.2.34,5", out value, '$', relaxed, '.', ',', ',', '.'));
            Assert.Equal(1234.5, value);
            // Each percent sign divides by 100 once: 9, then 0.09, then 0.0009. The twelve-digit
            // precision absorbs floating rounding.
            Assert.True(NumberParser2.TryParse("9%%", out value, '$', relaxed, '.', ',', ',', '.'));
            Assert.Equal(0.0009, value, 12);
        }

        // Typed text gives the cell its number format.
        [Fact]
        public void CultureParseGivesTheImpliedFormat()
        {
            NumberParser2 parser = new NumberParser2();
            FormatContext enUs = FormatContext.FromName("en-US");
            double value;
            string format;
            Assert.True(parser.c("1,000", out value, out format, enUs));
            Assert.Equal("#,##0", format);
            Assert.True(parser.c("25.5%", out value, out format, enUs));
            Assert.Equal(0.255, value, 12);
            Assert.Equal("0.00%", format);
            Assert.True(parser.c("$3.10", out value, out format, enUs));
            Assert.Equal("\"$\"#,##0.00", format);
            Assert.True(parser.c("42", out value, out format, enUs));
            Assert.Equal("General", format);
            // A failed parse leaves the format output null.
            Assert.False(parser.c("4 2", out value, out format, enUs));
            Assert.Null(format);
        }

        // A Chinese 下午 time with seconds' fraction: ".5" is half a second, ".05" a twentieth.
        [Fact]
        public void EastAsianTimeFractionIsPartOfASecond()
        {
            var book = new Workbook { Culture = new System.Globalization.CultureInfo("zh-CN") };
            IRange cell = book.Worksheets[0].Range["A1"];
            // 下午 moves 3:30:15.5 to 15:30:15.5, which is 54000 + 1800 + 15.5 = 55815.5 seconds.
            // Multiplying by 86400 turns the day fraction VALUE returns into seconds.
            cell.Formula = "=VALUE(\"下午3:30:15.5\")*86400";
            Assert.Equal(55815.5, (double)cell.Value, 6);
            cell.Formula = "=VALUE(\"下午3:30:15.05\")*86400";
            Assert.Equal(55815.05, (double)cell.Value, 6);
        }

        // ASC/DBCS folding: ASCII, spaces, signs and katakana with their voiced marks, both ways.
        [Fact]
        public void WidthFoldingRoundTrips()
        {
            FormatContext ja = FormatContext.FromName("ja-JP");
            string wide = "\uFF21\uFF42\uFF43\u3000\uFF11\uFF10\uFFE5\u30AC\u30D1\u30F4\u30A2";
            string narrow = "Abc 10\u00A5\uFF76\uFF9E\uFF8A\uFF9F\uFF73\uFF9E\uFF71";
            Assert.Equal(narrow, WidthConverter.ConvertWidth(wide, WidthMode.Narrow, ja));
            Assert.Equal(wide, WidthConverter.ConvertWidth(narrow, WidthMode.Wide, ja));
            Assert.Equal("\u3042", WidthConverter.ConvertWidth("\u3042", WidthMode.Narrow, ja));
        }
    }
}
