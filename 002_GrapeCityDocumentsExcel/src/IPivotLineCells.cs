using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents individual cells in a PivotLine.
    /// </summary>
    public interface IPivotLineCells : IEnumerable<IPivotCell>
    {
        /// <summary>
        /// Gets the number of objects in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets the PivotCell by Index. 
        /// </summary>
        /// <param name="index">The index of the PivotCell.</param>
        IPivotCell this[int index] { get;}
  }
}
