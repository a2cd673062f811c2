using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    /// <summary>A built sheet saved to PDF: the sizes and print options a user sets decide the pages.</summary>
    [Collection("programs")]
    public class SheetPdfLayoutTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("SheetPdfLayout").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void Save_Pdf_PagesFollowColumnWidthsRowHeightsHeadingsErrorsAndNumbers()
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
            sheet.Range["L12"].Formula = "=1/0";
            sheet.PageSetup.PrintErrors = PrintErrors.Dash;
            sheet.PageSetup.FirstPageNumber = 3;
            sheet.PageSetup.CenterFooter = "&P of &N";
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
            // Errors print as the page setup says.
            Assert.Contains("--", pages[7]);
            Assert.DoesNotContain("#DIV/0!", pages[7]);
            // The pages are numbered from the first page number set.
            Assert.Contains("3 of 8", pages[0]);
            Assert.Contains("10 of 8", pages[7]);
        }

        [Fact]
        public void Save_Pdf_DrawsAPictureOverItsCellsInItsBox()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Range["A1"].Value = "with a picture";
            // A 24 x 20 PNG laid over the cells right of the only value, at 144 x 120 points.
            var png = new GrapeCity.Documents.Imaging.GcBitmap(24, 20, true);
            var stream = new MemoryStream();
            png.SaveAsPng(stream);
            stream.Position = 0;
            sheet.Shapes.AddPicture("logo", stream, GrapeCity.Documents.Excel.Drawing.ImageType.PNG, 100, 20, 144, 120);
            var path = Path.Combine(_dir, "picture.pdf");
            workbook.Save(path);

            var doc = new EldeRaDocument();
            using var fs = File.OpenRead(path);
            doc.Load(fs);
            var image = Assert.Single(doc.GetImages());
            var box = Assert.Single(image.Locations).PageBounds.ToRect();
            // Stretched over its box, not drawn at the image's own size; the box spans the cells it
            // lies over, whose printed widths are their shown widths scaled as a column prints.
            var host = (GrapeCity.Documents.Excel.Drawing.IDrawingHost)(WorksheetImpl)sheet;
            double scale = host.GetColumnWidthInUnits(RenderTarget.Pdf, 1, 1, false) / host.GetColumnWidthInUnits(RenderTarget.Screen, 1, 1, false);
            Assert.Equal(144 * scale, box.Width, 1);
        }

        [Fact]
        public void CellFormat_ThePrintedPageReadsBordersColoursAndMerges()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            // A border given only a line style is drawn in the automatic colour, black.
            sheet.Range["B2"].Borders.LineStyle = BorderLineStyle.Thin;
            var border = sheet.Range["B2"].Borders[BordersIndex.EdgeTop].Color;
            Assert.Equal((0, 0, 0), (border.R, border.G, border.B));
            // A range's edge is its outer side alone; its inside lines are the edges between its cells.
            sheet.Range["A6:C8"].Borders[BordersIndex.EdgeBottom].LineStyle = BorderLineStyle.Double;
            sheet.Range["A6:C8"].Borders[BordersIndex.InsideVertical].LineStyle = BorderLineStyle.Dashed;
            Assert.Equal(BorderLineStyle.None, sheet.Range["A6"].Borders[BordersIndex.EdgeBottom].LineStyle);
            Assert.Equal(BorderLineStyle.Double, sheet.Range["B8"].Borders[BordersIndex.EdgeBottom].LineStyle);
            Assert.Equal(BorderLineStyle.Dashed, sheet.Range["B7"].Borders[BordersIndex.EdgeLeft].LineStyle);
            Assert.Equal(BorderLineStyle.None, sheet.Range["C7"].Borders[BordersIndex.EdgeRight].LineStyle);
            // A font colour set on a range is the one its text is drawn in.
            sheet.Range["A1"].Font.Color = System.Drawing.Color.Red;
            var font = sheet.Range["A1"].Font.Color;
            Assert.Equal((255, 0, 0), (font.R, font.G, font.B));
            // A number format's colour is the palette's: [Red] shows a negative number red.
            sheet.Range["C3"].Value = -5;
            sheet.Range["C3"].NumberFormat = "0;[Red]-0";
            var shown = sheet.Range["C3"].DisplayFormat.Font.Color;
            Assert.Equal((255, 0, 0), (shown.R, shown.G, shown.B));
            // Only cells of a merged area count as merged: text runs on over empty, unmerged cells.
            sheet.Range["D4:E5"].Merge();
            Assert.True(sheet.Range["E5"].MergeCells);
            Assert.False(sheet.Range["F5"].MergeCells);
        }

        [Fact]
        public void PrintedBlock_AMergedAreaShowsOnlyItsOutline()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Range["B2:D4"].Borders.LineStyle = BorderLineStyle.Thin;
            sheet.Range["B2:D4"].Merge();
            var block = new CellLayoutPass(false);
            block.LayoutCells(new PrintContext((WorksheetImpl)sheet), 0, 0, 5, 5, new PageSettings(), false, false, null, false);
            var items = ((ClippedGroupShape)block.GetPageViewModel()).Items;
            // Three cells on each side of the outline; the lines between the area's cells are gone.
            Assert.Equal(12, items.OfType<LineShape>().Count());
        }

        [Fact]
        public void Save_Pdf_PdfVersionIsWrittenWithAPointUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var workbook = new Workbook();
                workbook.Worksheets[0].Range["A1"].Value = "version";
                var options = new PdfSaveOptions { DocumentProperties = new DocumentProperties { PdfVersion = 1.7f } };
                var path = Path.Combine(_dir, "version.pdf");
                workbook.Save(path, options);
                byte[] head = new byte[8];
                using (var fs = File.OpenRead(path))
                {
                    fs.ReadExactly(head, 0, head.Length);
                }
                Assert.Equal("%PDF-1.7", System.Text.Encoding.ASCII.GetString(head));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
