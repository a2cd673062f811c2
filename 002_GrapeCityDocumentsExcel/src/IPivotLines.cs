using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of PivotLine objects in a table. 
    /// </summary>
    public interface IPivotLines : IEnumerable<IPivotLine>
    {
        /// <summary>
        /// Gets the number of objects in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets the PivotLine by Index. 
        /// </summary>
        /// <param name="index">The index of the PivotLine object.</param>
        IPivotLine this[int index] { get;}
  }
}
