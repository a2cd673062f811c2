namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Provides options for shrinking text.
    /// </summary>
    public interface IShrinkToFitSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the text should be shrinked when it has the wrapping option.
        /// </summary>
        bool CanShrinkToFitWrappedText { get; set; }

        /// <summary>
        /// Gets or sets the minimum font size.
        /// </summary>
        double MinimumFont { get; set; }

        /// <summary>
        /// Gets or sets the ellipsis settings.
        /// </summary>
        /// <remarks>This property typically has the value of "..." (three dots).</remarks>
        string Ellipsis { get; set; }
    }
}
