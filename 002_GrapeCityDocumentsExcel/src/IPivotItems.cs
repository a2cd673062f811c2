using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents one or more <see cref="IPivotItem"/> object in a pivot table.
    /// </summary>
    public interface IPivotItems : IEnumerable<IPivotItem>
    {
        /// <summary>
        /// Gets the number of objects in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets an object from the collection.
        /// </summary>
        /// <param name="index">The index of the object.</param>
        IPivotItem this[int index] { get;}

        /// <summary>
        /// Gets a PivotItem from the collection by its name.
        /// </summary>
        /// <param name="name">The name of the item</param>
        IPivotItem this[string name] { get;}
  }
}
