/*
 * Combines two criteria so that a row must pass both. RowMatches short-circuits and tests the
 * right criterion only when the left one passes.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class AndFilter : Criteria
    {
        private readonly Criteria left;
        private readonly Criteria right;
        public AndFilter(Criteria left, Criteria right)
        {
            this.left = left;
            this.right = right;
        }
        public bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return this.left.RowMatches(row, node, scope, settings) && this.right.RowMatches(row, node, scope, settings);
        }
        public CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            // Evaluate always computes both sides' row sets, the left one first. Each set is
            // passed through ae, and the left set is returned after Intersect with the right.
            CellRefSet result = this.left.Evaluate(node, scope, settings).ae();
            result.Intersect(this.right.Evaluate(node, scope, settings).ae());
            return result;
        }
    }
}
