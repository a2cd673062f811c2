namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the item of the pivot field.
    /// </summary>
    public interface IPivotItem
    {
        /// <summary>
        /// Gets ot sets the formula that calculates the item in the PivotField.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        string Formula { get; set; }

        /// <summary>
        /// Gets or set the name of the item in the pivot table.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        string Name { get; set; }

        /// <summary>
        /// Gets an index that indicates the relative display position of the item in the PivotField.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        int Position { get; set; }

        /// <summary>
        /// Indicates whether Microsoft Excel displays details for the PivotItem in a PivotTable.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        bool ShowDetail { get; set; }

        /// <summary>
        /// Gets the name of the item in the source data.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        string SourceName { get;}

        /// <summary>
        /// Specify whether the pivotTable item is visible or not.
        /// </summary>
        /// <remarks>This setting is not applicable to the plot data item.</remarks>
        bool Visible { get; set; }
  }
}
