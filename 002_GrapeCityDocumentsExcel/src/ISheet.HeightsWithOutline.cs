namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One more of the axis's run collections RowModel (its implementer) has, under RowModel's
    /// name: the sizes with the rows to be fitted worked out first (HeightsWithOutline; the letter
    /// ar the sheet writer said). WorksheetPart marks its runs as boundaries of the rows it writes.
    /// </summary>
    internal partial interface ISheet
    {
        AnchorCollection<double> HeightsWithOutline { get; }
    }
}
