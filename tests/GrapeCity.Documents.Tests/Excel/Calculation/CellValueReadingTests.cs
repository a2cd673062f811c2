using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    // How the conditional formats, validations and filters read a value: as a number, a logical
    // or the text of a special value.
    public class CellValueReadingTests
    {
        [Fact]
        public void ValuesReadAsNumbersLogicalsAndTexts()
        {
            FormatContext invariant = FormatContext.e;
            Assert.Equal(1000d, CellValueConverter.b("1,000", invariant));
            Assert.Equal(1d, CellValueConverter.b(true, invariant));
            Assert.Null(CellValueConverter.b("abc", invariant));
            Assert.True(double.IsNaN(CellValueConverter.ToNumber("abc", invariant)));
            Assert.Equal(true, CellValueConverter.ToLogical("true"));
            Assert.Equal(false, CellValueConverter.ToLogical(0d));
            Assert.Null(CellValueConverter.ToLogical("yes"));
            Assert.Equal("#DIV/0!", CellTextFormatter.Format(CalcError.Div0, invariant));
            Assert.Equal("FALSE", CellTextFormatter.Format(false, invariant));
            Assert.Equal("0.3", CellTextFormatter.Format(0.1 + 0.2, invariant));
        }

        // A text that is no whole number reads as no integer, not as an error.
        [Fact]
        public void TextThatIsNoWholeNumberReadsAsNoInteger()
        {
            Assert.Equal(12, ObjectConverter.ToNullableInt("12"));
            Assert.Null(ObjectConverter.ToNullableInt("abc"));
            Assert.Null(ObjectConverter.ToNullableInt("1.5"));
            Assert.Null(ObjectConverter.ToNullableInt("99999999999"));
        }

        // A date serial, as a date validation reads its bounds, is rounded to the nearest second.
        [Fact]
        public void DateSerialsRoundToTheNearestSecond()
        {
            Assert.Equal(new System.DateTime(2023, 3, 15), OleDateConverter.ToDateTimeRounded(45000 + 0.4 / 86400));
            Assert.Equal(new System.DateTime(2023, 3, 15, 0, 0, 1), OleDateConverter.ToDateTimeRounded(45000 + 0.6 / 86400));
        }
    }
}
