namespace GrapeCity.Documents.Excel
{
    /// <summary>The options of a workbook: its calculation and its data.</summary>
    public interface IExcelOptions
    {
        IFormulaOptions Formulas { get; }

        IDataOptions Data { get; }
    }

    /// <summary>
    /// How a workbook calculates: when (CalculationMode), and whether circular references are
    /// worked out by iteration, how many times at most and down to which change.
    /// </summary>
    public interface IFormulaOptions
    {
        bool EnableIterativeCalculation { get; set; }

        int MaximumIterations { get; set; }

        double MaximumChange { get; set; }

        CalculationMode CalculationMode { get; set; }
    }

    /// <summary>Data options of a workbook.</summary>
    public interface IDataOptions
    {
        /// <summary>Whether dates and times in a pivot table are grouped when they are added to it.</summary>
        bool AutomaticGroupDateTimeInPivotTable { get; set; }
    }
}
