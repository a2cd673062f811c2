/*
 * Presents the filters of one field's filter set as IPivotFilter views, built fresh on each
 * indexer access or enumeration step over the shared filter list. Adding a filter delegates
 * creation to the table renderer for the set's field, clears that field's selected items and
 * refreshes the table, in that order.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class PivotFilterCollection : IPivotFilters, IEnumerable<IPivotFilter>, IEnumerable
	{
		private readonly PivotFilterSet filterSet;

		private readonly PivotTableModel pivotTable;

		public PivotFilterCollection(PivotFilterSet filterSet, PivotTableModel pivotTable)
		{
			this.filterSet = filterSet;
			this.pivotTable = pivotTable;
		}

		public IPivotFilter this[int index]
		{
			get
			{
				// Each access creates a new view, so two reads of the same index return distinct
				// objects over the same filter.
				return new PivotFilterView(this.filterSet.Filters[index], this.pivotTable, this.filterSet);
			}
		}

		public int Count
		{
			get
			{
				return this.filterSet.Filters.Count;
			}
		}

		public IPivotFilter Add(PivotFilterType type, object value1 = null, object value2 = null, PivotFilterOptions options = null)
		{
			// When options is null these defaults apply: no applied data field (-1), no name or
			// description, and both flags false.
			int appliedDataField = -1;
			string name = null;
			string description = null;
			bool wholeDayFilter = false;
			bool isTop10Type = false;
			if (options != null)
			{
				appliedDataField = options.AppliedDataField;
				name = options.Name;
				description = options.Description;
				wholeDayFilter = options.WholeDayFilter;
				isTop10Type = options.IsTop10Type;
			}
			// The filter is always created for the set's own field index, regardless of any field
			// implied by the type or values.
			PivotFieldInfo filter = this.pivotTable.Renderer.CreateFilter(type, value1, value2, this.filterSet.FieldIndex, appliedDataField, name, description, wholeDayFilter, isTop10Type);
			// The field's ClearSelectedItems(false) runs after the filter is added and before the refresh.
			this.pivotTable.fields[this.filterSet.FieldIndex].ClearSelectedItems(false);
			this.pivotTable.Refresh();
			return new PivotFilterView(filter, this.pivotTable, this.filterSet);
		}

		public IEnumerator<IPivotFilter> GetEnumerator()
		{
			// Views are created lazily as enumeration proceeds, over the live Filters list.
			foreach (PivotFieldInfo current in this.filterSet.Filters)
			{
				yield return new PivotFilterView(current, this.pivotTable, this.filterSet);
			}
		}

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
	}
}
