namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook document under the letter the slicer cache facades (SheetTabSlicerAndSortFacades.cs) call before
    /// they read a cache's items and slicers.
    /// </summary>
    internal partial interface IWorkbookDocument
    {
        /// <summary>The pivot tables whose caches are marked refresh-on-load are built (SpreadsheetDocument).</summary>
        void RefreshTableBindings();

        /// <summary>The pending pivot refreshes done first, so the slicer caches read built tables.</summary>
        void asj() => RefreshTableBindings();
    }
}
