namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the filter on a pivot table.
    /// </summary>
    public interface IPivotFilter
    {
        /// <summary>
        /// Gets the data field that the report filter applies upon.
        /// </summary>
        IPivotField DataField { get;}

        /// <summary>
        /// Gets the description of the filter.
        /// </summary>
        string Description { get;}

        /// <summary>
        /// Gets the filter type.
        /// </summary>
        PivotFilterType FilterType { get;}

        /// <summary>
        /// Gets the name of the filter. 
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Gets the pivot field that the filter applies upon.
        /// </summary>
        IPivotField PivotField { get;}

        /// <summary>
        /// Gets the value of the specified filter. 
        /// </summary>
        object Value1 { get;}

        /// <summary>
        /// Gets the value 2 of the specified filter. 
        /// </summary>
        object Value2 { get;}

        /// <summary>
        /// Deletes an object. 
        /// </summary>
        void Delete();

        /// <summary>
        /// Specifies whether to consider the whole day in date filter.
        /// </summary>
        bool WholeDayFilter { get; set; }
  }
}
