using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.e002e
{
    // Numbers and texts compared as formulas and criteria compare them; the powers and factorials
    // the math functions scale by.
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
        public void PowersOfTenAreExactAndFactorialsStopAtTheDoubleRange()
        {
            Assert.Equal(0.001, NumericMath.d(-3));
            Assert.Equal(1e22, NumericMath.d(22));
            Assert.Equal(120.0, NumericMath.b(5.9));
            Assert.False(double.IsInfinity(NumericMath.b(170)));
            Assert.True(double.IsInfinity(NumericMath.b(171)));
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
