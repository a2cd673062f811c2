namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's calculation settings as the public options (ApiImplementations.cs FormulaOptions and
    /// DataOptions) read them through the document: the iteration settings of the calculation
    /// engine (Formulas: IsTraced iterate, MaxDepth iterateCount, Tolerance iterateDelta, the
    /// calcPr values the workbook writer writes from CellMap), the calculation mode (xz: the
    /// calculation settings whose b is the mode) and the automatic date grouping of pivot tables (xx).
    /// </summary>
    internal partial interface IWorkbookDocument
    {
        ICalcEngine Formulas => CellMap;

        CalculationSettings2 xz { get; }

        bool xx { get; set; }
    }

    internal partial class SpreadsheetDocument
    {
        public CalculationSettings2 xz => this.Tables;
    }
}
