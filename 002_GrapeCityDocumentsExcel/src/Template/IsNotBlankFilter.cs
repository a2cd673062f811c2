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
        public override SpanList Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return new SpanList();
            }
            BuildIndex(node, column);
            SpanList rows = new SpanList();
            // Starts from all rows and removes the blank entry if the index has one.
            rows.e(new Span2
            {
                iux = 0,
                c = node.Table.GetRowCount()
            }, true);
            SpanList result;
            if (node.RowIndexes[column].TryGetValue(BlankKey.Instance, out result))
            {
                rows.aa(result);
            }
            return rows;
        }
    }
}
