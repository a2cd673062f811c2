using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.SlicerCache
{
    /// <summary>
    /// A slicer cache definition (slicerCacheDefinition): its name, source name, the pivot tables
    /// it serves, its tabular item data and its extensions; parts left null are not written.
    /// </summary>
    internal class SlicerCacheDefinitionElement
    {
        public string Name { get; set; }

        public string SourceName { get; set; }

        public SlicerCachePivotTablesElement PivotTables { get; set; }

        public SlicerCacheDataElement Data { get; set; }

        public SlicerCacheExtListElement ExtensionList { get; set; }
    }

    /// <summary>
    /// The data of a slicer cache (data): its tabular item list.
    /// </summary>
    internal class SlicerCacheDataElement
    {
        public TabularSlicerCacheElement Tabular { get; set; }
    }

    /// <summary>
    /// The extension list of a slicer cache (extLst).
    /// </summary>
    internal class SlicerCacheExtListElement
    {
        public List<SlicerCacheExtElement> Extensions { get; set; }
    }

    /// <summary>
    /// One extension of a slicer cache (ext): a table slicer cache or the hide-items-with-no-data
    /// setting; one of the two is set.
    /// </summary>
    internal class SlicerCacheExtElement
    {
        public TableSlicerCacheElement TableSlicerCache { get; set; }

        public HideItemsWithNoDataElement HideItemsWithNoData { get; set; }
    }
}
