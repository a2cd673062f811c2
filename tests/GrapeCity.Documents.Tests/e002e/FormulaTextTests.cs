using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Expressions;
using Xunit;

namespace GrapeCity.Documents.Tests.e002e
{
    // Numbers compared as formulas compare them, and formula text whose relative references are
    // resolved against the cell it is read back at.
    public class FormulaTextTests
    {
        [Fact]
        public void NumbersCompareAtFifteenDigits()
        {
            Assert.NotEqual(0.3, 0.1 + 0.2);
            Assert.Equal(0, ValueComparer2.f(0.1 + 0.2, 0.3));
            Assert.True(ValueComparer2.e(1e16 + 2, 1e16));
            Assert.Equal(-1, ValueComparer2.f(1.00000000000001, 1.00000000000002));
            Assert.Equal(1, ValueComparer2.Compare(-0.5, -0.6));
            Assert.True(ValueComparer2.a("1.5E3"));
            Assert.False(ValueComparer2.a("=A1"));
        }

        [Fact]
        public void RelativePartsFollowTheBaseCell()
        {
            FormulaWriter2 writer = new FormulaWriter2();
            writer.e("SUM(");
            writer.f(new ColumnReference(1));
            writer.f(new RowReference(0));
            writer.e(":$C$9)");
            Assert.Equal("SUM(B1:$C$9)", writer.ToString());
            Assert.Equal("SUM(AB5:$C$9)", writer.ToString(4, 26));
        }

        [Fact]
        public void TextsOrderWithoutCase()
        {
            Assert.Equal(0, StringCompareHelper.Compare("abc", "ABC"));
            Assert.Equal(-1, StringCompareHelper.Compare(null, "a"));
            Assert.Equal(1, StringCompareHelper.c("b", "A", false));
        }
    }
}
