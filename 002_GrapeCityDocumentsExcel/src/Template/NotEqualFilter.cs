/*
 * Applies a not-equal test. RowMatches negates the base equality test. Evaluate builds a set from
 * an IndexSpan starting at row 0 with the table's row count, then applies the equal-key rows to it
 * with aa.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for an unequal to a specified value.
    /// </summary>
    internal class NotEqualFilter : FilterBase, Criteria
    {
        public NotEqualFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return !IsEqualRow(row, node, scope, settings);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            // EvaluateEquals can return the index's cached set, which is only passed to aa here.
            CellRefSet equalRows = EvaluateEquals(node, scope, settings);
            CellRefSet result = new CellRefSet();
            result.e(new IndexSpan
            {
                iux = 0,
                c = node.Table.GetRowCount()
            }, true);
            result.aa(equalRows);
            return result;
        }
    }
}
