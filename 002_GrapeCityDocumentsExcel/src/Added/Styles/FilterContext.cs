namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a filter reads of the sheet it filters (the worksheet implements it): the workbook,
    /// the sheet's tables and its formula layout.
    /// </summary>
    internal interface FilterContext
    {
        ICoreHost Workbook { get; }

        object Tables { get; }

        FormulaFactory Layout { get; }
    }
}
