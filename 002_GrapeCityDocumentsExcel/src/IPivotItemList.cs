using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of the value that are currently displayed in the pivot lines.
    /// </summary>
    public interface IPivotItemList : IEnumerable<IPivotItem>
    {
        /// <summary>
        /// Gets the number of objects in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets a PivotItem by index.
        /// </summary>
        /// <param name="field">the Index of the PivotItem object.</param>
        IPivotItem this[int field] { get;}
  }
}
