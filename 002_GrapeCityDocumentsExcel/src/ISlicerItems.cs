using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of <see cref="ISlicerItem"/> objects in a workbook.
    /// </summary>
    public interface ISlicerItems : IEnumerable
    {        
        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets an <see cref="ISlicerItem"/> object from this collection.
        /// </summary>
        ISlicerItem this[int index] { get; }

        /// <summary>
        /// Gets an <see cref="ISlicerItem"/> object from this collection.
        /// </summary>
        /// <param name="name">A display text for a slicer item. </param>
        ISlicerItem this[string name] { get; }
    }
}
