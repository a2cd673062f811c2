using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.g002v
{
    /// <summary>A built sheet saved to PDF: the sizes and print options a user sets decide the pages.</summary>
    [Collection("programs")]
    public class SheetPdfLayoutTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("g002v").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void Save_Pdf_PagesFollowColumnWidthsRowHeightsAndHeadings()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            for (int row = 0; row < 12; row++)
            {
                for (int column = 0; column < 12; column++)
                {
                    sheet.Range[row, column].Value = $"c{column + 1}r{row + 1}";
                }
            }
            // Widths in characters and heights in points: three columns and six rows to a letter page.
            sheet.Range["A:L"].ColumnWidth = 25;
            sheet.Range["1:12"].RowHeight = 100;
            sheet.PageSetup.PrintHeadings = true;
            var path = Path.Combine(_dir, "sized.pdf");
            workbook.Save(path);

            var doc = new EldeRaDocument();
            using var fs = File.OpenRead(path);
            doc.Load(fs);
            string[] pages = doc.Pages.Select(p => p.GetText()).ToArray();
            Assert.Equal(8, pages.Length);
            // Down, then over: the second page holds rows 7 to 12 of the first three columns.
            Assert.Contains("c3r7", pages[1]);
            Assert.DoesNotContain("c4r7", pages[1]);
            Assert.Contains("c4r1", pages[2]);
            // The headings: the column letters over the cells and the row numbers beside them.
            Assert.Matches(@"\bD\b", pages[2]);
            Assert.Matches(@"\b12\b", pages[7]);
        }

        [Fact]
        public void Border_SetByLineStyleAlone_IsDrawnInTheAutomaticBlack()
        {
            var workbook = new Workbook();
            IRange cell = workbook.Worksheets[0].Range["B2"];
            cell.Borders.LineStyle = BorderLineStyle.Thin;
            var color = cell.Borders[BordersIndex.EdgeTop].Color;
            Assert.Equal((0, 0, 0), (color.R, color.G, color.B));
        }
    }
}
