/*
 * How a page is fitted: to the paper or to its printable area.
 */
namespace GrapeCity.Documents.Excel.PDF
{
    internal enum PageFitMode
    {
        FitToPaper,
        FitToPrintableArea,
    }
}
