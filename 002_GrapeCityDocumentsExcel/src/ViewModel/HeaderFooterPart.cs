/*
 * Selects the Header (0) or the Footer (1) part.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum HeaderFooterPart
    {
        Header,
        Footer
    }
}
