namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a tab at the bottom of the window corresponding to the sheet in the workbook.
    /// </summary>
    public interface ISheetTab
    {
        /// <summary>
        /// Gets the index of the sheet tab.
        /// </summary>
        int Index { get;}

        /// <summary>
        /// Gets the name of the sheet tab.
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Gets the type of the worksheet corresponding to the target sheet tab.
        /// </summary>
        SheetTabType SheetType { get;}
  }
}
