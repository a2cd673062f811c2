using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Model
{
    // The row spans a filter or a format covers: spans join when they touch, removal splits them,
    // and a window restricts them.
    public class RowSpanTests
    {
        [Fact]
        public void SpansJoinSplitAndRestrict()
        {
            var rows = new FilterRangeCollection();
            rows.p(10, 5);     // 10..14
            rows.p(2, 3);      // 2..4
            rows.p(5, 5);      // 5..9 joins both
            Assert.Equal(1, rows.g);
            Assert.Equal(13, rows.Count);

            var hidden = new FilterRangeCollection();
            hidden.p(6, 2);    // 6..7
            rows.aa(hidden);
            Assert.Equal(2, rows.g);
            Assert.Equal(new IndexRange { Start = 2, End = 6 }, rows[0]);
            Assert.Equal(new IndexRange { Start = 8, End = 15 }, rows[1]);

            var window = rows.ae();
            window.Restrict(3, 7); // 3..9
            Assert.Equal(5, window.Count);
            Assert.False(window.Equals(rows));
        }
    }
}
