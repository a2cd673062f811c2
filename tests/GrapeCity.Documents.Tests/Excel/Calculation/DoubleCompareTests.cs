using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    // The sheet's rule for comparing numbers (sorting, MIN/MAX): numbers that agree to 15
    // significant digits are one number; a difference beyond that orders them.
    public class DoubleCompareTests
    {
        [Fact]
        public void NumbersEqualToFifteenDigitsCompareEqualAndOthersOrder()
        {
            Assert.True(DoubleCompare.c(0.1 + 0.2, 0.3));
            Assert.False(DoubleCompare.b(0.1 + 0.2, 0.3));
            Assert.False(DoubleCompare.a(0.3, 0.1 + 0.2));
            Assert.True(DoubleCompare.b(1.0, 1.0 + 1e-12));
            Assert.True(DoubleCompare.a(-1.0, -2.0));
            Assert.False(DoubleCompare.c(double.NaN, double.NaN));
        }
    }
}
