namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of ranges.
    /// </summary>
    public interface IRangeProvider
    {
        /// <summary>
        /// Gets the IRange pointed to by the specified cell reference.
        /// </summary>
        /// <param name="reference">A reference to the cell or range of cells in the chart tab.</param>
        IRange this[string reference] { get; }

        /// <summary>
        /// Gets the IRange pointed to by the specified cell reference.
        /// </summary>
        /// <param name="row">The first row index of the specified range.</param>
        /// <param name="column">The first column index  of the specified range.</param>
        IRange this[int row, int column] { get; }

        /// <summary>
        /// Gets the IRange pointed to by the specified cell reference.
        /// </summary>
        /// <param name="row">The first row index of the specified range.</param>
        /// <param name="column">The first column index  of the specified range.</param>
        /// <param name="rowCount">The number of rows of the specified range.</param>
        /// <param name="columnCount">The number of columns of the specified range.</param>
        IRange this[int row, int column, int rowCount, int columnCount] { get; }

    }
}
