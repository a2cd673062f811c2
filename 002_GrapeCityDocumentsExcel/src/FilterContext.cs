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

namespace GrapeCity.Documents.Excel
{
    /// <summary>A test of one cell's value against a filter, on the sheet that holds it.</summary>
    internal interface IValueFilter
    {
        bool Accept(FilterContext context, int row, int column, object value, bool flag);
    }
}
