/*
 * Presents the entries of a list-style form control as an IList of SelectorItem objects and
 * mirrors every change into two parallel stores, state.ListItems and anchorData.ItemValues, which
 * must keep the same length and order as selectorItems. Each item's ValueChanged event is
 * subscribed while the item is in the collection, so edits made on an item reach both stores.
 * Selection is stored 1-based in both state and anchorData. For the GBox type it is a single
 * SelectedIndex where 0 means none, and otherwise it is a SelectedIndices list. Inserts and
 * removals shift the selection so it keeps pointing at the same items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Forms;

internal class SelectorItemCollection<TItem> : IList<TItem> where TItem : SelectorItem, new()
{
	private readonly List<ListItemData> items;

	private readonly List<string> values;

	private readonly List<TItem> selectorItems;

	private readonly ControlSheetState state;

	private readonly Drawing.AnchorData anchorData;

	public SelectorItemCollection(ControlSheetState state, Drawing.AnchorData anchorData)
	{
		this.state = state;
		this.anchorData = anchorData;
		items = state.ListItems;
		// Used as is, so it must line up index by index with state.ListItems.
		values = anchorData.ItemValues;
		selectorItems = new List<TItem>();
		foreach (ListItemData itemData in items)
		{
			TItem item = new TItem
			{
				Value = itemData.Value
			};
			item.ValueChanged += OnItemValueChanged;
			selectorItems.Add(item);
		}
	}

	private void OnItemValueChanged(object sender, EventArgs e)
	{
		TItem val = (TItem)sender;
		int num = IndexOf(val);
		// A sender that is no longer in the collection is ignored.
		if (num != -1)
		{
			string value = val.Value;
			values[num] = value;
			items[num].Value = value;
		}
	}

	private void ClearSelection()
	{
		if (state.ObjectType == FormControlPrType.GBox)
		{
			state.SelectedIndex = 0;
			anchorData.SelectedIndex = 0;
		}
		else
		{
			state.SelectedIndices.Clear();
			anchorData.SelectedIndices.Clear();
		}
	}

	private void DeselectItem(int index)
	{
		// Converts to the stored 1-based form, so index 0 is stored as 1.
		int num = index + 1;
		if (state.ObjectType == FormControlPrType.GBox)
		{
			if (num == state.SelectedIndex)
			{
				state.SelectedIndex = 0;
				anchorData.SelectedIndex = 0;
			}
			return;
		}
		state.SelectedIndices.Remove(num);
		anchorData.SelectedIndices.Remove(num);
	}

	private void ShiftSelectionAfterRemove(int index)
	{
		int num = index + 1;
		if (state.ObjectType == FormControlPrType.GBox)
		{
			if (state.SelectedIndex > num)
			{
				state.SelectedIndex--;
				anchorData.SelectedIndex--;
			}
			return;
		}
		List<int> selected = state.SelectedIndices;
		List<int> anchorSelected = anchorData.SelectedIndices;
		// Walks both lists with one index, so they must hold the same entries in the same order.
		// For example, removing index 1 (stored as 2) turns a selection of 4 into 3.
		for (int i = 0; i < selected.Count; i++)
		{
			if (selected[i] > num)
			{
				selected[i]--;
				anchorSelected[i]--;
			}
		}
	}

	private void ShiftSelectionAfterInsert(int index)
	{
		if (state.ObjectType == FormControlPrType.GBox)
		{
			if (state.SelectedIndex > index)
			{
				state.SelectedIndex++;
				anchorData.SelectedIndex++;
			}
			return;
		}
		List<int> selected = state.SelectedIndices;
		List<int> anchorSelected = anchorData.SelectedIndices;
		// Because index is 0-based, selected > index catches the old item at the insert point and
		// every item after it: inserting at 1 moves a stored 2 to 3, while 1 stays.
		for (int i = 0; i < selected.Count; i++)
		{
			if (selected[i] > index)
			{
				selected[i]++;
				anchorSelected[i]++;
			}
		}
	}

	public TItem this[int index]
	{
		get
		{
			return selectorItems[index];
		}
		set
		{
			TItem val = selectorItems[index];
			// Assigning the same item does nothing. A new item takes over the slot unselected, and
			// other selections keep their positions.
			if (val != value)
			{
				DeselectItem(index);
				val.ValueChanged -= OnItemValueChanged;
				selectorItems[index] = value;
				value.ValueChanged += OnItemValueChanged;
				values[index] = value.Value;
				items[index].Value = value.Value;
			}
		}
	}

	public int Count => selectorItems.Count;

	public bool IsReadOnly => ((ICollection<TItem>)selectorItems).IsReadOnly;

	public void Add(TItem item)
	{
		if (item == null)
		{
			throw new ArgumentNullException("item");
		}
		// Appending at the end shifts no stored selection, so none is adjusted.
		if (selectorItems.Contains(item))
		{
			throw new ArgumentException("The specified item already exists.", "item");
		}
		selectorItems.Add(item);
		item.ValueChanged += OnItemValueChanged;
		items.Add(new ListItemData
		{
			Value = item.Value
		});
		values.Add(item.Value);
	}

	public void Clear()
	{
		foreach (TItem item in selectorItems)
		{
			item.ValueChanged -= OnItemValueChanged;
		}
		selectorItems.Clear();
		items.Clear();
		values.Clear();
		ClearSelection();
	}

	public bool Contains(TItem item)
	{
		if (item == null)
		{
			return false;
		}
		return selectorItems.Contains(item);
	}

	public void CopyTo(TItem[] array, int arrayIndex)
	{
		selectorItems.CopyTo(array, arrayIndex);
	}

	public IEnumerator<TItem> GetEnumerator()
	{
		return selectorItems.GetEnumerator();
	}

	public int IndexOf(TItem item)
	{
		if (item == null)
		{
			return -1;
		}
		return selectorItems.IndexOf(item);
	}

	public void Insert(int index, TItem item)
	{
		if (item == null)
		{
			throw new ArgumentNullException("item");
		}
		selectorItems.Insert(index, item);
		item.ValueChanged += OnItemValueChanged;
		values.Insert(index, item.Value);
		items.Insert(index, new ListItemData
		{
			Value = item.Value
		});
		ShiftSelectionAfterInsert(index);
	}

	public bool Remove(TItem item)
	{
		if (item == null)
		{
			return false;
		}
		int num = selectorItems.IndexOf(item);
		if (num >= 0)
		{
			RemoveAt(num);
			return true;
		}
		return false;
	}

	public void RemoveAt(int index)
	{
		TItem val = selectorItems[index];
		selectorItems.RemoveAt(index);
		val.ValueChanged -= OnItemValueChanged;
		values.RemoveAt(index);
		items.RemoveAt(index);
		// Deselecting before shifting keeps the removed item's number from landing on its
		// neighbour: with selection {2,3}, removing index 1 gives {3} and then {2}.
		DeselectItem(index);
		ShiftSelectionAfterRemove(index);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable)selectorItems).GetEnumerator();
	}
}
