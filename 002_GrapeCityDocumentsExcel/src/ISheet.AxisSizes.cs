namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The row or column axis (RowModel) under the names the sheet model's range mapping and default
    /// sizes read it by.
    /// </summary>
    internal partial interface ISheet
    {
        /// <summary>The default column width in pixels, padding included (RowModel.HeightInPixels).</summary>
        double HeightInPixels { get; set; }

        /// <summary>
        /// The number of visible rows (columns) from start up to index: how far index lies from start
        /// counted in visible indexes only (negative when index lies before start).
        /// </summary>
        int GetVisibleOffset(int start, int index) => GetHeightOffset(index) - GetHeightOffset(start);

        /// <summary>Drops the outline levels of the rows (columns) index..index+count-1 (RowModel.ClearOutlineLevels).</summary>
        void ClearOutlineLevels(int index, int count);
    }
}
