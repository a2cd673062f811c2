/*
 * Wraps one pivot filter with its table and filter set, reading the filter's stored values and
 * resolving the field and the data field it refers to. Both lookups build a throwaway
 * PivotFieldCollection over the table's current fields or data items and then index it with a
 * stored position.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class PivotFilterView : IPivotFilter
	{
		private readonly PivotFieldInfo filter;

		private readonly PivotTableModel pivotTable;

		private readonly PivotFilterSet filterSet;

		public PivotFilterView(PivotFieldInfo filter, PivotTableModel pivotTable, PivotFilterSet filterSet)
		{
			this.filter = filter;
			this.pivotTable = pivotTable;
			this.filterSet = filterSet;
		}

		public IPivotField DataField
		{
			get
			{
				// A negative MeasureField means the filter is not tied to a data field.
				if (this.filter.MeasureField < 0)
				{
					return null;
				}
				// One slot is built per data item in dataFields order, so MeasureField acts as a
				// position in that list. The data-field indexer caches views on the data item, so
				// repeated reads can return the same view.
				List<PivotFieldSlot> list = new List<PivotFieldSlot>();
				foreach (CellKey current in this.pivotTable.dataFields)
				{
					list.Add(new PivotFieldSlot(this.FindField(current), current));
				}
				return new PivotFieldCollection(list, true)[this.filter.MeasureField];
			}
		}

		private PivotField FindField(CellKey dataItem)
		{
			foreach (PivotField current in this.pivotTable.fields)
			{
				// Returns the first field whose FieldIndex equals the data item's h, or null when
				// there is none.
				if (current.FieldIndex == dataItem.h)
				{
					return current;
				}
			}
			return null;
		}

		public string Description
		{
			get
			{
				return this.filter.Description;
			}
		}

		public PivotFilterType FilterType
		{
			get
			{
				return (PivotFilterType)this.filter.Kind;
			}
		}

		public string Name
		{
			get
			{
				return this.filter.Name;
			}
		}

		public IPivotField PivotField
		{
			get
			{
				List<PivotFieldSlot> list = new List<PivotFieldSlot>();
				foreach (PivotField current in this.pivotTable.fields)
				{
					list.Add(new PivotFieldSlot(current, null));
				}
				// The placeholder slot is appended after the real fields only when -2 is on an
				// axis, with the column axis taking precedence. With four fields and Field equal
				// to 4, the result is the placeholder view named "Values".
				if (this.pivotTable.colAxis.Contains(-2) || this.pivotTable.rowAxis.Contains(-2))
				{
					list.Add(new PivotFieldSlot(this.pivotTable, this.pivotTable.colAxis.Contains(-2) ? PivotFieldOrientation.ColumnField : PivotFieldOrientation.RowField));
				}
				return new PivotFieldCollection(list, false)[this.filter.Field];
			}
		}

		public object Value1
		{
			get
			{
				return this.filter.StringValue1;
			}
		}

		public object Value2
		{
			get
			{
				return this.filter.StringValue2;
			}
		}

		public bool WholeDayFilter
		{
			get
			{
				return this.filter.WholeDays;
			}
			set
			{
				this.filter.WholeDays = value;
			}
		}

		public void Delete()
		{
			// FilterTypeNames.l decides whether the renderer removes value filters or label
			// filters for the set's field index. The table is refreshed after either branch.
			if (FilterTypeNames.l(this.filter))
			{
				this.pivotTable.Renderer.RemoveValueFilters(this.filterSet.FieldIndex);
			}
			else
			{
				this.pivotTable.Renderer.RemoveLabelFilters(this.filterSet.FieldIndex);
			}
			this.pivotTable.Refresh();
		}
	}
}
