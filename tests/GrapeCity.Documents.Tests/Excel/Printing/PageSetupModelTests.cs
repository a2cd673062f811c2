/*
 * Sets margins, orientation and header/footer text through the public page setup, then reads them
 * back from the sheet's own print model in the units and encoded forms the file writers use.
 */
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    /// <summary>A page setup set through IWorksheet.PageSetup is kept in the sheet's own print setup, which the file writers read.</summary>
    public class PageSetupModelTests
    {
        [Fact]
        public void PageSetup_Set_ReachesTheSheetsPrintSetup()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.PageSetup.LeftMargin = 36;
            sheet.PageSetup.TopMargin = 144;
            sheet.PageSetup.Orientation = PageOrientation.Landscape;
            sheet.PageSetup.CenterFooter = "Page &P";
            sheet.PageSetup.FirstPage.RightHeader.Text = "First";

            IPageSetup2 model = ((WorksheetImpl)sheet).SheetDataAccess.PrintSetup;
            // Margins come back in inches: 36 points / 72 = 0.5 and 144 / 72 = 2.0.
            Assert.Equal(0.5, model.zi.Left, 6);
            Assert.Equal(2.0, model.zi.Top, 6);
            Assert.Equal(PageOrientation2.Landscape, model.zj.Orientation);
            // The centre footer is stored as one string, with the &C section prefix put in front
            // of the text.
            Assert.Equal("&CPage &P", model.zk.OddFooter);
            Assert.Equal("&RFirst", model.zk.FirstHeader);
        }
    }
}
