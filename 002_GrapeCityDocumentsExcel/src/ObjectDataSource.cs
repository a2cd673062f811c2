/*
 * Reads values out of object graphs made of records and lists for template binding.
 * ObjectDataSource walks dotted paths through nested records and lists, either for one row via
 * ResolveValue or for whole tables via ReadRowsFlagged. ReadRowsFlagged marks fields that a record
 * lacks with a MissingMarker rather than null. BindingContext and ValueResolver look up values by
 * name, trying explicitly added named or indexed children first and then members of the wrapped
 * object. ValueProvider.Create picks a provider by the value's runtime type, and JsonDataSource
 * parses its JSON text each time it is asked.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal partial class ObjectDataSource : DataSourceBase
    {
        /// <summary>
        /// Set only by the JObject constructor; ResolveValue and Value read data, not this field.
        /// </summary>
        private readonly JObject json;

        /// <summary>
        /// Set only by the object constructor. It is the root from which ResolveValue walks paths.
        /// </summary>
        private readonly object data;

        /// <summary>
        /// Sentinel that ReadFields returns when a record lacks a named field, so a missing field
        /// can be told apart from a field whose value is null.
        /// </summary>
        internal class MissingMarker
        {
            public MissingMarker()
            {
            }
        }

        public ObjectDataSource(JObject json)
        {
            this.json = json;
        }

        public ObjectDataSource(object data)
        {
            this.data = data;
        }

        /// <summary>The object the source wraps (a variable's value).</summary>
        public object Value => this.data;

        /// <summary>
        /// Walks the path parts starting from data. At a list, an element is chosen first and the
        /// same part is then read as a field of that element, so a list does not use up a part. For
        /// example, with index 2 and path "Name" on a list, element 2 is chosen and its Name field
        /// is returned.
        /// </summary>
        public override object ResolveValue(string path, int index)
        {
            string[] parts = path.Split('.');
            if (parts.Length == 0)
            {
                return null;
            }

            var current = data;
            bool listVisited = false;
            for (int k = 0; k < parts.Length; k++)
            {
                string part = parts[k];
                IList list = current as IList;
                if (list != null)
                {
                    // Only when index is below 0 can a numeric part pick a list element: with data
                    // as a list, "1.Name" reads element 1's Name. An explicit pick does not mark a
                    // list as visited. An out-of-range number falls through to the default element
                    // choice below.
                    if (index < 0 && Regex.IsMatch(part, @"\d+") && int.TryParse(part, out var position))
                    {
                        if (position >= 0 && position < list.Count)
                        {
                            current = list[position];
                            continue;
                        }
                    }

                    // The first list met uses the row index, clamped to 0 or more. Any deeper list
                    // always uses element 0, so only the outermost list varies by row; an empty
                    // deeper list has no element and the path reads null.
                    current = listVisited ? (list.Count > 0 ? list[0] : null) : list[Math.Max(index, 0)];
                    listVisited = true;
                }

                // The last part is read from a record. If current is not a record, the loop ends
                // and the path resolves to null.
                if (k == parts.Length - 1)
                {
                    IDataRecord record = current as IDataRecord;
                    if (record != null)
                    {
                        return record.GetValue(part);
                    }

                    continue;
                }
                else
                {
                    // Inner parts step into the field's value. A current that is not a record
                    // becomes null, and every later part then yields null.
                    if (current != null)
                    {
                        current = (current as IDataRecord)?.GetValue(part);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as ReadRowsFlagged with the missing-field flag discarded, so MissingMarker cells
        /// can still appear in the result.
        /// </summary>
        public object[,] ReadRows(object rows, string[][] paths)
        {
            return this.ReadRowsFlagged(rows, paths, out var hasMissing);
        }

        /// <summary>
        /// Builds a rows-by-paths array with one column per path. Gives null when rows is not a
        /// list, and rows that are not records leave their cells null. hasMissing is true if any
        /// cell in any row holds a MissingMarker.
        /// </summary>
        public object[,] ReadRowsFlagged(object rows, string[][] paths, out bool hasMissing)
        {
            hasMissing = false;
            object[,] result = null;
            IList list = rows as IList;
            if (list != null)
            {
                result = new object[list.Count, paths.Length];
                for (int row = 0; row < list.Count; row++)
                {
                    bool rowMissing;
                    this.ReadRowInto(list[row], paths, result, row, out rowMissing);
                    if (rowMissing)
                    {
                        hasMissing = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills one result row in place, so result must already have more than row rows and at
        /// least paths.Length columns. An item that is not a record writes nothing and reports no
        /// missing field.
        /// </summary>
        public void ReadRowInto(object item, string[][] paths, object[,] result, int row, out bool hasMissing)
        {
            hasMissing = false;
            IDataRecord record = item as IDataRecord;
            if (record != null)
            {
                for (int column = 0; column < paths.Length; column++)
                {
                    bool missing;
                    result[row, column] = this.ReadFields(record, paths[column], out missing);
                    if (missing)
                    {
                        hasMissing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one path and drops the missing flag, so a MissingMarker may still be returned.
        /// </summary>
        public object ReadColumns(object item, string[] path)
        {
            bool missing = false;
            return this.ReadFields(item, path, out missing);
        }

        /// <summary>
        /// Follows the path segments through records. A list at any step is replaced by its first
        /// element, so ["Orders","Total"] reads Total from the first order. An empty segment, or a
        /// value that is neither record nor list, stops with null. A name the record lacks stops
        /// with a MissingMarker and sets missing. The final value passes through Materialize.
        /// </summary>
        public object ReadFields(object item, string[] path, out bool missing)
        {
            missing = false;
            if (path == null || path.Length == 0)
            {
                return null;
            }

            object current = item;
            for (int i = 0; i < path.Length; i++)
            {
                if (string.IsNullOrEmpty(path[i]) || !(current is IDataRecord || current is IList))
                {
                    return null;
                }

                // Nested lists collapse one level per pass until a non-list is reached, always
                // taking the element at index 0.
                while (current is IList)
                {
                    current = ((IList)current)[0];
                }

                if (!(current is IDataRecord))
                {
                    return null;
                }

                IDataRecord record = (IDataRecord)current;
                if (!record.GetNames().Contains(path[i]))
                {
                    missing = true;
                    return new MissingMarker();
                }

                current = record.GetValue(path[i]);
            }

            return this.Materialize(current);
        }

        /// <summary>
        /// Turns lists into object arrays recursively and replaces records with null. For example,
        /// a list holding 1, a list of 2 and 3, and a record becomes {1, {2, 3}, null}. Other
        /// values pass through unchanged.
        /// </summary>
        public object Materialize(object value)
        {
            var list = value as IList;
            if (list != null)
            {
                var items = new object[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    items[i] = this.Materialize(list[i]);
                }

                return items;
            }

            if (value is IDataRecord)
            {
                return null;
            }

            return value;
        }
    }

    /// <summary>
    /// Pairs a bound value with its resolver and a list of name/index entries.
    /// </summary>
    internal class BindingContext
    {
        private object value;

        private ValueResolver resolver;

        private List<NameIndexPair> entries;

        private Type valueType;

        public BindingContext()
        {
        }

        public object Value
        {
            get
            {
                return this.value;
            }

            // Keeps ValueType in step with the value: null clears it, and anything else records
            // its runtime type. Only this setter updates it.
            set
            {
                this.value = value;
                if (value == null)
                {
                    valueType = null;
                }
                else
                {
                    valueType = value.GetType();
                }
            }
        }

        public Type ValueType
        {
            get
            {
                return this.valueType;
            }
        }

        public ValueResolver Resolver
        {
            get
            {
                return this.resolver;
            }

            set
            {
                this.resolver = value;
            }
        }

        public List<NameIndexPair> Entries
        {
            get
            {
                return this.entries;
            }

            set
            {
                this.entries = value;
            }
        }
    }

    /// <summary>
    /// Answers name lookups for one BindingContext, preferring children added explicitly over
    /// members of the context's value.
    /// </summary>
    internal class ValueResolver
    {
        private readonly BindingContext context;

        /// <summary>
        /// Both maps are created on the first Add. Reads check the Has properties first, so lookups
        /// alone never allocate them.
        /// </summary>
        private Dictionary<string, object> namedValues = null;

        private Dictionary<int, object> indexedValues = null;

        public ValueResolver(BindingContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Reads a member through IRowSource.GetCellValue when the target implements it, and
        /// otherwise through ReflectionHelper. An enumerable result that is neither a list nor a
        /// string is copied into a List&lt;object&gt; so callers can index it; strings stay whole
        /// instead of becoming characters.
        /// </summary>
        private object ResolveMember(object target, Type targetType, string name)
        {
            object value = null;
            var source = target as IRowSource;
            if (source != null)
            {
                value = source.GetCellValue(name);
            }
            else
            {
                value = ReflectionHelper.GetPropertyValue(target, targetType, name, true);
            }

            if (value is IEnumerable)
            {
                if (!(value is IList) && !(value is string))
                {
                    List<object> items = new List<object>();
                    foreach (object item in value as IEnumerable)
                    {
                        items.Add(item);
                    }

                    value = items;
                }
            }

            return value;
        }

        private Dictionary<string, object> NamedValues
        {
            get
            {
                if (namedValues == null)
                {
                    namedValues = new Dictionary<string, object>();
                }

                return namedValues;
            }
        }

        private bool HasNamedValues
        {
            get
            {
                return namedValues != null;
            }
        }

        private Dictionary<int, object> IndexedValues
        {
            get
            {
                if (indexedValues == null)
                {
                    indexedValues = new Dictionary<int, object>();
                }

                return indexedValues;
            }
        }

        private bool HasIndexedValues
        {
            get
            {
                return indexedValues != null;
            }
        }

        /// <summary>
        /// This and the two named adders use Dictionary.Add, so adding the same index or name a
        /// second time throws ArgumentException.
        /// </summary>
        public void AddIndexed(int index, BindingContext value)
        {
            IndexedValues.Add(index, value);
        }

        public void AddNamed(string name, BindingContext value)
        {
            NamedValues.Add(name, value);
        }

        /// <summary>
        /// Stores the list itself as the value, so a lookup by this name returns the
        /// List&lt;BindingContext&gt; rather than a single context.
        /// </summary>
        public void AddNamedList(string name, List<BindingContext> values)
        {
            NamedValues.Add(name, values);
        }

        /// <summary>
        /// Lookup order: named children first, then indexed children if the key parses as an
        /// integer, then a member of the context's value. For example, key "2" with an indexed
        /// child at 2 and no named "2" returns that child. A key matching nothing added is read
        /// from the value itself.
        /// </summary>
        public object this[string index]
        {
            get
            {
                object target = context.Value;
                var targetType = context.ValueType;
                object found = null;
                if (this.HasNamedValues && NamedValues.TryGetValue(index, out found))
                {
                    return found;
                }

                int position = 0;
                if (HasIndexedValues && int.TryParse(index, out position))
                {
                    if (IndexedValues.TryGetValue(position, out found))
                    {
                        return found;
                    }
                }

                return this.ResolveMember(target, targetType, index);
            }
        }
    }

    /// <summary>
    /// Read-only IList view over a DataRowCollection. Indexing, Count, CopyTo and enumeration go to
    /// the rows, while every mutating call, Contains and IndexOf throw NotSupportedException.
    /// </summary>
    internal class DataRowListAdapter : IList
    {
        private readonly DataRowCollection rows;

        public DataRowListAdapter(DataRowCollection rows)
        {
            this.rows = rows;
        }

        public object this[int index]
        {
            get
            {
                return this.rows[index];
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public int Count
        {
            get
            {
                return this.rows.Count;
            }
        }

        public bool IsSynchronized
        {
            get { return this.rows.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return this.rows.SyncRoot; }
        }

        public bool IsFixedSize
        {
            get { return true; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(Array array, int index)
        {
            this.rows.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return this.rows.GetEnumerator();
        }

        public int IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// JSON formatted data.
    /// </summary>
    public class JsonDataSource : IValueSource
    {
        private string jsonText;

        /// <summary>
        /// Initiate a JsonDataSource instance.
        /// </summary>
        /// <param name="jsonText">JSON formatted data.</param>
        public JsonDataSource(string jsonText)
        {
            this.jsonText = jsonText;
        }

        /// <summary>
        /// Encodes the stored text as UTF-8 and parses it again on every call. A null text makes
        /// GetBytes throw ArgumentNullException.
        /// </summary>
        object IValueSource.GetValue()
        {
            return JsonParser.Parse(System.Text.Encoding.UTF8.GetBytes(this.jsonText));
        }
    }

    internal abstract class ValueProvider
    {
        public abstract object Value
        {
            get;
        }

        public static ValueProvider CreateFromTable(DataTable table)
        {
            return new DataTableValueProvider(table);
        }

        public static ValueProvider CreateFromDataSet(DataSet dataSet)
        {
            return new DataSetValueProvider(dataSet);
        }

        public static ValueProvider CreateFromRow(DataRow row)
        {
            return new DataRowValueProvider(row);
        }

        public static ValueProvider CreateFromObject(object value)
        {
            return new ObjectValueProvider(value);
        }

        /// <summary>
        /// Picks a provider by runtime type: a DataSet, DataTable or DataRow gets its own provider,
        /// and everything else, null included, gets the object provider.
        /// </summary>
        public static ValueProvider Create(object value)
        {
            if (value is DataSet)
            {
                return ValueProvider.CreateFromDataSet((DataSet)value);
            }
            else if (value is DataTable)
            {
                return ValueProvider.CreateFromTable((DataTable)value);
            }

            if (value is DataRow)
            {
                return CreateFromRow((DataRow)value);
            }

            return ValueProvider.CreateFromObject(value);
        }

        /// <summary>
        /// Info and Options are plain settable slots that nothing in this class fills; CreateInfo
        /// is left to each subclass.
        /// </summary>
        private ValueProviderInfo info;

        public ValueProviderInfo Info
        {
            get
            {
                return info;
            }

            set
            {
                info = value;
            }
        }

        private ValueProviderOptions options;

        public ValueProviderOptions Options
        {
            get
            {
                return options;
            }

            set
            {
                options = value;
            }
        }

        public abstract ValueProviderInfo CreateInfo();
    }
}
