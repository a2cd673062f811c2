namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The formula handling of the workbook a linked picture's formula is set in (mw, the workbook's InvalidFormulaMode).</summary>
    internal partial class PictureFormat
    {
        private InvalidFormulaHandling mw => (this.owner?.OwnerSheet?.Workbook as SpreadsheetDocument)?.InvalidFormulaMode ?? InvalidFormulaHandling.Throw;
    }
}
