using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of calculated fields in a PivotTable.
    /// </summary>
    public interface IPivotFormulas : IEnumerable<IPivotFormula>
    {
        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets a PivotFormula object by index.
        /// </summary>
        /// <param name="index">the index of the PivotFormula object.</param>
        IPivotFormula this[int index] { get;}
  }
}
