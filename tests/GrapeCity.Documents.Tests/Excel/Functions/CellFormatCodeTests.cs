using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    // CELL("format"), CELL("color") and CELL("parentheses") read from a number format code
    // (Excel's table of codes: G, F, ',', C, P, S, D1..D9; '-' for coloured negatives, '()' for
    // parentheses around positive numbers).
    public class CellFormatCodeTests
    {
        [Theory]
        [InlineData("General", "G")]
        [InlineData("0.00", "F2")]
        [InlineData("#,##0", ",0")]
        [InlineData("$#,##0.00_);[Red]($#,##0.00)", "C2-")]
        [InlineData("0%", "P0")]
        [InlineData("0.00E+00", "S2")]
        [InlineData("# ?/?", "G")]
        [InlineData("d-mmm-yy", "D1")]
        [InlineData("mmm-yy", "D3")]
        [InlineData("m/d/yy h:mm", "D4")]
        [InlineData("h:mm:ss AM/PM", "D6")]
        [InlineData("h:mm", "D9")]
        [InlineData("(#,##0)", ",0()")]
        public void FormatCodeFollowsTheSpreadsheetTable(string format, string code)
        {
            Assert.Equal(code, new CellFormatCode(format, null).Code);
        }

        [Fact]
        public void ColourAndParenthesesComeFromTheirSections()
        {
            CellFormatCode red = new CellFormatCode("0;[Red]0", null);
            Assert.True(red.IsNegativeColored);
            Assert.False(red.HasParentheses);
            CellFormatCode brackets = new CellFormatCode("(0);0", null);
            Assert.False(brackets.IsNegativeColored);
            Assert.True(brackets.HasParentheses);
        }
    }
}
