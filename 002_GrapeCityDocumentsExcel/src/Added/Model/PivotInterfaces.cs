namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the memory cache of a PivotTable report: the copy of the source data the
    /// PivotTables built on it read.
    /// </summary>
    public interface IPivotCache
    {
        /// <summary>
        /// Creates a PivotTable report based on this cache.
        /// </summary>
        /// <param name="TableDestination">The cell in the upper-left corner of the PivotTable report's destination range.</param>
        /// <param name="TableName">The name of the new PivotTable report.</param>
        IPivotTable CreatePivotTable(IRange TableDestination, string TableName = null);

        /// <summary>
        /// Refreshes the cache from its source data, and the PivotTables based on it.
        /// </summary>
        void Refresh();
    }

    /// <summary>
    /// Represents the calculated items of a pivot field (items computed by a formula over the
    /// field's other items).
    /// </summary>
    public interface ICalculatedItems
    {
        /// <summary>
        /// Gets the number of calculated items.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a calculated item by its index.
        /// </summary>
        IPivotItem this[int index] { get; }

        /// <summary>
        /// Gets a calculated item by its name.
        /// </summary>
        IPivotItem this[string name] { get; }

        /// <summary>
        /// Adds a calculated item to the field.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <param name="formula">The formula of the item, e.g. "=Apple*2".</param>
        IPivotItem Add(string name, string formula);
    }

    /// <summary>
    /// Represents the pivot caches of a workbook.
    /// </summary>
    public interface IPivotCaches
    {
        /// <summary>
        /// Gets the number of pivot caches.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a pivot cache by its index.
        /// </summary>
        IPivotCache this[int index] { get; }

        /// <summary>
        /// Creates a pivot cache over source data (a range, or a table).
        /// </summary>
        /// <param name="SourceData">The data the cache is built from.</param>
        IPivotCache Create(object SourceData);
    }
}
