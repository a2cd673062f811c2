using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // A loaded sheet's print titles come as one defined name (Print_Titles: rows and columns in one
    // list), its header pictures with a VML size and bare bytes; the page setup reads them so.
    public class PrintAreaTextTests
    {
        [Fact]
        public void PrintTitlesSplitIntoRowsAndColumns()
        {
            Assert.Equal("$1:$2", PrintAreaText.SelectAreas("=Sheet1!$1:$2,Sheet1!$A:$B", true));
            Assert.Equal("$A:$B", PrintAreaText.SelectAreas("=Sheet1!$1:$2,Sheet1!$A:$B", false));
            // A quoted sheet name may hold a comma.
            Assert.Equal("$3:$4", PrintAreaText.SelectAreas("='My, Sheet'!$3:$4", true));
            Assert.Null(PrintAreaText.SelectAreas("='My, Sheet'!$3:$4", false));
            // Print_Area keeps every area, without its sheet name.
            Assert.Equal("$A$1:$D$20,$F$1:$G$5", PrintAreaText.SelectAreas("=Sheet1!$A$1:$D$20,Sheet1!$F$1:$G$5", null));
            Assert.Null(PrintAreaText.SelectAreas("=Sheet1!$A$1:$D$20", true));
            Assert.Null(PrintAreaText.SelectAreas(null, null));
        }

        [Fact]
        public void VmlLengthsAreReadInPoints()
        {
            Assert.Equal(86.25, PrintAreaText.ToPoints(86.25, "pt"), 6);
            Assert.Equal(72, PrintAreaText.ToPoints(1, "in"), 6);
            Assert.Equal(72, PrintAreaText.ToPoints(2.54, "cm"), 6);
            Assert.Equal(75, PrintAreaText.ToPoints(100, "px"), 6);
            Assert.Equal(1, PrintAreaText.ToPoints(12700, ""), 6);
        }

        [Fact]
        public void PictureTypeByNameOrBytes()
        {
            Assert.Equal(ImageType.JPG, PrintAreaText.GetImageType("logo.JPEG", null));
            Assert.Equal(ImageType.PNG, PrintAreaText.GetImageType(null, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A }));
            Assert.Equal(ImageType.JPG, PrintAreaText.GetImageType(null, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }));
            Assert.Equal(ImageType.GIF, PrintAreaText.GetImageType(null, System.Text.Encoding.ASCII.GetBytes("GIF89a")));
            Assert.Equal(ImageType.SVG, PrintAreaText.GetImageType(null, System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><svg xmlns=\"http://www.w3.org/2000/svg\"/>")));
            Assert.Equal(ImageType.Unknown, PrintAreaText.GetImageType(null, new byte[] { 1, 2 }));
        }
    }
}
