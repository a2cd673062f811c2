namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the calculated field in a pivot table.
    /// </summary>
    public interface IPivotFormula
    {
        /// <summary>
        /// Gets the formula of the calculated field. 
        /// </summary>
        string Formula { get;}

        /// <summary>
        /// Gets or sets the index of the calculated field.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Gets the name of the calculated field. 
        /// </summary>
        string Name { get;}
  }
}
