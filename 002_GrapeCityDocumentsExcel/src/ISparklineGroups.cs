using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of the Sparkline Groups of the range.
    /// </summary>
    public interface ISparklineGroups : IEnumerable
    {
        /// <summary>
        /// Gets the number of <see cref="ISparklineGroup"/> objects.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the <see cref="ISparklineGroup"/> by index.
        /// </summary>
        /// <param name="index">Index of the <see cref="ISparklineGroup"/> object</param>
        ISparklineGroup this[int index] { get; }

        /// <summary>
        /// Adds an <see cref="ISparklineGroup"/> object to the collection.
        /// </summary>
        /// <param name="type">The type of the sparkline group.</param>
        /// <param name="sourceData">The source data of the sparkline group.</param>
        ISparklineGroup Add(SparkType type, string sourceData);

        /// <summary>
        /// Clears all groups from this collection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Deletes the Sparkline Group of the range.
        /// </summary>
        void ClearGroups();

        /// <summary>
        /// Group the sparklines in the range.
        /// </summary>
        /// <param name="Location">Specify the location that to group or range to group.(Optional)</param>
        void Group(IRange Location = null);

        /// <summary>
        /// Ungroup the sparklines in the range.
        /// </summary>
        void Ungroup();
    }
}
