using GrapeCity.Documents.Excel.Expressions;
using Xunit;

namespace GrapeCity.Documents.Tests.e002b
{
    public class FormulaSyntaxTests
    {
        // A sheet name is quoted when it is no plain identifier or when it reads as an A1 or R1C1
        // reference; the sheet's limits (XFD columns, 1048576 rows) decide what still reads as one.
        [Theory]
        [InlineData("Sheet1", false)]
        [InlineData("Data_2024", false)]
        [InlineData("XFE1", false)]
        [InlineData("A1048577", false)]
        [InlineData("A1", true)]
        [InlineData("xfd1048576", true)]
        [InlineData("R1C1", true)]
        [InlineData("RC", true)]
        [InlineData("R[2]C[-1]", true)]
        [InlineData("Q1 2024", true)]
        [InlineData("2019", true)]
        [InlineData("Bob's", true)]
        public void QuotesSheetNamesThatAreNoPlainNames(string name, bool quoted)
        {
            Assert.Equal(quoted, Reference.IsRequiredQuote(name));
        }

        // The workbook part written before a sheet name: by name, by file path and by web address.
        [Fact]
        public void WritesWorkbookPrefixes()
        {
            Assert.Equal("[Book1.xlsx]", WorkbookReference.FromName("Book1.xlsx").ToString());
            var web = WorkbookReference.FromUri("https://example.com/dir/Book%201.xlsx");
            Assert.Equal(("Book 1.xlsx", "https://example.com/dir"), (web.Name, web.BaseUri));
            Assert.Equal("https://example.com/dir/[Book 1.xlsx]", web.ToString());
            Assert.Equal(WorkbookReference.FromName("BOOK1.XLSX"), WorkbookReference.FromName("book1.xlsx"));
        }
    }
}
