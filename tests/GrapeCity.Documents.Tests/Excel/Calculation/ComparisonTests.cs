using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    // The comparisons the conditional format rules (above/below average, colour scales) and the
    // style sheet make: numbers equal to 15 digits count as equal, so "at least" holds for them
    // while "greater" does not.
    public class ComparisonTests
    {
        [Fact]
        public void RulesCompareTo15Digits()
        {
            double third = 1.0 / 3.0;
            double nearThird = third * (1 + 1e-16);
            Assert.True(ComparisonHelper.c(third, nearThird));
            Assert.True(ComparisonHelper.d(third, nearThird));
            Assert.True(ComparisonHelper.e(nearThird, third));
            Assert.False(ComparisonHelper.a(nearThird, third));
            Assert.False(ComparisonHelper.b(third, nearThird));
            Assert.True(ComparisonHelper.d(2.0, 1.0));
            Assert.False(ComparisonHelper.d(0.5, 1.0));
            Assert.True(ComparisonHelper.e(0.5, 1.0));
            Assert.True(ComparisonHelper.b(0.999, 1.0));
        }
    }
}
