using System;
using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // The header and footer codes job 008 prints with: "&P of &N" at the right of each footer and the
    // logo placeholder "&G" at the right of each header.
    public class HeaderFooterTextTests
    {
        private static readonly DateTime Now = new DateTime(2026, 12, 14, 5, 0, 0);

        [Fact]
        public void PageCodesAreReplacedAndThePictureIsReported()
        {
            bool picture;
            Assert.Equal("2 of 4", HeaderFooterText.Parse("&P of &N", 2, 4, "Sheet1", Now, out picture).Text);
            Assert.False(picture);

            HeaderFooterText logo = HeaderFooterText.Parse("&G", 1, 4, "Sheet1", Now, out picture);
            Assert.True(picture);
            Assert.Equal(string.Empty, logo.Text);

            // &P+n and &P-n shift the number; && is an ampersand; &A is the sheet name.
            Assert.Equal("Page 3 & Sheet1", HeaderFooterText.Parse("Page &P+1 && &A", 2, 4, "Sheet1", Now, out picture).Text);
            Assert.Equal("1", HeaderFooterText.Parse("&P-1", 2, 4, "Sheet1", Now, out picture).Text);
        }

        [Fact]
        public void StyleCodesSetTheFontAndLeaveNoText()
        {
            bool picture;
            HeaderFooterText text = HeaderFooterText.Parse("&L&\"Arial,Bold Italic\"&14Total&U!", 1, 1, null, Now, out picture);
            Assert.Equal("Total!", text.Text);
            Assert.Equal("Arial", text.FontName);
            Assert.Equal(14, text.FontSize);
            Assert.True(text.Bold);
            Assert.True(text.Italic);
            Assert.True(text.Underline);
        }
    }
}
