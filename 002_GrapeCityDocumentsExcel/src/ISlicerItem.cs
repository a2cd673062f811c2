namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a slicer item in a workbook.
    /// </summary>
    public interface ISlicerItem
    {
        /// <summary>
        /// Gets the display text for the slicer item.
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this item is selected.
        /// </summary>
        bool Selected { get; set; }
    }
}
