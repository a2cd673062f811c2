/*
 * Shared logic for list-style form controls whose items either come from a worksheet range or are
 * edited in the model. When ItemsSourceRange is set, Items is a read-only list read from the first
 * column of that range; otherwise it is a SelectorItemList that writes changes into ControlModel.
 * The selection is stored 1-based with 0 meaning none, and SelectedIndex, SelectedItem and Value
 * all go through StoredIndex. In single-selection mode Value also reads from and writes to the
 * linked cell.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GrapeCity.Documents.Excel.Resources;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
  internal abstract class SelectorControlBase<TSelf, TInterface, TItem> : FormControl2<TSelf, TInterface>, ISelector<TItem>
    where TSelf : FormControl2<TSelf, TInterface>, TInterface, new()
    where TInterface : IControl<TInterface>
    where TItem : SelectorItem, new()
  {
    private ReadOnlyCollection<TItem> readOnlyItems;
    private SelectorItemList<TItem> itemList;

    public IRange ItemsSourceRange
    {
      get
      {
        return ControlCellHelper.ResolveRange(ControlModel.Parent.Tag, Sheet);
      }
      set
      {
        if(value == null)
        {
          ControlModel.Parent.Tag = null;
          ControlModel.Drawing.ControlFormat.ListFillRange = null;
        }
        else
        {
          // The range must be a RangeImpl, or the cast throws InvalidCastException. The
          // absolute A1 address goes into both Tag and ListFillRange.
          string formula = ((RangeImpl)value).GetAddress(true, true, ReferenceStyle.A1, null, Sheet.Worksheet);
          ControlModel.Parent.Tag = formula;
          ControlModel.Drawing.ControlFormat.ListFillRange = formula;
        }

        // Caches are cleared before the selection reset, so the reset and any later read of Items
        // see the new source; the selected values in both model lists are emptied as well.
        itemList = null;
        readOnlyItems = null;
        SelectedIndex = -1;
        ControlModel.Parent.Values.Clear();
        ControlModel.Drawing.ControlFormat.SelectedIndices.Clear();
      }
    }

    public virtual int StoredIndex
    {
      get
      {
        return ControlModel.Parent.Priority ?? 0;
      }
      set
      {
        // 0 means no selection and Items.Count selects the last item, so the valid range is one
        // wider than the item indices.
        if (value < 0 || value > Items.Count) throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and Items.Count.");
        int selectedIndex = value;
        StoreIndex(selectedIndex);
      }
    }

    private void StoreIndex(int index)
    {
      ControlModel.Parent.Priority = index;
      ControlModel.Drawing.ControlFormat.SelectedIndex = index;
    }

    public int SelectedIndex
    {
      get
      {
        // Converts the 1-based stored value to a 0-based index: stored 0 gives -1 (none), stored 3
        // gives 2.
        return Value - 1;
      }
      set
      {
        Value = value + 1;
      }
    }

    public IList<TItem> Items
    {
      get
      {
        IRange itemsSourceRange = ItemsSourceRange;

        if(itemsSourceRange != null)
        {
          // The first read builds the items; later reads keep the same collection and rewrite each
          // item's text from the range, so changed cells show up without a new list.
          if(readOnlyItems == null)
          {
            readOnlyItems = new ReadOnlyCollection<TItem>(CreateItems(itemsSourceRange));
          }
          else
          {
            RefreshItems(itemsSourceRange, readOnlyItems);
          }

          return readOnlyItems;
        }

        if(itemList == null)
          itemList = new SelectorItemList<TItem>(ControlModel.Parent, ControlModel.Drawing.ControlFormat);
        return itemList;
      }
    }

    private void RefreshItems(IRange range, ReadOnlyCollection<TItem> items)
    {
      if (range.Areas.Count > 1) throw new ArgumentException(ResourceStrings.ExceptionBindingFailurePrefix2 + "Range.Areas.Count > 1");

      // Rows are matched to items by position, and only column 0 of the range is read.
      for (int i = 0; i < range.RowCount; i++)
      {
        string text = range[i, 0].Text;
        items[i].SetValue(text);
      }
    }

    private IList<TItem> CreateItems(IRange range)
    {
      if (range.Areas.Count > 1) throw new ArgumentException(ResourceStrings.ExceptionBindingFailurePrefix2 + "Range.Areas.Count > 1");

      List<TItem> result = new List<TItem>();

      for(int i = 0; i < range.RowCount; i++)
      {
        string text = range[i, 0].Text;
        result.Add(new TItem() { Value = text, IsReadOnly = true });
      }

      return result;
    }

    public TItem SelectedItem
    {
      get
      {
        int si = SelectedIndex;

        if(si < 0)
          return null;

        return Items[si];
      }
      set
      {
        if(value == null)
        {
          SelectedIndex = -1;
          return;
        }

        // An item not in Items throws rather than clearing the selection; only null clears it.
        int index = Items.IndexOf(value);

        if(index < 0)
          throw new ArgumentException(ResourceStrings.ExceptionSelectedItemNotFound);

        SelectedIndex = index;
      }
    }

    public bool Display3DShading
    {
      get
      {
        return ControlCellHelper.IsUnselected(ControlModel);
      }
      set
      {
        ControlCellHelper.ApplyStateFlag(ControlModel, value, true);
      }
    }

    public IRange LinkedCell
    {
      get
      {
        return ControlCellHelper.GetLinkedRange(ControlModel, Sheet);
      }
      set
      {
        ControlCellHelper.SetLinkedRange(ControlModel, value, Sheet.Worksheet);
      }
    }

    public int Value
    {
      get
      {
        // Only single-selection mode syncs with the linked cell; the cell's number is clamped to
        // 0..Items.Count, truncated and stored, so with 3 items a cell value of 5 stores 3, which
        // is SelectedIndex 2.
        if(ControlModel.Parent.Anchor == ListSelectionMode.Single)
        {
          double value = ControlCellHelper.GetDoubleValue(ControlModel, Sheet);

          if(!double.IsNaN(value) && !double.IsInfinity(value))
          {
            if(value < 0d)
              value = 0d;

            if(value > Items.Count)
              value = Items.Count;

            StoredIndex = (int)value;
          }
        }

        return StoredIndex;
      }
      set
      {
        // StoredIndex validates first, so an out-of-range value throws before the linked cell is
        // touched.
        StoredIndex = value;

        if(ControlModel.Parent.Anchor == ListSelectionMode.Single)
        {
          IRange linkedRange = ControlCellHelper.GetSingleCell(ControlModel, Sheet);

          if(linkedRange != null)
          {
            linkedRange.Value = value;
          }
        }
      }
    }
  }
}
