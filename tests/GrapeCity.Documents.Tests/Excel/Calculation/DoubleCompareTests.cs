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
            Assert.True(DoubleCompare.AreEqual(0.1 + 0.2, 0.3));
            Assert.False(DoubleCompare.IsLess(0.1 + 0.2, 0.3));
            Assert.False(DoubleCompare.IsGreater(0.3, 0.1 + 0.2));
            Assert.True(DoubleCompare.IsLess(1.0, 1.0 + 1e-12));
            Assert.True(DoubleCompare.IsGreater(-1.0, -2.0));
            Assert.False(DoubleCompare.AreEqual(double.NaN, double.NaN));
        }
    }
}
