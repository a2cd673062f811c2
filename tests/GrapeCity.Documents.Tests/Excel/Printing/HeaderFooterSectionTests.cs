using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // A loaded sheet's header and footer texts come as one string with &L, &C and &R sections; the
    // page setup splits them before the footer's "&P of &N" is printed at the right.
    public class HeaderFooterSectionTests
    {
        [Fact]
        public void SectionsAreSplitAndOtherCodesStay()
        {
            Assert.Equal(new[] { "Left", "&A", "&P of &N" }, HeaderFooterText.SplitSections("&LLeft&C&A&R&P of &N"));
            // Text before any section code is centred; && stays an ampersand of its section.
            Assert.Equal(new string[] { null, "Page &P && more", null }, HeaderFooterText.SplitSections("Page &P && more"));
            Assert.Equal(new string[] { null, null, "&G" }, HeaderFooterText.SplitSections("&R&G"));
            Assert.Equal(new string[3], HeaderFooterText.SplitSections(null));
        }
    }
}
