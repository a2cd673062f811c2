/*
 * Applies a less-or-equal test made from two base tests. RowMatches tries the less test and checks
 * equality only if that fails. Evaluate takes the before-key set from the index and then passes
 * the equal-key set to r on it.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an less than or equal to a specified value.
    /// </summary>
    internal class LessOrEqualFilter : FilterBase, Criteria
    {
        public LessOrEqualFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return IsLessRow(row, node, scope, settings) || IsEqualRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = EvaluateLess(node, scope, settings);
            result.r(EvaluateEquals(node, scope, settings));
            return result;
        }
    }
}
