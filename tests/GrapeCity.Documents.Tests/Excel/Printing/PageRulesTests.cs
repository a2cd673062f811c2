using System;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.PDF;
using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // The page rules program 008 sets through PageSetup (rows 1:6 and 47, columns A:B and AH:AK
    // repeated, margins 20/20/20/0 in points, the logo at 120 x 100 at the right of the header,
    // "&P of &N" at the right of the footer), as the paginator and the page composer of the PDF
    // export apply them to a sheet built in memory (A1:AK47, rows 7:46 tall enough for two pages
    // down).
    public class PageRulesTests : IDisposable
    {
        private readonly string logo = Path.Combine(Directory.CreateTempSubdirectory("PageRules").FullName, "logo.png");

        public void Dispose() => Directory.Delete(Path.GetDirectoryName(this.logo), true);

        private PrintContext Sheet()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            for (int row = 0; row < 47; row++)
            {
                for (int column = 0; column < 37; column++)
                {
                    sheet.Range[row, column].Value = row * 100 + column;
                }
            }
            sheet.Range["7:46"].RowHeight = 30;
            IPageSetup setup = sheet.PageSetup;
            setup.PrintTitleRows = "$1:$6";
            setup.PrintTitleColumns = "$A:$B";
            setup.PrintTailRows = "$47:$47";
            setup.PrintTailColumns = "$AH:$AK";
            setup.TopMargin = 20;
            setup.LeftMargin = 20;
            setup.RightMargin = 20;
            setup.BottomMargin = 0;
            setup.RightFooter = "&P of &N";
            setup.RightHeader = "&G";
            // A 1 x 1 PNG: the picture is drawn at the size set, not at its own.
            File.WriteAllBytes(this.logo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            setup.RightHeaderPicture.Filename = this.logo;
            setup.RightHeaderPicture.Width = 120;
            setup.RightHeaderPicture.Height = 100;
            Assert.Equal(("$1:$6", "$A:$B", "$47:$47", "$AH:$AK"), (setup.PrintTitleRows, setup.PrintTitleColumns, setup.PrintTailRows, setup.PrintTailColumns));
            return new PrintContext((WorksheetImpl)sheet);
        }

        [Fact]
        public void TitlesAndTailsRepeatOnPagesThatLackThem()
        {
            var pages = PdfExporter.GetSheetPages(this.Sheet());

            Assert.True(pages.Select(p => p.PageContent.Range.Row).Distinct().Count() > 1);
            Assert.True(pages.Select(p => p.PageContent.Range.Column).Distinct().Count() > 1);
            foreach (PageInfo page in pages)
            {
                PageContentInfo content = page.PageContent;
                IRange body = content.Range;
                Assert.Equal(body.Row > 0 ? (0, 5) : (-1, -1), (content.TitleRowStart, content.TitleRowEnd));
                Assert.Equal(body.LastRow < 46 ? (46, 46) : (-1, -1), (content.TailRowStart, content.TailRowEnd));
                Assert.Equal(body.Column > 0 ? (0, 1) : (-1, -1), (content.TitleColumnStart, content.TitleColumnEnd));
                Assert.Equal(body.LastColumn < 33 ? (33, 36) : (-1, -1), (content.TailColumnStart, content.TailColumnEnd));
                PageSettings settings = page.PageSettings;
                Assert.Equal((20d, 20d, 20d, 0d), (settings.LeftMargin, settings.TopMargin, settings.RightMargin, settings.BottomMargin));
                Assert.Equal(pages.Count, page.PageCount);
            }
            // The bodies cover the sheet: every row and column is printed.
            Assert.Equal(46, pages.Max(p => p.PageContent.Range.LastRow));
            Assert.Equal(36, pages.Max(p => p.PageContent.Range.LastColumn));
        }

        [Fact]
        public void HeaderPictureAndFooterSitAtTheRightInPoints()
        {
            PrintContext context = this.Sheet();
            var pages = PdfExporter.GetSheetPages(context);
            PageInfo first = pages[0];
            var items = new PageComposer(context, false, first, 0, first.PageCount, false, false, null, false).Compose().f;

            PageSettings settings = first.PageSettings;
            RichTextNode picture = Assert.Single(items.OfType<PictureFillData>());
            Assert.Equal((settings.PaperWidth - 20 - 120, settings.HeaderMargin, 120d, 100d), (picture.Box.X, picture.Box.Y, picture.Box.Width, picture.Box.Height));
            var footer = Assert.Single(items.OfType<GrapeCity.Documents.Excel.ViewModel.RichTextRun>(), r => r.Text == $"1 of {pages.Count}");
            Assert.Equal((20d, settings.PaperWidth - 20), (footer.Box.X, footer.Box.Right));
        }
    }
}
