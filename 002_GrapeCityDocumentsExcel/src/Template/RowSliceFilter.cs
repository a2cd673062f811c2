using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Python-style slice over row positions. The default step is 1. A negative start or end counts
    /// back from rowCount. For example, with 10 rows, start -3 gives the first row as 7. With step
    /// -2 and no start or end, the slice begins at rowCount - 1, so the rows kept are 9, 7, 5, 3
    /// and 1.
    /// </summary>
    internal class RowSliceFilter : Criteria
    {
        private readonly int? start;

        private readonly int? end;

        private readonly int? step;
        public RowSliceFilter(int? start, int? end, int? step)
        {
            this.start = start;
            this.end = end;
            this.step = step;
        }
        public int ResolveEnd(int rowCount)
        {
            if (this.end != null)
            {
                return this.end.Value;
            }
            // A non-positive step with no end runs down past row 0, so -1 is used as an exclusive
            // lower bound.
            if (this.Step <= 0)
            {
                return -1;
            }
            return rowCount;
        }
        public int ResolveStart(int rowCount)
        {
            if (this.start != null)
            {
                return this.start.Value;
            }
            if (this.Step <= 0)
            {
                // A non-positive step with no start begins at rowCount - 1, the last row
                // index.
                return rowCount - 1;
            }
            return 0;
        }
        public int Step
        {
            get
            {
                if (this.step == null)
                {
                    return 1;
                }
                return this.step.Value;
            }
        }
        public bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            int rowCount = node.Table.GetRowCount();
            int first = this.ResolveStart(rowCount);
            int last = this.ResolveEnd(rowCount);
            int stepValue = this.Step;
            if (first < 0)
            {
                first = Math.Max(rowCount + first, 0);
            }
            // Only an explicit negative end is shifted. The implied -1 of a descending slice must
            // stay below zero.
            if (last < 0 && this.end != null)
            {
                last = Math.Max(rowCount + last, 0);
            }
            last = Math.Min(last, rowCount);
            // A step of 0 satisfies neither branch, so it matches no row.
            return (stepValue > 0 && row >= first && row < last && (row - first) % stepValue == 0) || (stepValue < 0 && row <= first && row > last && (first - row) % Math.Abs(stepValue) == 0);
        }
        public CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = new CellRefSet();
            for (int i = 0; i < node.Table.GetRowCount(); i++)
            {
                if (this.RowMatches(i, node, scope, settings))
                {
                    result.f(i, 1, true);
                }
            }
            return result;
        }
    }
}
