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
            // Adds one view per worksheet, each built from the same book.wm.
            for (int i = 0; i < book.Worksheets.Count; i++)
            {
                this.oc.Add(new WorkbookViewPart(book.wm));
            }
        }
    }
}
