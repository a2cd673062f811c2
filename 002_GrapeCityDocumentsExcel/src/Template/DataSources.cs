using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// What narrows the values a template expression is evaluated over (a row of a table, a group of
    /// values): settings chain to the ones they were made under (Left) and beside (Right), and carry
    /// the workbook they are evaluated in (State).
    /// </summary>
    internal abstract class EvalSettings
    {
        public EvalSettings Left { get; set; }

        public EvalSettings Right { get; set; }

        public IWorkbook2 State { get; set; }

        /// <summary>Takes in the narrowing of other settings of the same kind; false when they cannot be merged.</summary>
        public virtual bool MergeFrom(EvalSettings other)
        {
            return false;
        }
    }

    /// <summary>A source of a template's data: its tables by name, and the values a field path names.</summary>
    internal interface IDataSource
    {
        TableDataSourceNode GetTable(string name);

        IReadOnlyList<CellValue2> Query(string[] path, int start, LookupContext context, EvalSettings settings);
    }

    /// <summary>
    /// A table a template is filled from, with the per-column indexes of its rows by value that the
    /// template filters build once and share (RowIndexes, by column).
    /// </summary>
    internal class TableDataSourceNode
    {
        public TableDataSourceNode(ITableDataSource table)
        {
            this.Table = table;
        }

        public TableDataSourceNode(DataTableSource table)
            : this((ITableDataSource)table)
        {
        }

        public ITableDataSource Table { get; }

        public Dictionary<int, SortedDictionary<object, CellRefSet>> RowIndexes { get; } = new Dictionary<int, SortedDictionary<object, CellRefSet>>();

        /// <summary>
        /// The values of the field path[start] over the table's rows: the rows the settings narrow
        /// this table to (all rows when they do not), less those the lookup's filters reject. Each
        /// value keeps its row, so that the fields below it read the same row.
        /// </summary>
        public IReadOnlyList<CellValue2> Resolve(string[] path, int start, LookupContext context, EvalSettings settings)
        {
            if (path == null || start >= path.Length)
            {
                return null;
            }
            int column = this.GetColumnIndex(path[start]);
            if (column < 0)
            {
                return null;
            }
            IEnumerable<int> rows = RowSetExpression.FindRows(settings, this);
            if (rows == null)
            {
                List<int> all = new List<int>();
                int count = this.Table.GetRowCount();
                for (int i = 0; i < count; i++)
                {
                    all.Add(i);
                }
                rows = all;
            }
            DataSourceScope scope = context == null ? null : context.DataSourceScope as DataSourceScope;
            List<CellValue2> values = new List<CellValue2>();
            foreach (int row in rows)
            {
                if (context != null && context.SourceFilter != null && !context.SourceFilter.RowMatches(row, this, scope, settings))
                {
                    continue;
                }
                if (context != null && context.IndexFilter != null && !context.IndexFilter.RowMatches(row, this, scope, settings))
                {
                    continue;
                }
                values.Add(new CellValue3(this.Table.GetValue(row, column)) { Settings = new RowSetExpression(this, row) });
            }
            return values;
        }

        /// <summary>The position of the column of that name, or -1.</summary>
        public int GetColumnIndex(string name)
        {
            return this.Table.GetColumnIndex(name);
        }
    }
}
