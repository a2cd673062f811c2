namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A filter of a template's data rows (equal, greater than, blank, regex, and/or/not of
    /// others): whether one row of a table source matches, and the spans of rows that match.
    /// </summary>
    internal interface Criteria
    {
        bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings);

        CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings);
    }
}
