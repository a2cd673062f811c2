/*
 * Applies a strict greater-than test to one column. It uses IsGreaterRow for a single row and
 * EvaluateGreater for the whole table, and the index path leaves out the blank entry.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an greater than a specified value.
    /// </summary>
    internal class GreaterThanFilter : FilterBase, Criteria
    {
        public GreaterThanFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return IsGreaterRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return EvaluateGreater(node, scope, settings);
        }
    }
}
