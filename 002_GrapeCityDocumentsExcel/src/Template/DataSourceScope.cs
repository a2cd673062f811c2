using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The data a template is filled from, by name: each entry is a table (TableDataSourceNode), a
    /// data set (a nested DataSourceScope of its tables by table name) or an object source. A path
    /// such as ds.Orders.Amount is looked up by its first part here and by the rest in the entry.
    /// </summary>
    internal class DataSourceScope : IDataSource
    {
        private readonly Dictionary<string, object> sources;

        public DataSourceScope(Dictionary<string, object> sources)
        {
            this.sources = sources ?? new Dictionary<string, object>();
        }

        /// <summary>The entry of that name, or null.</summary>
        public object GetScope(string name)
        {
            object entry;
            if (name != null && this.sources.TryGetValue(name, out entry))
            {
                return entry;
            }
            return null;
        }

        /// <summary>The table of that name, or null when the entry is missing or not a table.</summary>
        public TableDataSourceNode GetTable(string name)
        {
            return this.GetScope(name) as TableDataSourceNode;
        }

        /// <summary>
        /// The values at path[start..]: a data set passes the rest of the path on, a table resolves it
        /// over its rows, an object source gives the one value at the dotted rest of the path.
        /// </summary>
        public IReadOnlyList<CellValue2> Query(string[] path, int start, LookupContext context, EvalSettings settings)
        {
            if (path == null || start >= path.Length)
            {
                return null;
            }
            object entry = this.GetScope(path[start]);
            DataSourceScope scope = entry as DataSourceScope;
            if (scope != null)
            {
                return scope.Query(path, start + 1, context, settings);
            }
            TableDataSourceNode table = entry as TableDataSourceNode;
            if (table != null)
            {
                return table.Resolve(path, start + 1, context, settings);
            }
            DataSourceBase source = entry as DataSourceBase;
            if (source != null && start + 1 < path.Length)
            {
                object value = source.ResolveValue(string.Join(".", path, start + 1, path.Length - start - 1), -1);
                return value == null ? null : new CellValue2[] { new CellValue3(value) };
            }
            return null;
        }
    }
}
