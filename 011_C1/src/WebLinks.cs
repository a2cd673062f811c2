/// <summary>
/// Exposes fixed web address strings as get-only static properties set once by their initializers;
/// the two get-started properties hold identical text.
/// </summary>
internal static class WebLinks
{
    public static string GetStartedUrl { get; } = "https://developer.soldenix.com/veltenor/get-started/";
    public static string GetStartedUrlSecondary { get; } = "https://developer.soldenix.com/veltenor/get-started/";
    public static string PricingUrl { get; } = "http://developer.soldenix.com/veltenor/pricing";
    public static string OnlineLicenseUrl { get; } = "http://developer.soldenix.com/veltenor/docs/license/online-license/overview.html";
    public static string FaqUrl { get; } = "https://developer.soldenix.com/sales/veltenor-faq/";
}
