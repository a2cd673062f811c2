/*
 * Keeps a pivot cache's source binding, its field list, and the grouping and calculated-item data
 * layered on that list, and rebuilds them when the cache is refreshed. The source range and sheet
 * name are resolved lazily, either from a named table or from a range set directly. BuildResult
 * first turns the existing groups into filter bindings. It then rebuilds the fields from the
 * source sheet, re-adds hidden fields and calculated items, and replays the bindings so the groups
 * survive the refresh. Grouping requests enter through ApplyFilterToField and RemoveGroupField,
 * which change Fields, rebuild that field's bindings, mark item texts stale and recompute
 * RenderResult. A group field names its base field through Shared.TopCount and chains onward
 * through Shared.ColumnIndex, so any removal of fields must renumber those pointers, item groups,
 * calculated items and text formats together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
	internal partial class PivotTable2
	{
		/// <summary>
		/// The worksheet may be null. For data-manager sources the Sheet getter later resolves it
		/// by name. A null manager marks a cache made for a workbook's cache list.
		/// </summary>
		public PivotTable2(TableManager manager, IWorksheet2 worksheet = null)
		{
			this.tableManager = manager;
			this.sheet = worksheet;
		}

		public object Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}

		public IWorksheet2 Sheet
		{
			get
			{
				// Only data-manager sources are resolved here. The first worksheet whose name
				// exactly matches SheetName is cached. If none matches, null is returned and the
				// search runs again on the next read.
				if (this.sheet == null && this.SourceType == PivotSourceType.DataManager)
				{
					string text = this.SheetName;
					if (text != null)
					{
						this.sheet = this.tableManager.Workbook.Worksheets.FirstOrDefault(s => s != null && s.Name == text);
					}
				}
				return this.sheet;
			}
			set
			{
				this.sheet = value;
			}
		}

		public int Index
		{
			get
			{
				// A cache made for a workbook's cache list (no table manager) is numbered in that list.
				return this.tableManager != null ? this.tableManager.Tables.IndexOf(this) : this.owner.Caches.IndexOf(this);
			}
		}

		internal bool IsDataManagerBound
		{
			get
			{
				// True only for a data-manager source with a non-empty name whose cache holds no
				// row groups yet.
				return this.SourceType == PivotSourceType.DataManager && !string.IsNullOrEmpty(this.DataManagerName) && this.dataManagerCache.Groups.Count == 0;
			}
		}

		public string TableName
		{
			get
			{
				// While a table is resolved, its current name takes precedence over the stored
				// string, so renaming the table is followed automatically.
				if (this.table == null)
				{
					return this.tableName;
				}
				return this.table.Name;
			}
			set
			{
				this.tableName = value;
				// Dropping the resolved table forces the next CacheType or SheetName read to
				// search for the table by the new name.
				this.table = null;
			}
		}

		public CellRange CacheType
		{
			get
			{
				// The range is filled from the named table when there is one; otherwise it is
				// empty.
				if (!this.cacheType.HasValue)
				{
					if (this.TableName != null)
					{
						this.LoadTableInfo();
					}
					else
					{
						this.cacheType = CellRange.Empty;
					}
				}
				// If the table lookup found nothing, the range is pinned to Empty so this getter
				// does not search again on every read.
				if (!this.cacheType.HasValue)
				{
					this.cacheType = CellRange.Empty;
				}
				return this.cacheType.Value;
			}
			set
			{
				this.cacheType = value;
				// Assigning a range detaches the cache from any table. Clearing TableName also
				// clears the resolved table.
				this.TableName = null;
			}
		}

		public string SheetName
		{
			get
			{
				// Only the table lookup can supply a sheet name here. A plain-range source keeps
				// whatever name was set.
				if (this.sheetName == null && this.TableName != null)
				{
					this.LoadTableInfo();
				}
				return this.sheetName;
			}
			set
			{
				this.sheetName = value;
				// Setting the sheet name also detaches the source from its table.
				this.TableName = null;
			}
		}

		/// <summary>
		/// Copies the table's range and sheet name into the cached fields. When the table shows a
		/// totals row, one row is dropped so totals are not read as data. For example, a ten-row
		/// table with totals gives a nine-row range. CellRange is a value type, so trimming the
		/// copy leaves the table untouched. Without a resolved table, every worksheet's tables are
		/// searched by exact, case-sensitive name, and the first match is cached. If no table
		/// matches, nothing is set.
		/// </summary>
		private void LoadTableInfo()
		{
			if (this.table != null)
			{
				CellRange range = this.table.Range;
				if (this.table.ShowTotals)
				{
					range.RowCount -= 1;
				}
				this.cacheType = range;
				this.sheetName = this.table.Worksheet.Name;
				return;
			}
			foreach (IWorksheet2 worksheet in this.tableManager.Workbook.Worksheets)
			{
				bool isFound = false;
				foreach (TableItem item in ((Worksheet3)worksheet).Tables.Tables)
				{
					if (this.TableName == item.Name)
					{
						this.table = item;
						CellRange range2 = item.Range;
						if (item.ShowTotals)
						{
							range2.RowCount -= 1;
						}
						this.cacheType = range2;
						this.sheetName = item.Worksheet.Name;
						isFound = true;
						break;
					}
				}
				// Stops after the first worksheet that holds a matching table, so a name repeated
				// on a later sheet is never reached.
				if (isFound)
				{
					return;
				}
			}
		}

		public List<CellFormula> Fields
		{
			get
			{
				return this.be;
			}
			set
			{
				this.be = value;
			}
		}

		/// <summary>
		/// Fields added by AddField. BuildResult appends them again after the source fields are
		/// rebuilt, so they outlive a refresh.
		/// </summary>
		public List<CellFormula> HiddenFields
		{
			get
			{
				return this.bf;
			}
		}

		internal List<StateBinding> Filters
		{
			get
			{
				return this.filters;
			}
		}

		/// <summary>
		/// Maps a field index to that field's calculated items as pairs of item index and item.
		/// ApplyItemGroups replays them after a refresh, RemoveItem shifts them, and
		/// RemapItemGroups renumbers the keys when fields are removed.
		/// </summary>
		public Dictionary<int, List<KeyValuePair<int, CellValue2>>> ItemGroups
		{
			get
			{
				return this.bg;
			}
		}

		public bool HasItemGroup(int id)
		{
			// Only a present, non-null, non-empty list counts. A key left with an empty list after
			// RemoveItem does not block range grouping in EnsureGroupingSupported.
			return this.ItemGroups.ContainsKey(id) && this.ItemGroups[id] != null && this.ItemGroups[id].Count > 0;
		}

		/// <summary>
		/// Collects, from every worksheet in the workbook, the table models whose cache is this
		/// exact instance. Reference equality is used, so a copy made by Clone never matches.
		/// Returns an empty list when the sheet or its workbook is unknown.
		/// </summary>
		internal List<PivotTableModel> FindTableReferences()
		{
			List<PivotTableModel> list = new List<PivotTableModel>();
			if (this.Sheet == null || this.Sheet.Workbook == null)
			{
				return list;
			}
			foreach (IWorksheet2 worksheet in this.Sheet.Workbook.Worksheets)
			{
				if (((Worksheet3)worksheet).kz != null)
				{
					foreach (PivotTableModel table in ((IPivotEngine)((Worksheet3)worksheet).kz).Tables)
					{
						if (ReferenceEquals(table.cache, this))
						{
							list.Add(table);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Appends each stored calculated item to the end of its field's EffectiveItems, in stored
		/// order. The stored item index is not consulted: items land after whatever the rebuilt
		/// field already holds.
		/// </summary>
		private void ApplyItemGroups()
		{
			foreach (KeyValuePair<int, List<KeyValuePair<int, CellValue2>>> itemGroup in this.bg)
			{
				foreach (KeyValuePair<int, CellValue2> item in itemGroup.Value)
				{
					this.Fields[itemGroup.Key].EffectiveItems.Add(item.Value);
				}
			}
		}

		/// <summary>
		/// The rule at the highest matching position in calculatedItems wins, so the calculated
		/// item added last takes precedence. Returns null when no part matches.
		/// </summary>
		public FilterRule GetLastMatchingItem(List<FormulaPart> items)
		{
			List<int> list = this.GetMatchingIndexes(items);
			if (list.Count == 0)
			{
				return null;
			}
			return this.calculatedItems[list.Max()];
		}

		/// <summary>
		/// Null parts and parts whose item is not flagged visible are skipped. Each remaining part
		/// adds the position of the first rule that targets exactly its field and item, or -1 when
		/// no rule does.
		/// </summary>
		public List<int> GetMatchingIndexes(List<FormulaPart> items)
		{
			List<int> list = new List<int>();
			foreach (FormulaPart item in items)
			{
				bool flag = false;
				if (item != null)
				{
					flag = this.IsItemVisible(item.FieldIndex, item.ItemIndex);
				}
				if (flag)
				{
					int num = this.GetCalculatedItemIndex(item.FieldIndex, item.ItemIndex);
					list.Add(num);
				}
			}
			return list;
		}

		internal bool IsItemVisible(int fieldIndex, int itemIndex)
		{
			// Visibility is read from the item's IsArray flag.
			return this.Fields[fieldIndex].EffectiveItems[itemIndex].IsArray;
		}

		internal int GetCalculatedItemIndex(int fieldIndex, int itemIndex)
		{
			return this.calculatedItems.FindIndex((FilterRule rule) => rule.IsOnlyTarget(fieldIndex, itemIndex));
		}

		internal FilterRule FindCalculatedItem(int fieldIndex, int itemIndex)
		{
			return this.calculatedItems.Find((FilterRule rule) => rule.IsOnlyTarget(fieldIndex, itemIndex));
		}

		/// <summary>
		/// Compares the latest matching rule of each list. Enumerable.Max throws on an empty list,
		/// so each list needs at least one visible part.
		/// </summary>
		public bool IsAfter(List<FormulaPart> current, List<FormulaPart> comparison)
		{
			return this.GetMatchingIndexes(current).Max() > this.GetMatchingIndexes(comparison).Max();
		}

		public IndexGroups RenderResult
		{
			get
			{
				// Computed on first read only. The grouping and removal methods call Recalculate
				// themselves to keep this result current.
				if (this.renderResult == null)
				{
					this.Recalculate();
				}
				return this.renderResult;
			}
		}

		/// <summary>
		/// Builds one IndexBlock per field. It then maps each row of the data-manager cache to a
		/// row of per-field item indexes. An active field copies its own column. A group field
		/// looks up its base field's column in the block's map. For example, with base field 0 and
		/// a row starting with 7, the group column gets map[7]. Inactive fields without a map get
		/// -1.
		/// </summary>
		public void Recalculate()
		{
			this.renderResult = new IndexGroups();
			int count = this.Fields.Count;
			IndexBlock[] blocks = new IndexBlock[count];
			for (int fieldId = 0; fieldId < count; fieldId++)
			{
				blocks[fieldId] = this.CreateIndexBlock(fieldId);
			}
			// The row lists come from the data-manager cache. Each inner list is indexed by field
			// position, which MapIndex relies on.
			for (int i = 0; i < this.dataManagerCache.Groups.Count; i++)
			{
				List<int> list = this.dataManagerCache.Groups[i];
				List<int> list2 = new List<int>(count);
				for (int k = 0; k < count; k++)
				{
					list2.Add(this.MapIndex(blocks[k], list));
				}
				this.renderResult.Groups.Add(list2);
			}
		}

		internal PrintSettings RichDataStore
		{
			get
			{
				// Created on first use, so later reads and UpdateRichData work on the same store.
				if (this.bi == null)
				{
					this.bi = new PrintSettings();
				}
				return this.bi;
			}
		}

		public int CacheId
		{
			get
			{
				// 0 means no id has been drawn yet; Clone resets it so a clone draws its own. A cache
				// made for a workbook's cache list (no table manager) keeps the id it was given.
				if (this.cacheId == 0 && this.tableManager != null)
				{
					this.cacheId = this.tableManager.NextId();
				}
				return this.cacheId;
			}
			set
			{
				this.cacheId = value;
			}
		}

		/// <summary>
		/// IsSet starts true but is then overwritten by IsActive, so only active fields read their
		/// own column. When the field names a base (Shared.TopCount &gt;= 0), Count holds that base
		/// index and Items the base-item-to-group-item map. A field grouped in place is its own
		/// base here.
		/// </summary>
		private IndexBlock CreateIndexBlock(int fieldId)
		{
			IndexBlock block = new IndexBlock();
			block.Id = fieldId;
			block.IsSet = true;
			block.Count = -1;
			CellFormula field = this.Fields[fieldId];
			block.IsSet = field.IsActive;
			if (field.Shared != null && field.Shared.TopCount >= 0)
			{
				block.Count = field.Shared.TopCount;
				CellFormula baseField = this.Fields[block.Count];
				block.Items = this.BuildGroupMap(field.Shared, baseField);
			}
			return block;
		}

		/// <summary>
		/// A base item index outside the map, such as -1 or one past the base item count, yields -1
		/// rather than throwing. When BuildGroupMap returned null, the field falls back to its own
		/// column if active.
		/// </summary>
		private int MapIndex(IndexBlock block, IList<int> row)
		{
			if (block.Items != null)
			{
				int value = row[block.Count];
				if (value >= 0 && value < block.Items.Length)
				{
					return block.Items[value];
				}
				return -1;
			}
			if (block.IsSet)
			{
				return row[block.Id];
			}
			return -1;
		}

		/// <summary>
		/// Entry point for grouping. The requested field may be a source field or an existing
		/// discrete group field, and the checks run against its base field. A group field may only
		/// take a text list, which builds a nested discrete group. Otherwise the binding goes to
		/// the base field, and an existing group is replaced because regroup equals IsGrouped.
		/// Afterwards the base field's bindings are rebuilt from the resulting group fields, item
		/// texts are marked stale, and the render result is recomputed.
		/// </summary>
		internal QualifiedName ApplyFilterToField(int fieldIndex, FormulaState options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			CellFormula field = this.GetGroupableField(fieldIndex);
			CellFormula baseField = this.GetBaseField(field);
			this.EnsureGroupingSupported(baseField, options);
			StateBinding binding = options.CreateBinding(baseField.Text);
			QualifiedName result;
			if (field.Index != baseField.Index)
			{
				TextListState textList = options as TextListState;
				if (textList == null)
				{
					throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupOnlySourceField(this.GetCulture()));
				}
				result = this.AddNestedDiscreteGroup(baseField, field, textList, binding);
			}
			else
			{
				// Passing IsGrouped as the regroup flag means an existing group on the base field
				// is removed and rebuilt, never rejected, on this path.
				result = this.ApplyBinding(binding, this.IsGrouped(baseField.Index));
			}
			this.RebuildFilters(baseField.Index);
			this.isDirty = true;
			this.Recalculate();
			return result;
		}

		/// <summary>
		/// Accepts either the base field or one of its group fields. The returned name lists the
		/// base field, every field that names it as base, and the field its own ColumnIndex points
		/// to. The names are collected before RemoveGroupFields renumbers the list, because the
		/// indexes are invalid afterwards.
		/// </summary>
		internal QualifiedName RemoveGroupField(int fieldIndex)
		{
			int baseIndex = this.GetGroupBaseIndex(fieldIndex);
			if (baseIndex < 0)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupFieldNotGrouped(this.GetCulture()));
			}
			string name = this.Fields[baseIndex].Text;
			QualifiedName result = new QualifiedName(name);
			this.CollectGroupFieldNames(baseIndex, result);
			this.RemoveGroupFields(baseIndex);
			// Every binding of the base field is dropped, matched by name case-insensitively.
			this.filters.RemoveAll((StateBinding filter) => string.Equals(filter.Name, name, StringComparison.OrdinalIgnoreCase));
			this.isDirty = true;
			this.Recalculate();
			return result;
		}

		/// <summary>
		/// Accepts active source fields and discrete group fields. Other inactive fields are
		/// rejected, such as date-part fields or fields added by AddField.
		/// </summary>
		private CellFormula GetGroupableField(int fieldIndex)
		{
			if (fieldIndex < 0 || fieldIndex >= this.Fields.Count)
			{
				throw new ArgumentOutOfRangeException("fieldIndex");
			}
			CellFormula field = this.Fields[fieldIndex];
			if (field.IsActive || this.IsDiscreteGroupField(field))
			{
				return field;
			}
			throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupOnlySourceField(this.GetCulture()));
		}

		/// <summary>
		/// An active field is its own base. An inactive field must point at a valid base through
		/// Shared.TopCount, or the call throws.
		/// </summary>
		private CellFormula GetBaseField(CellFormula field)
		{
			if (field.IsActive)
			{
				return field;
			}
			LookupOptions range = field.Shared;
			if (range != null && range.TopCount >= 0 && range.TopCount < this.Fields.Count)
			{
				return this.Fields[range.TopCount];
			}
			throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupOnlySourceField(this.GetCulture()));
		}

		/// <summary>
		/// A discrete group is recognised by a non-empty item-to-group map in ColumnIndexes. The
		/// numeric and date builders in this class leave that map empty.
		/// </summary>
		private bool IsDiscreteGroupField(CellFormula field)
		{
			LookupOptions range = field.Shared;
			return !field.IsActive && range != null && range.TopCount >= 0 && range.TopCount < this.Fields.Count && range.ColumnIndexes.Count > 0;
		}

		/// <summary>
		/// Fields with a formula name cannot be grouped. A field that carries calculated items may
		/// only take a discrete grouping.
		/// </summary>
		private void EnsureGroupingSupported(CellFormula field, FormulaState options)
		{
			if (field.HasName)
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupCalculatedFieldNotSupported(this.GetCulture()));
			}
			if (this.HasItemGroup(field.Index) && !(options is TextListState))
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupFieldWithCalculatedItemsNotSupported(this.GetCulture()));
			}
		}

		/// <summary>
		/// A field counts as grouped when any field, itself included, names it as base through
		/// Shared.TopCount. The first check covers the in-place range or date case and only
		/// shortcuts the loop.
		/// </summary>
		private bool IsGrouped(int fieldIndex)
		{
			if (fieldIndex < 0 || fieldIndex >= this.Fields.Count)
			{
				return false;
			}
			CellFormula field = this.Fields[fieldIndex];
			if (field.Shared != null && field.Shared.TopCount == fieldIndex)
			{
				return true;
			}
			for (int i = 0; i < this.Fields.Count; i++)
			{
				LookupOptions range = this.Fields[i].Shared;
				if (range != null && range.TopCount == fieldIndex)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For a field with a base pointer, returns that base; for a field grouped in place this is
		/// its own index. For an ungrouped base field that others point at, returns its own index.
		/// Returns -1 when neither applies, which RemoveGroupField reports as not grouped.
		/// </summary>
		private int GetGroupBaseIndex(int fieldIndex)
		{
			if (fieldIndex < 0 || fieldIndex >= this.Fields.Count)
			{
				throw new ArgumentOutOfRangeException("fieldIndex");
			}
			LookupOptions range = this.Fields[fieldIndex].Shared;
			if (range != null && range.TopCount >= 0)
			{
				return range.TopCount;
			}
			for (int i = 0; i < this.Fields.Count; i++)
			{
				range = this.Fields[i].Shared;
				if (range != null && range.TopCount == fieldIndex)
				{
					return fieldIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// Adds every other field that names fieldIndex as base. It then adds the field that the
		/// base's own ColumnIndex points to, unless that name is already listed.
		/// </summary>
		private void CollectGroupFieldNames(int fieldIndex, QualifiedName result)
		{
			for (int i = 0; i < this.Fields.Count; i++)
			{
				LookupOptions range = this.Fields[i].Shared;
				if (i != fieldIndex && range != null && range.TopCount == fieldIndex)
				{
					result.Segments.Add(this.Fields[i].Text);
				}
			}
			LookupOptions own = this.Fields[fieldIndex].Shared;
			if (own != null && own.ColumnIndex >= 0 && own.ColumnIndex < this.Fields.Count)
			{
				string name = this.Fields[own.ColumnIndex].Text;
				if (!result.Segments.Contains(name))
				{
					result.Segments.Add(name);
				}
			}
		}

		/// <summary>
		/// Resolves the field by case-insensitive name, then picks one path. A numeric range group
		/// receiving a text list is left unchanged and only the field name is returned. Otherwise a
		/// text list first tries to extend an existing discrete group. Any other existing group is
		/// removed, or rejected when regroup is false. Finally the state type selects date, numeric
		/// or discrete grouping. Any other state type throws NotSupportedException.
		/// </summary>
		private QualifiedName ApplyBinding(StateBinding binding, bool regroup)
		{
			int index = this.FindFieldIndex(binding.Name);
			if (index < 0)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupFieldMissingInCache(this.GetCulture()));
			}
			CellFormula field = this.Fields[index];
			this.EnsureGroupingSupported(field, binding.State);
			bool grouped = this.IsGrouped(index);
			// A numeric range group keeps its ranges when a text list binding for the same field
			// arrives, for example during a replay. The call returns without changes.
			if (grouped && binding.State is TextListState && field.Shared != null && field.Shared.Descending && field.Shared.Format == CalcAnchor.Range)
			{
				return new QualifiedName(field.Text);
			}
			if (grouped)
			{
				TextListState textList = binding.State as TextListState;
				QualifiedName regrouped;
				if (textList != null && this.TryRegroupDiscrete(field, textList, binding, out regrouped))
				{
					return regrouped;
				}
			}
			if (grouped)
			{
				if (!regroup)
				{
					throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupFieldAlreadyGrouped(this.GetCulture()));
				}
				this.RemoveGroupFields(index);
				// RemoveGroupFields compacts and renumbers Fields, so the index and field object
				// are looked up again by name.
				index = this.FindFieldIndex(binding.Name);
				field = this.Fields[index];
			}
			DateRangeState dateRange = binding.State as DateRangeState;
			if (dateRange != null)
			{
				return this.ApplyDateGrouping(field, dateRange, binding);
			}
			NumericRangeState numericRange = binding.State as NumericRangeState;
			if (numericRange != null)
			{
				return this.ApplyNumericGrouping(field, numericRange, binding);
			}
			TextListState discrete = binding.State as TextListState;
			if (discrete != null)
			{
				return this.ApplyDiscreteGrouping(field, discrete, binding);
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Auto start takes the field's ModifiedAt, auto end its CreatedAt. Otherwise the explicit
		/// Start and End are used, which ValidateDateOptions has checked. With an anchor unit, the
		/// field itself takes that unit's group, with ColumnIndex pointing at the next coarser part
		/// field. Without an anchor, every unit becomes a new field, and the base field gets a bare
		/// LookupOptions whose ColumnIndex points at the finest added part.
		/// </summary>
		private QualifiedName ApplyDateGrouping(CellFormula field, DateRangeState options, StateBinding binding)
		{
			this.ValidateDateOptions(field, options);
			DateTime start = options.IncludeStart ? field.ModifiedAt : options.Start.Value;
			DateTime end = options.IncludeEnd ? field.CreatedAt : options.End.Value;
			List<CalcAnchor> units = this.NormalizeDateUnits(options.Values);
			QualifiedName result = new QualifiedName(field.Text);
			if (binding.Anchor.HasValue)
			{
				int parentIndex;
				this.AddDateGroupFields(field, binding, result, units, start, end, options, binding.Anchor, out parentIndex);
				field.Shared = this.CreateDateGroup(field.Index, binding.Anchor.Value, start, end, options.IncludeStart, options.IncludeEnd, options.Step, parentIndex);
				field.IsDirty = true;
				return result;
			}
			int lastIndex = this.AddDateGroupFields(field, binding, result, units, start, end, options);
			field.Shared = new LookupOptions();
			field.Shared.ColumnIndex = lastIndex;
			field.IsDirty = true;
			return result;
		}

		private int AddDateGroupFields(CellFormula field, StateBinding binding, QualifiedName result, List<CalcAnchor> units, DateTime start, DateTime end, DateRangeState options)
		{
			int parentIndex;
			return this.AddDateGroupFields(field, binding, result, units, start, end, options, null, out parentIndex);
		}

		/// <summary>
		/// Walks the fine-to-coarse unit list backwards, so coarse parts are added first. Each new
		/// field's ColumnIndex points at the previously added, coarser one. For example, Months and
		/// Years without an anchor add Years at n with parent -1, then Months at n+1 with parent n,
		/// and return n+1. The anchor unit adds no field; it only records the coarser parent in
		/// parentIndex.
		/// </summary>
		private int AddDateGroupFields(CellFormula field, StateBinding binding, QualifiedName result, List<CalcAnchor> units, DateTime start, DateTime end, DateRangeState options, CalcAnchor? anchor, out int parentIndex)
		{
			int previous = -1;
			int last = -1;
			parentIndex = -1;
			for (int i = units.Count - 1; i >= 0; i--)
			{
				CalcAnchor unit = units[i];
				if (anchor.HasValue && unit == anchor.Value)
				{
					parentIndex = previous;
				}
				else
				{
					CellFormula groupField = new CellFormula(this, this.Fields.Count);
					string caption;
					// A caption already stored in the binding is reused, so a replayed grouping
					// keeps its field names. Otherwise the name is the unit plus the field text,
					// made unique.
					binding.Labels.TryGetValue(unit, out caption);
					groupField.Text = this.MakeUniqueFieldName(string.IsNullOrEmpty(caption) ? GetDateGroupFieldName(unit, field.Text) : caption);
					groupField.IsActive = false;
					groupField.Shared = this.CreateDateGroup(field.Index, unit, start, end, options.IncludeStart, options.IncludeEnd, options.Step, previous);
					this.Fields.Add(groupField);
					// Writes the final name back into the binding, so SortFilters and later
					// replays can find this field.
					binding.Labels[unit] = groupField.Text;
					result.Segments.Add(groupField.Text);
					previous = groupField.Index;
					last = groupField.Index;
				}
			}
			return last;
		}

		/// <summary>
		/// Groups the field in place: Shared.TopCount is set to the field's own index, with Format
		/// Range. The auto flags are kept in IsEnabled and IgnoreCase. Entries are a below-start
		/// bucket, the interval buckets and an above-end bucket. For example, 0 to 100 with step 25
		/// over whole numbers gives "&lt;0", "0-24", "25-49", "50-74", "75-100" and "&gt;100". The
		/// last interval always ends at the range end.
		/// </summary>
		private QualifiedName ApplyNumericGrouping(CellFormula field, NumericRangeState options, StateBinding binding)
		{
			this.ValidateNumericOptions(field, options);
			double start = options.IncludeMinimum ? field.Offset : options.Minimum.Value;
			double end = options.IncludeMaximum ? field.Scale : options.Maximum.Value;
			LookupOptions range = new LookupOptions();
			range.TopCount = field.Index;
			range.ColumnIndex = -1;
			range.Descending = true;
			range.Format = CalcAnchor.Range;
			range.IsEnabled = options.IncludeMinimum;
			range.IgnoreCase = options.IncludeMaximum;
			range.LowerBound = start;
			range.UpperBound = end;
			range.Scale = options.Step;
			range.Values.Add(CreateTextItem("<" + FormatNumber(start)));
			int count = this.GetGroupCount(start, end, options.Step);
			bool integral = IsIntegerRange(field, start, end, options.Step);
			for (int i = 0; i < count; i++)
			{
				double groupStart = start + options.Step * i;
				double groupEnd = i == count - 1 ? end : GetGroupEnd(start, options.Step, i, integral);
				range.Values.Add(CreateTextItem(FormatNumber(groupStart) + "-" + FormatNumber(groupEnd)));
			}
			range.Values.Add(CreateTextItem(">" + FormatNumber(end)));
			field.Shared = range;
			field.IsDirty = true;
			return new QualifiedName(field.Text);
		}

		/// <summary>
		/// Adds a new group to an existing discrete grouping instead of replacing it. Returns false
		/// when the field has no discrete group field, so ApplyBinding falls through to a fresh
		/// grouping. Each selected item must already map to a valid entry. Entries touched by the
		/// selection that are more than a lone self-named item become splittable. Their unselected
		/// members are split into single-item entries, the selected positions are pointed at the
		/// target, and unused entries are compacted away.
		/// </summary>
		private bool TryRegroupDiscrete(CellFormula field, TextListState options, StateBinding binding, out QualifiedName result)
		{
			result = null;
			this.ValidateTextListOptions(field, options);
			CellFormula groupField;
			if (!this.TryGetDiscreteGroupField(field, out groupField))
			{
				return false;
			}
			LookupOptions group = groupField.Shared;
			if (group.ColumnIndexes.Count != field.Items.Count)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupDiscreteMappingItemCountMismatch(this.GetCulture()));
			}
			HashSet<int> selected = this.GetItemIndexes(field, options.Values);
			EnsureItemsGroupable(group, selected);
			HashSet<int> splittable = this.CollectSplittableGroups(field, group, selected);
			int groupIndex = this.GetOrAddGroupItem(field, group, splittable, options);
			this.SplitGroups(field, group, selected, splittable);
			// Example: items A, B, C, D with map [0,0,1,2] and entries Group1, C, D. Selecting C
			// and D with caption Group2 adds entry 3, giving [0,0,3,3]. Compaction then yields
			// entries Group1, Group2 and map [0,0,1,1].
			foreach (int position in selected)
			{
				group.ColumnIndexes[position] = groupIndex;
			}
			CompactGroupItems(group);
			binding.Labels[CalcAnchor.Range] = groupField.Text;
			result = new QualifiedName(field.Text);
			result.Segments.Add(groupField.Text);
			return true;
		}

		/// <summary>
		/// The caption defaults to Group1 when Delimiter is empty. An existing entry is reused only
		/// if it is the single case-insensitive match and the selection touches it. Any other match
		/// fails the uniqueness check, so a caption naming an untouched entry throws.
		/// </summary>
		private int GetOrAddGroupItem(CellFormula field, LookupOptions group, HashSet<int> splittable, TextListState options)
		{
			string caption = string.IsNullOrEmpty(options.Delimiter) ? "Group1" : options.Delimiter;
			int match = -1;
			int matches = 0;
			for (int i = 0; i < group.Values.Count; i++)
			{
				if (string.Equals(Convert.ToString(group.Values[i].Value, ConverterSettings.Invariant), caption, StringComparison.OrdinalIgnoreCase))
				{
					match = i;
					matches++;
				}
			}
			if (matches == 1 && splittable.Contains(match))
			{
				return match;
			}
			this.EnsureGroupCaptionUnique(field, group, caption);
			int index = group.Values.Count;
			group.Values.Add(CreateTextItem(caption));
			return index;
		}

		/// <summary>
		/// Every selected position must map to a valid entry. An out-of-range or missing mapping
		/// throws instead of being grouped.
		/// </summary>
		private void EnsureItemsGroupable(LookupOptions group, HashSet<int> selected)
		{
			foreach (int position in selected)
			{
				if (GetGroupItemIndex(group, position) < 0)
				{
					throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupSelectedItemsAlreadyGrouped(this.GetCulture()));
				}
			}
		}

		/// <summary>
		/// Collects the entries hit by the selection, except those that hold just one item
		/// captioned with that item's own text. Such an entry stands for an ungrouped item and
		/// needs no split.
		/// </summary>
		private HashSet<int> CollectSplittableGroups(CellFormula field, LookupOptions group, HashSet<int> selected)
		{
			HashSet<int> result = new HashSet<int>();
			foreach (int position in selected)
			{
				int groupIndex = GetGroupItemIndex(group, position);
				if (groupIndex >= 0 && !this.IsSingleUngroupedItem(field, group, position))
				{
					result.Add(groupIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Every unselected member of a splittable entry moves to a new entry named after the item
		/// itself. A reused target entry therefore ends up holding only the selection.
		/// </summary>
		private void SplitGroups(CellFormula field, LookupOptions group, HashSet<int> selected, HashSet<int> groups)
		{
			if (groups.Count == 0)
			{
				return;
			}
			for (int i = 0; i < group.ColumnIndexes.Count; i++)
			{
				int groupIndex = group.ColumnIndexes[i];
				if (!selected.Contains(i) && groups.Contains(groupIndex))
				{
					int index = group.Values.Count;
					group.Values.Add(CreateTextItem(this.GetSharedItemText(field, i)));
					group.ColumnIndexes[i] = index;
				}
			}
		}

		/// <summary>
		/// Returns -1 for a position outside the map or an entry index outside Values, so callers
		/// treat both as unmapped.
		/// </summary>
		private static int GetGroupItemIndex(LookupOptions group, int position)
		{
			if (position < 0 || position >= group.ColumnIndexes.Count)
			{
				return -1;
			}
			int index = group.ColumnIndexes[position];
			if (index < 0 || index >= group.Values.Count)
			{
				return -1;
			}
			return index;
		}

		/// <summary>
		/// Builds a second-level discrete group over the same base field. The options name entries
		/// of the existing group field, and every base item under those entries goes into one new
		/// entry. Every other base item gets a copy of its current entry, merged by
		/// case-insensitive caption. The new field is appended, and the old group field's
		/// ColumnIndex is chained to it. The result names the base field, with the old group field
		/// as Alias and the new field as a segment.
		/// </summary>
		private QualifiedName AddNestedDiscreteGroup(CellFormula baseField, CellFormula groupField, TextListState options, StateBinding binding)
		{
			this.ValidateNestedOptions(groupField, options);
			LookupOptions group = groupField.Shared;
			if (group.ColumnIndexes.Count != baseField.Items.Count)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupDiscreteMappingItemCountMismatch(this.GetCulture()));
			}
			HashSet<int> selectedGroups = this.GetGroupItemIndexes(group, options.Values);
			HashSet<int> selected = new HashSet<int>();
			for (int i = 0; i < group.ColumnIndexes.Count; i++)
			{
				if (selectedGroups.Contains(group.ColumnIndexes[i]))
				{
					selected.Add(i);
				}
			}
			string caption = string.IsNullOrEmpty(options.Delimiter) ? "Group1" : options.Delimiter;
			this.EnsureNestedCaptionUnique(baseField, group, selectedGroups, caption);
			LookupOptions nested = new LookupOptions();
			nested.TopCount = baseField.Index;
			nested.ColumnIndex = -1;
			int captionIndex = nested.Values.Count;
			nested.Values.Add(CreateTextItem(caption));
			int[] positions = new int[baseField.Items.Count];
			// Example: base items A, B, C, D with map [0,0,1,2] and entries Group1, C, D. Choosing
			// Group1 and C with caption Big selects positions 0 to 2, so the nested entries are
			// Big and D with map [0,0,0,1].
			for (int j = 0; j < baseField.Items.Count; j++)
			{
				if (selected.Contains(j))
				{
					positions[j] = captionIndex;
				}
				else
				{
					int itemIndex = group.ColumnIndexes[j];
					positions[j] = GetOrCopyGroupItem(nested, group, itemIndex);
				}
			}
			nested.ColumnIndexes.AddRange(positions);
			CellFormula nestedField = new CellFormula(this, this.Fields.Count);
			string name;
			if (!binding.Labels.TryGetValue(CalcAnchor.Range, out name) || string.IsNullOrEmpty(name))
			{
				name = GetNextGroupFieldName(baseField, groupField);
			}
			nestedField.Text = this.MakeUniqueFieldName(name);
			nestedField.IsActive = false;
			nestedField.Shared = nested;
			this.Fields.Add(nestedField);
			binding.Labels[CalcAnchor.Range] = nestedField.Text;
			group.ColumnIndex = nestedField.Index;
			return new QualifiedName(baseField.Text) { Alias = groupField.Text, Segments = { nestedField.Text } };
		}

		/// <summary>
		/// The new caption must not clash with any base item text or with any entry that is not
		/// being merged. The caption of a merged entry may be reused.
		/// </summary>
		private void EnsureNestedCaptionUnique(CellFormula baseField, LookupOptions group, HashSet<int> selectedGroups, string caption)
		{
			HashSet<string> captions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < baseField.Items.Count; i++)
			{
				string text = this.GetSharedItemText(baseField, i);
				if (text != null)
				{
					captions.Add(text);
				}
			}
			for (int j = 0; j < group.Values.Count; j++)
			{
				if (!selectedGroups.Contains(j))
				{
					string text2 = Convert.ToString(group.Values[j].Value, ConverterSettings.Invariant);
					if (text2 != null)
					{
						captions.Add(text2);
					}
				}
			}
			if (captions.Contains(caption))
			{
				throw new InvalidOperationException("Pivot item caption already exists.");
			}
		}

		/// <summary>
		/// Continues a numeric suffix after the base name. For example, base Region with group
		/// field Region2 gives Region3. A name that does not parse this way, including the bare
		/// base name, gives the base name plus 2.
		/// </summary>
		private static string GetNextGroupFieldName(CellFormula baseField, CellFormula groupField)
		{
			int number;
			if (groupField.Text != null && groupField.Text.StartsWith(baseField.Text, StringComparison.OrdinalIgnoreCase) && int.TryParse(groupField.Text.Substring(baseField.Text.Length), NumberStyles.Integer, ConverterSettings.Invariant, out number))
			{
				return baseField.Text + (number + 1).ToString(ConverterSettings.Invariant);
			}
			return baseField.Text + "2";
		}

		private void ValidateNestedOptions(CellFormula groupField, TextListState options)
		{
			if (options.Values == null || options.Values.Count == 0)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupAtLeastOnePivotItemRequired(this.GetCulture()));
			}
			// Called only for its checks: an unknown or null caption throws here before any change
			// is made.
			this.GetGroupItemIndexes(groupField.Shared, options.Values);
		}

		/// <summary>
		/// Captions are matched case-insensitively. When several entries share a caption, the first
		/// one wins. A null or unknown caption throws.
		/// </summary>
		private HashSet<int> GetGroupItemIndexes(LookupOptions group, IList<string> captions)
		{
			Dictionary<string, int> lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < group.Values.Count; i++)
			{
				string text = Convert.ToString(group.Values[i].Value, ConverterSettings.Invariant);
				if (text != null && !lookup.ContainsKey(text))
				{
					lookup.Add(text, i);
				}
			}
			HashSet<int> result = new HashSet<int>();
			foreach (string caption in captions)
			{
				int index;
				if (caption == null || !lookup.TryGetValue(caption, out index))
				{
					throw new ArgumentException(ResourceStrings.ExceptionPivotGroupDiscreteItemNotFound(this.GetCulture()));
				}
				result.Add(index);
			}
			return result;
		}

		/// <summary>
		/// Returns -1 for an entry index outside Values. Otherwise it reuses a nested entry with
		/// the same caption, compared case-insensitively, or appends a clone.
		/// </summary>
		private static int GetOrCopyGroupItem(LookupOptions nested, LookupOptions group, int itemIndex)
		{
			if (itemIndex < 0 || itemIndex >= group.Values.Count)
			{
				return -1;
			}
			CellValue2 item = group.Values[itemIndex];
			string text = Convert.ToString(item.Value, ConverterSettings.Invariant);
			for (int i = 0; i < nested.Values.Count; i++)
			{
				if (string.Equals(Convert.ToString(nested.Values[i].Value, ConverterSettings.Invariant), text, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			int index = nested.Values.Count;
			nested.Values.Add(item.Clone());
			return index;
		}

		/// <summary>
		/// Drops entries that no position references and renumbers the map to match. For example,
		/// entries X, Y, Z with map [2,0,2] become X, Z with map [1,0,1]. Map values outside the
		/// old range are left unchanged. An empty map or empty entry list, or a fully used list,
		/// returns early.
		/// </summary>
		private static void CompactGroupItems(LookupOptions group)
		{
			if (group.ColumnIndexes.Count == 0 || group.Values.Count == 0)
			{
				return;
			}
			bool[] used = new bool[group.Values.Count];
			foreach (int position in group.ColumnIndexes)
			{
				if (position >= 0 && position < used.Length)
				{
					used[position] = true;
				}
			}
			if (Array.TrueForAll(used, (bool value) => value))
			{
				return;
			}
			int[] map = new int[group.Values.Count];
			for (int i = 0; i < map.Length; i++)
			{
				map[i] = -1;
			}
			List<CellValue2> items = new List<CellValue2>();
			for (int j = 0; j < group.Values.Count; j++)
			{
				if (used[j])
				{
					map[j] = items.Count;
					items.Add(group.Values[j]);
				}
			}
			for (int k = 0; k < group.ColumnIndexes.Count; k++)
			{
				int position2 = group.ColumnIndexes[k];
				if (position2 >= 0 && position2 < map.Length && map[position2] >= 0)
				{
					group.ColumnIndexes[k] = map[position2];
				}
			}
			group.Values = items;
		}

		/// <summary>
		/// Prefers the field the base field's ColumnIndex points to. Otherwise takes the first
		/// discrete group of this base in field order.
		/// </summary>
		private bool TryGetDiscreteGroupField(CellFormula field, out CellFormula groupField)
		{
			groupField = null;
			LookupOptions range = field.Shared;
			if (range != null && range.ColumnIndex >= 0 && range.ColumnIndex < this.Fields.Count)
			{
				CellFormula candidate = this.Fields[range.ColumnIndex];
				if (IsDiscreteGroupOf(field.Index, candidate))
				{
					groupField = candidate;
					return true;
				}
			}
			for (int i = 0; i < this.Fields.Count; i++)
			{
				CellFormula candidate2 = this.Fields[i];
				if (IsDiscreteGroupOf(field.Index, candidate2))
				{
					groupField = candidate2;
					return true;
				}
			}
			return false;
		}

		private static bool IsDiscreteGroupOf(int fieldIndex, CellFormula candidate)
		{
			LookupOptions range = candidate.Shared;
			return !candidate.IsActive && range != null && range.TopCount == fieldIndex && range.ColumnIndexes.Count > 0;
		}

		/// <summary>
		/// True when the position is the only member of its entry and the entry caption equals the
		/// item's own text, compared case-insensitively. That is, the item looks ungrouped.
		/// </summary>
		private bool IsSingleUngroupedItem(CellFormula field, LookupOptions group, int position)
		{
			if (position < 0 || position >= group.ColumnIndexes.Count)
			{
				return false;
			}
			int groupIndex = group.ColumnIndexes[position];
			if (groupIndex < 0 || groupIndex >= group.Values.Count)
			{
				return false;
			}
			int count = 0;
			foreach (int other in group.ColumnIndexes)
			{
				if (other == groupIndex)
				{
					count++;
					if (count > 1)
					{
						return false;
					}
				}
			}
			return string.Equals(this.GetSharedItemText(field, position), Convert.ToString(group.Values[groupIndex].Value, ConverterSettings.Invariant), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Checks the caption against the base items first, then against every existing entry of
		/// the group.
		/// </summary>
		private void EnsureGroupCaptionUnique(CellFormula field, LookupOptions group, string caption)
		{
			this.EnsureCaptionUnique(field, caption);
			HashSet<string> captions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (CellValue2 item in group.Values)
			{
				string text = Convert.ToString(item.Value, ConverterSettings.Invariant);
				if (text != null)
				{
					captions.Add(text);
				}
			}
			if (captions.Contains(caption))
			{
				throw new InvalidOperationException("Pivot item caption already exists.");
			}
		}

		/// <summary>
		/// Routes to the check that matches the state type. A state of any other type passes
		/// without checks.
		/// </summary>
		private void ValidateOptions(CellFormula field, FormulaState options)
		{
			DateRangeState dateRange = options as DateRangeState;
			if (dateRange != null)
			{
				this.ValidateDateOptions(field, dateRange);
				return;
			}
			NumericRangeState numericRange = options as NumericRangeState;
			if (numericRange != null)
			{
				this.ValidateNumericOptions(field, numericRange);
				return;
			}
			TextListState textList = options as TextListState;
			if (textList != null)
			{
				this.ValidateTextListOptions(field, textList);
			}
		}

		/// <summary>
		/// Both bounds are resolved the same way ApplyDateGrouping resolves them. The step must be
		/// a positive, finite whole number, so 7 is accepted and 1.5 rejected. The last call only
		/// validates the unit list and throws if no known unit is given.
		/// </summary>
		private void ValidateDateOptions(CellFormula field, DateRangeState options)
		{
			this.EnsureDateField(field);
			if (!options.IncludeStart && !options.Start.HasValue)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupStartDateRequiredWhenAutoStartFalse(this.GetCulture()), "options");
			}
			if (!options.IncludeEnd && !options.End.HasValue)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupEndDateRequiredWhenAutoEndFalse(this.GetCulture()), "options");
			}
			DateTime start = options.IncludeStart ? field.ModifiedAt : options.Start.Value;
			DateTime end = options.IncludeEnd ? field.CreatedAt : options.End.Value;
			if (start >= end)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupDateStartMustBeLessThanEnd(this.GetCulture()));
			}
			if (options.Step <= 0d || double.IsNaN(options.Step) || double.IsInfinity(options.Step))
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupDayIntervalMustBeGreaterThanZero(this.GetCulture()));
			}
			if (options.Step != Math.Floor(options.Step))
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupDayIntervalMustBeWholeNumber(this.GetCulture()));
			}
			this.NormalizeDateUnits(options.Values);
		}

		/// <summary>
		/// Bounds come from Offset and Scale when automatic, otherwise from the explicit values.
		/// Both must be finite, with start below end. The final call throws if the interval would
		/// create too many items.
		/// </summary>
		private void ValidateNumericOptions(CellFormula field, NumericRangeState options)
		{
			this.EnsureNumericField(field);
			if (!options.IncludeMinimum && !options.Minimum.HasValue)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupStartNumberRequiredWhenAutoStartFalse(this.GetCulture()), "options");
			}
			if (!options.IncludeMaximum && !options.Maximum.HasValue)
			{
				throw new ArgumentException(ResourceStrings.PivotGroupEndNumberRequired(this.GetCulture()), "options");
			}
			double start = options.IncludeMinimum ? field.Offset : options.Minimum.Value;
			double end = options.IncludeMaximum ? field.Scale : options.Maximum.Value;
			if (double.IsNaN(start) || double.IsInfinity(start) || double.IsNaN(end) || double.IsInfinity(end))
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupNumericRangeMustBeFinite(this.GetCulture()));
			}
			if (options.Step <= 0d || double.IsNaN(options.Step) || double.IsInfinity(options.Step))
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupNumericIntervalMustBeGreaterThanZero(this.GetCulture()));
			}
			if (start >= end)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupNumericStartMustBeLessThanEnd(this.GetCulture()));
			}
			this.GetGroupCount(start, end, options.Step);
		}

		private void ValidateTextListOptions(CellFormula field, TextListState options)
		{
			if (options.Values == null || options.Values.Count == 0)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupAtLeastOnePivotItemRequired(this.GetCulture()));
			}
			// Called for its checks only: a null or unknown item text throws.
			this.GetItemIndexes(field, options.Values);
		}

		/// <summary>
		/// First-level discrete grouping. All selected items share one entry, placed at the
		/// position of the first selected item. Every other item gets its own entry named after
		/// itself. For example, items A, B, C with B and C selected under Group1 give entries A and
		/// Group1 with map [0,1,1]. The base field's Shared is replaced by a bare LookupOptions
		/// whose ColumnIndex points to the new group field.
		/// </summary>
		private QualifiedName ApplyDiscreteGrouping(CellFormula field, TextListState options, StateBinding binding)
		{
			if (options.Values == null || options.Values.Count == 0)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupAtLeastOnePivotItemRequired(this.GetCulture()));
			}
			HashSet<int> selected = this.GetItemIndexes(field, options.Values);
			string caption = string.IsNullOrEmpty(options.Delimiter) ? "Group1" : options.Delimiter;
			this.EnsureCaptionUnique(field, caption);
			LookupOptions group = new LookupOptions();
			group.TopCount = field.Index;
			group.ColumnIndex = -1;
			bool added = false;
			int groupIndex = -1;
			int[] positions = new int[field.Items.Count];
			for (int i = 0; i < field.Items.Count; i++)
			{
				if (selected.Contains(i))
				{
					if (!added)
					{
						groupIndex = group.Values.Count;
						group.Values.Add(CreateTextItem(caption));
						added = true;
					}
					positions[i] = groupIndex;
				}
				else
				{
					positions[i] = group.Values.Count;
					group.Values.Add(CreateTextItem(this.GetSharedItemText(field, i)));
				}
			}
			group.ColumnIndexes.AddRange(positions);
			CellFormula groupField = new CellFormula(this, this.Fields.Count);
			string name;
			if (!binding.Labels.TryGetValue(CalcAnchor.Range, out name) || string.IsNullOrEmpty(name))
			{
				// Without a stored label, the group field is named after the base field with 2
				// appended, made unique if taken.
				name = field.Text + "2";
			}
			groupField.Text = this.MakeUniqueFieldName(name);
			groupField.IsActive = false;
			groupField.Shared = group;
			this.Fields.Add(groupField);
			binding.Labels[CalcAnchor.Range] = groupField.Text;
			field.Shared = new LookupOptions();
			field.Shared.ColumnIndex = groupField.Index;
			field.IsDirty = true;
			return new QualifiedName(field.Text) { Segments = { groupField.Text } };
		}

		/// <summary>
		/// Entry 0 is the before-start bucket and the last entry the after-end bucket, with the
		/// unit's labels in between. Scale carries the day step only for the Days unit and is 1 for
		/// other units. IsEnabled and IgnoreCase keep the auto-start and auto-end flags for
		/// CreateDateBinding.
		/// </summary>
		private LookupOptions CreateDateGroup(int baseIndex, CalcAnchor unit, DateTime start, DateTime end, bool autoStart, bool autoEnd, double step, int parentIndex)
		{
			LookupOptions range = new LookupOptions();
			range.TopCount = baseIndex;
			range.ColumnIndex = parentIndex;
			range.Descending = true;
			range.Format = unit;
			range.IsEnabled = autoStart;
			range.IgnoreCase = autoEnd;
			range.StartDate = start;
			range.EndDate = end;
			range.Scale = unit == CalcAnchor.Days ? step : 1d;
			CultureInfo culture = this.GetCulture();
			range.Values.Add(CreateTextItem(PivotDateGroupHelper.GetLessThanLabel(unit, start, culture)));
			foreach (string label in PivotDateGroupHelper.GetGroupLabels(unit, start, end, step, culture))
			{
				range.Values.Add(CreateTextItem(label));
			}
			range.Values.Add(CreateTextItem(PivotDateGroupHelper.GetGreaterThanLabel(unit, end, culture)));
			return range;
		}

		/// <summary>
		/// A discrete map is copied as is and must match the base item count. A group that is
		/// neither discrete nor a range or date group returns null, so MapIndex falls back to the
		/// field's own column. For range and date groups, each base item is placed into its bucket.
		/// Items of the wrong kind go to bucket 0, and every index is clamped into the entry list.
		/// </summary>
		private int[] BuildGroupMap(LookupOptions group, CellFormula baseField)
		{
			if (group.ColumnIndexes != null && group.ColumnIndexes.Count > 0)
			{
				if (group.ColumnIndexes.Count != baseField.Items.Count)
				{
					throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupDiscreteMappingItemCountMismatch(this.GetCulture()));
				}
				return group.ColumnIndexes.ToArray();
			}
			if (!group.Descending)
			{
				return null;
			}
			int[] map = new int[baseField.Items.Count];
			for (int i = 0; i < baseField.Items.Count; i++)
			{
				CellValue2 entry = baseField.Items[i];
				int index = 0;
				if (group.Format == CalcAnchor.Range)
				{
					index = entry.Kind == PivotAxisCode.N ? GetNumericGroupIndex(entry.NumberValue, group) : 0;
				}
				else
				{
					index = entry.Kind == PivotAxisCode.D ? GetDateGroupIndex(entry.DateValue, group) : 0;
				}
				map[i] = ClampIndex(index, group.Values.Count);
			}
			return map;
		}

		/// <summary>
		/// Example with lower bound 0, step 25 and six entries: 30 gives offset 1.2 and bucket 2,
		/// labelled 25-49. 100 gives bucket 5, clamped to 4, labelled 75-100. -1 gives bucket 0 and
		/// 101 gives bucket 5. Offsets within tolerance of a whole number are snapped first, so
		/// 2.9999999999 counts as 3 and does not fall into the lower bucket.
		/// </summary>
		private static int GetNumericGroupIndex(double value, LookupOptions group)
		{
			if (value < group.LowerBound)
			{
				return 0;
			}
			if (value > group.UpperBound)
			{
				return group.Values.Count - 1;
			}
			double offset = (value - group.LowerBound) / group.Scale;
			double rounded = Math.Round(offset);
			if (NearlyEqual(offset, rounded))
			{
				offset = rounded;
			}
			return Math.Min((int)Math.Floor(offset) + 1, group.Values.Count - 2);
		}

		/// <summary>
		/// Bucket 0 catches dates before the start and the last bucket dates after the end.
		/// Seconds, minutes and hours are shifted by one past that bucket. Months map 1 to 12, and
		/// a month of 8 maps to quarter (7 / 3) + 1 = 3. Years count from the start year, so two
		/// years after the start gives 3. Days with a step of 7, ten days after the start, gives
		/// floor(10 / 7) + 1 = 2.
		/// </summary>
		private static int GetDateGroupIndex(DateTime value, LookupOptions group)
		{
			if (value < group.StartDate)
			{
				return 0;
			}
			if (value > group.EndDate)
			{
				return group.Values.Count - 1;
			}
			switch (group.Format)
			{
			case CalcAnchor.Seconds:
				return value.Second + 1;
			case CalcAnchor.Minutes:
				return value.Minute + 1;
			case CalcAnchor.Hours:
				return value.Hour + 1;
			case CalcAnchor.Days:
				if (group.Scale == 1d)
				{
					return GetDayOfYear(value);
				}
				return (int)Math.Floor((value.Date - group.StartDate.Date).TotalDays / group.Scale) + 1;
			case CalcAnchor.Months:
				return value.Month;
			case CalcAnchor.Quarters:
				return (value.Month - 1) / 3 + 1;
			case CalcAnchor.Years:
				return value.Year - group.StartDate.Year + 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Counts the months through a fixed leap year, so each calendar day keeps one slot
		/// whatever its year. For example, March 1 is 31 + 29 + 1 = 61 in every year, and February
		/// 29 owns slot 60.
		/// </summary>
		private static int GetDayOfYear(DateTime value)
		{
			int day = 1;
			for (int month = 1; month < value.Month; month++)
			{
				day += DateTime.DaysInMonth(2000, month);
			}
			return day + value.Day - 1;
		}

		/// <summary>
		/// A count of zero or less yields -1. Otherwise the index is forced into 0 to count - 1.
		/// </summary>
		private static int ClampIndex(int index, int clampedCount)
		{
			if (clampedCount <= 0)
			{
				return -1;
			}
			if (index < 0)
			{
				return 0;
			}
			if (index >= clampedCount)
			{
				return clampedCount - 1;
			}
			return index;
		}

		/// <summary>
		/// Replays the stored bindings against the rebuilt fields, working on clones. A date or
		/// numeric binding whose field no longer holds only date or numeric items is dropped, and
		/// its labels are reported. First-level text list bindings keep only the item texts that
		/// still exist. A binding left empty is skipped, and is reported unless another text list
		/// binding for that field was applied. The filter list is then replaced by clones of the
		/// applied bindings. Returns the names of the dropped groupings.
		/// </summary>
		private List<QualifiedName> ReapplyFilters()
		{
			List<QualifiedName> result = new List<QualifiedName>();
			if (this.filters.Count == 0)
			{
				return result;
			}
			List<StateBinding> bindings = new List<StateBinding>();
			foreach (StateBinding filter in this.filters)
			{
				bindings.Add(filter.Clone());
			}
			Dictionary<string, QualifiedName> removed = new Dictionary<string, QualifiedName>(StringComparer.OrdinalIgnoreCase);
			foreach (StateBinding binding in bindings)
			{
				int index = this.FindFieldIndex(binding.Name);
				if (index < 0)
				{
					throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupFieldMissingInCache(this.GetCulture()));
				}
				// Bindings are collected per field name, so several dropped bindings for one field
				// merge into one reported name.
				if ((binding.State is DateRangeState && !IsDateOnlyField(this.Fields[index])) || (binding.State is NumericRangeState && !this.IsNumericOnlyField(this.Fields[index])))
				{
					QualifiedName name;
					if (!removed.TryGetValue(binding.Name, out name))
					{
						name = new QualifiedName(binding.Name);
						removed.Add(binding.Name, name);
						result.Add(name);
					}
					foreach (string label in binding.Labels.Values)
					{
						if (!name.Segments.Contains(label))
						{
							name.Segments.Add(label);
						}
					}
				}
			}
			List<StateBinding> applied = new List<StateBinding>();
			Dictionary<string, QualifiedName> emptied = new Dictionary<string, QualifiedName>(StringComparer.OrdinalIgnoreCase);
			foreach (StateBinding binding2 in bindings)
			{
				// A text list binding is still replayed even when a date or numeric binding of the
				// same field was dropped.
				if ((!(binding2.State is DateRangeState) && !(binding2.State is NumericRangeState)) || !removed.ContainsKey(binding2.Name))
				{
					// Only first-level bindings are trimmed. A nested binding's values name
					// entries of a parent group, not base items.
					if (binding2.State is TextListState && string.Equals(binding2.DisplayName, binding2.Name, StringComparison.OrdinalIgnoreCase))
					{
						TextListState textList = (TextListState)binding2.State;
						List<string> kept = new List<string>();
						CellFormula field = this.Fields[this.FindFieldIndex(binding2.Name)];
						HashSet<string> captions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						for (int i = 0; i < field.Items.Count; i++)
						{
							string text = this.GetSharedItemText(field, i);
							if (text != null)
							{
								captions.Add(text);
							}
						}
						foreach (string value in textList.Values)
						{
							if (value != null && captions.Contains(value))
							{
								kept.Add(value);
							}
						}
						textList.Values.Clear();
						textList.Values.AddRange(kept);
						if (kept.Count == 0)
						{
							QualifiedName name2 = new QualifiedName(binding2.Name);
							name2.Segments.AddRange(binding2.Labels.Values);
							emptied[binding2.Name] = name2;
							continue;
						}
					}
					this.ReapplyBinding(binding2);
					applied.Add(binding2);
				}
			}
			foreach (KeyValuePair<string, QualifiedName> pair in emptied)
			{
				bool reapplied = false;
				foreach (StateBinding binding3 in applied)
				{
					if (binding3.State is TextListState && string.Equals(pair.Key, binding3.Name, StringComparison.OrdinalIgnoreCase))
					{
						reapplied = true;
						break;
					}
				}
				if (!reapplied)
				{
					result.Add(pair.Value);
				}
			}
			this.filters.Clear();
			foreach (StateBinding binding4 in applied)
			{
				this.filters.Add(binding4.Clone());
			}
			return result;
		}

		/// <summary>
		/// Turns the groups already present in the field list into bindings for active fields that
		/// have none yet. BuildResult can then replay them after the field list is discarded. When
		/// the workbook preserves date groups, in-place date groups are skipped.
		/// </summary>
		private void CaptureExistingGroups()
		{
			if (this.Fields == null || this.Fields.Count == 0)
			{
				return;
			}
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (StateBinding filter in this.filters)
			{
				names.Add(filter.Name);
			}
			for (int i = 0; i < this.Fields.Count; i++)
			{
				CellFormula field = this.Fields[i];
				if (field.IsActive && !names.Contains(field.Text) && !this.IsPreservedDateGroup(field, i))
				{
					List<StateBinding> bindings = this.CreateBindings(i);
					if (bindings.Count > 0)
					{
						this.filters.AddRange(bindings);
						names.Add(field.Text);
					}
				}
			}
		}

		/// <summary>
		/// Orders bindings by the position of the first field named in their labels. Bindings with
		/// no matching field go last. OrderBy is stable, so ties keep their earlier order and
		/// replayed group fields reappear in their old order.
		/// </summary>
		private void SortFilters()
		{
			this.filters = this.filters.OrderBy((StateBinding filter) => this.GetFilterOrder(filter)).ToList();
		}

		private int GetFilterOrder(StateBinding binding)
		{
			for (int i = 0; i < this.Fields.Count; i++)
			{
				foreach (string label in binding.Labels.Values)
				{
					if (string.Equals(this.Fields[i].Text, label, StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
			}
			return int.MaxValue;
		}

		/// <summary>
		/// Matches an in-place date group (its own base, of a non-Range format) that also chains to
		/// a parent part field. The check applies only when the workbook's PreserveDateGroups flag
		/// is set.
		/// </summary>
		private bool IsPreservedDateGroup(CellFormula field, int fieldIndex)
		{
			if (!(this.Sheet.Workbook as WorkbookModel).PreserveDateGroups)
			{
				return false;
			}
			LookupOptions range = field.Shared;
			return range != null && range.Descending && range.TopCount == fieldIndex && range.ColumnIndex >= 0 && range.Format != CalcAnchor.Range;
		}

		/// <summary>
		/// Replaces every binding of the named field with bindings derived from its current group
		/// fields.
		/// </summary>
		private void RebuildFilters(int fieldIndex)
		{
			string name = this.Fields[fieldIndex].Text;
			this.filters.RemoveAll((StateBinding filter) => string.Equals(filter.Name, name, StringComparison.OrdinalIgnoreCase));
			this.filters.AddRange(this.CreateBindings(fieldIndex));
		}

		/// <summary>
		/// Derives bindings from the fields that name fieldIndex as base, by precedence. A numeric
		/// range group wins, then any date group, then discrete groups. Only the first kind found
		/// produces bindings, and no group fields means an empty list.
		/// </summary>
		private List<StateBinding> CreateBindings(int fieldIndex)
		{
			List<StateBinding> result = new List<StateBinding>();
			CellFormula field = this.Fields[fieldIndex];
			List<CellFormula> groupFields = new List<CellFormula>();
			for (int i = 0; i < this.Fields.Count; i++)
			{
				LookupOptions range = this.Fields[i].Shared;
				if (range != null && range.TopCount == fieldIndex)
				{
					groupFields.Add(this.Fields[i]);
				}
			}
			if (groupFields.Count == 0)
			{
				return result;
			}
			CellFormula numericGroup = groupFields.FirstOrDefault((CellFormula f) => f.Shared.Descending && f.Shared.Format == CalcAnchor.Range);
			if (numericGroup != null)
			{
				StateBinding numericBinding = CreateNumericBinding(field, numericGroup.Shared);
				if (numericBinding != null)
				{
					result.Add(numericBinding);
				}
				return result;
			}
			if (groupFields.FirstOrDefault((CellFormula f) => f.Shared.Descending) != null)
			{
				StateBinding dateBinding = this.CreateDateBinding(field, groupFields);
				if (dateBinding != null)
				{
					result.Add(dateBinding);
				}
				return result;
			}
			List<CellFormula> discreteGroups = groupFields.Where((CellFormula f) => f.Shared.ColumnIndexes != null && f.Shared.ColumnIndexes.Count > 0).ToList();
			if (discreteGroups.Count > 0)
			{
				result.AddRange(this.CreateDiscreteBindings(field, discreteGroups));
				return result;
			}
			return result;
		}

		/// <summary>
		/// Auto bounds are left null in the state, so a replay takes fresh bounds from the rebuilt
		/// field. Returns null for a non-positive step or an empty range.
		/// </summary>
		private static StateBinding CreateNumericBinding(CellFormula field, LookupOptions range)
		{
			double start = range.IsEnabled ? field.Offset : range.LowerBound;
			double end = range.IgnoreCase ? field.Scale : range.UpperBound;
			if (range.Scale <= 0d || start >= end)
			{
				return null;
			}
			double? minimum = null;
			if (!range.IsEnabled)
			{
				minimum = range.LowerBound;
			}
			double? maximum = null;
			if (!range.IgnoreCase)
			{
				maximum = range.UpperBound;
			}
			return new NumericRangeState(minimum, maximum, range.IsEnabled, range.IgnoreCase, range.Scale).CreateBinding(field.Text);
		}

		/// <summary>
		/// Gathers the date units of all part fields. The primary range is the one applied in place
		/// on the base field, or else the first date group. The day step comes from the Days group.
		/// Returns null when a bound is the default DateTime or the range is not increasing. The
		/// in-place unit becomes the Anchor, and each part field's name is stored under its unit so
		/// a replay reuses it.
		/// </summary>
		private StateBinding CreateDateBinding(CellFormula field, List<CellFormula> groupFields)
		{
			List<CalcAnchor> units = new List<CalcAnchor>();
			LookupOptions primary = null;
			double step = 1d;
			foreach (CellFormula groupField in groupFields)
			{
				LookupOptions range = groupField.Shared;
				if (range.Descending && range.Format != CalcAnchor.Range)
				{
					units.Add(range.Format);
					if (groupField.Index == range.TopCount)
					{
						primary = range;
					}
					if (range.Format == CalcAnchor.Days)
					{
						step = range.Scale;
					}
				}
			}
			if (units.Count == 0)
			{
				return null;
			}
			if (primary == null)
			{
				primary = groupFields.First((CellFormula f) => f.Shared.Descending && f.Shared.Format != CalcAnchor.Range).Shared;
			}
			DateTime start = primary.IsEnabled ? field.ModifiedAt : primary.StartDate;
			DateTime end = primary.IgnoreCase ? field.CreatedAt : primary.EndDate;
			if (start == default(DateTime) || end == default(DateTime) || start >= end)
			{
				return null;
			}
			DateTime? startValue = null;
			if (!primary.IsEnabled)
			{
				startValue = start;
			}
			DateTime? endValue = null;
			if (!primary.IgnoreCase)
			{
				endValue = end;
			}
			StateBinding binding = new DateRangeState(startValue, endValue, primary.IsEnabled, primary.IgnoreCase, this.NormalizeDateUnits(units), step, true).CreateBinding(field.Text);
			foreach (CellFormula groupField2 in groupFields)
			{
				LookupOptions range2 = groupField2.Shared;
				if (groupField2.Index == field.Index && range2.Descending && range2.Format != CalcAnchor.Range)
				{
					binding.Anchor = range2.Format;
				}
				else if (!groupField2.IsActive && range2.Descending && range2.Format != CalcAnchor.Range)
				{
					binding.Labels[range2.Format] = groupField2.Text;
				}
			}
			return binding;
		}

		/// <summary>
		/// When DisplayName equals Name, the binding targets the base field directly. Otherwise
		/// DisplayName names the parent group field, and a nested group is rebuilt under it. Either
		/// field missing throws.
		/// </summary>
		private void ReapplyBinding(StateBinding binding)
		{
			if (string.Equals(binding.DisplayName, binding.Name, StringComparison.OrdinalIgnoreCase))
			{
				this.ApplyBinding(binding, true);
				return;
			}
			int baseIndex = this.FindFieldIndex(binding.Name);
			int groupIndex = this.FindFieldIndex(binding.DisplayName);
			if (baseIndex < 0 || groupIndex < 0)
			{
				throw new InvalidOperationException(ResourceStrings.ExceptionPivotGroupFieldMissingInCache(this.GetCulture()));
			}
			CellFormula baseField = this.Fields[baseIndex];
			CellFormula groupField = this.Fields[groupIndex];
			this.AddNestedDiscreteGroup(baseField, groupField, (TextListState)binding.State, binding);
		}

		/// <summary>
		/// Visits group fields in chain order, so a parent's bindings come before its children's.
		/// This lets ReapplyFilters rebuild nested groups on top of their parents.
		/// </summary>
		private List<StateBinding> CreateDiscreteBindings(CellFormula field, List<CellFormula> groupFields)
		{
			List<StateBinding> result = new List<StateBinding>();
			foreach (CellFormula groupField in EnumerateGroupChain(field, groupFields))
			{
				CellFormula parent = this.GetParentGroupField(field, groupField);
				result.AddRange(this.CreateDiscreteBindingsFor(field, parent, groupField));
			}
			return result;
		}

		/// <summary>
		/// Follows ColumnIndex links from the base field through its group fields. The visited set
		/// stops a loop. Any group fields off the chain follow in list order. The sequence is lazy
		/// and is evaluated while the caller iterates.
		/// </summary>
		private static IEnumerable<CellFormula> EnumerateGroupChain(CellFormula field, List<CellFormula> groupFields)
		{
			Dictionary<int, CellFormula> byIndex = groupFields.ToDictionary((CellFormula f) => f.Index);
			HashSet<int> visited = new HashSet<int>();
			int next = field.Shared != null ? field.Shared.ColumnIndex : -1;
			CellFormula current;
			while (next >= 0 && byIndex.TryGetValue(next, out current) && visited.Add(next))
			{
				yield return current;
				next = current.Shared.ColumnIndex;
			}
			foreach (CellFormula groupField in groupFields)
			{
				if (visited.Add(groupField.Index))
				{
					yield return groupField;
				}
			}
		}

		/// <summary>
		/// The parent is the field whose ColumnIndex points at groupField, with the base field
		/// checked first. When no field points at it, the base field is returned.
		/// </summary>
		private CellFormula GetParentGroupField(CellFormula field, CellFormula groupField)
		{
			LookupOptions range = field.Shared;
			if (range != null && range.ColumnIndex == groupField.Index)
			{
				return field;
			}
			foreach (CellFormula candidate in this.Fields)
			{
				LookupOptions range2 = candidate.Shared;
				if (range2 != null && range2.ColumnIndex == groupField.Index)
				{
					return candidate;
				}
			}
			return field;
		}

		/// <summary>
		/// Emits one text list binding per non-empty entry. Under the base field, the values are
		/// the member item texts, and a lone self-named entry is skipped. For example, map
		/// [0,0,1,2] with entries Group1, C, D yields a single Group1 binding of A and B. Under a
		/// parent group, the values are the distinct parent entries the members fall in. An entry
		/// that equals exactly one same-named parent entry is skipped. A map whose length differs
		/// from the item count yields nothing.
		/// </summary>
		private List<StateBinding> CreateDiscreteBindingsFor(CellFormula field, CellFormula parent, CellFormula groupField)
		{
			List<StateBinding> result = new List<StateBinding>();
			LookupOptions group = groupField.Shared;
			if (group.ColumnIndexes.Count != field.Items.Count)
			{
				return result;
			}
			int count = group.Values.Count;
			int[] sizes = new int[count];
			List<int>[] members = new List<int>[count];
			for (int i = 0; i < group.ColumnIndexes.Count; i++)
			{
				int groupIndex = group.ColumnIndexes[i];
				if (groupIndex >= 0 && groupIndex < count)
				{
					sizes[groupIndex]++;
					if (members[groupIndex] == null)
					{
						members[groupIndex] = new List<int>();
					}
					members[groupIndex].Add(i);
				}
			}
			for (int j = 0; j < count; j++)
			{
				List<int> positions = members[j];
				if (positions != null)
				{
					List<string> values = new List<string>();
					string caption = Convert.ToString(group.Values[j].Value, ConverterSettings.Invariant);
					if (parent.Index == field.Index)
					{
						foreach (int position in positions)
						{
							if (!(sizes[j] == 1 && string.Equals(this.GetSharedItemText(field, position), caption, StringComparison.OrdinalIgnoreCase)))
							{
								values.Add(this.GetSharedItemText(field, position));
							}
						}
					}
					else
					{
						LookupOptions parentGroup = parent.Shared;
						HashSet<int> parentItems = new HashSet<int>();
						foreach (int position2 in positions)
						{
							parentItems.Add(parentGroup.ColumnIndexes[position2]);
						}
						if (parentItems.Count == 1)
						{
							int only = parentItems.First();
							if (string.Equals(Convert.ToString(parentGroup.Values[only].Value, ConverterSettings.Invariant), caption, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
						}
						foreach (int item in parentItems.OrderBy((int value) => value))
						{
							values.Add(Convert.ToString(parentGroup.Values[item].Value, ConverterSettings.Invariant));
						}
					}
					if (values.Count != 0)
					{
						StateBinding binding = new TextListState(values, caption, true).CreateBinding(field.Text);
						binding.DisplayName = parent.Text;
						binding.Labels[CalcAnchor.Range] = groupField.Text;
						result.Add(binding);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Marks the inactive fields that name fieldIndex as base. It clears the field's own Shared
		/// when the field is grouped in place or chains to a removed field, then compacts the list.
		/// Kept fields are renumbered with SetIndex, and map records old to new index, with -1 for
		/// removed fields. For example, fields 0 to 3 where 2 and 3 are removed give map
		/// [0,1,-1,-1]. Every index-based reference is then renumbered through the map.
		/// </summary>
		private void RemoveGroupFields(int fieldIndex)
		{
			bool[] remove = new bool[this.Fields.Count];
			for (int i = 0; i < this.Fields.Count; i++)
			{
				LookupOptions range = this.Fields[i].Shared;
				if (i != fieldIndex && !this.Fields[i].IsActive && range != null && range.TopCount == fieldIndex)
				{
					remove[i] = true;
				}
			}
			LookupOptions own = this.Fields[fieldIndex].Shared;
			if (own != null && (own.TopCount == fieldIndex || (own.ColumnIndex >= 0 && remove[own.ColumnIndex])))
			{
				this.Fields[fieldIndex].Shared = null;
			}
			int[] map = new int[this.Fields.Count];
			List<CellFormula> kept = new List<CellFormula>();
			for (int j = 0; j < this.Fields.Count; j++)
			{
				if (remove[j])
				{
					map[j] = -1;
				}
				else
				{
					map[j] = kept.Count;
					this.Fields[j].SetIndex(kept.Count);
					kept.Add(this.Fields[j]);
				}
			}
			this.Fields = kept;
			this.RemapGroupReferences(map);
			this.RemapItemGroups(map);
			this.RemapTextFormats(map);
		}

		/// <summary>
		/// A pointer to a removed field becomes -1 through the map.
		/// </summary>
		private void RemapGroupReferences(int[] map)
		{
			foreach (CellFormula field in this.Fields)
			{
				if (field.Shared != null)
				{
					if (field.Shared.TopCount >= 0)
					{
						field.Shared.TopCount = map[field.Shared.TopCount];
					}
					if (field.Shared.ColumnIndex >= 0)
					{
						field.Shared.ColumnIndex = map[field.Shared.ColumnIndex];
					}
				}
			}
		}

		/// <summary>
		/// Item-group entries of removed fields are dropped and the rest re-keyed. Each rule's
		/// Priority is treated as a field index and renumbered the same way.
		/// </summary>
		private void RemapItemGroups(int[] map)
		{
			if (this.ItemGroups.Count > 0)
			{
				List<KeyValuePair<int, List<KeyValuePair<int, CellValue2>>>> entries = this.ItemGroups.ToList();
				this.ItemGroups.Clear();
				foreach (KeyValuePair<int, List<KeyValuePair<int, CellValue2>>> entry in entries)
				{
					int index = map[entry.Key];
					if (index >= 0)
					{
						this.ItemGroups[index] = entry.Value;
					}
				}
			}
			foreach (FilterRule rule in this.calculatedItems)
			{
				if (rule.Priority >= 0)
				{
					rule.Priority = map[rule.Priority];
				}
			}
		}

		/// <summary>
		/// Indexes of removed or out-of-range fields are deleted and the rest renumbered, walking
		/// backwards so RemoveAt does not skip entries. Segments are cleared whenever present.
		/// </summary>
		private void RemapTextFormats(int[] map)
		{
			foreach (TextFormatOptions format in this.TextFormats)
			{
				for (int i = format.Indexes.Count - 1; i >= 0; i--)
				{
					int index = format.Indexes[i];
					if (index < 0 || index >= map.Length || map[index] < 0)
					{
						format.Indexes.RemoveAt(i);
					}
					else
					{
						format.Indexes[i] = map[index];
					}
				}
				if (format.Segments.Count > 0)
				{
					format.Segments.Clear();
				}
			}
		}

		/// <summary>
		/// Matches case-insensitively and returns the first match, or -1.
		/// </summary>
		private int FindFieldIndex(string name)
		{
			return this.Fields.FindIndex((CellFormula field) => string.Equals(field.Text, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The field's IsAbsolute flag must be set, and every item must be of kind D or M.
		/// </summary>
		private void EnsureDateField(CellFormula field)
		{
			if (!field.IsAbsolute)
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupOnlyDateField(this.GetCulture()));
			}
			if (!IsDateOnlyField(field))
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupDateFieldMustBeDateOnly(this.GetCulture()));
			}
		}

		private static bool IsDateOnlyField(CellFormula field)
		{
			if (!field.IsAbsolute)
			{
				return false;
			}
			foreach (CellValue2 entry in field.Items)
			{
				if (entry.Kind != PivotAxisCode.D && entry.Kind != PivotAxisCode.M)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Either the IsWrapped or the IsRelative flag must be set, and every item must be of kind
		/// N or M.
		/// </summary>
		private void EnsureNumericField(CellFormula field)
		{
			if (!field.IsWrapped && !field.IsRelative)
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupOnlyNumericField(this.GetCulture()));
			}
			if (!this.IsNumericOnlyField(field))
			{
				throw new NotSupportedException(ResourceStrings.ExceptionPivotGroupNumericFieldMustBeNumericOnly(this.GetCulture()));
			}
		}

		private bool IsNumericOnlyField(CellFormula field)
		{
			if (!field.IsWrapped && !field.IsRelative)
			{
				return false;
			}
			foreach (CellValue2 entry in field.Items)
			{
				if (entry.Kind != PivotAxisCode.N && entry.Kind != PivotAxisCode.M)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Items are matched by their displayed text, case-insensitively. When two items show the
		/// same text, the first wins. A null or unknown value throws, and repeated values collapse
		/// in the set.
		/// </summary>
		private HashSet<int> GetItemIndexes(CellFormula field, IList<string> values)
		{
			Dictionary<string, int> lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < field.Items.Count; i++)
			{
				string text = this.GetSharedItemText(field, i);
				if (text != null && !lookup.ContainsKey(text))
				{
					lookup.Add(text, i);
				}
			}
			HashSet<int> result = new HashSet<int>();
			foreach (string value in values)
			{
				int index;
				if (value == null || !lookup.TryGetValue(value, out index))
				{
					throw new ArgumentException(ResourceStrings.ExceptionPivotGroupDiscreteItemNotFound(this.GetCulture()));
				}
				result.Add(index);
			}
			return result;
		}

		/// <summary>
		/// With a sheet, the text is formatted from EffectiveItems through GetItemText. Without
		/// one, the raw Items value is converted with invariant culture.
		/// </summary>
		private string GetSharedItemText(CellFormula field, int index)
		{
			if (this.Sheet != null)
			{
				return this.GetItemText(field, index);
			}
			object value = field.Items[index].Value;
			if (value != null)
			{
				return Convert.ToString(value, ConverterSettings.Invariant);
			}
			return null;
		}

		/// <summary>
		/// Appends 1, 2, and so on to the unchanged base name until no field matches
		/// case-insensitively. For example, a taken Region2 becomes Region21.
		/// </summary>
		private string MakeUniqueFieldName(string name)
		{
			string candidate = name;
			int suffix = 1;
			while (this.Fields.Any((CellFormula field) => string.Equals(field.Text, candidate, StringComparison.OrdinalIgnoreCase)))
			{
				candidate = name + suffix.ToString(ConverterSettings.Invariant);
				suffix++;
			}
			return candidate;
		}

		/// <summary>
		/// For example, unit Months and field OrderDate give "Months (OrderDate)".
		/// </summary>
		private static string GetDateGroupFieldName(CalcAnchor unit, string name)
		{
			return unit.ToString() + " (" + name + ")";
		}

		private void EnsureCaptionUnique(CellFormula field, string caption)
		{
			HashSet<string> captions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < field.Items.Count; i++)
			{
				string text = this.GetSharedItemText(field, i);
				if (text != null)
				{
					captions.Add(text);
				}
			}
			if (captions.Contains(caption))
			{
				throw new InvalidOperationException("Pivot item caption already exists.");
			}
		}

		/// <summary>
		/// Returns the requested units in fine-to-coarse order, dropping duplicates and unknown
		/// values. A null, empty or fully unknown list throws.
		/// </summary>
		private List<CalcAnchor> NormalizeDateUnits(IList<CalcAnchor> units)
		{
			if (units == null || units.Count == 0)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupAtLeastOneDateUnitRequired(this.GetCulture()));
			}
			List<CalcAnchor> result = new List<CalcAnchor>();
			foreach (CalcAnchor unit in DateUnitOrder)
			{
				if (units.Contains(unit))
				{
					result.Add(unit);
				}
			}
			if (result.Count == 0)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupAtLeastOneDateUnitRequired(this.GetCulture()));
			}
			return result;
		}

		/// <summary>
		/// Rounds up so a partial last interval still gets an item. For example, 0 to 100 in steps
		/// of 30 gives ceil(3.33) = 4. Counts above PivotCalculations.MaxRowCount throw.
		/// </summary>
		private int GetGroupCount(double start, double end, double step)
		{
			double count = Math.Ceiling((end - start) / step);
			if (count > PivotCalculations.MaxRowCount)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotGroupIntervalCreatesTooManyPivotItems(this.GetCulture()));
			}
			return (int)count;
		}

		/// <summary>
		/// For whole-number ranges, one is subtracted so adjacent labels do not overlap, for
		/// example 0-24 then 25-49. Fractional ranges share their boundary value.
		/// </summary>
		private static double GetGroupEnd(double start, double step, int index, bool integral)
		{
			double end = start + step * (index + 1);
			if (!integral)
			{
				return end;
			}
			return end - 1d;
		}

		/// <summary>
		/// The bounds, the step and every numeric item must be whole within tolerance. Otherwise
		/// labels keep the raw interval ends.
		/// </summary>
		private static bool IsIntegerRange(CellFormula field, double start, double end, double step)
		{
			if (!IsInteger(start) || !IsInteger(end) || !IsInteger(step))
			{
				return false;
			}
			foreach (CellValue2 entry in field.Items)
			{
				if (entry.Kind == PivotAxisCode.N && !IsInteger(entry.NumberValue))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsInteger(double value)
		{
			return NearlyEqual(value, Math.Round(value));
		}

		/// <summary>
		/// The tolerance is relative, 1e-10 times the larger magnitude, but never below 1e-10
		/// absolute, so values near zero compare sensibly.
		/// </summary>
		private static bool NearlyEqual(double left, double right)
		{
			double tolerance = 1e-10 * Math.Max(1d, Math.Max(Math.Abs(left), Math.Abs(right)));
			return Math.Abs(left - right) <= tolerance;
		}

		private static string FormatNumber(double value)
		{
			// The round-trip format with invariant culture keeps labels exact and free of culture
			// separators, so 0.1 prints as "0.1".
			return value.ToString("R", ConverterSettings.Invariant);
		}

		private static CellValue2 CreateTextItem(string text)
		{
			return new CellValue2 { Kind = PivotAxisCode.S, StringValue = text };
		}

		private CultureInfo GetCulture()
		{
			// Prefers the culture of the sheet's workbook, then that of the table manager's
			// workbook. Without either, it falls back to the thread's current culture.
			ICoreHost host = this.Sheet == null ? this.tableManager?.Workbook : this.Sheet.Workbook;
			if (host != null && host.Culture != null)
			{
				return host.Culture.ch;
			}
			return CultureInfo.CurrentCulture;
		}

		public void Refresh()
		{
			this.BuildResult();
		}

		/// <summary>
		/// Full refresh. Groups are first captured as bindings and sorted, before the old fields
		/// are discarded. Dirty field indexes are recorded, and the fields and row cache are
		/// cleared. The fields are rebuilt from the source range with the old fields passed in.
		/// Hidden fields are re-added with fresh indexes, then item groups and bindings are
		/// replayed and the rich-data store updated. Returns the groupings that could not be
		/// replayed.
		/// </summary>
		internal List<QualifiedName> BuildResult()
		{
			if (!this.EnableRefresh)
			{
				throw new InvalidOperationException(ResourceStrings.PivotRefreshDisabled(this.GetCulture()));
			}
			// The source range must have at least two rows.
			if (this.CacheType.RowCount < 2)
			{
				throw new ArgumentException(ResourceStrings.ExceptionPivotInvalidRangeWhenAdd(this.GetCulture()));
			}
			if (this.Sheet == null)
			{
				throw new InvalidOperationException(string.Format(ResourceStrings.PivotSourceSheetNotFound(this.GetCulture()), this.SheetName));
			}
			this.CaptureExistingGroups();
			this.SortFilters();
			// ChangedFieldIndexes is filled here and cleared at the end, so it holds the dirty
			// indexes only during this call.
			for (int i = 0; i < this.Fields.Count; i++)
			{
				if (this.Fields[i].IsDirty)
				{
					this.ChangedFieldIndexes.Add(i);
				}
			}
			List<CellFormula> previousFields = new List<CellFormula>(this.Fields);
			this.Fields.Clear();
			this.dataManagerCache = new IndexGroups();
			// The table is looked up again so a table that moved or resized since the last refresh
			// is read at its current range.
			if (this.TableName != null)
			{
				this.LoadTableInfo();
			}
			PivotCalculations.BuildCacheFields(this.Sheet, this.CacheType, this, previousFields);
			foreach (CellFormula hiddenField in this.HiddenFields)
			{
				hiddenField.SetIndex(this.Fields.Count);
				hiddenField.Reset();
				this.Fields.Add(hiddenField);
			}
			this.ApplyItemGroups();
			List<QualifiedName> result = this.ReapplyFilters();
			this.UpdateRichData();
			// The refresh time is stored as an OLE Automation date number.
			this.RefreshedDate = DateTimeConverter.ToOADate(DateTime.Now);
			this.ChangedFieldIndexes.Clear();
			return result;
		}

		/// <summary>
		/// Only when some item of some field holds a Reference does the store get its header, a
		/// braced uppercase GUID id created once, and a copy of the row groups. RichDataId takes
		/// that id only if it is still null.
		/// </summary>
		internal void UpdateRichData()
		{
			bool hasRichData = false;
			foreach (CellFormula field in this.Fields)
			{
				foreach (CellValue2 entry in field.Items)
				{
					if (entry.Reference != null)
					{
						hasRichData = true;
						break;
					}
				}
				if (hasRichData)
				{
					break;
				}
			}
			if (hasRichData)
			{
				PrintSettings store = this.RichDataStore;
				store.Header = "RichData";
				if (store.Footer2 == null)
				{
					store.Footer2 = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
				}
				if (this.RichDataId == null)
				{
					this.RichDataId = store.Footer2;
				}
				if (this.dataManagerCache != null)
				{
					store.Groups2 = this.dataManagerCache.Copy();
				}
			}
		}

		/// <summary>
		/// Starts from a shallow MemberwiseClone, then gives the clone its own copies of the listed
		/// members. Fields are re-pointed at the clone. cacheId is reset to 0 so the clone draws a
		/// new id from the new manager on first read. Members not copied here, such as
		/// renderResult, table, fieldNames and itemTexts, stay shared with the source through the
		/// shallow copy.
		/// </summary>
		public PivotTable2 Clone(TableManager manager)
		{
			PivotTable2 clone = (PivotTable2)this.MemberwiseClone();
			clone.tableManager = manager;
			clone.cacheId = 0;
			if (this.Colors != null)
			{
				clone.Colors = this.Colors.Clone();
			}
			if (this.bi != null)
			{
				clone.bi = this.bi.Copy();
			}
			if (this.Definitions != null)
			{
				clone.Definitions = this.Definitions.Clone();
			}
			if (this.Fields != null)
			{
				clone.Fields = new List<CellFormula>();
				foreach (CellFormula field in this.Fields)
				{
					CellFormula copy = field.Clone();
					copy.Sheet = clone;
					clone.Fields.Add(copy);
				}
			}
			if (this.ChangedFieldIndexes != null)
			{
				clone.ChangedFieldIndexes = new List<int>(this.ChangedFieldIndexes);
			}
			if (this.filters != null)
			{
				clone.filters = new List<StateBinding>();
				foreach (StateBinding filter in this.filters)
				{
					clone.filters.Add(filter.Clone());
				}
			}
			if (this.TextFormats != null)
			{
				clone.TextFormats = new List<TextFormatOptions>();
				foreach (TextFormatOptions format in this.TextFormats)
				{
					clone.TextFormats.Add(format.Clone());
				}
			}
			if (this.Styles != null)
			{
				clone.Styles = new List<StyleDefinition2>();
				foreach (StyleDefinition2 style in this.Styles)
				{
					clone.Styles.Add(style.Clone());
				}
			}
			if (this.Conditions != null)
			{
				clone.Conditions = this.Conditions.Clone();
			}
			if (this.calculatedItems != null)
			{
				clone.calculatedItems = new List<FilterRule>();
				foreach (FilterRule rule in this.calculatedItems)
				{
					clone.calculatedItems.Add(rule.Clone());
				}
			}
			if (this.Validations != null)
			{
				clone.Validations = new List<DataValidation2>();
				foreach (DataValidation2 validation in this.Validations)
				{
					clone.Validations.Add(validation.Clone());
				}
			}
			if (this.Hyperlinks != null)
			{
				clone.Hyperlinks = new List<HyperlinkInfo>();
				foreach (HyperlinkInfo hyperlink in this.Hyperlinks)
				{
					clone.Hyperlinks.Add(hyperlink.Clone());
				}
			}
			if (this.Comments != null)
			{
				clone.Comments = new List<CommentInfo>();
				foreach (CommentInfo comment in this.Comments)
				{
					clone.Comments.Add(comment.Clone());
				}
			}
			if (this.PrintRanges != null)
			{
				clone.PrintRanges = new List<PrintRange>();
				foreach (PrintRange printRange in this.PrintRanges)
				{
					clone.PrintRanges.Add(printRange.Clone());
				}
			}
			if (this.dataManagerCache != null)
			{
				clone.dataManagerCache = this.dataManagerCache.Copy();
			}
			if (this.ExtensionNames != null)
			{
				clone.ExtensionNames = new List<string>(this.ExtensionNames);
			}
			return clone;
		}

		/// <summary>
		/// Name uniqueness is checked with an ordinal, case-sensitive comparison. The new field is
		/// inactive and carries the formula as its Name. It goes into both Fields and HiddenFields,
		/// which lets it survive BuildResult.
		/// </summary>
		public void AddField(string name, string formula)
		{
			if (this.Fields.FindIndex((CellFormula field) => field.Text.Equals(name)) != -1)
			{
				throw new ArgumentException(ResourceStrings.PivotFieldNameExist(this.GetCulture()) + name);
			}
			CellFormula newField = new CellFormula(this, this.Fields.Count) { Name = formula, Text = name, IsActive = false };
			this.Fields.Add(newField);
			this.HiddenFields.Add(newField);
		}

		/// <summary>
		/// Appends a volatile text item to the field's EffectiveItems and records it in ItemGroups
		/// under its index. It then builds a rule targeting exactly that field and item. Discrete
		/// groups whose map ends just before the new item gain a self-named entry for it. Duplicate
		/// names are compared case-insensitively against the displayed text of the field's existing
		/// calculated items.
		/// </summary>
		public void AddCalculatedItem(string name, string formula, int fieldIndex)
		{
			if (!this.ItemGroups.ContainsKey(fieldIndex))
			{
				this.ItemGroups.Add(fieldIndex, new List<KeyValuePair<int, CellValue2>>());
			}
			if (this.ItemGroups[fieldIndex].FindIndex((KeyValuePair<int, CellValue2> entry) => string.Equals(this.GetItemText(this.Fields[fieldIndex], entry.Key), name, StringComparison.OrdinalIgnoreCase)) != -1)
			{
				throw new ArgumentException(ResourceStrings.ExceptionCalcItemExist(this.GetCulture()) + name);
			}
			CellValue2 item = new CellValue2 { Kind = PivotAxisCode.S, StringValue = name, IsVolatile = true };
			int itemIndex = this.Fields[fieldIndex].EffectiveItems.Count;
			this.Fields[fieldIndex].EffectiveItems.Add(item);
			this.ItemGroups[fieldIndex].Add(new KeyValuePair<int, CellValue2>(itemIndex, item));
			FilterRule rule = new FilterRule(this);
			rule.RawExpression = formula;
			RuleOptions options = new RuleOptions();
			rule.Options = options;
			options.IsEnabled = true;
			options.IsPercent = true;
			options.IsStopOnTrue = false;
			options.Rank = 0;
			RuleItem ruleItem = new RuleItem();
			ruleItem.Index = fieldIndex;
			ruleItem.Targets = new List<int> { itemIndex };
			options.Items.Add(ruleItem);
			this.AppendGroupItem(fieldIndex, itemIndex, name);
			this.calculatedItems.Add(rule);
			this.isDirty = true;
		}

		public void RemoveField(string name)
		{
			// Both lists are searched by exact, case-sensitive name. Indexes of the remaining
			// fields are left as they are.
			int hiddenIndex = this.HiddenFields.FindIndex((CellFormula field) => field.Text == name);
			int index = this.Fields.FindIndex((CellFormula field) => field.Text == name);
			if (hiddenIndex >= 0)
			{
				this.HiddenFields.RemoveAt(hiddenIndex);
			}
			if (index >= 0)
			{
				this.Fields.RemoveAt(index);
			}
		}

		/// <summary>
		/// Removes the item, its position in each discrete map of the field, and its ItemGroups
		/// entry. Later item-group entries shift down by one, so an entry at 5 moves to 4 after
		/// removing 3. Rules targeting the removed item are dropped, and targets of later items in
		/// the other rules are shifted the same way.
		/// </summary>
		internal void RemoveItem(int fieldIndex, int itemIndex)
		{
			CellValue2 item = this.Fields[fieldIndex].EffectiveItems[itemIndex];
			this.Fields[fieldIndex].EffectiveItems.Remove(item);
			this.RemoveGroupPosition(fieldIndex, itemIndex);
			this.ItemGroups[fieldIndex].Remove(new KeyValuePair<int, CellValue2>(itemIndex, item));
			List<KeyValuePair<int, CellValue2>> shifted = new List<KeyValuePair<int, CellValue2>>();
			foreach (KeyValuePair<int, CellValue2> entry in this.ItemGroups[fieldIndex])
			{
				if (entry.Key > itemIndex)
				{
					shifted.Add(entry);
				}
			}
			foreach (KeyValuePair<int, CellValue2> entry2 in shifted)
			{
				this.ItemGroups[fieldIndex].Remove(entry2);
				this.ItemGroups[fieldIndex].Add(new KeyValuePair<int, CellValue2>(entry2.Key - 1, entry2.Value));
			}
			List<FilterRule> removed = new List<FilterRule>();
			foreach (FilterRule rule in this.calculatedItems)
			{
				if (rule.Options.Items != null && rule.Options.Items.Count != 0)
				{
					foreach (RuleItem ruleItem in rule.Options.Items)
					{
						if (ruleItem != null && ruleItem.Index == fieldIndex)
						{
							if (ruleItem.Targets.Contains(itemIndex))
							{
								removed.Add(rule);
								// Leaves only the loop over this rule's items. The rule is already
								// marked for removal, so its targets need no shifting.
								break;
							}
							for (int i = 0; i < ruleItem.Targets.Count; i++)
							{
								int target = ruleItem.Targets[i];
								if (target > itemIndex)
								{
									ruleItem.Targets[i] = target - 1;
								}
							}
						}
					}
				}
			}
			foreach (FilterRule rule2 in removed)
			{
				this.calculatedItems.Remove(rule2);
			}
			this.isDirty = true;
		}

		/// <summary>
		/// Only discrete groups whose map covers exactly the items before the new one are extended.
		/// Their map length equals itemIndex. The new item gets its own self-named entry.
		/// </summary>
		private void AppendGroupItem(int fieldIndex, int itemIndex, string caption)
		{
			foreach (CellFormula field in this.Fields)
			{
				LookupOptions range = field.Shared;
				if (!field.IsActive && range != null && range.TopCount == fieldIndex && range.ColumnIndexes.Count != 0 && range.ColumnIndexes.Count == itemIndex)
				{
					int index = range.Values.Count;
					CellValue2 item = CreateTextItem(caption);
					range.Values.Add(item);
					range.ColumnIndexes.Add(index);
				}
			}
		}

		/// <summary>
		/// Drops the item's position from each discrete map of the field, then compacts away
		/// entries that no longer have members.
		/// </summary>
		private void RemoveGroupPosition(int fieldIndex, int itemIndex)
		{
			foreach (CellFormula field in this.Fields)
			{
				LookupOptions range = field.Shared;
				if (!field.IsActive && range != null && range.TopCount == fieldIndex && range.ColumnIndexes.Count != 0 && itemIndex >= 0 && itemIndex < range.ColumnIndexes.Count)
				{
					range.ColumnIndexes.RemoveAt(itemIndex);
					CompactGroupItems(range);
				}
			}
		}

		internal List<string> FieldNames
		{
			get
			{
				// The cached list is rebuilt only when its length differs from the field count.
				if (this.fieldNames.Count != this.Fields.Count)
				{
					this.fieldNames.Clear();
					foreach (CellFormula @field in this.Fields)
					{
						this.fieldNames.Add(@field.Text);
					}
				}
				return this.fieldNames;
			}
		}

		internal Dictionary<string, List<string>> ItemTexts
		{
			get
			{
				// Rebuilt when empty or after a change set isDirty. Each field's item texts are
				// keyed by the field's name. Reading clears isDirty.
				if (this.itemTexts.Count == 0 || this.isDirty)
				{
					this.itemTexts.Clear();
					foreach (CellFormula @field in this.Fields)
					{
						List<string> list = new List<string>();
						for (int j = 0; j < @field.EffectiveItems.Count; j++)
						{
							list.Add(this.GetItemText(@field, j));
						}
						this.itemTexts.Add(@field.Text, list);
					}
				}
				this.isDirty = false;
				return this.itemTexts;
			}
		}

		/// <summary>
		/// Dates become OLE Automation numbers and durations become fractional days before
		/// formatting, so 12 hours formats as 0.5. A positive Length is used as the style index,
		/// otherwise style 0. A null value gives null.
		/// </summary>
		internal string GetItemText(CellFormula field, int index)
		{
			object value = field.EffectiveItems[index].Value;
			if (value is DateTime)
			{
				DateTime dateTime = (DateTime)value;
				value = DateTimeConverter.ToOADate(dateTime);
			}
			else if (value is TimeSpan)
			{
				TimeSpan timeSpan = (TimeSpan)value;
				value = timeSpan.TotalDays;
			}
			if (value != null)
			{
				if (field.Length > 0)
				{
					return ((Worksheet2)this.Sheet).FormatWithStyleIndex(field.Length, value);
				}
				return ((Worksheet2)this.Sheet).FormatWithStyleIndex(0, value);
			}
			return null;
		}

		internal void ResolveIntegerDependencies()
		{
			Dictionary<int, List<int>> dependencyGraph = this.BuildFieldDependencies();
			this.ResolveOrder<int>(dependencyGraph);
		}

		internal void ResolveCalculatedDependencies()
		{
			Dictionary<FormulaPart, List<FormulaPart>> dependencyGraph = this.BuildItemDependencies();
			this.ResolveOrder<FormulaPart>(dependencyGraph);
		}

		/// <summary>
		/// Repeatedly removes the nodes that have no dependencies left and deletes them from the
		/// remaining lists. A round that finds none means a cycle, which throws. For example,
		/// {A:[B], B:[]} removes B, then A. The graph and its lists are consumed in place, and no
		/// order is returned.
		/// </summary>
		internal void ResolveOrder<T>(Dictionary<T, List<T>> dependencyGraph)
		{
			while (dependencyGraph.Count > 0)
			{
				List<T> source = new List<T>();
				foreach (KeyValuePair<T, List<T>> keyValuePair in dependencyGraph)
				{
					if (keyValuePair.Value == null || keyValuePair.Value.Count == 0)
					{
						source.Add(keyValuePair.Key);
					}
				}
				if (source.Count == 0)
				{
					throw new ArgumentException(ResourceStrings.PivotCircularReference(this.GetCulture()));
				}
				using (List<T>.Enumerator enumerator = source.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						T node = enumerator.Current;
						dependencyGraph.Remove(node);
						foreach (KeyValuePair<T, List<T>> keyValuePair2 in dependencyGraph)
						{
							keyValuePair2.Value.RemoveAll((T neighbor) => neighbor.Equals(node));
						}
					}
				}
			}
		}

		/// <summary>
		/// Fields with a formula name depend on the indexes of the fields their formula references.
		/// Plain fields depend on nothing.
		/// </summary>
		private Dictionary<int, List<int>> BuildFieldDependencies()
		{
			Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
			foreach (CellFormula field in this.Fields)
			{
				if (field.HasName)
				{
					this.EnsureFieldFormula(field);
					List<int> value = field.LookupIndex.Values.ToList();
					dictionary.Add(field.Index, value);
				}
				else
				{
					dictionary.Add(field.Index, new List<int>());
				}
			}
			return dictionary;
		}

		/// <summary>
		/// One node per field and item position. A volatile item depends on the parts referenced by
		/// the formula of its last matching rule.
		/// </summary>
		private Dictionary<FormulaPart, List<FormulaPart>> BuildItemDependencies()
		{
			Dictionary<FormulaPart, List<FormulaPart>> dictionary = new Dictionary<FormulaPart, List<FormulaPart>>();
			for (int i = 0; i < this.Fields.Count; i++)
			{
				CellFormula field = this.Fields[i];
				for (int j = 0; j < field.EffectiveItems.Count; j++)
				{
					CellValue2 item = field.EffectiveItems[j];
					FormulaPart key = new FormulaPart(i, j);
					if (item.IsVolatile)
					{
						List<FormulaPart> list = new List<FormulaPart>
						{
							key
						};
						FilterRule rule = this.GetLastMatchingItem(list);
						this.EnsureCalculatedFormula(rule);
						List<FormulaPart> value = rule.Conditions;
						dictionary.Add(key, value);
					}
					else
					{
						dictionary.Add(key, new List<FormulaPart>());
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Evaluates the formula only while Value or LookupIndex is missing, then caches both.
		/// Formula errors are rethrown with the field's name.
		/// </summary>
		internal void EnsureFieldFormula(CellFormula field)
		{
			if (field.Value == null || field.LookupIndex == null)
			{
				string formula = field.Name;
				try
				{
					field.Value = this.Sheet.GetValue(formula);
				}
				catch (InvalidFormulaException inner)
				{
					throw new InvalidFormulaException($"The pivot cache's field {field.Text} is invalid! [{inner.Message}]");
				}
				field.LookupIndex = this.GetFieldReferences(formula);
			}
		}

		/// <summary>
		/// Evaluates only while the cached value or conditions are missing. The referenced parts
		/// are kept as Conditions for dependency resolution.
		/// </summary>
		internal void EnsureCalculatedFormula(FilterRule rule)
		{
			if (rule.CachedValue == null || rule.Conditions == null || rule.Conditions.Count == 0)
			{
				string formula = rule.RawExpression;
				try
				{
					rule.CachedValue = this.Sheet.Evaluate3(formula, 0, 0, false);
				}
				catch (InvalidFormulaException inner)
				{
					throw new InvalidFormulaException("The pivot caculated item's formula is invalid! " + inner.Message);
				}
				rule.Conditions = this.GetItemReferences(formula);
			}
		}

		/// <summary>
		/// Each distinct name is recorded once with its field index, or -1 when no field has that
		/// name.
		/// </summary>
		private Dictionary<string, int> GetFieldReferences(string formula)
		{
			List<string> list = this.Sheet.GetNames(formula);
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			foreach (string text in list)
			{
				if (!dictionary.ContainsKey(text))
				{
					int value = this.FindFieldCacheIndex(text);
					dictionary.Add(text, value);
				}
			}
			return dictionary;
		}

		private int FindFieldCacheIndex(string item)
		{
			CellFormula found = this.Fields.Find((CellFormula field) => string.Equals(field.Text, item, StringComparison.OrdinalIgnoreCase));
			if (found != null)
			{
				return found.Index;
			}
			return -1;
		}

		private List<FormulaPart> GetItemReferences(string formula)
		{
			List<KeyValuePair<string, string>> list = this.Sheet.GetNameValuePairs(formula);
			List<FormulaPart> list2 = new List<FormulaPart>();
			foreach (KeyValuePair<string, string> reference in list)
			{
				FormulaPart item = this.ResolveItemReference(reference);
				if (item != null)
				{
					list2.Add(item);
				}
			}
			return list2;
		}

		/// <summary>
		/// The field is matched by name and the item by its value's text, both case-insensitively.
		/// Returns null when either is not found, and GetItemReferences then skips the reference.
		/// </summary>
		private FormulaPart ResolveItemReference(KeyValuePair<string, string> reference)
		{
			FormulaPart result = new FormulaPart(reference.Key, reference.Value);
			CellFormula found = this.Fields.Find((CellFormula field) => string.Equals(field.Text, reference.Key, StringComparison.OrdinalIgnoreCase));
			if (found != null)
			{
				result.FieldIndex = found.Index;
				int num = found.EffectiveItems.FindIndex((CellValue2 item) => item.Value != null && string.Equals(item.Value.ToString(), reference.Value, StringComparison.OrdinalIgnoreCase));
				if (num != -1)
				{
					result.ItemIndex = num;
					return result;
				}
			}
			return null;
		}

		private object tag;

		public bool IsInvalid;

		public int CreatedVersion = 5;

		public bool EnableRefresh = true;

		public bool RefreshOnLoad;

		public int MinRefreshableVersion = 3;

		public int MissingItemsLimit;

		public bool OptimizeMemory;

		public string RefreshedBy;

		/// <summary>
		/// Set by BuildResult as an OLE Automation date number.
		/// </summary>
		public double RefreshedDate;

		public int RefreshedVersion = 5;

		public bool BackgroundQuery;

		public bool SaveData = true;

		public bool UpgradeOnRefresh;

		public bool TupleCache;

		public bool SupportSubquery;

		public bool SupportAdvancedDrill;

		public string RichDataId;

		private IWorksheet2 sheet;

		private TableManager tableManager;

		public int cacheId;

		public bool IsExternal;

		public PivotSourceType SourceType;

		public int ConnectionId;

		public ColorScheme Colors;

		public string DataManagerName;

		public string SourceName;

		public string SourceExpression;

		private string tableName;

		public TableItem table;

		public CellRange? cacheType;

		private string sheetName;

		public DefinitionSet Definitions;

		public string RelationshipId;

		/// <summary>
		/// Grouping bindings replayed by BuildResult. Maintained per field by RebuildFilters and
		/// replaced wholesale by ReapplyFilters.
		/// </summary>
		private List<StateBinding> filters = new List<StateBinding>();


		/// <summary>
		/// Holds the dirty field indexes only while BuildResult runs.
		/// </summary>
		public List<int> ChangedFieldIndexes = new List<int>();

		public List<TextFormatOptions> TextFormats = new List<TextFormatOptions>();

		public List<StyleDefinition2> Styles = new List<StyleDefinition2>();

		public ConditionSet Conditions;

		/// <summary>
		/// Calculated-item rules in creation order. A later entry wins in GetLastMatchingItem.
		/// </summary>
		public List<FilterRule> calculatedItems = new List<FilterRule>();

		public List<DataValidation2> Validations = new List<DataValidation2>();

		public List<HyperlinkInfo> Hyperlinks = new List<HyperlinkInfo>();

		public List<CommentInfo> Comments = new List<CommentInfo>();

		public List<PrintRange> PrintRanges = new List<PrintRange>();

		/// <summary>
		/// Never null on read: an empty IndexGroups is created on first access.
		/// </summary>
		public IndexGroups dataManagerCache { get { return this.ar ?? (this.ar = new IndexGroups()); } set { this.ar = value; } }

		private IndexGroups renderResult;


		public List<string> ExtensionNames = new List<string>();

		/// <summary>
		/// The fine-to-coarse order that NormalizeDateUnits sorts into. AddDateGroupFields walks it
		/// backwards so coarse parts come first.
		/// </summary>
		private static readonly CalcAnchor[] DateUnitOrder = new CalcAnchor[]
		{
			CalcAnchor.Seconds,
			CalcAnchor.Minutes,
			CalcAnchor.Hours,
			CalcAnchor.Days,
			CalcAnchor.Months,
			CalcAnchor.Quarters,
			CalcAnchor.Years
		};

		private readonly List<string> fieldNames = new List<string>();

		private readonly Dictionary<string, List<string>> itemTexts = new Dictionary<string, List<string>>();

		/// <summary>
		/// Set by grouping and calculated-item changes. ItemTexts rebuilds its cache when this is
		/// set and then clears it.
		/// </summary>
		internal bool isDirty;
	}
}
