namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a line of a pivot table. 
    /// </summary>
    public interface IPivotLine
    {
        /// <summary>
        /// Gets the line type of the pivot line.
        /// </summary>
        PivotLineType LineType { get;}

        /// <summary>
        /// Gets the <see cref="IPivotLineCells"/> of the pivot line.
        /// </summary>
        IPivotLineCells PivotLineCells { get;}

        /// <summary>
        /// Gets the index of the specified PivotLine. 
        /// </summary>
        int Position { get;}
  }
}
