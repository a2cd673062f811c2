namespace GrapeCity.Documents.Excel
{
    /// <summary>The public workbook as its book holder reaches it (Workbook.WorkbookBook).</summary>
    internal interface IWorkbookBook
    {
        /// <summary>The workbook.</summary>
        Workbook Workbook { get; }
    }

    /// <summary>
    /// A workbook's book holder (Workbook.WorkbookBook, made when first asked for): the link back
    /// to the public workbook.
    /// </summary>
    internal sealed class WorkbookBookHolder : IWorkbookBook
    {
        private readonly Workbook workbook;

        public WorkbookBookHolder(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public Workbook Workbook
        {
            get { return this.workbook; }
        }
    }
}
