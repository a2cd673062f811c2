namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a sort key that sorts by the cells' values (IRange.Sort's keys).
    /// </summary>
    public interface IValueSortField : ISortField
    {
        /// <summary>
        /// Gets or sets the order the values are sorted in.
        /// </summary>
        SortOrder SortOrder { get; set; }
    }
}
