namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell a custom function is being calculated for: its worksheet and its row and column
    /// (0-based).
    /// </summary>
    public interface ICalcContext
    {
        IWorksheet Worksheet { get; }

        int Row { get; }

        int Column { get; }
    }
}
