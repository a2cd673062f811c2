using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of pivot tables that a slicer cache is connected to.
    /// </summary>
    public interface ISlicerPivotTables:IEnumerable
    {
        /// <summary>
        /// Gets a <see cref="IPivotTable"/> object in a collection by index.
        /// </summary>
        IPivotTable this[int index] { get; }

        /// <summary>
        /// Gets the number of <see cref="IPivotTable"/> objects associated with
        /// this <see cref="ISlicerPivotTables"/> collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Connects a <see cref="ISlicerCache"/> to the more <see cref="IPivotTable"/>.
        /// </summary>
        /// <param name="pivotTable">A <see cref="IPivotTable"/> object</param>
        void AddPivotTable(IPivotTable pivotTable);

        /// <summary>
        /// Deletes the connection between a <see cref="ISlicerCache"/> and a <see cref="IPivotTable"/>
        /// </summary>
        /// <param name="pivotTable">A <see cref="IPivotTable"/> object</param>
        void RemovePivotTable(IPivotTable pivotTable);
    }
}
