/*
 * Applies an equality test to one column. RowMatches checks a single row through the base
 * predicate path, while Evaluate answers for the whole table from the column's sorted index in
 * FilterBase.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an equal to a specified value.
    /// </summary>
    internal class EqualFilter : FilterBase, Criteria
    {
        public EqualFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return IsEqualRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return EvaluateEquals(node, scope, settings);
        }
    }
}
