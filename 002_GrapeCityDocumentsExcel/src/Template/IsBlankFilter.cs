/*
 * Selects rows whose cell in the filter column is empty. RowMatches reads the raw table value and
 * counts null and DBNull as empty. Evaluate returns the index's blank-key entry, which holds the
 * rows whose value came out of CellValue3 as null.
 */
using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for the data source is empty (i.e. the value is NULL).
    /// </summary>
    internal class IsBlankFilter : FilterBase, Criteria
    {
        public IsBlankFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return false;
            }
            object value = node.Table.GetValue(row, column);
            return value == null || value is DBNull;
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return new CellRefSet();
            }
            BuildIndex(node, column);
            CellRefSet result;
            // The set comes straight from the cached index. When there are no blank rows, a new
            // empty set is returned.
            if (node.RowIndexes[column].TryGetValue(BlankKey.Instance, out result))
            {
                return result;
            }
            return new CellRefSet();
        }
    }
}
