namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Specifies how the text is split between lines.
    /// </summary>
    public enum SplitResult
    {
        /// <summary>
        /// All text didn't fit and must be split on separate lines.
        /// </summary>
        Split,

        /// <summary>
        /// All text fit within the maximum allowed lines.
        /// </summary>
        FitAll,

        /// <summary>
        /// The text could not be split into any MaximumAllowed lines.
        /// </summary>
        CannotSplit
    }
}
