/*
 * Applies a strict less-than test to one column. It uses IsLessRow for a single row and
 * EvaluateLess for the whole table, and the index path leaves out the blank entry.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an less than a specified value.
    /// </summary>
    internal class LessThanFilter : FilterBase, Criteria
    {
        public LessThanFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return IsLessRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return EvaluateLess(node, scope, settings);
        }
    }
}
