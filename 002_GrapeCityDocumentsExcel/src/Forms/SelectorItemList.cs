/*
 * An editable item list for a selector control that mirrors every change into two model lists, the
 * state's Items texts and the control format's ListItems, and keeps the stored selection pointing
 * at the same items. Each held item's ValueChanged event is subscribed so edits made on an item
 * reach both lists. Selection is stored 1-based, as Priority and SelectedIndex in single mode or
 * Values and SelectedIndices in multi mode, always changed together; list position p corresponds
 * to stored index p + 1.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Collections;

namespace GrapeCity.Documents.Excel.Forms
{
  internal class SelectorItemList<TItem> : IList<TItem> where TItem : SelectorItem, new()
  {
    private readonly List<FormItemText> textItems;
    private readonly List<string> formatItems;
    private readonly List<TItem> items;
    private readonly FormControlState state;
    private readonly ControlFormatState format;

    public SelectorItemList(FormControlState state, ControlFormatState format)
    {
      this.state = state;
      this.format = format;
      textItems = state.Items;
      formatItems = format.ListItems;
      items = new List<TItem>();

      // Items are built from the state's texts; later edits write into the format's list at the
      // same position, so both lists need matching lengths.
      foreach (FormItemText listItem in textItems)
      {
        TItem item = new TItem()
        {
          Value = listItem.Text
        };

        item.ValueChanged += OnItemValueChanged;
        items.Add(item);
      }
    }

    private void OnItemValueChanged(object sender, EventArgs e)
    {
      TItem item = (TItem)sender;
      // The position is looked up when the event fires, so an item is written at its current
      // place, and a sender no longer in the list changes nothing.
      int index = IndexOf(item);

      if(index != -1)
      {
        // Modify an item.
        string val = item.Value;
        // Either of the lists will serialize to the file. Modifiying both, to be safe.
        formatItems[index] = val;
        textItems[index].Text = val;
      }
    }

    private void ResetSelection()
    {
      // Clearing all items leaves no selection: 0 in single mode, empty lists in multi mode.
      if(state.Anchor == ListSelectionMode.Single)
      {
        state.Priority = 0;
        format.SelectedIndex = 0;
      }
      else
      {
        state.Values.Clear();
        format.SelectedIndices.Clear();
      }
    }

    private void ClearSelectionAt(int position)
    {
      // Example: clearing position 1 checks stored index 2; in single mode a Priority of 2 becomes
      // 0, in multi mode the entry 2 is removed from both lists.
      int index = position + 1;

      if(state.Anchor == ListSelectionMode.Single)
      {
        if(index == state.Priority)
        {
          state.Priority = 0;
          format.SelectedIndex = 0;
        }
      }
      else
      {
        state.Values.Remove(index);
        format.SelectedIndices.Remove(index);
      }
    }

    private void ShiftSelectionAfterRemove(int position)
    {
      int index = position + 1;

      if(state.Anchor == ListSelectionMode.Single)
      {
        // Stored indices past the removed one move down by one: after removing position 1 (index
        // 2), a Priority of 4 becomes 3.
        if(state.Priority > index)
        {
          state.Priority = state.Priority - 1;
          format.SelectedIndex = format.SelectedIndex - 1;
        }
      }
      else
      {
        List<int> stateValues = state.Values;
        List<int> formatValues = format.SelectedIndices;

        // The loop indexes both lists with the same i, so Values and SelectedIndices must hold the
        // same numbers in the same order.
        for(int i = 0; i < stateValues.Count; i++)
        {
          if(stateValues[i] > index)
          {
            stateValues[i]--;
            formatValues[i]--;
          }
        }
      }
    }

    private void ShiftSelectionAfterInsert(int position)
    {
      if(state.Anchor == ListSelectionMode.Single)
      {
        // Priority is 1-based while position is 0-based: inserting at position 1 moves a Priority
        // of 2, the item that was at position 1, to 3, and leaves a Priority of 1 alone.
        if(state.Priority > position)
        {
          state.Priority = state.Priority + 1;
          format.SelectedIndex = format.SelectedIndex + 1;
        }
      }
      else
      {
        List<int> stateValues = state.Values;
        List<int> formatValues = format.SelectedIndices;

        for(int i = 0; i < stateValues.Count; i++)
        {
          if(stateValues[i] > position)
          {
            stateValues[i]++;
            formatValues[i]++;
          }
        }
      }
    }

    public TItem this[int index]
    {
      get
      {
        return items[index];
      }
      set
      {
        TItem item = items[index];

        // Assigning the same object does nothing; a different item first drops any selection of
        // this position and takes over the event subscription.
        if(ReferenceEquals(item, value))
          return;

        ClearSelectionAt(index);
        item.ValueChanged -= OnItemValueChanged;
        items[index] = value;
        formatItems[index] = value.Value;
        textItems[index].Text = value.Value;
        value.ValueChanged += OnItemValueChanged;
      }
    }

    public int Count
    {
      get
      {
        return items.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return ((ICollection<TItem>)items).IsReadOnly;
      }
    }

    public void Add(TItem item)
    {
      if(item == null) throw new ArgumentNullException("item");
      // Duplicates are rejected by reference or Equals before anything is written to the model
      // lists.
      if(items.Contains(item)) throw new ArgumentException("The specified item already exists.", "item");
      items.Add(item);
      item.ValueChanged += OnItemValueChanged;
      textItems.Add(new FormItemText() { Text = item.Value });
      formatItems.Add(item.Value);
    }

    public void Clear()
    {
      foreach(TItem child in items)
        child.ValueChanged -= OnItemValueChanged;

      items.Clear();
      textItems.Clear();
      formatItems.Clear();
      ResetSelection();
    }

    public bool Contains(TItem item)
    {
      if(item == null) return false;
      return items.Contains(item);
    }

    public void CopyTo(TItem[] array, int arrayIndex)
    {
      items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<TItem> GetEnumerator()
    {
      return items.GetEnumerator();
    }

    public int IndexOf(TItem item)
    {
      if(item == null) return -1;
      return items.IndexOf(item);
    }

    public void Insert(int index, TItem item)
    {
      if(item == null) throw new ArgumentNullException("item");
      items.Insert(index, item);
      item.ValueChanged += OnItemValueChanged;
      formatItems.Insert(index, item.Value);
      textItems.Insert(index, new FormItemText() { Text = item.Value });
      ShiftSelectionAfterInsert(index);
    }

    public bool Remove(TItem item)
    {
      if(item == null) return false;
      int i = items.IndexOf(item);
      
      if(i >= 0)
      {
        RemoveAt(i);
        return true;
      }

      return false;
    }

    public void RemoveAt(int index)
    {
      TItem child = items[index];
      items.RemoveAt(index);
      child.ValueChanged -= OnItemValueChanged;
      formatItems.RemoveAt(index);
      textItems.RemoveAt(index);
      // The selection of the removed position is cleared before later indices shift down; in
      // single mode the reverse order would move a selection of the next item onto the removed
      // index and clear it.
      ClearSelectionAt(index);
      ShiftSelectionAfterRemove(index);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return items.GetEnumerator();
    }
  }
}
