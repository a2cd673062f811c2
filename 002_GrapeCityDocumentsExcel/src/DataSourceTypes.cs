/*
 * Gives the data objects that templates bind to one common base. DataSourceManager registers each
 * object by name, turning a DataSet, DataTable, ITableDataSource or any other value into a
 * DataSourceBase subclass. It later resolves template strings of the form source.path by splitting
 * at the first dot and asking the named source for the value at a row index. DataSetSource finds
 * tables by name and caches DataTableSource wrappers, which answer row and column lookups on a
 * DataTable. Lookup maps and schemas are built lazily on first use and then reused.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Groups a name with a list of items and a map from item to int. Both collections are exposed
    /// as mutable, and nothing in this class keeps them consistent with each other.
    /// </summary>
    internal class NamedItems
    {
        private readonly string name;

        private readonly List<object> items = new List<object>();

        private Dictionary<object, int> indexes = new Dictionary<object, int>();

        public NamedItems(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public List<object> Items
        {
            get
            {
                return this.items;
            }
        }

        public Dictionary<object, int> Indexes
        {
            get
            {
                return this.indexes;
            }
        }
    }

    /// <summary>
    /// Name/index pair that cannot change after construction: the setters are private and only the
    /// constructor assigns them.
    /// </summary>
    internal class NameIndexPair
    {
        private string name;

        private int index;

        public NameIndexPair(string name, int index)
        {
            this.Name = name;
            this.Index = index;
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                this.name = value;
            }
        }

        public int Index
        {
            get
            {
                return this.index;
            }

            private set
            {
                this.index = value;
            }
        }
    }

    /// <summary>
    /// Base for every registered source. By default ResolveValue gives null and GetSchema throws,
    /// so a subclass that does not override GetSchema cannot back a template.
    /// </summary>
    internal class DataSourceBase
    {
        public virtual object ResolveValue(string path, int index)
        {
            return null;
        }

        public virtual TableSchema GetSchema()
        {
            throw new NotSupportedException("This data source can't be used in templates.");
        }

        /// <summary>
        /// DataSourceManager.AddSource sets this only when it wraps a raw object. A DataSourceBase
        /// registered directly keeps whatever Kind it already had.
        /// </summary>
        private DataSourceKind kind;

        public DataSourceKind Kind
        {
            get
            {
                return this.kind;
            }

            set
            {
                this.kind = value;
            }
        }
    }

    internal class DataSetSource : DataSourceBase
        , IDataSetProvider
    {
        private readonly DataSet dataSet;

        /// <summary>
        /// Cache of table wrappers keyed by table name, created on the first lookup. Names that are
        /// not found are not cached, so each later miss rescans the DataSet's tables.
        /// </summary>
        private Dictionary<string, ITableDataSource> tables;

        private TableSchema schema;

        public DataSet Data
        {
            get { return dataSet; }
        }

        public DataSetSource(DataSet dataSet)
        {
            this.dataSet = dataSet;
        }

        /// <summary>
        /// Returns the cached wrapper if there is one. Otherwise it scans Tables for an exact,
        /// case-sensitive TableName match, caches the new DataTableSource and returns it. Gives
        /// null when no table has that name.
        /// </summary>
        public ITableDataSource FindTable(string name)
        {
            if (this.tables == null)
            {
                this.tables = new Dictionary<string, ITableDataSource>();
            }

            ITableDataSource table = null;
            if (!this.tables.TryGetValue(name, out table))
            {
                for (int i = 0; i < dataSet.Tables.Count; i++)
                {
                    DataTable dataTable = dataSet.Tables[i];
                    if (dataTable.TableName == name)
                    {
                        table = new DataTableSource(dataTable);
                        this.tables.Add(name, table);
                        break;
                    }
                }
            }

            return table;
        }

        public override object ResolveValue(string path, int index)
        {
            // The path must be exactly table.column: "Orders" or "Orders.Items.Price" throws. For
            // example, "Orders.Price" with index 2 reads row 2 of the Orders table at the Price
            // column.
            string[] parts = path.Split('.');
            
            if (parts.Length != 2)
            {
                throw new ArgumentException("Invalid template: " + path);
            }

            string tableName = parts[0];
            string columnName = parts[1];

            if (this.tables == null)
            {
                this.tables = new Dictionary<string, ITableDataSource>();
            }

            ITableDataSource table = null;
            if (!this.tables.TryGetValue(tableName, out table))
            {
                for (int i = 0; i < dataSet.Tables.Count; i++)
                {
                    DataTable dataTable = dataSet.Tables[i];
                    if (dataTable.TableName == tableName)
                    {
                        table = new DataTableSource(dataTable);
                        this.tables.Add(tableName, table);
                        break;
                    }
                }
            }

            // An unknown table name gives null instead of throwing.
            if (table != null)
            {
                return table.GetValue(index, table.GetColumnIndex(columnName));
            }

            return null;
        }

        /// <summary>
        /// The schema is built from the whole DataSet once and reused on later calls.
        /// </summary>
        public override TableSchema GetSchema()
        {
            if (this.schema == null)
            {
                this.schema = TableSchema.FromDataSet(dataSet);
            }

            return this.schema;
        }
    }

    /// <summary>
    /// Registry of named sources. Every stored value is a DataSourceBase, so GetSource and
    /// ResolveTemplateValue can treat any entry alike.
    /// </summary>
    internal class DataSourceManager : IDataSourceRegistry
    {
        private readonly Dictionary<string, DataSourceBase> sources = new Dictionary<string, DataSourceBase>();

        public void AddSource(string name, object dataSource)
        {
            // A null name is stored under the empty string, so null and empty names refer to the
            // same entry.
            if (name == null)
            {
                name = string.Empty;
            }

            // Names must be unique and are compared with the dictionary's default ordinal
            // comparer, so "Orders" and "orders" are separate entries.
            if (sources.ContainsKey(name))
            {
                throw new ArgumentException("The name [" + name + "] has been used.");
            }

            DataSourceBase source = null;
            // An object that already is a DataSourceBase is stored as it is; anything else is
            // wrapped according to the kind GetKind reports.
            if (dataSource is DataSourceBase)
            {
                source = ((DataSourceBase)dataSource);
            }
            else
            {
                DataSourceKind kind = this.GetKind(dataSource);
                switch (kind)
                {
                    case DataSourceKind.DataTable:
                        source = new DataTableSource((DataTable)dataSource);
                        break;
                    case DataSourceKind.TableDataSource:
                        source = new TableSourceWrapper((ITableDataSource)dataSource);
                        break;
                    case DataSourceKind.DataSet:
                        source = new DataSetSource((DataSet)dataSource);
                        break;
                    case DataSourceKind.Variable:
                        source = new ObjectDataSource(dataSource);
                        break;
                    default:
                        throw new ArgumentException("Type of 'dataSource' is not handled");
                }

                source.Kind = kind;
            }

            sources.Add(name, source);
        }

        /// <summary>
        /// The checks run in the order DataSet, DataTable, then ITableDataSource. Every other
        /// value, null included, is classed as Variable and ends up in an ObjectDataSource.
        /// </summary>
        private DataSourceKind GetKind(object dataSource)
        {
            DataSourceKind kind;
            if (dataSource is DataSet)
            {
                kind = DataSourceKind.DataSet;
            }
            else if (dataSource is DataTable)
            {
                kind = DataSourceKind.DataTable;
            }
            else if (dataSource is ITableDataSource)
            {
                kind = DataSourceKind.TableDataSource;
            }
            else
            {
                kind = DataSourceKind.Variable;
            }

            return kind;
        }

        /// <summary>
        /// Throws when no entry exists instead of returning null.
        /// </summary>
        public object GetSource(string name)
        {
            DataSourceBase source = null;
            sources.TryGetValue(name, out source);
            if (source == null)
            {
                throw new ArgumentException("Can't find data source named '" + name + "'");
            }

            return source;
        }

        /// <summary>
        /// Returns a new dictionary, so adding or removing entries in the result leaves the
        /// registry unchanged.
        /// </summary>
        public IDictionary<string, object> GetAllSources()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, DataSourceBase> pair in sources)
            {
                result.Add(pair.Key, pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Splits at the first dot only: "Orders.Items.Price" gives source "Orders" and path
        /// "Items.Price", while "Customer" gives source "Customer" and a null path. A leading dot
        /// throws, and a null, empty or whitespace template returns null. An unknown source name
        /// throws from GetSource.
        /// </summary>
        public object ResolveTemplateValue(string template, int index)
        {
            if (!string.IsNullOrWhiteSpace(template))
            {
                string sourceName = null;
                string path = null;
                var dot = template.IndexOf('.');
                if (dot == 0)
                {
                    throw new ArgumentException("Wrong template: " + template);
                }

                if (dot < 0)
                {
                    sourceName = template;
                }
                else
                {
                    sourceName = template.Substring(0, dot);
                    path = template.Substring(dot + 1);
                }

                object source = this.GetSource(sourceName);
                if (source != null)
                {
                    return ((DataSourceBase)source).ResolveValue(path, index);
                }
            }

            return null;
        }
    }

    internal class DataTableSource : DataSourceBase,
                        ITableDataSource
    {
        private readonly DataTable table;

        /// <summary>
        /// Map from upper-cased column names to positions. It is built on the first name lookup
        /// from the columns present at that time and reused afterwards.
        /// </summary>
        private Dictionary<string, int> columnIndexes;

        private TableSchema schema;

        public DataTableSource(DataTable table)
        {
            this.table = table;
        }

        public int GetColumnCount()
        {
            return this.table.Columns.Count;
        }

        public string GetColumnName(int column)
        {
            return this.table.Columns[column].ColumnName;
        }

        public int GetRowCount()
        {
            return this.table.Rows.Count;
        }

        /// <summary>
        /// Reads by position directly from the DataTable rows; there is no range check here.
        /// </summary>
        public object GetValue(int row, int column)
        {
            return this.table.Rows[row][column];
        }

        /// <summary>
        /// Matches names without regard to case: stored names and the key are both upper-cased, so
        /// "price" finds a column named "Price". Returns -1 when no column matches.
        /// </summary>
        internal int FindColumnIndex(string name)
        {
            if (this.columnIndexes == null)
            {
                this.columnIndexes = new Dictionary<string, int>();
                for (int i = 0; i < this.table.Columns.Count; i++)
                {
                    string columnName = this.table.Columns[i].ColumnName.ToUpper();
                    this.columnIndexes.Add(columnName, i);
                }
            }

            string key = name.ToUpper();
            if (this.columnIndexes.ContainsKey(key))
            {
                return this.columnIndexes[key];
            }

            return -1;
        }

        /// <summary>
        /// Upper-cases the name, and FindColumnIndex then upper-cases it again, so the result is
        /// the same as calling FindColumnIndex directly.
        /// </summary>
        public int GetColumnIndex(string name)
        {
            return this.FindColumnIndex(name.ToUpper());
        }

        /// <summary>
        /// The schema is built from the table once and cached.
        /// </summary>
        public override TableSchema GetSchema()
        {
            if (this.schema == null)
            {
                this.schema = TableSchema.FromTable(this.table);
            }

            return this.schema;
        }
    }

    /// <summary>
    /// Lets any ITableDataSource be registered as a DataSourceBase by forwarding each call to it.
    /// ResolveValue and GetSchema are not overridden, so they keep the base behaviour of returning
    /// null and throwing NotSupportedException.
    /// </summary>
    internal class TableSourceWrapper : DataSourceBase,
                        ITableDataSource
    {
        private readonly ITableDataSource source;

        public TableSourceWrapper(ITableDataSource source)
        {
            this.source = source;
        }

        public int GetColumnCount()
        {
            return this.source.GetColumnCount();
        }

        public int GetColumnIndex(string name)
        {
            return this.source.GetColumnIndex(name);
        }

        public string GetColumnName(int column)
        {
            return this.source.GetColumnName(column);
        }

        public int GetRowCount()
        {
            return this.source.GetRowCount();
        }

        public object GetValue(int row, int column)
        {
            return this.source.GetValue(row, column);
        }
    }

    /// <summary>
    /// Presents a list of tuples as a one-column table in which each row's cell is the tuple's
    /// first item.
    /// </summary>
    internal class TupleListSource : ITableDataSource
    {
        private readonly List<Tuple<object, int>> items;

        public TupleListSource(List<Tuple<object, int>> items)
        {
            this.items = items;
        }

        public int GetColumnCount()
        {
            return 1;
        }

        /// <summary>
        /// Columns have no names here, so every name lookup gives -1 and every column name is null.
        /// </summary>
        public int GetColumnIndex(string name)
        {
            return -1;
        }

        public string GetColumnName(int column)
        {
            return null;
        }

        public int GetRowCount()
        {
            return this.items.Count;
        }

        /// <summary>
        /// The column argument is ignored; any column index reads Item1 of that row's tuple.
        /// </summary>
        public object GetValue(int row, int column)
        {
            return this.items[row].Item1;
        }
    }
}
