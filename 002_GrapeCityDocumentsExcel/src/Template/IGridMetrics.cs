/*
 * Grid position with a fixed minimum row and column, and a settable current row, column and level.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IGridMetrics
    {
        int MinRow { get; }

        int Row { get; set; }

        int MinColumn { get; }

        int Column { get; set; }

        int Level { get; set; }
    }
}
