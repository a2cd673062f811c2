namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents an axis (the rows or the columns) of a PivotTable report.
    /// </summary>
    public interface IPivotAxis
    {
        /// <summary>
        /// Gets the lines (the row or column labels) of the axis.
        /// </summary>
        IPivotLines PivotLines { get; }
    }
}
