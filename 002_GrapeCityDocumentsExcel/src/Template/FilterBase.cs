/*
 * Provides the shared machinery for the single-column comparison filters. A filter is built with
 * its column path and then given a comparison value through a Set method; each Set method records
 * the value and its ValueKind, and the last call decides the kind. ApplyPredicate tests one row by
 * reading the cell at Columns[1] and handing it to a Matches method. ApplyLookup answers for the
 * whole table, normally by building a KeyComparer-sorted index for the column once, caching it on
 * the node, and reading the equal, after or before entries from it. Same-table field paths and
 * date-only or time-only values are handled by scanning every row instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal abstract class FilterBase : Criteria
    {
        /// <summary>
        /// Only Columns[1] is read, as the column name looked up on the node, so the array needs at
        /// least two entries.
        /// </summary>
        private readonly string[] columns;
        private string text;
        private bool boolValue;
        private double numberValue;
        /// <summary>
        /// FieldPath[0] names the scope fetched with GetScope; the whole path, with 1, is then
        /// passed to Resolve.
        /// </summary>
        private string[] fieldPath;
        private DateTimeKey dateValue;
        /// <summary>
        /// Only the field that matches ValueKind is read. Values stored by earlier Set calls stay
        /// in their fields but are ignored.
        /// </summary>
        private ValueKind valueKind;
        public string[] Columns
        {
            get
            {
                return this.columns;
            }
        }
        public string Text
        {
            get
            {
                return this.text;
            }
        }
        internal ValueKind ValueKind
        {
            get
            {
                return this.valueKind;
            }
        }
        public bool BoolValue
        {
            get
            {
                return this.boolValue;
            }
        }
        public double NumberValue
        {
            get
            {
                return this.numberValue;
            }
        }
        public string[] FieldPath
        {
            get
            {
                return this.fieldPath;
            }
        }
        public DateTimeKey DateValue
        {
            get
            {
                return this.dateValue;
            }
        }
        /// <summary>
        /// Empty cells and null field values both map to this one key, so they meet in the index.
        /// </summary>
        private readonly BlankKey blankKey = BlankKey.Instance;
        public FilterBase(string[] columns)
        {
            this.columns = columns;
        }
        public void SetText(string value)
        {
            this.text = value;
            this.valueKind = ValueKind.String;
        }
        public void SetBool(bool value)
        {
            this.boolValue = value;
            this.valueKind = ValueKind.Bool;
        }
        public void SetNumber(double value)
        {
            this.numberValue = value;
            this.valueKind = ValueKind.Double;
        }
        public void SetFieldPath(string[] value)
        {
            this.fieldPath = value;
            this.valueKind = ValueKind.FieldName;
        }
        public void SetDateValue(DateTimeKey value)
        {
            this.dateValue = value;
            this.valueKind = ValueKind.DateTime;
        }
        public abstract bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings);
        public object ResolveFieldValue(DataSourceScope scope, EvalSettings settings, TableDataSourceNode current, int row)
        {
            // Returns null when FieldPath[0] is not a table scope or when the path resolves to
            // anything other than exactly one value. In that case MatchesEqual passes only null
            // cells.
            TableDataSourceNode node = scope.GetScope(this.FieldPath[0]) as TableDataSourceNode;
            if (node == null)
            {
                return null;
            }
            // When the field lives in the table being filtered, the settings are wrapped in a
            // RowSetExpression built from this node and the tested row, with the incoming settings
            // chained as Left.
            if (object.ReferenceEquals(node, current))
            {
                settings = new RowSetExpression(node, row)
                {
                    Left = settings
                };
            }
            IReadOnlyList<CellValue2> values = node.Resolve(this.FieldPath, 1, new LookupContext(), settings);
            if (values == null || values.Count != 1)
            {
                return null;
            }
            // Unlike ResolveValue, the raw value comes back with no DateTimeKey conversion and no
            // blank substitution.
            return values[0].Value;
        }
        public object ResolveValue(DataSourceScope scope, EvalSettings settings)
        {
            // Produces the key that ApplyLookup looks up, so its conversions mirror BuildIndex.
            // Constants come back as stored, while a field value becomes a DateTimeKey when
            // FromObject accepts it and the blank key when it is null.
            switch (this.ValueKind)
            {
                case ValueKind.Double:
                    return this.NumberValue;
                case ValueKind.Bool:
                    return this.BoolValue;
                case ValueKind.String:
                    return this.Text;
                case ValueKind.DateTime:
                    return this.DateValue;
                case ValueKind.FieldName:
                    {
                        TableDataSourceNode node = scope.GetScope(this.FieldPath[0]) as TableDataSourceNode;
                        if (node == null)
                        {
                            return null;
                        }
                        // No row context is added here, because ApplyLookup sends same-table paths
                        // to a row scan before it calls this method.
                        IReadOnlyList<CellValue2> values = node.Resolve(this.FieldPath, 1, new LookupContext(), settings);
                        // Zero or several values give null, and LookupEqual turns a null key into
                        // an empty set.
                        if (values == null || values.Count != 1)
                        {
                            return null;
                        }
                        object value = DateTimeKey.FromObject(values[0].Value) ?? values[0].Value;
                        if (value == null)
                        {
                            value = this.blankKey;
                        }
                        return value;
                    }
                default:
                    return null;
            }
        }
        public bool IsEqualRow(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyPredicate(row, node, scope, settings, new FilterBase.RowPredicate(this.MatchesEqual));
        }
        public CellRefSet EvaluateEquals(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyLookup(node, scope, settings, new FilterBase.LookupFunc(LookupEqual));
        }
        public CellRefSet EvaluateGreater(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyLookup(node, scope, settings, new FilterBase.LookupFunc(LookupAfter));
        }
        public CellRefSet EvaluateLess(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyLookup(node, scope, settings, new FilterBase.LookupFunc(LookupBefore));
        }
        /// <summary>
        /// Converts the cell to the filter's kind before comparing. With NumberValue 5, a cell
        /// holding the string "5" converts to 5.0 and matches, while a null cell converts to 0.
        /// </summary>
        private bool MatchesEqual(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row)
        {
            ValueKind kind = this.ValueKind;
            switch (kind)
            {
                case ValueKind.Double:
                    return Convert.ToDouble(value) == this.NumberValue;
                case ValueKind.Bool:
                    return Convert.ToBoolean(value) == this.BoolValue;
                case ValueKind.String:
                    // String equality here is ordinal and case-sensitive, unlike TextEqualFilter.
                    return Convert.ToString(value) == this.Text;
                case ValueKind.FieldName:
                    // object.Equals also requires matching types, so a double 5 does not equal an
                    // int 5.
                    return object.Equals(ResolveFieldValue(scope, settings, node, row), value);
                case ValueKind.DateTime:
                    {
                        int comparison = CompareDate(value);
                        return comparison != int.MinValue && comparison == 0;
                    }
                default:
                    return false;
            }
        }
        public bool IsGreaterRow(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyPredicate(row, node, scope, settings, new FilterBase.RowPredicate(this.MatchesGreater));
        }
        private bool MatchesGreater(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row)
        {
            ValueKind kind = this.ValueKind;
            switch (kind)
            {
                case ValueKind.Double:
                    return Convert.ToDouble(value) > this.NumberValue;
                case ValueKind.Bool:
                    // Bools compare as 0 and 1, so only a true cell is greater than a false filter
                    // value.
                    return Convert.ToInt32(value) > Convert.ToInt32(this.BoolValue);
                case ValueKind.String:
                    // string.Compare uses the current culture, which can order text differently
                    // from the ordinal test in MatchesEqual.
                    return string.Compare(Convert.ToString(value), this.Text) > 0;
                case ValueKind.FieldName:
                    {
                        object fieldValue = ResolveFieldValue(scope, settings, node, row);
                        // The cell is the left operand: the row passes when
                        // cell.CompareTo(fieldValue) is positive, and both values must be non-null
                        // IComparable.
                        return fieldValue != null && fieldValue is IComparable && value != null && value is IComparable && ((IComparable)value).CompareTo(fieldValue) > 0;
                    }
                case ValueKind.DateTime:
                    {
                        int comparison = CompareDate(value);
                        return comparison != int.MinValue && comparison > 0;
                    }
                default:
                    return false;
            }
        }
        public bool IsLessRow(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyPredicate(row, node, scope, settings, new FilterBase.RowPredicate(this.MatchesLess));
        }
        /// <summary>
        /// Mirrors MatchesGreater with every comparison reversed.
        /// </summary>
        private bool MatchesLess(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row)
        {
            ValueKind kind = this.ValueKind;
            switch (kind)
            {
                case ValueKind.Double:
                    return Convert.ToDouble(value) < this.NumberValue;
                case ValueKind.Bool:
                    return Convert.ToInt32(value) < Convert.ToInt32(this.BoolValue);
                case ValueKind.String:
                    return string.Compare(Convert.ToString(value), this.Text) < 0;
                case ValueKind.FieldName:
                    {
                        object fieldValue = ResolveFieldValue(scope, settings, node, row);
                        return fieldValue != null && fieldValue is IComparable && value != null && value is IComparable && ((IComparable)value).CompareTo(fieldValue) < 0;
                    }
                case ValueKind.DateTime:
                    {
                        int comparison = CompareDate(value);
                        return comparison != int.MinValue && comparison < 0;
                    }
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns the sign of the cell key against the filter date. A null cell gives int.MinValue
        /// so that callers can reject it before reading the sign. For example, a cell at 10:30
        /// against a TimeOnly filter of 09:00 compares Hour 10 with 9 and gives a positive result.
        /// A non-null value that FromObject cannot convert raises InvalidTemplateException naming
        /// its type.
        /// </summary>
        private int CompareDate(object value)
        {
            if (value == null)
            {
                return int.MinValue;
            }
            DateTimeKey key = DateTimeKey.FromObject(value);
            if (key == null)
            {
                throw new InvalidTemplateException(string.Format("The data source value type '{0}' is not supported for DATETIME comparison. Supported types: DateTime, DateTimeOffset, DateOnly, TimeOnly, TimeSpan.", value.GetType().FullName));
            }
            return key.CompareTo(this.dateValue);
        }
        /// <summary>
        /// An unknown column name, which gives an index below 0, makes the row fail instead of
        /// throwing.
        /// </summary>
        public bool ApplyPredicate(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings, FilterBase.RowPredicate predicate)
        {
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return false;
            }
            // The predicate receives the value taken from CellValue3, the same value that
            // BuildIndex keys on.
            CellValue3 cellValue = new CellValue3(node.Table.GetValue(row, column));
            return predicate(scope, settings, cellValue.Value, node, row);
        }
        public CellRefSet ApplyLookup(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings, FilterBase.LookupFunc lookup)
        {
            // An unknown column gives an empty set, matching ApplyPredicate's false.
            int column = node.GetColumnIndex(this.Columns[1]);
            if (column < 0)
            {
                return new CellRefSet();
            }
            if (this.ValueKind == ValueKind.FieldName)
            {
                TableDataSourceNode fieldNode = scope.GetScope(this.FieldPath[0]) as TableDataSourceNode;
                if (fieldNode == null)
                {
                    return null;
                }
                // When the comparison field lives in the same table, each row has its own
                // right-hand value, so no single key exists. Each row is therefore tested through
                // the overriding RowMatches.
                if (object.ReferenceEquals(fieldNode, node))
                {
                    CellRefSet rows = new CellRefSet();
                    for (int i = 0; i < node.Table.GetRowCount(); i++)
                    {
                        if (this.RowMatches(i, node, scope, settings))
                        {
                            rows.f(i, 1, true);
                        }
                    }
                    return rows;
                }
            }
            // A date-only or time-only filter date skips the index and is tested row by row. A
            // time-only key ignores date parts when compared, while the index is ordered year
            // first.
            if (this.ValueKind == ValueKind.DateTime && this.dateValue.Kind != DateValueKind.DateTime)
            {
                return ScanRows(node, column, scope, settings, lookup);
            }
            // The index must exist before the lookup reads node.RowIndexes[column].
            BuildIndex(node, column);
            object key = ResolveValue(scope, settings);
            return lookup(node, column, key);
        }
        /// <summary>
        /// Delegate equality compares target and method, so a LookupFunc built from this instance's
        /// LookupAfter selects MatchesGreater. Any unrecognised lookup falls back to equality.
        /// </summary>
        private CellRefSet ScanRows(TableDataSourceNode node, int column, DataSourceScope scope, EvalSettings settings, FilterBase.LookupFunc lookup)
        {
            FilterBase.RowPredicate predicate;
            if (lookup == new FilterBase.LookupFunc(LookupEqual))
            {
                predicate = new FilterBase.RowPredicate(MatchesEqual);
            }
            else if (lookup == new FilterBase.LookupFunc(LookupAfter))
            {
                predicate = new FilterBase.RowPredicate(MatchesGreater);
            }
            else if (lookup == new FilterBase.LookupFunc(LookupBefore))
            {
                predicate = new FilterBase.RowPredicate(MatchesLess);
            }
            else
            {
                predicate = new FilterBase.RowPredicate(MatchesEqual);
            }
            CellRefSet rows = new CellRefSet();
            for (int i = 0; i < node.Table.GetRowCount(); i++)
            {
                CellValue3 cellValue = new CellValue3(node.Table.GetValue(i, column));
                if (predicate(scope, settings, cellValue.Value, node, i))
                {
                    rows.f(i, 1, true);
                }
            }
            return rows;
        }
        public abstract CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings);
        /// <summary>
        /// Groups row numbers by key in a SortedDictionary ordered by KeyComparer and caches it on
        /// the node per column; a later call for the same column returns at once. For example, if
        /// CellValue3 yields 3.0, null, 3.0 and "x", the keys in order are 3.0 for rows 0 and 2,
        /// "x" for row 3, and blank for row 1.
        /// </summary>
        public void BuildIndex(TableDataSourceNode node, int column)
        {
            if (node.RowIndexes.ContainsKey(column))
            {
                return;
            }
            SortedDictionary<object, CellRefSet> sortedDictionary = new SortedDictionary<object, CellRefSet>(new KeyComparer());
            for (int i = 0; i < node.Table.GetRowCount(); i++)
            {
                object value = node.Table.GetValue(i, column);
                CellValue3 cellValue = new CellValue3(value);
                // Uses the same conversion as ResolveValue: date values become DateTimeKey, null
                // becomes the blank key, and everything else stays as it is.
                object key = (DateTimeKey.FromObject(cellValue.Value) ?? cellValue.Value) ?? this.blankKey;
                CellRefSet rows;
                if (sortedDictionary.TryGetValue(key, out rows))
                {
                    rows.f(i, 1, true);
                }
                else
                {
                    CellRefSet newRows = new CellRefSet();
                    newRows.f(i, 1, true);
                    sortedDictionary.Add(key, newRows);
                }
            }
            node.RowIndexes.Add(column, sortedDictionary);
        }
        /// <summary>
        /// A null key, which comes from an unresolved field, gives an empty set. An index hit
        /// returns the cached set itself, so any change to it shows in the index.
        /// </summary>
        public CellRefSet LookupEqual(TableDataSourceNode node, int column, object key)
        {
            CellRefSet rows;
            if (key != null && node.RowIndexes[column].TryGetValue(key, out rows))
            {
                return rows;
            }
            return new CellRefSet();
        }
        /// <summary>
        /// Lists the index in KeyComparer order, finds the first key greater than the target, and
        /// takes that entry and every later one except the blank entry. For example, keys 1, 3, 5
        /// and blank with target 2 give the rows of 3 and 5.
        /// </summary>
        public CellRefSet LookupAfter(TableDataSourceNode node, int column, object key)
        {
            FilterBase.AfterKeyMatcher matcher = new FilterBase.AfterKeyMatcher();
            matcher.key = key;
            List<KeyValuePair<object, CellRefSet>> list = node.RowIndexes[column].ToList<KeyValuePair<object, CellRefSet>>();
            int index = list.FindIndex(new Predicate<KeyValuePair<object, CellRefSet>>(matcher.IsAfter));
            if (index != -1)
            {
                CellRefSet rows = new CellRefSet();
                while (index < list.Count)
                {
                    if (!(list[index].Key is BlankKey))
                    {
                        rows.r(list[index].Value);
                    }
                    index++;
                }
                return rows;
            }
            return new CellRefSet();
        }
        /// <summary>
        /// Mirrors LookupAfter: the last key below the target marks the end, and every non-blank
        /// entry from the start up to it is taken. Keys 1, 3, 5 and blank with target 4 give the
        /// rows of 1 and 3.
        /// </summary>
        public CellRefSet LookupBefore(TableDataSourceNode node, int column, object key)
        {
            FilterBase.BeforeKeyMatcher matcher = new FilterBase.BeforeKeyMatcher();
            matcher.key = key;
            List<KeyValuePair<object, CellRefSet>> list = node.RowIndexes[column].ToList<KeyValuePair<object, CellRefSet>>();
            int index = list.FindLastIndex(new Predicate<KeyValuePair<object, CellRefSet>>(matcher.IsBefore));
            if (index != -1)
            {
                CellRefSet rows = new CellRefSet();
                for (int i = 0; i < index + 1; i++)
                {
                    if (!(list[i].Key is BlankKey))
                    {
                        rows.r(list[i].Value);
                    }
                }
                return rows;
            }
            return new CellRefSet();
        }

        /// <summary>
        /// value is the cell already read for the row; node and row are passed along so that
        /// ResolveFieldValue can work on the same row.
        /// </summary>
        public delegate bool RowPredicate(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row);

        public delegate CellRefSet LookupFunc(TableDataSourceNode node, int column, object key);

        private sealed class AfterKeyMatcher
        {
            public object key;
            public AfterKeyMatcher()
            {
            }
            internal bool IsAfter(KeyValuePair<object, CellRefSet> entry)
            {
                // A null or blank target matches nothing, and the blank entry never matches.
                return this.key != null && !(this.key is BlankKey) && !(entry.Key is BlankKey) && ((IComparable)entry.Key).CompareTo(this.key) > 0;
            }
        }

        private sealed class BeforeKeyMatcher
        {
            public object key;
            public BeforeKeyMatcher()
            {
            }
            internal bool IsBefore(KeyValuePair<object, CellRefSet> entry)
            {
                // A blank target or a blank entry never matches.
                return !(this.key is BlankKey) && !(entry.Key is BlankKey) && ((IComparable)entry.Key).CompareTo(this.key) < 0;
            }
        }
    }
}
