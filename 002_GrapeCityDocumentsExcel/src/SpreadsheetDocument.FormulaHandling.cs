namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the workbook does with a formula that does not parse where a drawing keeps one (a
    /// linked picture's formula; the other version's IWorkbook2 names it InvalidFormulaMode): the
    /// handling the workbook was opened with from JSON (SjsOpenOptions.InvalidFormulaHandling), else
    /// Throw.
    /// </summary>
    internal partial class SpreadsheetDocument
    {
        internal InvalidFormulaHandling InvalidFormulaMode { get; set; }
    }
}
