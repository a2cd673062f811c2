/*
 * Combines two criteria so that a row passes if either one does. RowMatches skips the right
 * criterion once the left passes. Evaluate always computes both sets, passes each through ae, and
 * hands the right one to r on the left.
 */
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class OrFilter : Criteria
    {
        private readonly Criteria left;
        private readonly Criteria right;
        public OrFilter(Criteria left, Criteria right)
        {
            this.left = left;
            this.right = right;
        }
        public bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return this.left.RowMatches(row, node, scope, settings) || this.right.RowMatches(row, node, scope, settings);
        }
        public CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = this.left.Evaluate(node, scope, settings).ae();
            result.r(this.right.Evaluate(node, scope, settings).ae());
            return result;
        }
    }
}
