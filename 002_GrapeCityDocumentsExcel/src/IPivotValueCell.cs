namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the data field visible on the column and row. 
    /// </summary>
    public interface IPivotValueCell
    {
        /// <summary>
        /// Gets the pivot cell. 
        /// </summary>
        IPivotCell PivotCell { get;}

        /// <summary>
        /// Gets the value of the pivot cell. 
        /// </summary>
        object Value { get;}
  }
}
