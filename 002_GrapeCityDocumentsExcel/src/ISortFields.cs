namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the sort reference set.
    /// </summary>
    public interface ISortFields
    {
        /// <summary>
        /// Gets the sort reference by specified index.
        /// </summary>
        /// <param name="index">The index of the sorting reference.</param>
        ISortField this[int index] { get;}

        /// <summary>
        /// Adds a sorting. 
        /// </summary>
        void Add(ISortField sortField);

        /// <summary>
        /// Removes the sort from the collection 
        /// </summary>
        /// <param name="sortField">The <see cref="ISortField"/> to removed.</param>
        bool Remove(ISortField sortField);

        /// <summary>
        /// Gets the count of sorting. 
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Clears all sorting. 
        /// </summary>
        void Clear();
    }
}
