using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of the pivot fields .The PivotFields collection contains all the 
    /// fields for a PivotTable report. The collection can be either all the fields in a pivot cache or 
    /// just the visible fields in the pivot table.
    /// </summary>
    public interface IPivotFields : IEnumerable<IPivotField>
    {
        /// <summary>
        /// Returns the number of objects in the collection. 
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets the pivotfield in a specified index. 
        /// </summary>
        /// <param name="index">The index of the pivot field.</param>
        IPivotField this[int index] { get;}

        /// <summary>
        /// Gets the pivotfield in the specified name. 
        /// </summary>
        /// <param name="name">The name of the pivot field.</param>
        IPivotField this[string name] { get;}
  }
}
