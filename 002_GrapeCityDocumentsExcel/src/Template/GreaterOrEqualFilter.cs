/*
 * Applies a greater-or-equal test made from two base tests. RowMatches tries the greater test and
 * checks equality only if that fails. Evaluate takes the after-key set from the index and then
 * passes the equal-key set to r on it.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an greater than or equal to a specified value.
    /// </summary>
    internal class GreaterOrEqualFilter : FilterBase, Criteria
    {
        public GreaterOrEqualFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return IsGreaterRow(row, node, scope, settings) || IsEqualRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = EvaluateGreater(node, scope, settings);
            result.r(EvaluateEquals(node, scope, settings));
            return result;
        }
    }
}
