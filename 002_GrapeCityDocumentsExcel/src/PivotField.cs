/*
 * Models one field of a pivot table: it holds the field's layout, filter and subtotal settings and
 * keeps the owning table's page, row, column and data lists in step when they change. Each field
 * is tied to one entry of the table's cache through fieldIndex, and its source name, number format
 * and item list are derived from that entry. RebuildItems regenerates the item list from the
 * cache, sorting plain values and carrying hidden state, names and order over from the previous
 * list through IsSameItem, ContainsInOrder and RestoreItemOrder. Several setters act only when the
 * value differs and then call Table.Refresh. While isLoaded is set, the Axis setter only stores
 * its value, and only then does IsBuilt accept writes.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
	internal class PivotField
	{
		/// <summary>
		/// Owning table; every cache lookup in this class goes through
		/// table.cache.Fields[fieldIndex], so fieldIndex must stay a valid index into that list.
		/// </summary>
		private readonly PivotTableModel table;

		/// <summary>
		/// Reset, CloneFor and ShowGroupedFields write this directly, so they skip the validation
		/// and item building done by the Axis setter.
		/// </summary>
		private AxisType2 axis;

		private int fieldIndex;

		private List<FilterItem> selectedItems;

		/// <summary>
		/// Bit flags. Automatic is kept alone by the Subtotals setter, and each HasXSubtotal setter
		/// clears Automatic before adding its own flag.
		/// </summary>
		private SubtotalType subtotals;

		private string displayName;

		private string sourceName;

		private bool isBuilt;

		/// <summary>
		/// Set once RestoreItemOrder has put items back into a previous order; after that, later
		/// rebuilds skip the sorted-order checks. Only Reset clears it.
		/// </summary>
		private bool isReordered;

		/// <summary>
		/// While true, the Axis setter skips validation, item building and grouping, and the
		/// IsBuilt setter accepts writes.
		/// </summary>
		public bool isLoaded;

		public bool ShowAllRows;

		public int LastSortIndex;

		public bool IsLayoutLocked;

		public bool IsFilterLocked;

		public bool isCompact;

		public bool IsDataField;

		public bool ShowDetail;

		public bool ShowSubtotalsAtTop;

		public bool AllowHiddenAxis;

		public bool AllowColumnAxis;

		public bool AllowValuesAxis;

		public bool AllowPageAxis;

		public bool AllowRowAxis;

		public bool IsCalculated;

		public bool IsMissingItemsHidden;

		public bool IsRepeatLabels;

		public bool IncludesEmptyItems;

		public bool IsOutline;

		/// <summary>
		/// Constructor and Reset both set this to 10.
		/// </summary>
		public int TopNCount;

		public bool IsSorted;

		public bool NeedsRebuild;

		public bool IsSortedByValue;

		/// <summary>
		/// -1 means no format; the constructor takes the cache field's Length when it is positive,
		/// and SetNumberFormat stores an id here.
		/// </summary>
		public int NumberFormatId;

		public bool IsTabular;

		public int ValueSortIndex;

		public bool IsTopTen;

		public bool IsVisible;

		public bool IsPaginated;

		public bool IsFiltered;

		public bool IsDateGrouped;

		public bool HasCustomFormat;

		public PivotSortMode LayoutMode;

		public string CustomName;

		public bool isIncluded;

		public bool ShowTotals;

		public string Caption;

		/// <summary>
		/// After RebuildItems: value items (ItemType Index) first, followed by one item per
		/// subtotal function.
		/// </summary>
		public List<FilterItem> Items;

		public Condition Filter;

		public string Comment;

		public bool IsBuilt
		{
			get
			{
				return isBuilt;
			}
			set
			{
				// Writes are ignored unless isLoaded is set; RebuildItems sets the backing field
				// directly instead.
				if (isLoaded)
				{
					isBuilt = value;
				}
			}
		}

		/// <summary>
		/// True when the cache entry's IsActive is set; the constructor, Axis setter and
		/// ShowGroupedFields branch on it.
		/// </summary>
		public bool IsCacheHidden => table.cache.Fields[fieldIndex].IsActive;

		public bool HasAverageSubtotal
		{
			get
			{
				// The HasXSubtotal setters share one pattern: true clears Automatic and adds the
				// flag, false only removes the flag. Turning off the last flag therefore leaves
				// None, not Automatic. None of them rebuilds Items, unlike the Subtotals setter.
				return (subtotals & SubtotalType.Average) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Average;
				}
				else
				{
					subtotals &= ~SubtotalType.Average;
				}
			}
		}

		public bool HasCountSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Count) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Count;
				}
				else
				{
					subtotals &= ~SubtotalType.Count;
				}
			}
		}

		public bool HasCountNumsSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.CountNums) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.CountNums;
				}
				else
				{
					subtotals &= ~SubtotalType.CountNums;
				}
			}
		}

		public bool IsAutomaticSubtotal
		{
			get
			{
				// True only when Automatic is the sole flag; Automatic combined with Sum, for
				// example, reads as false.
				return subtotals == SubtotalType.Automatic;
			}
			set
			{
				if (value)
				{
					subtotals = SubtotalType.Automatic;
				}
				else
				{
					subtotals &= ~SubtotalType.Automatic;
				}
			}
		}

		/// <summary>
		/// True when any flag other than Automatic is set, e.g. Sum|Count gives true and Automatic
		/// alone gives false.
		/// </summary>
		internal bool HasAnySubtotal => (subtotals & ~SubtotalType.Automatic) != 0;

		public bool HasMaxSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Max) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Max;
				}
				else
				{
					subtotals &= ~SubtotalType.Max;
				}
			}
		}

		public bool HasMinSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Min) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Min;
				}
				else
				{
					subtotals &= ~SubtotalType.Min;
				}
			}
		}

		public bool HasProductSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Product) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Product;
				}
				else
				{
					subtotals &= ~SubtotalType.Product;
				}
			}
		}

		public bool HasStdDevPSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.StdDevP) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.StdDevP;
				}
				else
				{
					subtotals &= ~SubtotalType.StdDevP;
				}
			}
		}

		public bool HasStdDevSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.StdDev) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.StdDev;
				}
				else
				{
					subtotals &= ~SubtotalType.StdDev;
				}
			}
		}

		public bool HasSumSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Sum) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Sum;
				}
				else
				{
					subtotals &= ~SubtotalType.Sum;
				}
			}
		}

		public bool HasVarPSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.VarP) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.VarP;
				}
				else
				{
					subtotals &= ~SubtotalType.VarP;
				}
			}
		}

		public bool HasVarSubtotal
		{
			get
			{
				return (subtotals & SubtotalType.Var) != 0;
			}
			set
			{
				if (value)
				{
					subtotals &= ~SubtotalType.Automatic;
					subtotals |= SubtotalType.Var;
				}
				else
				{
					subtotals &= ~SubtotalType.Var;
				}
			}
		}

		public bool IsIncluded
		{
			get
			{
				return isIncluded;
			}
			set
			{
				// The same state is in the public field isIncluded; writing that field directly
				// skips the refresh. The wrappers below follow the same pattern over ShowAllRows,
				// IncludesEmptyItems, IsTabular, isCompact and IsVisible.
				if (isIncluded != value)
				{
					isIncluded = value;
					Table.Refresh();
				}
			}
		}

		public bool IsOutlineCollapsed
		{
			get
			{
				return ShowAllRows;
			}
			set
			{
				if (ShowAllRows != value)
				{
					ShowAllRows = value;
					Table.Refresh();
				}
			}
		}

		public bool ShowEmptyItems
		{
			get
			{
				return IncludesEmptyItems;
			}
			set
			{
				if (IncludesEmptyItems != value)
				{
					IncludesEmptyItems = value;
					Table.Refresh();
				}
			}
		}

		public bool UseTabularLayout
		{
			get
			{
				return IsTabular;
			}
			set
			{
				if (IsTabular != value)
				{
					IsTabular = value;
					Table.Refresh();
				}
			}
		}

		public bool IsCompact
		{
			get
			{
				return isCompact;
			}
			set
			{
				if (isCompact != value)
				{
					isCompact = value;
					Table.Refresh();
				}
			}
		}

		public bool IsVisibleInLayout
		{
			get
			{
				return IsVisible;
			}
			set
			{
				if (IsVisible != value)
				{
					IsVisible = value;
					Table.Refresh();
				}
			}
		}

		public string DisplayName
		{
			get
			{
				// A null name falls back to SourceName and is cached, so assigning null makes the
				// next read follow the source name again.
				if (displayName == null)
				{
					displayName = SourceName;
				}
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}

		public string SourceName
		{
			get
			{
				// Loaded lazily from the cache entry's Text; stays null while fieldIndex is past
				// the end of the cache field list.
				if (sourceName == null && fieldIndex < table.cache.Fields.Count)
				{
					sourceName = table.cache.Fields[fieldIndex].Text;
				}
				return sourceName;
			}
		}

		public AxisType2 Axis
		{
			get
			{
				return axis;
			}
			set
			{
				// Validation runs before the store, so a forbidden axis throws and leaves the
				// field unchanged.
				if (!isLoaded)
				{
					ValidateAxis(value);
				}
				bool wasDataField = IsDataField;
				AxisType2 previous = axis;
				axis = value;
				if (!isLoaded)
				{
					// Builds items on first placement on any axis except values and the enum's
					// zero value; an existing list is left as is.
					if (Items.Count == 0 && value != AxisType2.AxisValues && (int)value != 0)
					{
						RebuildItems();
					}
					bool wasHidden = !wasDataField && previous == AxisType2.Hidden;
					// True only when the cache entry reads as hidden (IsCacheHidden), the field
					// was previously on the Hidden axis and was not a data field, and the new axis
					// is row or column.
					if (!(IsCacheHidden & wasHidden) ? false : axis == AxisType2.AxisRow || axis == AxisType2.AxisCol)
					{
						table.RefreshRange(fieldIndex);
						ShowGroupedFields();
					}
				}
			}
		}

		public PivotTableModel Table => table;

		public List<FilterItem> SelectedItems
		{
			get
			{
				return selectedItems;
			}
			set
			{
				selectedItems = value;
			}
		}

		public int FieldIndex
		{
			get
			{
				return fieldIndex;
			}
			set
			{
				if (fieldIndex != value)
				{
					fieldIndex = value;
					// Switching to another cache entry refreshes the source name and drops any
					// display name, so DisplayName then follows the new source name.
					sourceName = table.cache.Fields[value].Text;
					displayName = null;
				}
			}
		}

		public SubtotalType Subtotals
		{
			get
			{
				// Data fields placed on the values axis have no subtotals; the getter and setter
				// both throw for them.
				if (IsDataField && axis == AxisType2.AxisValues)
				{
					throw new NotSupportedException(ResourceStrings.ExceptionPivotNonDataOnly);
				}
				return subtotals;
			}
			set
			{
				if (IsDataField && axis == AxisType2.AxisValues)
				{
					throw new NotSupportedException(ResourceStrings.ExceptionPivotNonDataOnly);
				}
				if (subtotals != value)
				{
					bool changed = false;
					// None clears every flag; any value containing Automatic collapses to exactly
					// Automatic; any other combination is stored as given.
					if (value == SubtotalType.None)
					{
						if (subtotals != SubtotalType.None)
						{
							changed = true;
							subtotals = SubtotalType.None;
						}
					}
					else if (value.HasFlag(SubtotalType.Automatic))
					{
						if (subtotals != SubtotalType.Automatic)
						{
							changed = true;
							subtotals = SubtotalType.Automatic;
						}
					}
					else
					{
						changed = true;
						subtotals = value;
					}
					if (changed)
					{
						// Subtotal items are part of Items, so they are regenerated here. The
						// table is refreshed only when this field shares its row or column axis
						// with at least one other field.
						RebuildItems();
						if (axis == AxisType2.AxisRow && table.rowAxis.Count > 1 || axis == AxisType2.AxisCol && table.colAxis.Count > 1)
						{
							table.Refresh();
						}
					}
				}
			}
		}

		public ConsolidationFunction DataFunction
		{
			get
			{
				if (IsDataField && axis == AxisType2.AxisValues)
				{
					DataFieldModel dataField = null;
					// The loop does not stop at the first hit, so the last data field whose h
					// equals fieldIndex is the one read. When none matches, the getter throws
					// while the setter below does nothing.
					foreach (DataFieldModel candidate in table.dataFields)
					{
						if (candidate.h == fieldIndex)
						{
							dataField = candidate;
						}
					}
					if (dataField == null)
					{
						throw new InvalidOperationException("DataField was not found");
					}
					return dataField.r;
				}
				throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
			}
			set
			{
				if (IsDataField && axis == AxisType2.AxisValues)
				{
					DataFieldModel dataField = null;
					foreach (DataFieldModel candidate in table.dataFields)
					{
						if (candidate.h == fieldIndex)
						{
							dataField = candidate;
						}
					}
					if (dataField != null)
					{
						dataField.r = value;
					}
				}
				else
				{
					throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
				}
			}
		}

		public int SelectedPageItem
		{
			get
			{
				if (Axis != AxisType2.AxisPage)
				{
					throw new NotSupportedException(ResourceStrings.ExceptionPivotPageOnly);
				}
				// Returns the Order of the first page entry whose RowIndex is this field's index,
				// or -1 when there is no such entry.
				foreach (PivotItemSettings pageField in table.pageFields)
				{
					if (pageField.RowIndex == fieldIndex)
					{
						return pageField.Order;
					}
				}
				return -1;
			}
			set
			{
				if (Axis != AxisType2.AxisPage)
				{
					throw new NotSupportedException(ResourceStrings.ExceptionPivotPageOnly);
				}
				// -1 clears the page selection; 0 to Items.Count - 1 selects that entry of Items.
				if (value < -1 || value >= Items.Count)
				{
					throw new ArgumentOutOfRangeException("value", value, "Value must be between -1 and Items.Count - 1.");
				}
				NeedsRebuild = false;
				PivotItemSettings pageField = null;
				foreach (PivotItemSettings candidate in table.pageFields)
				{
					if (candidate.RowIndex == fieldIndex)
					{
						pageField = candidate;
						break;
					}
				}
				if (value < 0)
				{
					if (pageField != null)
					{
						pageField.Order = -1;
					}
					// Iterates a copy of SelectedItems while unhiding each entry; the table is
					// refreshed only if at least one item was selected.
					List<FilterItem> selected = new List<FilterItem>();
					selected.AddRange(SelectedItems);
					foreach (FilterItem item in selected)
					{
						item.IsLoading = true;
						item.Hidden = false;
						item.IsLoading = false;
					}
					if (selected.Count > 0)
					{
						Table.Refresh();
					}
				}
				else if (pageField != null && pageField.Order != value)
				{
					pageField.Order = value;
					// Hides every value item and then shows only the chosen one; subtotal items
					// are not touched. Nothing happens when the field has no page entry or the
					// order is unchanged.
					foreach (FilterItem item in Items)
					{
						if (item.ItemType == PivotSummaryFunction.Index)
						{
							item.IsLoading = true;
							item.Hidden = true;
							item.IsLoading = false;
						}
					}
					Items[value].Hidden = false;
				}
			}
		}

		public int ItemPosition
		{
			get
			{
				// Position within the list that matches the current axis; -1 on the Hidden axis,
				// for a non-data field on the values axis, or when the field is not found.
				int position = -1;
				AxisType2 current = axis;
				switch (current)
				{
				case AxisType2.AxisPage:
					for (int i = 0; i < Table.pageFields.Count; i++)
					{
						PivotItemSettings pageField = Table.pageFields[i];
						if (FieldIndex == pageField.RowIndex)
						{
							position = i;
							break;
						}
					}
					break;
				case AxisType2.AxisRow:
					position = Table.rowAxis.IndexOf(FieldIndex);
					break;
				case AxisType2.AxisCol:
					position = Table.colAxis.IndexOf(FieldIndex);
					break;
				case AxisType2.AxisValues:
					if (IsDataField)
					{
						for (int j = 0; j < Table.dataFields.Count; j++)
						{
							DataFieldModel dataField = Table.dataFields[j];
							if (FieldIndex == dataField.h)
							{
								position = j;
								break;
							}
						}
					}
					break;
				}
				return position;
			}
			set
			{
				int target = value;
				bool changed = false;
				switch (axis)
				{
				case AxisType2.AxisPage:
					// Each branch removes the entry and reinserts it at the target. Example: in
					// three row fields, moving position 0 to 2 leaves two after removal, 2 is not
					// below 2, so it is appended and ends last.
					if (value >= 0 && value < Table.pageFields.Count)
					{
						// Starts at 0, so a field missing from the page list moves whatever entry
						// is first.
						int currentPage = 0;
						for (int i = 0; i < Table.pageFields.Count; i++)
						{
							PivotItemSettings pageField = Table.pageFields[i];
							if (FieldIndex == pageField.RowIndex)
							{
								currentPage = i;
								break;
							}
						}
						if (currentPage != target)
						{
							changed = true;
							PivotItemSettings movedPage = Table.pageFields[currentPage];
							Table.pageFields.RemoveAt(currentPage);
							if (target < Table.pageFields.Count)
							{
								Table.pageFields.Insert(target, movedPage);
							}
							else
							{
								Table.pageFields.Add(movedPage);
							}
						}
					}
					else
					{
						throw new IndexOutOfRangeException();
					}
					break;
				case AxisType2.AxisRow:
					if (value >= 0 && value < Table.rowAxis.Count)
					{
						int currentRow = Table.rowAxis.IndexOf(FieldIndex);
						if (currentRow != target)
						{
							changed = true;
							int movedRow = Table.rowAxis[currentRow];
							Table.rowAxis.RemoveAt(currentRow);
							if (target < Table.rowAxis.Count)
							{
								Table.rowAxis.Insert(target, movedRow);
							}
							else
							{
								Table.rowAxis.Add(movedRow);
							}
						}
					}
					else
					{
						throw new IndexOutOfRangeException();
					}
					break;
				case AxisType2.AxisCol:
					if (value >= 0 && value < Table.colAxis.Count)
					{
						int currentColumn = Table.colAxis.IndexOf(FieldIndex);
						if (currentColumn != target)
						{
							changed = true;
							int movedColumn = Table.colAxis[currentColumn];
							Table.colAxis.RemoveAt(currentColumn);
							if (target < Table.colAxis.Count)
							{
								Table.colAxis.Insert(target, movedColumn);
							}
							else
							{
								Table.colAxis.Add(movedColumn);
							}
						}
					}
					else
					{
						throw new IndexOutOfRangeException();
					}
					break;
				case AxisType2.AxisValues:
					// A non-data field on the values axis, like the Hidden axis, ignores the new
					// position without throwing.
					if (IsDataField)
					{
						if (value >= 0 && value < Table.dataFields.Count)
						{
							int currentData = 0;
							for (int j = 0; j < Table.dataFields.Count; j++)
							{
								DataFieldModel dataField = Table.dataFields[j];
								if (FieldIndex == dataField.h)
								{
									currentData = j;
									break;
								}
							}
							if (currentData != target)
							{
								changed = true;
								DataFieldModel movedData = Table.dataFields[currentData];
								Table.dataFields.RemoveAt(currentData);
								if (target < Table.dataFields.Count)
								{
									Table.dataFields.Insert(target, movedData);
								}
								else
								{
									Table.dataFields.Add(movedData);
								}
							}
						}
						else
						{
							throw new IndexOutOfRangeException();
						}
					}
					break;
				}
				// Refresh happens only when an entry actually moved.
				if (changed)
				{
					Table.Refresh();
				}
			}
		}

		public PivotField(PivotTableModel owner, int index)
		{
			selectedItems = new List<FilterItem>();
			subtotals = SubtotalType.Automatic;
			LastSortIndex = -1;
			isCompact = true;
			AllowHiddenAxis = true;
			AllowColumnAxis = true;
			AllowValuesAxis = true;
			AllowPageAxis = true;
			AllowRowAxis = true;
			TopNCount = 10;
			NumberFormatId = -1;
			IsTabular = true;
			ValueSortIndex = -1;
			IsPaginated = true;
			LayoutMode = PivotSortMode.Manual;
			isIncluded = true;
			ShowTotals = true;
			Items = new List<FilterItem>();
			table = owner;
			fieldIndex = index;
			// With a cache, index must be valid for it; the name and number format are then seeded
			// from that cache entry.
			if (table.cache != null)
			{
				sourceName = table.cache.Fields[index].Text;
				if (table.cache.Fields[index].Length > 0)
				{
					NumberFormatId = table.cache.Fields[index].Length;
				}
				// IsVisible already starts false, so this setter call finds no change and does not
				// refresh.
				if (!IsCacheHidden)
				{
					IsVisibleInLayout = false;
				}
			}
		}

		private void ValidateAxis(AxisType2 target)
		{
			bool forbidden = false;
			switch (target)
			{
			case AxisType2.AxisPage:
				if (!AllowPageAxis)
				{
					forbidden = true;
				}
				break;
			case AxisType2.AxisRow:
				if (!AllowRowAxis)
				{
					forbidden = true;
				}
				break;
			case AxisType2.AxisCol:
				if (!AllowColumnAxis)
				{
					forbidden = true;
				}
				break;
			case AxisType2.AxisValues:
				// On the values axis, a non-data field is checked against AllowHiddenAxis instead
				// of AllowValuesAxis. Axis values outside this switch are always allowed.
				if (IsDataField)
				{
					if (!AllowValuesAxis)
					{
						forbidden = true;
					}
				}
				else if (!AllowHiddenAxis)
				{
					forbidden = true;
				}
				break;
			case AxisType2.Hidden:
				if (!AllowHiddenAxis)
				{
					forbidden = true;
				}
				break;
			}
			if (forbidden)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotAxisForbidden2);
			}
		}

		private void ShowGroupedFields()
		{
			// Collects the fields tied to this one: the cache column named by Shared.ColumnIndex,
			// plus each lower-indexed cache entry whose IsActive is clear and whose
			// Shared.TopCount equals this field's index.
			CellFormula cacheField = table.cache.Fields[fieldIndex];
			if (cacheField.Shared != null)
			{
				List<int> indexes = new List<int>();
				int baseIndex = cacheField.Shared.ColumnIndex;
				indexes.Add(baseIndex);
				for (int i = baseIndex - 1; i >= 0; i--)
				{
					CellFormula other = table.cache.Fields[i];
					if (!other.IsActive && other.Shared != null && other.Shared.TopCount == fieldIndex)
					{
						indexes.Add(i);
					}
				}
				// Goes on only if every collected field has IsCacheHidden false and sits on the
				// Hidden axis; a single exception aborts the whole move.
				bool allHidden = true;
				foreach (int index in indexes)
				{
					PivotField field = Table.fields[index];
					if (!(field.IsCacheHidden ? false : field.Axis == AxisType2.Hidden))
					{
						allHidden = false;
						break;
					}
				}
				if (!allHidden)
				{
					return;
				}
				foreach (int index in indexes)
				{
					PivotField field = Table.fields[index];
					// Each collected field takes this field's row or column axis directly (no
					// validation), gets items if it has none, and is appended to the end of that
					// axis list.
					field.axis = axis;
					if (field.Items.Count == 0)
					{
						field.RebuildItems();
					}
					if (axis == AxisType2.AxisRow)
					{
						Table.rowAxis.Add(field.FieldIndex);
					}
					else if (axis == AxisType2.AxisCol)
					{
						Table.colAxis.Add(field.FieldIndex);
					}
				}
			}
		}

		public void RebuildItems()
		{
			CellFormula cacheField = table.cache.Fields[fieldIndex];
			List<FilterItem> oldItems = new List<FilterItem>();
			oldItems.AddRange(Items);
			Items.Clear();
			cacheField.IsDirty = true;
			isBuilt = true;
			// A plain field has no Shared range, or one with negative TopCount and non-negative
			// ColumnIndex; only plain fields sort cache values and restore the previous item
			// order.
			bool isPlain = cacheField.Shared == null || cacheField.Shared.TopCount < 0 && !(cacheField.Shared.ColumnIndex < 0);
			if (isPlain)
			{
				List<int> booleans = new List<int>();
				List<int> dates = new List<int>();
				List<int> errors = new List<int>();
				List<int> numbers = new List<int>();
				List<int> missing = new List<int>();
				List<int> strings = new List<int>();
				int entryIndex = 0;
				// Buckets cache entry indexes by value kind; kinds not listed in the switch get no
				// item.
				foreach (CellValue2 entry in cacheField.Items)
				{
					switch (entry.Kind)
					{
					case PivotAxisCode.B:
						booleans.Add(entryIndex);
						break;
					case PivotAxisCode.D:
						dates.Add(entryIndex);
						break;
					case PivotAxisCode.E:
						errors.Add(entryIndex);
						break;
					case PivotAxisCode.M:
						missing.Add(entryIndex);
						break;
					case PivotAxisCode.N:
						numbers.Add(entryIndex);
						break;
					case PivotAxisCode.S:
						strings.Add(entryIndex);
						break;
					}
					entryIndex++;
				}
				CultureComparer collation = table.Host.Workbook.Culture.h;
				Comparison<int> compare = delegate(int x, int y)
				{
					object left = cacheField.Items[x].Value;
					object right = cacheField.Items[y].Value;
					// Two strings compare with the workbook culture's comparer, anything else with
					// the default object comparer; equal values fall back to cache index, which
					// keeps the order deterministic.
					int result = ((!(left is string) || !(right is string)) ? Comparer<object>.Default.Compare(left, right) : collation.c((string)left, (string)right));
					return (result != 0) ? result : x.CompareTo(y);
				};
				booleans.Sort(compare);
				dates.Sort(compare);
				errors.Sort(compare);
				numbers.Sort(compare);
				strings.Sort(compare);
				// Final order is numbers, strings, booleans, errors, dates, then missing values in
				// cache order. Example: cache ["b", 3, "a", 1] yields numbers [3, 1] (values 1, 3)
				// and strings [2, 0] ("a", "b"), so the index order is 3, 1, 2, 0.
				List<int> ordered = new List<int>();
				ordered.AddRange(numbers);
				ordered.AddRange(strings);
				ordered.AddRange(booleans);
				ordered.AddRange(errors);
				ordered.AddRange(dates);
				ordered.AddRange(missing);
				foreach (int orderedIndex in ordered)
				{
					FilterItem newItem = new FilterItem(this)
					{
						Index = orderedIndex
					};
					// Entries whose cache value reports IsArray get k set; the steps below hide
					// them and never match them against old items.
					if (cacheField.Items[orderedIndex].IsArray)
					{
						newItem.k = true;
					}
					Items.Add(newItem);
				}
			}
			else
			{
				// Grouped fields get one item per entry of Shared.Values, in that order.
				for (int groupIndex = 0; groupIndex < cacheField.Shared.Values.Count; groupIndex++)
				{
					FilterItem groupItem = new FilterItem(this);
					groupItem.IsLoading = true;
					groupItem.Index = groupIndex;
					groupItem.ShowDetails = !HidesGroupItems(cacheField);
					groupItem.IsLoading = false;
					Items.Add(groupItem);
				}
			}
			// Subtotal items go after all value items, one per function that the table derives
			// from the subtotal flags.
			foreach (PivotSummaryFunction kind in table.ToSubtotalFunctions(subtotals))
			{
				FilterItem subtotalItem = new FilterItem(this)
				{
					ItemType = kind
				};
				Items.Add(subtotalItem);
			}
			// Records whether any ordinary value item was hidden before the rebuild, i.e. whether
			// a filter was active.
			bool hadHiddenItems = false;
			foreach (FilterItem oldItem in oldItems)
			{
				if (oldItem.ItemType == PivotSummaryFunction.Index && !oldItem.k && oldItem.Hidden)
				{
					hadHiddenItems = true;
					break;
				}
			}
			SelectedItems.Clear();
			foreach (FilterItem item in Items)
			{
				if (item.ItemType == PivotSummaryFunction.Index && item.k)
				{
					item.IsLoading = true;
					item.Hidden = true;
					item.IsLoading = false;
				}
			}
			bool[] matched = new bool[Items.Count];
			// Each old value item is matched to the first new non-k value item that IsSameItem
			// accepts; hidden state, details flag and name carry over only from a non-k old item.
			foreach (FilterItem oldItem in oldItems)
			{
				if (oldItem.ItemType != PivotSummaryFunction.Index)
				{
					continue;
				}
				for (int i = 0; i < Items.Count; i++)
				{
					FilterItem item = Items[i];
					if (item.ItemType == PivotSummaryFunction.Index && !item.k && IsSameItem(item, oldItem))
					{
						if (!oldItem.k)
						{
							item.IsLoading = true;
							item.Hidden = oldItem.Hidden;
							item.ShowDetails = oldItem.ShowDetails;
							item.Name = oldItem.Name;
							item.IsLoading = false;
						}
						matched[i] = true;
						break;
					}
				}
			}
			// With a filter active, new values with no counterpart in the old list start hidden,
			// so the filter keeps excluding them.
			if (hadHiddenItems)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					FilterItem item = Items[i];
					if (item.ItemType == PivotSummaryFunction.Index && !item.k && !matched[i])
					{
						item.IsLoading = true;
						item.Hidden = true;
						item.IsLoading = false;
					}
				}
			}
			if (isPlain)
			{
				RestoreItemOrder(oldItems);
			}
		}

		private void RestoreItemOrder(List<FilterItem> previousItems)
		{
			List<FilterItem> valueItems = new List<FilterItem>();
			List<FilterItem> otherItems = new List<FilterItem>();
			foreach (FilterItem item in Items)
			{
				if (item.ItemType == PivotSummaryFunction.Index)
				{
					valueItems.Add(item);
				}
				else
				{
					otherItems.Add(item);
				}
			}
			// With fewer than two value items there is no order to restore.
			if (valueItems.Count < 2)
			{
				return;
			}
			List<FilterItem> expected = new List<FilterItem>();
			foreach (FilterItem item in previousItems)
			{
				if (item.ItemType == PivotSummaryFunction.Index && !item.k)
				{
					expected.Add(item);
				}
			}
			// If the old non-k items still appear in the same relative order within the freshly
			// sorted list, the sorted order is kept.
			if (!isReordered && ContainsInOrder(expected, valueItems))
			{
				return;
			}
			if (!isReordered)
			{
				List<FilterItem> regular = new List<FilterItem>();
				List<FilterItem> extra = new List<FilterItem>();
				foreach (FilterItem item in valueItems)
				{
					if (item.s)
					{
						extra.Add(item);
					}
					else
					{
						regular.Add(item);
					}
				}
				// Items with s set, sorted by Index, are tried at the end of the list; if the old
				// order fits that arrangement the method returns without changing Items.
				extra.Sort((FilterItem x, FilterItem y) => x.Index.CompareTo(y.Index));
				regular.AddRange(extra);
				if (extra.Count > 0 && ContainsInOrder(expected, regular))
				{
					return;
				}
			}
			isReordered = true;
			List<FilterItem> reordered = new List<FilterItem>();
			List<FilterItem> remaining = new List<FilterItem>(valueItems);
			// Otherwise value items are placed in the old order as far as each old item finds a
			// match, then the unmatched ones follow in sorted order, then all non-value items.
			foreach (FilterItem previous in previousItems)
			{
				if (previous.ItemType != PivotSummaryFunction.Index)
				{
					continue;
				}
				for (int i = 0; i < remaining.Count; i++)
				{
					if (IsSameItem(remaining[i], previous))
					{
						reordered.Add(remaining[i]);
						remaining.RemoveAt(i);
						break;
					}
				}
			}
			reordered.AddRange(remaining);
			Items.Clear();
			Items.AddRange(reordered);
			Items.AddRange(otherItems);
		}

		private bool ContainsInOrder(List<FilterItem> expected, List<FilterItem> candidates)
		{
			// Tests whether expected occurs as a subsequence of candidates: expected [A, C] in [A,
			// B, C] gives true, in [C, A] gives false. An empty expected list always passes.
			if (expected.Count == 0)
			{
				return true;
			}
			int matchedCount = 0;
			foreach (FilterItem candidate in candidates)
			{
				if (IsSameItem(candidate, expected[matchedCount]))
				{
					matchedCount++;
					if (matchedCount == expected.Count)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void UpdatePageIndex(PivotItemSettings pageField, FilterItem item)
		{
			// Null arguments and subtotal items leave pageField unchanged.
			if (pageField == null || item == null || item.ItemType != PivotSummaryFunction.Index)
			{
				return;
			}
			int found = -1;
			for (int i = 0; i < Items.Count; i++)
			{
				FilterItem candidate = Items[i];
				if (candidate.ItemType == PivotSummaryFunction.Index && !candidate.k && IsSameItem(candidate, item))
				{
					found = i;
					break;
				}
			}
			// Stores the position in Items of the first non-k value item matching item, or -1 when
			// none matches.
			pageField.Order = found;
		}

		private bool IsSameItem(FilterItem left, FilterItem right)
		{
			LookupOptions range = table.cache.Fields[fieldIndex].Shared;
			// For plain fields where both items carry q, those values decide equality. Otherwise a
			// range with Descending set and a nonzero Format compares Index, and every other case
			// compares y.
			if ((range == null || range.TopCount < 0 && !(range.ColumnIndex < 0)) && left.q != null && right.q != null)
			{
				return left.q.Equals(right.q);
			}
			if (range != null && range.Descending && range.Format != 0)
			{
				return left.Index == right.Index;
			}
			return left.y == right.y;
		}

		private bool HidesGroupItems(CellFormula cacheField)
		{
			// True only when the cache entry has no items, the table is bound to a sheet whose
			// workbook is a WorkbookModel with pm set, and the shared range has Descending set and
			// a nonzero Format.
			if (cacheField.Items.Count == 0 && table.SheetBinding != null && table.SheetBinding.Sheet != null)
			{
				WorkbookModel workbook = table.SheetBinding.Sheet.Workbook as WorkbookModel;
				if (workbook != null && workbook.pm)
				{
					LookupOptions range = cacheField.Shared;
					return range != null && range.Descending && range.Format != 0;
				}
			}
			return false;
		}

		public void ClearSelection(bool refresh = true)
		{
			// Suspends the table so the steps below can be combined, then refreshes at most once
			// at the end when refresh is true.
			Table.IsSuspended = true;
			// A page field with a selected page clears it via SelectedPageItem; any other field
			// unhides its selected items. Label and value filters for this field are removed in
			// both cases.
			if (Axis == AxisType2.AxisPage && SelectedPageItem >= 0)
			{
				SelectedPageItem = -1;
			}
			else
			{
				ClearSelectedItems(false);
			}
			Table.Renderer.RemoveLabelFilters(FieldIndex);
			Table.Renderer.RemoveValueFilters(FieldIndex);
			Table.IsSuspended = false;
			if (refresh)
			{
				Table.Refresh();
			}
		}

		public void ClearSelectedItems(bool refresh = true)
		{
			// Iterates a copy of SelectedItems while unhiding each entry.
			NeedsRebuild = false;
			List<FilterItem> selected = new List<FilterItem>();
			selected.AddRange(SelectedItems);
			foreach (FilterItem item in selected)
			{
				item.IsLoading = true;
				item.Hidden = false;
				item.IsLoading = false;
			}
			if (refresh)
			{
				Table.Refresh();
			}
		}

		public void Reset()
		{
			// Restores the constructor defaults, except that isIncluded becomes false here and
			// fieldIndex, ShowAllRows, LastSortIndex, Filter and Comment are kept; the display
			// name returns to following the source name.
			isBuilt = false;
			isReordered = false;
			IsLayoutLocked = false;
			IsFilterLocked = false;
			axis = AxisType2.Hidden;
			isCompact = true;
			IsDataField = false;
			ShowDetail = false;
			ShowSubtotalsAtTop = false;
			AllowHiddenAxis = true;
			AllowColumnAxis = true;
			AllowValuesAxis = true;
			AllowPageAxis = true;
			AllowRowAxis = true;
			IsCalculated = false;
			IsMissingItemsHidden = false;
			IsRepeatLabels = false;
			IncludesEmptyItems = false;
			IsOutline = false;
			TopNCount = 10;
			Items.Clear();
			SelectedItems.Clear();
			IsSorted = false;
			NeedsRebuild = false;
			DisplayName = null;
			IsSortedByValue = false;
			NumberFormatId = -1;
			IsTabular = true;
			ValueSortIndex = -1;
			IsTopTen = false;
			IsVisible = false;
			IsPaginated = true;
			IsFiltered = false;
			IsDateGrouped = false;
			HasCustomFormat = false;
			LayoutMode = PivotSortMode.Manual;
			sourceName = null;
			CustomName = null;
			subtotals = SubtotalType.Automatic;
			isIncluded = false;
			ShowTotals = true;
			Caption = null;
		}

		public PivotField CloneFor(PivotTableModel owner)
		{
			// The clone shares this field's cache index and is seeded by the constructor from the
			// new owner's cache. State is then copied field by field, so no setter triggers a
			// refresh on either table; Filter, Comment, LastSortIndex and isLoaded keep the
			// constructor's values.
			PivotField clone = new PivotField(owner, fieldIndex);
			clone.isBuilt = isBuilt;
			clone.isReordered = isReordered;
			clone.IsLayoutLocked = IsLayoutLocked;
			clone.IsFilterLocked = IsFilterLocked;
			clone.axis = Axis;
			clone.isCompact = IsCompact;
			clone.IsDataField = IsDataField;
			clone.ShowDetail = ShowDetail;
			clone.ShowSubtotalsAtTop = ShowSubtotalsAtTop;
			clone.AllowHiddenAxis = AllowHiddenAxis;
			clone.AllowColumnAxis = AllowColumnAxis;
			clone.AllowValuesAxis = AllowValuesAxis;
			clone.AllowPageAxis = AllowPageAxis;
			clone.AllowRowAxis = AllowRowAxis;
			clone.IsCalculated = IsCalculated;
			clone.IsMissingItemsHidden = IsMissingItemsHidden;
			clone.IsRepeatLabels = IsRepeatLabels;
			clone.IncludesEmptyItems = ShowEmptyItems;
			clone.IsOutline = IsOutline;
			clone.TopNCount = TopNCount;
			clone.Items = new List<FilterItem>();
			foreach (FilterItem item in Items)
			{
				// Items are copied for the clone, and each selected item is remapped to the copy
				// at the same position. Every selected item must therefore be in Items, or IndexOf
				// returns -1 and the lookup throws.
				clone.Items.Add(item.CopyFor(clone));
			}
			clone.SelectedItems = new List<FilterItem>();
			foreach (FilterItem selected in SelectedItems)
			{
				clone.SelectedItems.Add(clone.Items[Items.IndexOf(selected)]);
			}
			clone.IsSorted = IsSorted;
			clone.NeedsRebuild = NeedsRebuild;
			clone.DisplayName = DisplayName;
			clone.IsSortedByValue = IsSortedByValue;
			clone.NumberFormatId = NumberFormatId;
			clone.IsTabular = UseTabularLayout;
			clone.ValueSortIndex = ValueSortIndex;
			clone.IsTopTen = IsTopTen;
			clone.IsVisible = IsVisibleInLayout;
			clone.IsPaginated = IsPaginated;
			clone.IsFiltered = IsFiltered;
			clone.IsDateGrouped = IsDateGrouped;
			clone.HasCustomFormat = HasCustomFormat;
			clone.LayoutMode = LayoutMode;
			clone.sourceName = sourceName;
			clone.CustomName = CustomName;
			clone.subtotals = subtotals;
			clone.isIncluded = IsIncluded;
			clone.ShowTotals = ShowTotals;
			clone.Caption = Caption;
			clone.ShowAllRows = ShowAllRows;
			return clone;
		}

		public CalcOperand GetCellRanges()
		{
			CalcOperand ranges = new CalcOperand();
			// A negative field index yields an empty operand.
			if (fieldIndex < 0)
			{
				return ranges;
			}
			int position = Table.fields[fieldIndex].ItemPosition;
			if (Axis == AxisType2.AxisValues)
			{
				// With one data field the whole data area is returned. With more, the data area is
				// cut into columns (using ColLabels) when the row axis has no negative entry, else
				// into rows (using RowLabels). Each label whose AutoSortIndex equals this field's
				// position contributes its slice; -1 counts as position 0.
				if (Table.dataFields.Count <= 1)
				{
					ranges.o(Table.DataBounds);
				}
				else
				{
					bool allRowsPresent = true;
					for (int i = 0; i < Table.rowAxis.Count; i++)
					{
						if (Table.rowAxis[i] < 0)
						{
							allRowsPresent = false;
							break;
						}
					}
					List<PivotFieldSettings> headers;
					if (allRowsPresent)
					{
						headers = Table.ColLabels;
						for (int i = 0; i < headers.Count; i++)
						{
							if (headers[i].AutoSortIndex == -1 && ItemPosition == 0 || headers[i].AutoSortIndex == ItemPosition)
							{
								ranges.o(new CellRange5(Table.DataBounds.Row, Table.DataBounds.Column + i, Table.DataBounds.RowCount, 1));
							}
						}
					}
					else
					{
						headers = Table.RowLabels;
						for (int i = 0; i < headers.Count; i++)
						{
							if (headers[i].AutoSortIndex == -1 && ItemPosition == 0 || headers[i].AutoSortIndex == ItemPosition)
							{
								ranges.o(new CellRange5(Table.DataBounds.Row + i, Table.DataBounds.Column, 1, Table.DataBounds.ColumnCount));
							}
						}
					}
				}
			}
			else if (Axis == AxisType2.AxisRow)
			{
				int firstRow = Table.TopRow + Table.RowLabelWidth;
				int level = Table.rowAxis.IndexOf(FieldIndex);
				int column = Table.LeftCol + Table.RowGroupIndex[level];
				bool showAll = Table.fields[FieldIndex].IsOutlineCollapsed;
				List<PivotFieldSettings> rowHeaders = Table.RowLabels;
				for (int i = 0; i < rowHeaders.Count; i++)
				{
					PivotFieldSettings header = rowHeaders[i];
					// A label row is included when ShowAllRows is set or the header spans this
					// field's level: Position 1 with two SubtotalIndexes covers levels 1 and 2.
					if (showAll || (header.Position <= level && header.Position + header.SubtotalIndexes.Count > level))
					{
						ranges.o(new CellRange5(firstRow + i, column, 1, 1));
					}
				}
			}
			else if (Axis == AxisType2.AxisCol)
			{
				// One row, offset by the field's position under TopRow, as wide as the data area.
				CellRange5 columnRange = new CellRange5(Table.TopRow + 1 + position, Table.LeftCol + Table.ColLabelHeight, 1, Table.DataBounds.ColumnCount);
				ranges.o(columnRange);
			}
			else if (Axis == AxisType2.AxisPage)
			{
				// One cell beside the first table range, offset down by the field's page position.
				CellRange5 pageRange = new CellRange5(Table.AllRanges[0].Row + position, Table.AllRanges[0].Column + 1, 1, 1);
				ranges.o(pageRange);
			}
			return ranges;
		}

		internal void SetNumberFormat(string format)
		{
			// A null format leaves everything unchanged.
			if (format == null)
			{
				return;
			}
			int formatId = PivotSheetFormats.GetFormatId(Table.Host, format);
			NumberFormatId = formatId;
			if (IsDataField)
			{
				// A data field not found in the data list writes its format id to the first data
				// field entry.
				Table.dataFields[(ItemPosition == -1) ? 0 : ItemPosition].i = formatId;
			}
			Table.Refresh();
		}

		internal bool IsHiddenByCache => table.cache.Fields[fieldIndex].HasName;

		internal string Formula
		{
			get
			{
				// An empty name means the field has no formula; otherwise the name is returned
				// behind a leading "=".
				if (string.IsNullOrEmpty(table.cache.Fields[fieldIndex].Name))
				{
					return null;
				}
				return "=" + table.cache.Fields[fieldIndex].Name;
			}
			set
			{
				// Value must not be null; at most one leading "=" is stripped before storing.
				if (value.StartsWith("="))
				{
					value = value.Substring(1);
				}
				// The new formula is read again at its next use (PivotTable2.EnsureFieldFormula, since
				// Value is cleared below); nothing is declared to the sheet's formula engine.
				table.cache.Fields[fieldIndex].Name = value;
				table.cache.Fields[fieldIndex].Value = null;
				table.cache.Fields[fieldIndex].LookupIndex.Clear();
				table.cache.ResolveIntegerDependencies();
			}
		}

		public PivotItemSettings FindPageField()
		{
			int index = FieldIndex;
			// Returns the first page entry whose RowIndex is this field's index, or null when the
			// field is not on the page list.
			return Table.pageFields.Find((PivotItemSettings pageField) => pageField.RowIndex == index);
		}
	}
}
