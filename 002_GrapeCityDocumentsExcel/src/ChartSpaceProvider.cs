/*
 * Returns the fixed name "chartspace" whatever part, worksheet and package are passed in.
 */
namespace GrapeCity.Documents.Excel
{
    static class ChartSpaceProvider
    {
        public static object GetChartSpaceName(PackagePart part, Worksheet worksheet, OutputPackage package)
        {
            return "chartspace";
        }
    }
}
