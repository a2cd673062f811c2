/*
 * Gives every chart part the same fixed key, ignoring all its arguments.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class ChartSpaceKeyProvider
    {
        public static object GetChartSpaceKey(IPackageEntry part, Worksheet2 sheet, IPackage package)
        {
            return "chartspace";
        }
    }
}
