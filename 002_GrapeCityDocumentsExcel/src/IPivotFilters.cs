using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of pivot table filters. 
    /// </summary>
    public interface IPivotFilters : IEnumerable<IPivotFilter>
    {
        /// <summary>
        /// Gets the number of objects in the collection. 
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets a pivot filter from the collection. 
        /// </summary>
        /// <param name="index">The index of the pivot filter.</param>
        IPivotFilter this[int index] { get;}

        /// <summary>
        /// Adds a new filter.
        /// </summary>
        /// <param name="type">The pivot field filter type.</param>
        /// <param name="value1">The value of the new filter.</param>
        /// <param name="value2">The value 2 of the new filter.</param>
        /// <param name="options">The options of the new filter.</param>
        IPivotFilter Add(PivotFilterType type, object value1 = null, object value2 = null, PivotFilterOptions options = null);
  }
}
