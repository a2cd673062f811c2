using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Resources;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // The licence notices the PDF pages carry (job 008 runs without a key): every placeholder
    // is filled from the US market's values in MarketStrings, and a message without
    // placeholders is unchanged.
    public class MessageTextTests
    {
        [Fact]
        public void FillsEveryPlaceholderFromTheMarketStrings()
        {
            Assert.Equal("Unlicensed copy of " + MarketStrings.UsProductFullName + " (" + MarketStrings.UsProductShortName
                + ", " + MarketStrings.UsCompany + "). Contact " + MarketStrings.UsMail + ", " + MarketStrings.UsPhoneNumber
                + " or " + MarketStrings.UsPurchaseLink + ".",
                avj.a("Unlicensed copy of {ProductFullName} ({ProductShortName}, {Company}). Contact {Mail}, {PhoneNumber} or {PurchaseLink}."));
            Assert.Equal("no placeholders", avj.a("no placeholders"));
            Assert.Null(avj.a(null));
        }
    }
}
