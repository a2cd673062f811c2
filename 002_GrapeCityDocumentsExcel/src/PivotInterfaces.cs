namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A pivot cache of a workbook (IPivotTable.PivotCache, IPivotTables.Add); the code calls no member of it.
    /// </summary>
    public interface IPivotCache
    {
    }

    /// <summary>
    /// The calculated items of a pivot field (IPivotField.CalculatedItems); the code calls no member of it.
    /// </summary>
    public interface ICalculatedItems
    {
    }

    /// <summary>
    /// The pivot caches of a workbook (Workbook.PivotCaches); the code calls no member of it.
    /// </summary>
    public interface IPivotCaches
    {
    }
}
