/*
 * Series kinds with gapped values, each secondary form one below its primary form: 2/3, 11/12 and
 * 21/22.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum AxisSeriesKind
    {
        None = 0,

        Stock_OHLC = 1,


        SecondaryLine = 2,

        PrimaryLine = 3,


        SecondaryOther = 11,

        PrimaryOther = 12,


        SecondaryArea = 21,

        PrimaryArea = 22,
    }
}
