/*
 * Provides the IPivotField view over one slot, reading and writing the underlying PivotField, the
 * data item it is bound to as a data field, or the table's axis lists when the slot is the empty
 * placeholder. Most layout properties write straight through to the shared field object, so every
 * view of that field sees the change. The calculation settings (base field, base item,
 * calculation) live on the data item and throw NotSupportedException on views that have none.
 * Orientation changes move the field between axes through the table and then rebind the data item.
 * AutoSort reorders the field's item list in place using cache values, and several members finish
 * by refreshing the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  internal class PivotFieldView : IPivotField
  {
    private readonly PivotField field;
    /// <summary>
    /// Null for views that are not bound to a data field. Orientation and AddDataFieldEntry rebind
    /// it.
    /// </summary>
    private CellKey dataItem;
    private bool isDataField;
    /// <summary>
    /// Both collections are created on first access and reused for the life of this view.
    /// </summary>
    private PivotItemCollection pivotItems;
    /// <summary>
    /// Replaced each time CalculatedItems() is called.
    /// </summary>
    private CalculatedItems calculatedItems;
    private readonly PivotFieldSlot slot;
    private const string PreviousItemName = "(previous)";
    private const string NextItemName = "(next)";
    private PivotFilterCollection pivotFilters;

    public PivotFieldView(PivotFieldSlot axItem, bool dataField)
    {
      this.slot = axItem;
      this.field = axItem.Field;
      this.dataItem = axItem.Item;
      this.isDataField = dataField;
    }

    public PivotField FieldData
    {
      get
      {
        return this.field;
      }
    }

    public bool AllItemsVisible
    {
      get
      {
        // True only when the field's bu list is empty.
        return this.FieldData.bu.Count == 0;
      }
    }

    public string AutoSortField
    {
      get
      {
        // Without a sort condition the sort follows the field's own labels, so no data field is
        // reported. Otherwise the result is the m value of the data item that GetDataFieldOf
        // returns.
        if (this.FieldData.au == null)
          return (string) null;
        return this.FieldData.bt.GetDataFieldOf(this.FieldData.au)?.m;
      }
    }

    public SortOrder? AutoSortOrder
    {
      get
      {
        // Manual sorting is reported as null. Any mode other than Manual and Ascending is reported
        // as Descending.
        if (this.FieldData.ao == PivotSortMode.Manual)
          return new SortOrder?();
        if (this.FieldData.ao == PivotSortMode.Ascending)
          return new SortOrder?(SortOrder.Ascending);
        return new SortOrder?(SortOrder.Descending);
      }
    }

    public string BaseField
    {
      get
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        // The base field is stored as an index (p) into the table's field list, and this getter
        // returns that field's bq value.
        return this.FieldData.bt.fields[this.dataItem.p].bq;
      }
      set
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        if (!this.SupportsBaseField())
          throw new NotSupportedException(this.Calculation.ToString() + Resources.LocalizedMessages.ShowValueAsNotSupportSetBaseItemText);
        int index1;
        // Uses a linear search with exact string equality and keeps the first match. For fields
        // named "Region" and "Year", the value "Year" stores p = 1. If nothing matches, the loop
        // ends with index1 equal to Count, which the check below turns into an exception.
        for (index1 = 0; index1 < this.FieldData.bt.fields.Count; ++index1)
        {
          PivotField pivotField = this.FieldData.bt.fields[index1];
          if (pivotField.bq == value)
          {
            // When the chosen field's at list is empty, c() is called on that field before it is
            // bound.
            if (pivotField.at.Count == 0)
              pivotField.c();
            this.dataItem.p = index1;
            break;
          }
        }
        if (index1 == this.FieldData.bt.fields.Count)
          throw new NotSupportedException();
      }
    }

    private bool SupportsBaseField()
    {
      switch (this.Calculation)
      {
        case PivotFieldCalculation.DifferenceFrom:
        // Unlike SupportsBaseItem, this list also includes NoAdditionalCalculation, the rank
        // calculations and the running totals.
        case PivotFieldCalculation.NoAdditionalCalculation:
        case PivotFieldCalculation.PercentDifferenceFrom:
        case PivotFieldCalculation.PercentOf:
        case PivotFieldCalculation.PercentOfParent:
        case PivotFieldCalculation.PercentRunningTotal:
        case PivotFieldCalculation.RankAscending:
        case PivotFieldCalculation.RankDecending:
        case PivotFieldCalculation.RunningTotal:
          return true;
        default:
          return false;
      }
    }

    private bool SupportsBaseItem()
    {
      PivotFieldCalculation calculation = this.Calculation;
      if (calculation == PivotFieldCalculation.DifferenceFrom || calculation == PivotFieldCalculation.PercentDifferenceFrom || calculation == PivotFieldCalculation.PercentOf)
        return true;
      return false;
    }

    public string BaseItem
    {
      get
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        // These two sentinel values of q stand for the relative items "(previous)" and "(next)".
        // Any other value of q indexes the at list of the base field chosen through p.
        if (this.dataItem.q == 1048828)
          return "(previous)";
        if (this.dataItem.q == 1048829)
          return "(next)";
        return this.FieldData.bt.fields[this.dataItem.p].at[this.dataItem.q].t;
      }
      set
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        if (!this.SupportsBaseItem())
          throw new NotSupportedException(this.Calculation.ToString() + Resources.LocalizedMessages.SignatureAttemptsToDeleteNotSignedText);
        // "(previous)" is written in this branch and the setter then ends. "(next)" returns early,
        // and any other text is searched for in the base field's items.
        if (value == "(previous)")
        {
          this.dataItem.q = 1048828;
        }
        else
        {
          if (value == "(next)")
          {
            this.dataItem.q = 1048829;
            return;
          }
          // The search uses the current base field (p), so BaseField has to be set before
          // BaseItem. Changing BaseField later leaves q pointing into the new field's items.
          PivotField pivotField = this.FieldData.bt.fields[this.dataItem.p];
          int index1;
          for (index1 = 0; index1 < pivotField.at.Count; ++index1)
          {
            if (pivotField.at[index1].t == value)
            {
              this.dataItem.q = index1;
              break;
            }
          }
          if (index1 == pivotField.at.Count)
            throw new NotSupportedException();
        }
      }
    }

    public PivotFieldCalculation Calculation
    {
      get
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        return this.dataItem.o;
      }
      set
      {
        if (this.dataItem == null)
          throw new NotSupportedException(Resources.LocalizedMessages.ff);
        this.dataItem.o = value;
        // The new calculation is stored before the format is applied. Applying it also replaces
        // any number format set earlier through NumberFormat.
        this.ApplyCalculationFormat(value);
      }
    }

    private void ApplyCalculationFormat(PivotFieldCalculation calculation)
    {
      // Any calculation whose enum value falls in the inclusive range from PercentDifferenceFrom
      // to PercentRunningTotal gets the "0.00%" format. The index that apc returns for that format
      // is stored in i. Every other calculation stores 0.
      if (calculation >= PivotFieldCalculation.PercentDifferenceFrom && calculation <= PivotFieldCalculation.PercentRunningTotal)
      {
        int orAdd = ((IWorksheetOperations) this.FieldData.bt.Host.kh).Layout.apc("0.00%");
        this.dataItem.i = orAdd;
      }
      else
      {
        this.dataItem.i = 0;
      }
      // bg() on the owning table runs after every calculation change, whether or not the format
      // changed.
      this.FieldData.bt.bg();
    }

    public int CurrentPage
    {
      get
      {
        return this.FieldData.by;
      }
      set
      {
        this.FieldData.by = value;
      }
    }

    public bool DragToColumn
    {
      get
      {
        return this.FieldData.s;
      }
      set
      {
        this.FieldData.s = value;
      }
    }

    public bool DragToData
    {
      get
      {
        return this.FieldData.t;
      }
      set
      {
        this.FieldData.t = value;
      }
    }

    public bool DragToHide
    {
      get
      {
        return this.FieldData.r;
      }
      set
      {
        this.FieldData.r = value;
      }
    }

    public bool DragToPage
    {
      get
      {
        return this.FieldData.u;
      }
      set
      {
        this.FieldData.u = value;
      }
    }

    public bool DragToRow
    {
      get
      {
        return this.FieldData.v;
      }
      set
      {
        this.FieldData.v = value;
      }
    }

    public bool EnableMultiplePageItems
    {
      get
      {
        return this.FieldData.ad;
      }
      set
      {
        // The value is ignored unless the field sits on the page axis. Writing the value it
        // already holds is also a no-op.
        if (this.field.bs != PivotFieldPlacement.AxisPage || this.field.ad == value)
          return;
        this.FieldData.ad = value;
      }
    }

    public ConsolidationFunction Function
    {
      get
      {
        if (this.dataItem == null)
          throw new NotSupportedException();
        return this.dataItem.r;
      }
      set
      {
        // Views without a data item store the function on the field's bx instead. The getter still
        // throws for those views, so the value cannot be read back through them.
        if (this.dataItem != null)
          this.dataItem.r = value;
        else
          this.FieldData.bx = value;
      }
    }

    public bool LayoutBlankLine
    {
      get
      {
        return this.FieldData.bm;
      }
      set
      {
        this.FieldData.bm = value;
      }
    }

    public bool LayoutCompactRow
    {
      get
      {
        return this.FieldData.bo;
      }
      set
      {
        this.FieldData.bo = value;
      }
    }

    public PivotLayoutForm LayoutForm
    {
      get
      {
        // The bn flag is the only storage, so any value other than Outline is stored as false and
        // reads back as Tabular.
        if (!this.FieldData.bn)
          return PivotLayoutForm.Tabular;
        return PivotLayoutForm.Outline;
      }
      set
      {
        this.FieldData.bn = value == PivotLayoutForm.Outline;
      }
    }

    public SubtotalLocationType LayoutSubtotalLocation
    {
      get
      {
        if (this.FieldData.bk)
          return SubtotalLocationType.Top;
        return SubtotalLocationType.Bottom;
      }
      set
      {
        if (value == SubtotalLocationType.Top)
          this.FieldData.bk = true;
        else
          this.FieldData.bk = false;
      }
    }

    public string Name
    {
      get
      {
        // A data view reports the data item's own name, which can differ from the source field's
        // bq name. The empty placeholder reports "Values".
        if (this.isDataField)
          return this.dataItem.m;
        if (this.field == null)
          return "Values";
        return this.FieldData.bq;
      }
      set
      {
        if (this.isDataField)
          this.dataItem.m = value;
        else
          this.FieldData.bq = value;
      }
    }

    public PivotFieldOrientation Orientation
    {
      get
      {
        // Data views always report DataField, whatever the field's bs placement is.
        if (this.isDataField)
          return PivotFieldOrientation.DataField;
        if (this.field == null && this.slot.IsEmpty)
          return this.slot.Orientation;
        switch (this.FieldData.bs)
        {
          case PivotFieldPlacement.AxisPage:
            return PivotFieldOrientation.PageField;
          case PivotFieldPlacement.AxisRow:
            return PivotFieldOrientation.RowField;
          case PivotFieldPlacement.AxisCol:
            return PivotFieldOrientation.ColumnField;
          // A field placed on AxisValues but viewed as a non-data field reports Hidden.
          case PivotFieldPlacement.AxisValues:
            return PivotFieldOrientation.Hidden;
          default:
            return PivotFieldOrientation.Hidden;
        }
      }
      set
      {
        if (this.Orientation == value)
          return;
        // Fields with the ca flag may only become DataField or Hidden, and any other target throws
        // ArgumentException.
        if (this.field != null && this.field.ca && (value != PivotFieldOrientation.DataField && value != PivotFieldOrientation.Hidden))
          throw new ArgumentException(Resources.LocalizedMessages.k);
        // The empty placeholder can only be moved to the row axis, the column axis or Hidden,
        // through the table's MoveAxis. PageField and DataField throw InvalidOperationException.
        if (this.field == null && this.slot.IsEmpty)
        {
          switch (value)
          {
            case PivotFieldOrientation.RowField:
              this.slot.Table.MoveAxis(PivotFieldPlacement.AxisRow);
              return;
            case PivotFieldOrientation.ColumnField:
              this.slot.Table.MoveAxis(PivotFieldPlacement.AxisCol);
              return;
            case PivotFieldOrientation.Hidden:
              this.slot.Table.MoveAxis(PivotFieldPlacement.Hidden);
              return;
            default:
              throw new InvalidOperationException();
          }
        }
        else
        {
          // The old placement is captured here because the switch below overwrites bs, and
          // MoveField needs the previous placement. Data views count as AxisValues.
          PivotFieldPlacement orientation = this.dataItem == null ? this.FieldData.bs : PivotFieldPlacement.AxisValues;
          // af is reset to -1 whenever the field enters or leaves the data area. At this point
          // this.Orientation still reflects the old state.
          if (value == PivotFieldOrientation.DataField || this.Orientation == PivotFieldOrientation.DataField)
            this.FieldData.af = -1;
          switch (value)
          {
            case PivotFieldOrientation.Hidden:
              this.isDataField = false;
              this.FieldData.bs = PivotFieldPlacement.Hidden;
              break;
            case PivotFieldOrientation.RowField:
              this.isDataField = false;
              this.FieldData.bs = PivotFieldPlacement.AxisRow;
              break;
            case PivotFieldOrientation.ColumnField:
              this.isDataField = false;
              this.FieldData.bs = PivotFieldPlacement.AxisCol;
              break;
            case PivotFieldOrientation.PageField:
              this.isDataField = false;
              this.FieldData.bs = PivotFieldPlacement.AxisPage;
              break;
            case PivotFieldOrientation.DataField:
              this.isDataField = true;
              this.FieldData.o = true;
              this.FieldData.bs = PivotFieldPlacement.AxisValues;
              break;
          }
          // The data item's index is read before dataItem is rebound below. It is -1 when the view
          // had no data item.
          this.FieldData.bt.MoveField(this.FieldData.bv, this.FieldData.bt.dataFields.IndexOf(this.dataItem), orientation, this.isDataField, value == PivotFieldOrientation.Hidden);
          if (this.isDataField)
            this.dataItem = this.FindDataItem();
          else
            this.dataItem = (CellKey) null;
        }
      }
    }

    /// <summary>
    /// Scans dataFields from the end, so the newest entry for this field wins. With h values [3, 5,
    /// 3] and bv = 3, the entry at index 2 is returned. It returns null when no entry matches.
    /// </summary>
    private CellKey FindDataItem()
    {
      int bv = this.FieldData.bv;
      List<CellKey> dataFields = this.FieldData.bt.dataFields;
      for (int index = dataFields.Count - 1; index >= 0; --index)
      {
        CellKey candidate = dataFields[index];
        if (candidate.h == bv)
          return candidate;
      }
      return (CellKey) null;
    }

    public int Position
    {
      get
      {
        // The placeholder's position is the index of -2 in its axis list. The same lookup is used
        // by the slot comparer.
        if (this.field == null && this.slot.IsEmpty)
        {
          if (this.slot.Orientation == PivotFieldOrientation.ColumnField)
            return this.slot.Table.colAxis.IndexOf(-2);
          return this.slot.Table.rowAxis.IndexOf(-2);
        }
        return this.FieldData.bz;
      }
      set
      {
        if (this.field == null && this.slot.IsEmpty)
        {
          if (this.slot.Orientation == PivotFieldOrientation.ColumnField)
          {
            // Bounds are checked against the count before -2 is removed. With colAxis [0, -2, 4]
            // and value 2, removal leaves [0, 4], and since 2 is not less than 2 the marker is
            // appended, giving [0, 4, -2]. With value 0 the result is [-2, 0, 4].
            if (value >= 0 && value < this.slot.Table.colAxis.Count)
            {
              this.slot.Table.colAxis.Remove(-2);
              if (value < this.slot.Table.colAxis.Count)
                this.slot.Table.colAxis.Insert(value, -2);
              else
                this.slot.Table.colAxis.Add(-2);
              this.slot.Table.Refresh();
              return;
            }
            throw new IndexOutOfRangeException();
          }
          if (value >= 0 && value < this.slot.Table.rowAxis.Count)
          {
            this.slot.Table.rowAxis.Remove(-2);
            if (value < this.slot.Table.rowAxis.Count)
              this.slot.Table.rowAxis.Insert(value, -2);
            else
              this.slot.Table.rowAxis.Add(-2);
            this.slot.Table.Refresh();
            return;
          }
          throw new IndexOutOfRangeException();
        }
        // For real fields bz is written without any bounds check or refresh.
        this.FieldData.bz = value;
      }
    }

    public bool RepeatLabels
    {
      get
      {
        return this.FieldData.bl;
      }
      set
      {
        this.FieldData.bl = value;
      }
    }

    internal void AddDataFieldEntry()
    {
      this.FieldData.af = -1;
      this.FieldData.o = true;
      this.isDataField = true;
      // The new entry takes this field's bv as its h, and its default name is passed through
      // UniqueDataName so it does not collide with existing data names.
      CellKey newItem = new CellKey(this.FieldData.bt)
      {
        h = this.FieldData.bv
      };
      newItem.m = this.FieldData.bt.UniqueDataName(newItem.m);
      this.FieldData.bt.dataFields.Add(newItem);
      // When a second data field appears and neither axis already holds -2, -2 is appended to the
      // column axis so the placeholder slot has a position.
      if (this.FieldData.bt.dataFields.Count > 1 && !this.FieldData.bt.rowAxis.Contains(-2) && !this.FieldData.bt.colAxis.Contains(-2))
        this.FieldData.bt.colAxis.Add(-2);
      // Because FindDataItem scans from the end, this binds the entry that was just added.
      this.dataItem = this.FindDataItem();
    }

    public bool ShowAllItems
    {
      get
      {
        return this.FieldData.bp;
      }
      set
      {
        this.FieldData.bp = value;
      }
    }

    public string SourceName
    {
      get
      {
        return this.FieldData.br;
      }
    }

    public SubtotalType Subtotals
    {
      get
      {
        return this.FieldData.bw;
      }
      set
      {
        this.FieldData.bw = value;
      }
    }

    public void AutoSort(SortOrder? order, string dataField = null)
    {
      // Maps the order to the sort mode: null becomes Manual, Ascending becomes Ascending, and any
      // other value becomes Descending.
      if (!order.HasValue)
        this.FieldData.ao = PivotSortMode.Manual;
      else if (order.Value == SortOrder.Ascending)
        this.FieldData.ao = PivotSortMode.Ascending;
      else
        this.FieldData.ao = PivotSortMode.Descending;
      // The sort condition is cleared when there is no order, no data field name, or the name
      // equals this field's own name, compared case-insensitively.
      if (!order.HasValue || string.IsNullOrEmpty(dataField))
        this.FieldData.au = (Condition) null;
      else if (string.Compare(dataField, this.Name, StringComparison.OrdinalIgnoreCase) == 0)
      {
        this.FieldData.au = (Condition) null;
      }
      else
      {
        // Finds the data field by name, ignoring case. If no data field matches, au keeps whatever
        // condition it already held.
        CellKey match = this.FieldData.bt.dataFields.FirstOrDefault<CellKey>((Func<CellKey, bool>) (item => string.Compare(dataField, item.m, StringComparison.OrdinalIgnoreCase) == 0));
        if (match != null)
        {
          Condition condition = new Condition()
          {
            IsEnabled = false,
            IsCompound = false,
            Weight = 0
          };
          ConditionItem conditionItem = new ConditionItem()
          {
            Index = -2,
            IsCanonical = false
          };
          // The condition's single item targets the matched data field by its index in dataFields.
          conditionItem.Targets.Add(this.FieldData.bt.dataFields.IndexOf(match));
          condition.Items.Add(conditionItem);
          this.FieldData.au = condition;
        }
      }
      // Items are physically reordered only for a label sort, meaning a non-manual order with no
      // data-field condition. Sorts by a data field leave the item list as it is.
      if (this.FieldData.ao != PivotSortMode.Manual && this.FieldData.au == null)
      {
        List<FilterItem> axpList1 = new List<FilterItem>();
        List<FilterItem> axpList2 = new List<FilterItem>();
        foreach (FilterItem item in this.FieldData.at)
        {
          // Items whose n is PivotSummaryFunction.Index are sorted. All other items keep their
          // relative order and are placed after the sorted ones.
          if (item.n == PivotSummaryFunction.Index)
            axpList1.Add(item);
          else
            axpList2.Add(item);
        }
        LookupOptions grouping = this.FieldData.bt.cache.be[this.FieldData.bv].Shared;
        StringCollator culture = this.FieldData.bt.Host.Workbook.Culture.h;
        if (grouping != null && (grouping.Format == GroupByType.Months || grouping.Format == GroupByType.Quarters))
        {
          // For month or quarter grouping, items are ordered by their x values as numbers instead
          // of by cache values.
          axpList1.Sort((Comparison<FilterItem>) ((a, b) => this.CompareValues((object) (double) a.x, (object) (double) b.x, culture)));
          if (order == SortOrder.Ascending)
          {
            // After the ascending sort, the first item is moved to two places before the end. For
            // [a, b, c, d, e], removing a gives [b, c, d, e], and inserting at index 2 gives [b,
            // c, a, d, e].
            FilterItem first = axpList1[0];
            axpList1.RemoveAt(0);
            axpList1.Insert(axpList1.Count - 2, first);
          }
          else if (order == SortOrder.Descending)
          {
            // Descending reverses the sorted list and then moves its last item to index 1. For
            // example, [e, d, c, b, a] becomes [e, a, d, c, b].
            axpList1.Reverse();
            FilterItem last = axpList1[axpList1.Count - 1];
            axpList1.RemoveAt(axpList1.Count - 1);
            axpList1.Insert(1, last);
          }
        }
        else
        {
          axpList1.Sort((Comparison<FilterItem>) ((a, b) =>
          {
            // The comparer result is negated for Descending, so the same cache comparison serves
            // both directions.
            int num = this.CompareItemValues(a, b, culture);
            if (this.FieldData.ao == PivotSortMode.Descending)
              num *= -1;
            return num;
          }));
        }
        // The item list is cleared and refilled in place rather than replaced with a new list.
        this.FieldData.at.Clear();
        this.FieldData.at.AddRange((IEnumerable<FilterItem>) axpList1);
        this.FieldData.at.AddRange((IEnumerable<FilterItem>) axpList2);
      }
      this.FieldData.bt.Refresh();
    }

    private int CompareItemValues(FilterItem a, FilterItem b, StringCollator c)
    {
      // When the cache field has Shared data, values come from Shared.Values, otherwise from
      // Items, using the item's x as the index.
      object v1 = this.FieldData.bt.cache.be[this.FieldData.bv].Shared == null ? this.FieldData.bt.cache.be[this.FieldData.bv].Items[a.x].u : this.FieldData.bt.cache.be[this.FieldData.bv].Shared.Values[a.x].u;
      // Dates are converted to OLE Automation dates so they compare as numbers. For example,
      // 2000-01-01 becomes 36526.
      if (v1 is DateTime)
        v1 = (object) ((DateTime) v1).ToOADate();
      object v2 = this.FieldData.bt.cache.be[this.FieldData.bv].Shared == null ? this.FieldData.bt.cache.be[this.FieldData.bv].Items[b.x].u : this.FieldData.bt.cache.be[this.FieldData.bv].Shared.Values[b.x].u;
      if (v2 is DateTime)
        v2 = (object) ((DateTime) v2).ToOADate();
      return this.CompareValues(v1, v2, c);
    }

    /// <summary>
    /// Orders values by type first: numbers, then text, then booleans, then CalcError values, and
    /// nulls or other types last. Within a type, numbers compare by value, text by the workbook
    /// collator, false before true, and errors by their values. For example, 5.0 against "a" gives
    /// -1, and true against 2.0 gives 1.
    /// </summary>
    private int CompareValues(object v1, object v2, StringCollator c)
    {
      if (v1 is double)
      {
        if (v2 is double)
        {
          double num1 = (double) v1;
          double num2 = (double) v2;
          if (object.Equals((object) num1, (object) num2))
            return 0;
          return num1 < num2 ? -1 : 1;
        }
        return -1;
      }
      if (v1 is string)
      {
        if (v2 is double)
          return 1;
        if (v2 is string)
          return c.c((string) v1, (string) v2);
        return -1;
      }
      if (v1 is bool)
      {
        if (v2 is double || v2 is string)
          return 1;
        if (v2 is bool)
        {
          bool flag1 = (bool) v1;
          bool flag2 = (bool) v2;
          if (flag1 == flag2)
            return 0;
          return !flag1 ? -1 : 1;
        }
        return -1;
      }
      if (v1 is CalcError)
      {
        if (v2 is CalcError)
        {
          CalcError calcError1 = (CalcError) v1;
          CalcError calcError2 = (CalcError) v2;
          if (calcError1 == calcError2)
            return 0;
          return calcError1 < calcError2 ? -1 : 1;
        }
        // An error sorts after every non-null value of another type and before null.
        return v2 != null ? 1 : -1;
      }
      // Null or unrecognised v1 is equal only to null and sorts after everything else.
      return v2 != null ? 1 : 0;
    }

    public void ClearAllFilters()
    {
      this.FieldData.d(true);
    }

    public void ClearManualFilter()
    {
      this.FieldData.e(true);
    }

    public ICalculatedItems CalculatedItems()
    {
      // Calculated items are refused if any cache field has Shared data.
      foreach (CellFormula cacheField in this.FieldData.bt.cache.be)
      {
        if (cacheField.Shared != null)
          throw new NotSupportedException(Resources.LocalizedMessages.SecondaryText);
      }
      List<FilterItem> axpList = this.FieldData.bt.GetFieldItems(this.FieldData);
      this.calculatedItems = new CalculatedItems(axpList, this);
      return (ICalculatedItems) this.calculatedItems;
    }

    public IPivotItems PivotItems
    {
      get
      {
        if (this.pivotItems == null)
          this.pivotItems = new PivotItemCollection(this.FieldData.at);
        return (IPivotItems) this.pivotItems;
      }
    }

    public string NumberFormat
    {
      get
      {
        // A data view reads its data item's i and other views read af. A negative index yields
        // "General", for example a non-data field whose af was reset to -1. Any other index is
        // looked up in the workbook's format table.
        return (this.isDataField || this.FieldData.af >= 0) && (!this.isDataField || this.dataItem.i >= 0) ? ((WorkbookContext) this.FieldData.bt.Host.Workbook.kh).sr.uc[this.isDataField ? this.dataItem.i : this.FieldData.af].g : "General";
      }
      set
      {
        // A null value is ignored. Otherwise the format string is registered through apc, and the
        // returned index goes to the data item when there is one or to the field's af.
        if (value == null)
          return;
        int orAdd = ((IWorksheetOperations) this.FieldData.bt.Host.kh).Layout.apc(value);
        if (this.dataItem != null)
          this.dataItem.i = orAdd;
        else
          this.FieldData.af = orAdd;
        this.FieldData.bt.Refresh();
      }
    }

    public string Formula
    {
      get
      {
        return this.FieldData.cb;
      }
      set
      {
        this.FieldData.cb = value;
        // After the formula text changes, afy is called on the table's SheetBinding with the pivot
        // cache.
        this.FieldData.bt.SheetBinding.afy(this.FieldData.bt.cache);
      }
    }

    public void ClearLabelFilter()
    {
      // Both filter clears go through the renderer with this field's bv index and then refresh the
      // table.
      this.FieldData.bt.Renderer.t(this.FieldData.bv);
      this.FieldData.bt.Refresh();
    }

    public void ClearValueFilter()
    {
      this.FieldData.bt.Renderer.u(this.FieldData.bv);
      this.FieldData.bt.Refresh();
    }

    public IPivotFilters PivotFilters
    {
      get
      {
        // The filter set is fetched for this field's bv once. Later reads reuse the same
        // collection.
        if (this.pivotFilters == null)
          this.pivotFilters = new PivotFilterCollection(this.FieldData.bt.Renderer.v(this.FieldData.bv), this.FieldData.bt);
        return (IPivotFilters) this.pivotFilters;
      }
    }
  }
}
