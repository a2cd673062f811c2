namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the sort reference.
    /// </summary>
    public interface ISortField
    {
        /// <summary>
        /// Gets the sorted reference regardless of whether the addresses is row number or column number.
        /// </summary>
        IRange Key { get;}

        /// <summary>
        /// Gets or sets the priority in the sort order.
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// Gets the sort condition. 
        /// </summary>
        SortOnType SortOn { get; }
    }
}
