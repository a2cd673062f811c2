namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The book views write node.
    /// </summary>
    internal class BookViewList:ExcelPartBase
    {
        public BookViewList(Workbook2 book)
            :base("bookViews")
        {
            // Adds a single view for the workbook, built from book.wm.
            for (int i = 0; i < book.Worksheets.Count && i < 1; i++)
            {
                this.oc.Add(new WorkbookViewPart(book.wm));
            }
        }
    }
}
