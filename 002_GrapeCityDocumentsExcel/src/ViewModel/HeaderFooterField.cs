/*
 * Fields a header or footer can show, from None (0) through Time (7).
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum HeaderFooterField
    {
        None,

        PageNumber,

        PageCount,

        TwoDimensionPageNumber,

        CurrentOfTotal,

        DateTime,

        Date,

        Time
    }
}
