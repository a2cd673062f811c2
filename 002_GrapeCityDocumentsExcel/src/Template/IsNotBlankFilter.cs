/*
 * Selects rows whose cell in the filter column holds a value, and RowMatches counts anything other
 * than null and DBNull as present. Evaluate starts from an IndexSpan beginning at row 0 with the
 * table's row count. It then applies the index's blank-key rows to that set with aa.
 */
using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for the data source is not empty (i.e. the value is not NULL).
    /// </summary>
    internal class IsNotBlankFilter : FilterBase, Criteria
    {
        public IsNotBlankFilter(string[] columns) : base(columns)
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
            return value != null && !(value is DBNull);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            // An unknown column gives an empty set, just as RowMatches gives false.
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return new CellRefSet();
            }
            // BuildIndex must run first so that the blank-key lookup below can read
            // node.RowIndexes[column].
            BuildIndex(node, column);
            CellRefSet rows = new CellRefSet();
            rows.e(new IndexSpan
            {
                iux = 0,
                c = node.Table.GetRowCount()
            }, true);
            CellRefSet result;
            if (node.RowIndexes[column].TryGetValue(BlankKey.Instance, out result))
            {
                rows.aa(result);
            }
            return rows;
        }
    }
}
