namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a cell linked form control with a numerical value, and has a Min, Max and SmallChange property.
    /// </summary>
    public interface IRangeBase : ICellLinkControl<int>
    {

        /// <summary>
        /// Gets or sets the maximum value that can be returned, in range [0-30000].
        /// </summary>
        int Max { get; set; }

        /// <summary>
        /// Gets or sets the minimum value that can be returned, in range [0-30000].
        /// </summary>
        int Min { get; set; }

        /// <summary>
        /// Gets or sets the amount by which the value changes when the up or down arrow is pressed, in range [1-30000].
        /// </summary>
        int SmallChange { get; set; }
    }
}
