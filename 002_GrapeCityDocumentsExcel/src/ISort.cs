namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the sort settings.
    /// </summary>
    public interface ISort
    {
        /// <summary>
        /// Gets or sets the range of the sorted target.
        /// </summary>
        /// <remarks>If the last row or column in the range contains an empty cell, the last line is ignored. 
        /// Specify the targeted area excluding the empty row.</remarks>
        IRange Range { get; set; }

        /// <summary>
        /// Gets or sets whether to sdistinguish between uppercase and lowercase sorting is in effect.
        /// </summary>
        bool MatchCase { get; set; }

        /// <summary>
        /// Gets or sets whether to sort up and down or horizontally.
        /// </summary>
        SortOrientation Orientation { get; set; }

        /// <summary>
        /// Gets the sort references set.
        /// </summary>
        ISortFields SortFields { get;}

        /// <summary>
        /// Gets or sets whether the top row is header.
        /// </summary>
        bool Header { get; set; }

        /// <summary>
        /// Applies the sort settings to the reference range.
        /// </summary>
        void Apply();
    }
}
