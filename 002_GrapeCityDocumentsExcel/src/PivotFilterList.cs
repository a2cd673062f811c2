// A value filter of a pivot field, as the layout engine sorts and cuts an axis by it (its data
// field MeasureField and the auto filter AutoFilter that holds its criteria), is the filter record itself: the other
// version's name for PivotFieldInfo.
global using PivotGroup = GrapeCity.Documents.Excel.PivotFieldInfo;

using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The filters of a pivot table (its &lt;filters&gt;), kept per field (GetFieldFilters: the field's
    /// <see cref="PivotFilterSet"/>) and in the order they were added (the enumeration, f). A
    /// field has at most one label or date filter and one value filter: adding one through the
    /// table (CreateFilter) replaces the field's filter of the same group. The label and date filters decide
    /// which items of a field show (PassesItem, and PassesRecord for a cache record); their criteria are an auto
    /// filter over the captions of the field's shared items, worked out once per layout (BeginLayout, after
    /// Invalidate dropped the last results). The value filters (GetValueFilters) cut an axis by the aggregates of its
    /// items, which the layout engine computes.
    /// </summary>
    internal class PivotFilterList : IEnumerable<PivotFieldInfo>
    {
        private readonly PivotTableModel table;

        private readonly List<PivotFieldInfo> filters = new List<PivotFieldInfo>();

        private readonly Dictionary<int, PivotFilterSet> sets = new Dictionary<int, PivotFilterSet>();

        /// <summary>Per field, which of its shared items pass its label and date filters.</summary>
        private readonly Dictionary<int, bool[]> passing = new Dictionary<int, bool[]>();

        /// <summary>The fields on the row and column axes, whose filters apply (null: all).</summary>
        private HashSet<int> axisFields;

        public PivotFilterList(PivotTableModel table)
        {
            this.table = table;
        }

        public int TotalCount
        {
            get { return this.filters.Count; }
        }

        /// <summary>The number of filters (the JSON writer's name).</summary>
        public int h
        {
            get { return this.filters.Count; }
        }

        /// <summary>The filters in the order they were added, which is the order they apply in.</summary>
        public IEnumerable<PivotFieldInfo> f
        {
            get { return this.filters; }
        }

        public IEnumerator<PivotFieldInfo> GetEnumerator()
        {
            return this.filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>The filters of a field; the set is made on first use and kept.</summary>
        public PivotFilterSet GetFieldFilters(int fieldIndex)
        {
            PivotFilterSet set;
            if (!this.sets.TryGetValue(fieldIndex, out set))
            {
                set = new PivotFilterSet(fieldIndex);
                this.sets.Add(fieldIndex, set);
            }
            return set;
        }

        /// <summary>
        /// Adds a filter to its field (Field). With <paramref name="replace"/>, the field's filters of
        /// the same group (label and date, or value) go first; filters read from a file are added
        /// as they stand.
        /// </summary>
        public void Add(PivotFieldInfo filter, bool replace)
        {
            if (replace)
            {
                this.RemoveWhere(filter.Field, FilterTypeNames.IsValueFilter(filter.Kind));
            }
            this.GetFieldFilters(filter.Field).Filters.Add(filter);
            this.filters.Add(filter);
            this.passing.Remove(filter.Field);
        }

        /// <summary>
        /// Adds a filter read from a JSON document, whose criteria come as its kind and values: a
        /// top-10 kind keeps the top (<paramref name="isTop"/>) or bottom <paramref name="amount"/>
        /// items, the others compare with the filter's values StringValue1 and StringValue2.
        /// </summary>
        public void AddFromJson(PivotFieldInfo filter, bool isTop, double amount)
        {
            filter.AutoFilter = PivotFilterCriteria.CreateColumn(filter.Kind, filter.StringValue1, filter.StringValue2, isTop, amount);
            this.Add(filter, false);
        }

        /// <summary>
        /// Makes a filter of the given type on a field and adds it in place of the field's filter of
        /// the same group. A value filter measures the data field <paramref name="dataField"/>; a
        /// top-10 filter keeps the top (<paramref name="isTop"/>) or bottom count, percent or sum
        /// <paramref name="value1"/>.
        /// </summary>
        public PivotFieldInfo CreateFilter(PivotFilterType type, object value1, object value2, int fieldIndex, int dataField, string name, string description, bool wholeDay, bool isTop)
        {
            PivotFilterKind kind = (PivotFilterKind)type;
            PivotFieldInfo filter = new PivotFieldInfo();
            filter.Field = fieldIndex;
            filter.Kind = kind;
            filter.MeasureField = FilterTypeNames.IsValueFilter(kind) ? dataField : -1;
            filter.Name = name;
            filter.Description = description;
            filter.StringValue1 = value1 == null ? null : Convert.ToString(value1, System.Globalization.CultureInfo.InvariantCulture);
            filter.StringValue2 = value2 == null ? null : Convert.ToString(value2, System.Globalization.CultureInfo.InvariantCulture);
            filter.WholeDays = wholeDay;
            filter.Id = this.NextId();
            double amount = 0;
            if (value1 != null && (kind == PivotFilterKind.Count || kind == PivotFilterKind.Percent || kind == PivotFilterKind.Sum))
            {
                amount = Convert.ToDouble(value1, System.Globalization.CultureInfo.InvariantCulture);
            }
            filter.AutoFilter = PivotFilterCriteria.CreateColumn(kind, filter.StringValue1, filter.StringValue2, isTop, amount);
            this.Add(filter, true);
            return filter;
        }

        /// <summary>Removes the label and date filters of a field.</summary>
        public void RemoveLabelFilters(int fieldIndex)
        {
            this.RemoveWhere(fieldIndex, false);
        }

        /// <summary>Removes the value filters of a field.</summary>
        public void RemoveValueFilters(int fieldIndex)
        {
            this.RemoveWhere(fieldIndex, true);
        }

        /// <summary>Drops what the last layout worked out; the next look-up works it out again.</summary>
        public void Invalidate()
        {
            this.passing.Clear();
        }

        /// <summary>
        /// Starts a layout with these fields on the row and column axes: only their label and date
        /// filters decide which items and records show.
        /// </summary>
        public void BeginLayout(IEnumerable<int> rowFields, IEnumerable<int> columnFields)
        {
            this.axisFields = new HashSet<int>();
            if (rowFields != null)
            {
                this.axisFields.UnionWith(rowFields);
            }
            if (columnFields != null)
            {
                this.axisFields.UnionWith(columnFields);
            }
        }

        /// <summary>
        /// Whether a cache record (one shared item index per cache field) passes the label and date
        /// filters of the fields on the axes.
        /// </summary>
        public bool PassesRecord(IList<int> record)
        {
            foreach (KeyValuePair<int, PivotFilterSet> entry in this.sets)
            {
                if (entry.Key < record.Count && !this.PassesItem(entry.Key, record[entry.Key]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether a shared item of a field passes the field's label and date filters (always,
        /// for a field off the axes or without such filters).
        /// </summary>
        public bool PassesItem(int fieldIndex, int sharedItemIndex)
        {
            if (this.axisFields != null && !this.axisFields.Contains(fieldIndex))
            {
                return true;
            }
            bool[] pass = this.GetPassing(fieldIndex);
            if (pass == null || sharedItemIndex < 0 || sharedItemIndex >= pass.Length)
            {
                return true;
            }
            return pass[sharedItemIndex];
        }

        /// <summary>
        /// The value filter of each of the given fields that has one (the first added), by field.
        /// </summary>
        public Dictionary<int, PivotFieldInfo> GetValueFilters(IEnumerable<int> fieldIndexes)
        {
            Dictionary<int, PivotFieldInfo> result = new Dictionary<int, PivotFieldInfo>();
            foreach (int fieldIndex in fieldIndexes)
            {
                PivotFilterSet set;
                if (result.ContainsKey(fieldIndex) || !this.sets.TryGetValue(fieldIndex, out set))
                {
                    continue;
                }
                foreach (PivotFieldInfo filter in set.Filters)
                {
                    if (FilterTypeNames.IsValueFilter(filter.Kind) && filter.AutoFilter != null)
                    {
                        result.Add(fieldIndex, filter);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves each field one filter, the one added last (the table no longer allows a label or
        /// date filter and a value filter on the same field).
        /// </summary>
        public void KeepLastFilters()
        {
            foreach (KeyValuePair<int, PivotFilterSet> entry in this.sets)
            {
                List<PivotFieldInfo> fieldFilters = entry.Value.Filters;
                if (fieldFilters.Count < 2)
                {
                    continue;
                }
                PivotFieldInfo last = null;
                foreach (PivotFieldInfo filter in this.filters)
                {
                    if (fieldFilters.Contains(filter))
                    {
                        last = filter;
                    }
                }
                foreach (PivotFieldInfo filter in fieldFilters)
                {
                    if (filter != last)
                    {
                        this.filters.Remove(filter);
                    }
                }
                fieldFilters.Clear();
                fieldFilters.Add(last);
                this.passing.Remove(entry.Key);
            }
        }

        private void RemoveWhere(int fieldIndex, bool valueFilters)
        {
            PivotFilterSet set;
            if (!this.sets.TryGetValue(fieldIndex, out set))
            {
                return;
            }
            for (int index = set.Filters.Count - 1; index >= 0; index--)
            {
                PivotFieldInfo filter = set.Filters[index];
                if (FilterTypeNames.IsValueFilter(filter.Kind) == valueFilters)
                {
                    set.Filters.RemoveAt(index);
                    this.filters.Remove(filter);
                }
            }
            this.passing.Remove(fieldIndex);
        }

        private int NextId()
        {
            int id = 0;
            foreach (PivotFieldInfo filter in this.filters)
            {
                id = Math.Max(id, filter.Id + 1);
            }
            return id;
        }

        /// <summary>
        /// Applies the field's label and date filters, one after the other, to the captions of its
        /// shared items (each filter sees only the items the ones before it kept); null when the
        /// field has none.
        /// </summary>
        private bool[] GetPassing(int fieldIndex)
        {
            bool[] pass;
            if (this.passing.TryGetValue(fieldIndex, out pass))
            {
                return pass;
            }
            PivotFilterSet set;
            if (!this.sets.TryGetValue(fieldIndex, out set) || this.table.cache == null || fieldIndex < 0 || fieldIndex >= this.table.cache.be.Count)
            {
                return null;
            }
            List<object> captions = new List<object>();
            foreach (CellValue2 item in this.table.cache.be[fieldIndex].EffectiveItems)
            {
                captions.Add(item == null ? null : item.Value);
            }
            ValueGrouper host = new ValueGrouper(this.table, captions);
            List<IndexSpan> rows = new List<IndexSpan> { new IndexSpan(0, captions.Count) };
            bool any = false;
            foreach (PivotFieldInfo filter in set.Filters)
            {
                if (FilterTypeNames.IsValueFilter(filter.Kind) || filter.AutoFilter == null)
                {
                    continue;
                }
                foreach (FilterColumn column in filter.AutoFilter.Items)
                {
                    if (column.Filter != null)
                    {
                        rows = new List<IndexSpan>(column.Filter.GetMatchingRanges(host, -1, rows));
                        any = true;
                    }
                }
            }
            if (any)
            {
                pass = new bool[captions.Count];
                foreach (IndexSpan span in rows)
                {
                    for (int index = Math.Max(span.Start, 0); index < span.End && index < pass.Length; index++)
                    {
                        pass[index] = true;
                    }
                }
            }
            this.passing[fieldIndex] = pass;
            return pass;
        }
    }
}
