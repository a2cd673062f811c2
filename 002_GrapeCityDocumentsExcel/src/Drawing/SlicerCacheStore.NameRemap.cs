using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The slicer cache name map a sheet or template copy keeps while it runs (Worksheet2.NameMap,
    /// the template processor's pu): set before the copy, read as the slicer caches are cloned
    /// under new names, dropped after.
    /// </summary>
    internal partial interface ISlicerCacheNameMap
    {
        Dictionary<string, string> NameRemap { get; set; }

        Dictionary<string, string> pu { get => NameRemap; set => NameRemap = value; }
    }
}

namespace GrapeCity.Documents.Excel
{
    internal partial class SlicerCacheStore
    {
        /// <summary>The old slicer cache names to the new ones of the copy in progress; null when none runs.</summary>
        public Dictionary<string, string> NameRemap { get; set; }
    }
}
