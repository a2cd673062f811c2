namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The manual horizontal page breaks of a sheet (IWorksheet.HPageBreaks); the code calls no member of
    /// IHPageBreaks, so it holds only its sheet, whose print setup keeps the breaks.
    /// </summary>
    internal sealed class HPageBreakCollection : IHPageBreaks
    {
        private readonly WorksheetImpl sheet;

        public HPageBreakCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }
    }

    /// <summary>
    /// The manual vertical page breaks of a sheet (IWorksheet.VPageBreaks); the code calls no member of
    /// IVPageBreaks, so it holds only its sheet.
    /// </summary>
    internal sealed class VPageBreakCollection : IVPageBreaks
    {
        private readonly WorksheetImpl sheet;

        public VPageBreakCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }
    }
}
