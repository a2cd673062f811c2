using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of <see cref="ISlicerCache" /> objects in a workbook.
    /// </summary>
    public interface ISlicerCaches:IEnumerable
    {
        /// <summary>
        /// Gets the count of <see cref="ISlicerCache"/> objects in a collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a <see cref="ISlicerCache"/> object from this collection.
        /// </summary>
        /// <param name="index">Index</param>
        ISlicerCache this[int index] { get; }

        /// <summary>
        /// Gets a <see cref="ISlicerCache"/> object from this collection.
        /// </summary>
        /// <param name="name">the name of the <see cref="ISlicerCache"/> to be returned</param>
        ISlicerCache this[string name] { get; }

        /// <summary>
        /// Adds a slicer cache to the slicer caches collection.
        /// </summary>
        /// <param name="source">The data source of the slicer cache.</param>
        /// <param name="sourceField">The name of the field to filter by.</param>
        /// <param name="name">The name of the new slicer cache.</param>
        ISlicerCache Add(object source, string sourceField, string name = null);
    }
}
