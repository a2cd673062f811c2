namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The panes of a sheet's window (IWorksheet.Panes) over the sheet's view settings; the code calls no member of
    /// IPanes, so it holds only the sheet it was made for.
    /// </summary>
    internal sealed class PanesImpl : IPanes
    {
        private readonly IWorksheet2 sheet;

        public PanesImpl(IWorksheet2 sheet)
        {
            this.sheet = sheet;
        }
    }

    /// <summary>
    /// One pane of a sheet's window by its region (0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right), as
    /// IWorksheet.ActivePane picks it; the code calls no member of IPane.
    /// </summary>
    internal sealed class PaneImpl : IPane
    {
        private readonly IWorksheet2 sheet;
        private readonly int region;

        public PaneImpl(IWorksheet2 sheet, int region)
        {
            this.sheet = sheet;
            this.region = region;
        }
    }
}
