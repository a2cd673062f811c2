using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The style compaction of the workbook's style host (SpreadsheetDocument.Events), the styles'
    /// counterpart of the shared strings' RemapIndexes that runs before it in Compact and before a
    /// package save.
    /// </summary>
    internal static class WorkbookContextStyles
    {
        /// <summary>
        /// Frees the cell formats no cell, row or column of any sheet shows (the ids the sheets'
        /// style stores hold; format 0 and the named styles' formats stay), and with them the fonts,
        /// fills, borders and (purgeNumberFormats) number formats only they used
        /// (StyleSheet.PurgeUnusedStyles; force: those are reclaimed even when no cell format was
        /// freed). The sheets then forget the formats they kept by id, as a freed id may be given
        /// to another format.
        /// </summary>
        public static void als(this WorkbookContext context, bool purgeNumberFormats, bool force)
        {
            HashSet<int> used = new HashSet<int> { 0 };
            List<IWorksheetOperations> stores = new List<IWorksheetOperations>();
            foreach (Worksheet2 sheet in context.Workbook.Worksheets2)
            {
                IWorksheetOperations store = sheet.Charts;
                if (store == null)
                {
                    continue;
                }
                stores.Add(store);
                foreach (RowSpan<int> band in store.GetIndices())
                {
                    foreach (RangeEntry<int> run in band)
                    {
                        used.Add(run.Value);
                    }
                }
                foreach (RangeEntry<int> run in store.GetIndexRanges())
                {
                    used.Add(run.Value);
                }
                foreach (RangeEntry<int> run in store.GetIndexRangeList())
                {
                    used.Add(run.Value);
                }
            }
            used.Remove(-1);
            context.sr.PurgeUnusedStyles(used, purgeNumberFormats, force);
            foreach (IWorksheetOperations store in stores)
            {
                store.ResetLayout();
            }
        }
    }
}
