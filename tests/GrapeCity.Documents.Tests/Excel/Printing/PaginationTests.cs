using System.Linq;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // The row/column fitting and print-title parsing that sheet pagination rests on (job 008:
    // rows 1:6 and 47, columns A:B and AH:AK repeated on each page).
    public class PaginationTests
    {
        // Rows 0..9 of 10 points; row 4 is left out of the grid (not printed).
        private static ColumnCellList Rows() =>
            new ColumnCellList(Enumerable.Range(0, 10).Where(i => i != 4).Select(i => new ColumnCell(i, 10)));

        [Fact]
        public void FindFitFillsAPageAndAlwaysTakesOneRow()
        {
            ColumnCellList rows = Rows();
            Assert.Equal((0, 2), rows.FindFit(0, 35, false).ToValueTuple());
            // A missing row is skipped: from row 4 the page starts at row 5.
            Assert.Equal((5, 6), rows.FindFit(4, 25, false).ToValueTuple());
            // A row larger than the page still makes a page of its own, unless strict.
            Assert.Equal((3, 3), rows.FindFit(3, 5, false).ToValueTuple());
            Assert.Equal((3, 2), rows.FindFit(3, 5, true).ToValueTuple());
            // Nothing left after the last row.
            Assert.Equal((-1, -1), rows.FindFit(10, 35, false).ToValueTuple());
            Assert.Equal(40, rows.GetSize(2, 6));
            Assert.Equal(40, rows.GetOffset(5));
            Assert.Equal(rows.Count, rows.IndexOf(10));
        }

        [Fact]
        public void TitleAddressesGiveIndexesAndSizes()
        {
            TitleRange rows = new TitleRange();
            rows.Parse("$1:$6", true, Rows());
            Assert.Equal((0, 5, 50.0), (rows.Start, rows.End, rows.Size));

            TitleRange columns = new TitleRange();
            columns.Parse("'Class 6'!$AH:$AK", false, null);
            Assert.Equal((33, 36), (columns.Start, columns.End));

            TitleRange tail = new TitleRange();
            tail.Parse("$47:$47", true, null);
            Assert.Equal((46, 46), (tail.Start, tail.End));

            TitleRange none = new TitleRange();
            none.Parse("", true, Rows());
            Assert.Equal((-1, -1, 0.0), (none.Start, none.End, none.Size));
        }
    }
}
