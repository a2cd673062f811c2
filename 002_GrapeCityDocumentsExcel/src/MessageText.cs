using System.Text;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Fills in the product placeholders of the library's messages (exception texts, the
    /// licence notices and watermarks): {ProductFullName}, {ProductShortName}, {Company}, {Mail},
    /// {PhoneNumber} and {PurchaseLink} take the US market's values from MarketStrings.
    /// A null message gives null.
    /// </summary>
    internal static class avj
    {
        public static string a(string message)
        {
            if (string.IsNullOrEmpty(message) || message.IndexOf('{') < 0)
            {
                return message;
            }
            StringBuilder text = new StringBuilder(message);
            text.Replace("{ProductFullName}", MarketStrings.UsProductFullName);
            text.Replace("{ProductShortName}", MarketStrings.UsProductShortName);
            text.Replace("{Company}", MarketStrings.UsCompany);
            text.Replace("{Mail}", MarketStrings.UsMail);
            text.Replace("{PhoneNumber}", MarketStrings.UsPhoneNumber);
            text.Replace("{PurchaseLink}", MarketStrings.UsPurchaseLink);
            return text.ToString();
        }
    }
}
