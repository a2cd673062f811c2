using System.Collections;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of <see cref="ISlicer"/> objects in a workbook.
    /// </summary>
    public interface ISlicers : IEnumerable
    {
        /// <summary>
        /// Gets a <see cref="ISlicer"/> object from this collection.
        /// </summary>
        /// <param name="index">Index</param>
        ISlicer this[int index] { get; }

        /// <summary>
        /// Gets a <see cref="ISlicer"/> object from this collection.
        /// </summary>
        /// <param name="name">Slicer name</param>
        ISlicer this[string name] { get; }

        /// <summary>
        /// Gets the number of <see cref="ISlicer"/> objects in a collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds a <see cref="ISlicer"/> based on this cache.
        /// </summary>
        /// <param name="slicerDestination">the worksheet on which the slicer is to appear</param>
        /// <param name="name">the name of the new slicer</param>
        /// <param name="caption">the caption of the new slicer</param>
        /// <param name="top">the top edge of the slicer</param>
        /// <param name="left">the left edge of the slicer</param>
        /// <param name="width">the width of the slicer</param>
        /// <param name="height">the height of the slicer</param>
        ISlicer Add(IWorksheet slicerDestination, string name, string caption, double top, double left, double width, double height);

    }
}
