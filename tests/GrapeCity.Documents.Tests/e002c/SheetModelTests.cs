using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.e002c
{
    public class SheetModelTests
    {
        private static string Spans(CellRefSet set) => string.Join(" ", set.Select(s => s.iux + "-" + s.iuy));

        // Hidden rows and the rows of a region follow inserted and deleted rows: spans after the
        // place move, a span across it is cut (insert) or shrinks (delete), touching spans join.
        [Fact]
        public void RowSetsFollowInsertedAndDeletedRows()
        {
            CellRefSet set = new CellRefSet();
            set.p(0, 5);
            set.p(10, 5);
            set.p(5, 1);
            Assert.Equal("0-6 10-15", Spans(set));
            set.j(3, 2);
            Assert.Equal("0-3 5-8 12-17", Spans(set));
            set.m(0, 4);
            Assert.Equal("1-4 8-13", Spans(set));
            set.y(9, 2);
            Assert.Equal("1-4 8-9 11-13", Spans(set));
            Assert.Equal(6, set.Count);
            Assert.True(set.c(1, 3));
            Assert.False(set.c(4, 4));
            Assert.Null(set.c(0, 3));
            CellRefSet all = new CellRefSet();
            all.p(0, 20);
            all.aa(set);
            Assert.Equal("0-1 4-8 9-11 13-20", Spans(all));
            Assert.Equal(1, set.a(9));
            Assert.False(set.b(9));
        }

        // The built-in number formats stand by id (index = id - 1) as the style sheet loads them;
        // a culture with another currency writes its own codes for the currency ids.
        [Fact]
        public void BuiltInFormatsStandByIdWithTheCulturesCurrency()
        {
            FormatContext invariant = FormatContext.e;
            Assert.Equal("0.00", invariant.cp[1]);
            Assert.Equal("m/d/yyyy", invariant.StandardFormats[13]);
            Assert.Equal("h:mm AM/PM", invariant.StandardFormats[17]);
            Assert.Equal("@", invariant.cp[48]);
            Assert.Null(invariant.cp[26]);
            Assert.StartsWith("\"$\"#,##0.00_)", invariant.cp[6]);
            Assert.Null(invariant.CustomFormatCodes);

            Assert.Same(invariant, FormatContext.d(CultureInfo.InvariantCulture));
            FormatContext german = FormatContext.b("de-DE");
            Assert.Same(german, FormatContext.d(new CultureInfo("de-DE")));
            Assert.Contains("\"€\"", german.CustomFormatCodes[7]);
            Assert.Equal(german.cp[6], german.CustomFormatCodes[7]);
            Assert.Equal(",", german.i.DecimalSeparator);
            Assert.False(german.ck);
            FormatContext japanese = FormatContext.b("ja-JP");
            Assert.True(japanese.ck && japanese.co);
            Assert.Equal(FormatContext.LanguageCodeId.ja_JP, japanese.cl);
            Assert.Equal(".", invariant.i.DecimalSeparator);
        }
    }
}
