using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.SlicerCache
{
    /// <summary>The pivot tables a slicer cache serves (pivotTables): one entry a pivot table, in order.</summary>
    internal class SlicerCachePivotTablesElement
    {
        public List<SlicerCachePivotTableElement> Items { get; set; }
    }

    /// <summary>A pivot table a slicer cache serves (pivotTable): the sheet it stands on (tabId) and its name.</summary>
    internal class SlicerCachePivotTableElement
    {
        public ElementModel TabId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// The items of a slicer cache over a pivot cache field (tabular): the pivot cache (pivotCacheId),
    /// the sort order, whether custom lists sort (customListSort) and missing items show
    /// (showMissing), how items without data are shown (crossFilter) and the items. The flags hold
    /// the attribute text, null when it is the default.
    /// </summary>
    internal class TabularSlicerCacheElement
    {
        public ElementModel PivotCacheId { get; set; }

        public string SortOrder { get; set; }

        public string CustomListSort { get; set; }

        public string ShowMissing { get; set; }

        public string CrossFilter { get; set; }

        public TabularItemsElement Items { get; set; }
    }

    /// <summary>The items of a tabular slicer cache (items): their count and the items in order.</summary>
    internal class TabularItemsElement
    {
        public ElementModel Count { get; set; }

        public List<TabularItemElement> Items { get; set; }
    }

    /// <summary>
    /// An item of a tabular slicer cache (i): the index of its pivot cache item (x), whether it is
    /// selected (s) and whether it has no data (nd); the flags hold the attribute text, null when it
    /// is the default.
    /// </summary>
    internal class TabularItemElement
    {
        public ElementModel Index { get; set; }

        public string Selected { get; set; }

        public string NoData { get; set; }
    }

    /// <summary>
    /// A slicer cache over a table column (x15:tableSlicerCache): the table (tableId), the column
    /// (column), the sort order and how items without data are shown (crossFilter).
    /// </summary>
    internal class TableSlicerCacheElement
    {
        public ElementModel TableId { get; set; }

        public ElementModel Column { get; set; }

        public string SortOrder { get; set; }

        public string CrossFilter { get; set; }
    }
}
