using GrapeCity.Documents.Excel.Functions;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    // CONVERT's unit lookup: a unit converts only within its measure's table, a name may carry a
    // metric or binary prefix where the table allows prefixes, and time units take none.
    public class ConvertUnitTests
    {
        [Fact]
        public void UnitsConvertWithinTheirTableAndTakePrefixes()
        {
            double result = 0;
            Assert.True(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable2, ArgumentReader.Prefixes, "mi", "km", 1.0, ref result, null));
            Assert.Equal(1.609344, result, 12);
            Assert.True(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable1, ArgumentReader.Prefixes, "lbm", "kg", 2.0, ref result, null));
            Assert.Equal(0.90718474, result, 12);
            Assert.True(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable11, ArgumentReader.Prefixes, "kibyte", "bit", 1.0, ref result, null));
            Assert.Equal(8192.0, result);
        }

        [Fact]
        public void UnknownUnitsAndPrefixedTimeUnitsAreNotFound()
        {
            double result = 42;
            Assert.False(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable2, ArgumentReader.Prefixes, "m", "kg", 1.0, ref result, null));
            Assert.False(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable3, null, "khr", "sec", 1.0, ref result, null));
            Assert.True(ArgumentReader.ConvertUnit(ArgumentReader.UnitTable3, null, "day", "hr", 1.5, ref result, null));
            Assert.Equal(36.0, result);
        }
    }
}
