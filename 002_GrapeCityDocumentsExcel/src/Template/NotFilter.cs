/*
 * Negates another criterion. RowMatches inverts the inner result. Evaluate calls p with 0 and the
 * table's row count, then hands the inner criterion's row set to aa.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class NotFilter : Criteria
    {
        private readonly Criteria inner;
        public NotFilter(Criteria inner)
        {
            this.inner = inner;
        }
        public bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return !this.inner.RowMatches(row, node, scope, settings);
        }
        public CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = new CellRefSet();
            result.p(0, node.Table.GetRowCount());
            result.aa(this.inner.Evaluate(node, scope, settings));
            return result;
        }
    }
}
