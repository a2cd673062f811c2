using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of tabs at the bottom of the window corresponding to a sheet in the workbook.
    /// </summary>
    public interface ISheetTabs : IEnumerable<ISheetTab>
    {
        /// <summary>
        /// Returns the number of items in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets a single ISheetTab object from the collection.
        /// </summary>
        /// <param name="index">Index of a specified worksheet.</param>
        ISheetTab this[int index] { get;}

        /// <summary>
        /// Gets a single ISheetTab object from the collection.
        /// </summary>
        /// <param name="name">Name of a specified worksheet.</param>
        ISheetTab this[string name] { get;}
  }
}
