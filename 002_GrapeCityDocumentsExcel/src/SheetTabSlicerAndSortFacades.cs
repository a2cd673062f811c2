/*
 * Wraps the workbook's internal model objects for sheet tabs, slicer caches, slicers and sort
 * state in the public interfaces, forwarding reads and writes to the model rather than holding
 * copies of the data. Most indexers and enumerators build a new wrapper on each access, so two
 * reads of one entry give distinct objects; sort fields are the exception, cached per data object.
 * A slicer cache finds its slicers through SlicerItemReferences, and each slicer finds its cache
 * again by name, so caches and slicers depend on matching names. The three sort classes keep their
 * settings in different places, but each Apply gathers its sort fields into an array and passes
 * them to the range's ad method.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Reads straight from the model's SheetTabs on every call, so Count and lookups track tabs
	/// added or removed after this collection was made.
	/// </summary>
	internal class SheetTabCollection : ISheetTabs
	{
		private readonly Workbook workbook;

		public SheetTabCollection(Workbook workbook) => this.workbook = workbook;

		public int Count => workbook.Model.SheetTabs.Count;

		public ISheetTab this[int index]
		{
			get
			{
				// An index out of range returns null instead of throwing, so callers must check
				// the result.
				if (index < 0 || index >= workbook.Model.SheetTabs.Count)
					return null;
				return new SheetTab(workbook.Model.SheetTabs[index]);
			}
		}

		public ISheetTab this[string name]
		{
			get
			{
				// Linear scan where the first ordinal case-insensitive match wins, so "Sheet1" and
				// "SHEET1" find the same tab; when nothing matches the result is null.
				foreach (IWorksheet2 item in workbook.Model.SheetTabs)
				{
					if (string.Equals(item.Name, name, System.StringComparison.OrdinalIgnoreCase))
						return new SheetTab(item);
				}
				return null;
			}
		}

		public IEnumerator<ISheetTab> GetEnumerator()
		{
			foreach (IWorksheet2 item in workbook.Model.SheetTabs)
				yield return new SheetTab(item);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Keeps only the workbook and the name map; every read goes through slicerCaches.pv, and each
	/// lookup wraps the model entry in a fresh SlicerCache2.
	/// </summary>
	internal class SlicerCacheCollection : ISlicerCaches
	{
		private readonly GrapeCity.Documents.Excel.Drawing.ISlicerCacheNameMap slicerCaches;
		private readonly IWorkbook workbook;

		public SlicerCacheCollection(IWorkbook workbook, GrapeCity.Documents.Excel.Drawing.ISlicerCacheNameMap slicerCaches)
		{
			this.workbook = workbook;
			this.slicerCaches = slicerCaches;
		}

		public int Count => slicerCaches.pv.Count;

		/// <summary>
		/// The cast to IList gives positional access to the map; the "as SlicerCache3" conversion
		/// leaves the wrapper with a null cache if the entry is another ISlicerCache2 type.
		/// </summary>
		public ISlicerCache this[int index] => new SlicerCache2(this.workbook, (object)((System.Collections.Generic.IList<GrapeCity.Documents.Excel.Drawing.ISlicerCache2>)slicerCaches.pv)[index] as SlicerCache3);

		public ISlicerCache this[string name] => new SlicerCache2(this.workbook, (object)slicerCaches.pv[name] as SlicerCache3);

		/// <summary>
		/// The source decides which model object the cache is built on: a table passes table.f, a
		/// pivot table passes its TableModel.
		/// </summary>
		public ISlicerCache Add(object source, string sourceField,
			string name = null)
		{
			if (source is ITable)
			{
				// The casts expect the concrete TableWrapper and PivotTableImpl types; another
				// implementation of the interfaces throws InvalidCastException here.
				TableWrapper table = (TableWrapper)(ITable)source;
				return new SlicerCache2(this.workbook, (object)((SlicerCacheCollection2)slicerCaches.pv).Add(table.f, sourceField, name) as SlicerCache3);
			}

			if (source is IPivotTable)
			{
				PivotTableImpl pivotTable = (PivotTableImpl)(IPivotTable)source;
				return new SlicerCache2(this.workbook, (object)((SlicerCacheCollection2)slicerCaches.pv).Add(pivotTable.TableModel, sourceField, name) as SlicerCache3);
			}

			// Any other source, null included, is rejected with ArgumentException.
			throw new System.ArgumentException(Resources.LocalizedMessages.ExceptionSlicerInvalidSource);
		}

		/// <summary>
		/// Goes through this[i], so every item yielded is a new wrapper, and Count is read again on
		/// each step.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return (object)this[i];
		}
	}

	/// <summary>
	/// Child collections for items and slicers are created on first use and reused afterwards; the
	/// pivot table list is rebuilt on each read.
	/// </summary>
	internal class SlicerCache2 : ISlicerCache
	{
		private readonly IWorkbook workbook;
		private readonly SlicerCache3 cache;
		private SlicerPivotTableCollection pivotTables;
		private SlicerItemCollection items;
		private SlicerCollection slicers;

		public SlicerCache2(IWorkbook workbook, SlicerCache3 cache)
		{
			this.workbook = workbook;
			this.cache = cache;
		}

		/// <summary>
		/// True only when every item is selected; one unselected item among three makes it false,
		/// and an empty item list counts as cleared.
		/// </summary>
		public bool FilterCleared
		{
			get
			{
				bool cleared = true;
				foreach (SlicerItem2 item in this.cache.ItemList2)
				{
					if (item.IsSelected == false)
					{
						cleared = false;
						break;
					}
				}

				return cleared;
			}
		}

		public bool List
		{
			get
			{
				// True exactly when the cache has a Filter, the same test SortItems uses to pick
				// where the order is stored.
				if (this.cache.Filter != null) return true;
				return false;
			}
		}

		public ITable Table => ((Workbook)workbook).FindTable(this.cache.Table.Id);

		public string Name
		{
			get
			{
				return this.cache.Name;
			}
			// The scan runs over every cache in the store, this one included, with case-sensitive
			// ==, so setting a cache's current name again also throws.
			set
			{
				foreach (GrapeCity.Documents.Excel.Drawing.ISlicerCache2 item in ((SlicerCacheStore)this.cache.Workbook.kf).pv)
				{
					SlicerCache3 other = item as SlicerCache3;
					if (other != null && other.Name == value)
						throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionSlicerDuplicateNameCache + other.Name);
				}

				this.cache.Name = value;
			}
		}

		public ISlicerPivotTables PivotTables
		{
			get
			{
				// Rebuilt on every read because the new collection snapshots cache.Sources, so
				// each read reflects sources added or removed since the last one.
				pivotTables = new SlicerPivotTableCollection(this.cache, this.workbook);
				return pivotTables;
			}
		}

		public ISlicerItems SlicerItems
		{
			get
			{
				// The item wrapper is kept after its first creation, but Model.asj() still runs on
				// every read before it is handed out.
				if (items == null)
				{
					items = new SlicerItemCollection(this.cache);
				}
				((Workbook)workbook).Model.asj();
				return items;
			}
		}

		public ISlicers Slicers
		{
			get
			{
				if(slicers == null)
					slicers = new SlicerCollection(this.workbook, this.cache);
				((Workbook)this.workbook).Model.asj();
				return slicers;
			}
		}

		/// <summary>
		/// The order is kept on Filter when the cache has one and on SortState otherwise; the
		/// getter and setter use the same test.
		/// </summary>
		public SlicerSortOrder SortItems
		{
			get
			{
				if (cache.Filter != null)
					return this.cache.Filter.SortOrder;
				return this.cache.SortState.Order;
			}
			set
			{
				if (this.cache.Filter != null)
				{
					// A change of order reverses the lists already held instead of sorting them
					// again; setting the current value leaves them as they are.
					if (this.cache.Filter.SortOrder != value)
					{
						this.cache.ItemList2.ReverseItems();
						this.cache.Filter.SortOrder = value;
					}
				}
				else
				{
					// Without a filter both the item list and SortState.SortItems are reversed so
					// the two stay in step.
					if(this.cache.SortState.Order != value)
					{
						cache.ItemList2.ReverseItems();
						cache.SortState.SortItems.Reverse();
					}	
					this.cache.SortState.Order = value;
				}
			}
		}

		public string SourceName => this.cache.SourceName;

		public void ClearAllFilters()
		{
			this.cache.ClearSelection();
		}

		/// <summary>
		/// Slicers are deleted from the last index down so each deletion does not shift an index
		/// still to be visited; the cache is removed from the model only after that.
		/// </summary>
		public void Delete()
		{
			if (Slicers.Count > 0)
			{
				for (int i = Slicers.Count - 1; i >= 0; i--)
				{
					Slicers[i].Delete();
				}
			}
			((Workbook)this.workbook).Model.kf.pv.Remove((GrapeCity.Documents.Excel.Drawing.ISlicerCache2)cache);
		}
	}

	/// <summary>
	/// Holds a snapshot taken when it is built; AddPivotTable binds through the cache and does not
	/// change the list, so a fresh read of PivotTables shows the result.
	/// </summary>
	internal class SlicerPivotTableCollection : ISlicerPivotTables
	{
		private readonly System.Collections.Generic.List<IPivotTable> pivotTables;
		private readonly SlicerCache3 cache;

		public SlicerPivotTableCollection(SlicerCache3 cache, IWorkbook workbook)
		{
			this.pivotTables = new System.Collections.Generic.List<IPivotTable>();
			this.cache = cache;
			foreach (SlicerCacheSource source in cache.Sources)
			{
				// One entry per source, found by the source's sheet id and table name.
				IPivotTable pivotTable = ((Workbook)workbook).FindPivotTable(source.SheetId, source.TableName);
				this.pivotTables.Add(pivotTable);
			}
		}
		public IPivotTable this[int index] => pivotTables[index];
		public int Count => pivotTables.Count;

		public void AddPivotTable(IPivotTable pivotTable)
		{
			this.cache.Bind(((PivotTableImpl)pivotTable).TableModel);
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return (System.Collections.IEnumerator)this.pivotTables.GetEnumerator();
		}

		/// <summary>
		/// Removes the pivot table from the snapshot, then builds a source with its sheet id and
		/// name to remove the matching entry from cache.Sources.
		/// </summary>
		public void RemovePivotTable(IPivotTable pivotTable)
		{
			this.pivotTables.Remove(pivotTable);
			SlicerCacheSource source = new SlicerCacheSource();
			source.SheetId = ((PivotTableImpl)pivotTable).TableModel.Host.SheetId;
			source.TableName = pivotTable.Name;
			cache.Sources.Remove(source);
		}
	}

	internal class SlicerItemCollection : ISlicerItems
	{
		private readonly SlicerCache3 cache;

		public SlicerItemCollection(SlicerCache3 cache) => this.cache = cache;

		public int Count => cache.ItemList2.Count;

		public ISlicerItem this[int index]
		{
			get
			{
				// Unlike SheetTabCollection, a bad index throws IndexOutOfRangeException instead
				// of returning null.
				if (index < 0 || index >= cache.ItemList2.Count)
					throw new System.IndexOutOfRangeException();
				return new SlicerItem(cache, cache.ItemList2[index]);
			}
		}

		public ISlicerItem this[string name]
		{
			get
			{
				// A lookup by key that finds nothing also throws IndexOutOfRangeException.
				SlicerItem2 item = cache.ItemList2.GetByKey(name);
				if (item == null)
					throw new System.IndexOutOfRangeException();
				return new SlicerItem(cache, item);
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			foreach (SlicerItem2 item in cache.ItemList2)
				yield return new SlicerItem(cache, item);
		}
	}

	internal class SlicerItem : ISlicerItem
	{
		private readonly SlicerCache3 cache;
		private readonly SlicerItem2 item;

		public SlicerItem(SlicerCache3 cache, SlicerItem2 item)
		{
			this.cache = cache;
			this.item = item;
		}

		public bool Selected
		{
			get
			{
				return this.item.IsSelected;
			}
			// Selection goes through the cache by key rather than being set on the item itself; an
			// item without a key passes null.
			set
			{
				if (this.item.Key != (string)null)
					cache.SetItemSelected(this.item.Key, value);
				else cache.SetItemSelected(null, value);
			}
		}

		public string Value
		{
			get
			{
				// The value shown for an item is its key, null when the item has none.
				if (this.item.Key != (string)null)
					return this.item.Key;
				return null;
			}
		}
	}

	/// <summary>
	/// Each slicer is found through the cache's SlicerItemReferences, and its sheet is looked up by
	/// the TableName of that reference.
	/// </summary>
	internal class SlicerCollection : ISlicers
	{
		private readonly IWorkbook workbook;
		private readonly SlicerCache3 cache;

		public SlicerCollection(IWorkbook workbook, SlicerCache3 cache)
		{
			this.workbook = workbook;
			this.cache = cache;
		}

		public ISlicer this[int index]
		{
			get
			{
				((Workbook)workbook).Model.asj();
				// Model.asj() runs first, as in Count and the name indexer, before the references
				// are read.
				return new Slicer2(workbook.Worksheets[this.cache.SlicerItemReferences[index].TableName], this.cache.SlicerItemReferences[index]);
			}
		}

		public ISlicer this[string name]
		{
			get
			{
				((Workbook)workbook).Model.asj();
				return new Slicer2(workbook.Worksheets[this.cache.SlicerItemReferences[name].TableName],
					this.cache.SlicerItemReferences[name]);
			}
		}

		public int Count
		{
			get
			{
				((Workbook)workbook).Model.asj();
				return cache.SlicerItemReferences.Count;
			}
		}

		/// <summary>
		/// Unlike the indexers and Count, the enumerator does not call Model.asj() before reading
		/// references.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			for (int i = 0; i < cache.SlicerItemReferences.Count; i++)
			{
				IWorksheet sheet = workbook.Worksheets[this.cache.SlicerItemReferences[i].TableName];
				yield return new Slicer2(sheet, this.cache.SlicerItemReferences[i]);
			}
		}

		public ISlicer Add(IWorksheet worksheet, string name, string caption,
			double top, double left, double width, double height)
		{
			// Checks run in a fixed order: null sheet, then negative geometry, then empty name; a
			// top of -1 with an empty name therefore reports the size error. Zero sizes pass.
			if (worksheet == null)
				throw new System.ArgumentException(Resources.LocalizedMessages.ExceptionSlicerNoWorksheet);
			if (top < 0 || left < 0 || width < 0 || height < 0)
				throw new System.ArgumentException(Resources.LocalizedMessages.ExceptionSlicerInvalidSize);
			if (string.IsNullOrEmpty(name))
				throw new System.ArgumentException(Resources.LocalizedMessages.ExceptionSlicerInvalidName);
			((Workbook)workbook).Model.asj();

			// The slicer entry is tied to the cache by cache.Name, then a shape is added to the
			// sheet at the given position and size.
			Slicer3 slicer = ((WorksheetImpl)worksheet).SheetDataAccess.Outlines.qa.Add(name, caption, this.cache.Name);
			((WorksheetImpl)worksheet).SheetDataAccess.Shapes.AddShapeFromEtl(slicer, left, top, width, height);

			return new Slicer2(worksheet, slicer);
		}
	}

	/// <summary>
	/// Geometry properties read and write the sheet shape that has the slicer's Name, so the shape
	/// and the slicer entry must keep the same name.
	/// </summary>
	internal class Slicer2 : ISlicer, IShapeContainer, ISlicerHost
	{
		private readonly IWorksheet worksheet;
		private readonly Slicer3 slicer;

		public Slicer3 SlicerData
		{
			get
			{
				return this.slicer;
			}
		}

		public Slicer2(IWorksheet worksheet, Slicer3 slicer)
		{
			this.slicer = slicer;
			this.worksheet = worksheet;
			// Points the model slicer back at this wrapper, so the newest wrapper made for a
			// slicer becomes its connection.
			slicer.Connection = this;
		}

		public string Caption
		{
			get
			{
				return this.slicer.Caption;
			}
			set
			{
				this.slicer.Caption = value;
			}
		}

		public bool DisplayHeader
		{
			get
			{
				return this.slicer.Visible;
			}
			set
			{
				this.slicer.Visible = value;
			}
		}

		public double Height
		{
			get
			{
				return worksheet.Shapes[Name].Height;
			}
			set
			{
				worksheet.Shapes[Name].Height = value;
			}
		}

		public double Left
		{
			get
			{
				return worksheet.Shapes[Name].Left;
			}
			set
			{
				worksheet.Shapes[Name].Left = value;
			}
		}

		public string Name
		{
			get
			{
				return slicer.Name;
			}
			set
			{
				// The shape is renamed first because Shape finds it by the current slicer name;
				// renaming the slicer first would make that lookup use a name the shape does not
				// have yet.
				Shape.Name = value;
				this.slicer.Name = value;
			}
		}

		public int NumberOfColumns
		{
			get
			{
				// The column count is stored in the slicer's Level.
				return this.slicer.Level;
			}
			set
			{
				this.slicer.Level = value;
			}
		}

		public double RowHeight
		{
			get
			{
				// The row height is stored in EMUs in the slicer's Id and converted to points, so
				// 12700 EMUs read as 1 point.
				return FontMetrics.EmuToPoints(this.slicer.Id);
			}
			set
			{
				this.slicer.Id = FontMetrics.PointsToEmu(value);
			}
		}

		public ISlicerCache SlicerCache
		{
			get
			{
				SlicerCache2 result = null;
				// Scans all caches and keeps the last one whose name equals the slicer's
				// CacheName; with no match the result is null.
				foreach(SlicerCache2 cache in ((Workbook)(object)worksheet.Workbook).SlicerCaches)
				{
					if (cache.Name == slicer.CacheName)
						result = cache;
				}
				return result;
			}
		}

		public double Top
		{
			get
			{
				return worksheet.Shapes[Name].Top;
			}
			set
			{
				worksheet.Shapes[Name].Top = value;
			}
		}

		public double Width
		{
			get
			{
				return worksheet.Shapes[Name].Width;
			}
			set
			{
				worksheet.Shapes[Name].Width = value;
			}
		}

		public GrapeCity.Documents.Excel.Drawing.IShape Shape =>
			worksheet.Shapes[Name];

		/// <summary>The shapes the slicer stands for on its sheet: its own one, none once it has left the sheet.</summary>
		int IShapeContainer.Count => ((WorksheetImpl)worksheet).SheetDataAccess.Shapes.FindShapeByName(Name) != null ? 1 : 0;

		public ITableStyle Style
		{
			get => this.worksheet.Workbook.TableStyles[this.slicer.StyleName];
			set
			{
				// Null or an unnamed style clears the style name and skips the checks below.
				if (value == null || string.IsNullOrEmpty(value.Name))
				{
					this.slicer.StyleName = null;
					return;
				}
				TableStyleDefinition style = ((object)this.worksheet as
					WorksheetImpl).SheetDataAccess.Comments3.GetStyle(value.Name);
				// A style passes only when IsHighlighted is set; a style with IsTotal must also
				// have a name beginning with "slicer", ignoring case. Any other style throws
				// ArgumentException.
				if (!style.IsHighlighted || (style.IsTotal && !value.Name.StartsWith("slicer",
					    System.StringComparison.OrdinalIgnoreCase)))
				{
					throw new System.ArgumentException(Resources.LocalizedMessages.PivotInvalidStyleNameText);
				}

				this.slicer.StyleName = value.Name;
			}
		}

		public void Delete()
		{
			// Deletes only the shape; the slicer entry and its cache are not touched here.
			Shape.Delete();
		}

		public IWorksheet Worksheet => worksheet;

		public void DetachShape()
		{
			((GrapeCity.Documents.Excel.Drawing.ShapeCollection2)worksheet.Shapes).kb_.RemoveShape(((
				GrapeCity.Documents.Excel.Drawing.ShapeFormat)Shape).jx_);
		}

		public void RemoveFromSheet()
		{
			// The connection is cleared before the entry is removed; when this was the cache's
			// last slicer, the cache is deleted as well.
			this.slicer.Connection = null;
			((WorksheetImpl)worksheet).SheetDataAccess.Outlines.qa.Remove(this.slicer);
			if (SlicerCache.Slicers.Count == 0)
				SlicerCache.Delete();
		}

		public void FromJson(string json)
		{
			// The first cache with a matching name ends the search; if that cache has no Filter,
			// found stays null and the slicer is restored without cache data.
			SlicerCache3 found = null;
			foreach (GrapeCity.Documents.Excel.Drawing.ISlicerCache2 item in
				 ((Workbook)this.worksheet.Workbook).Model.kf.pv)
			{
				SlicerCache3 cache = item as SlicerCache3;
				if (cache != (SlicerCache3)null && this.slicer.CacheName == cache.Name)
				{
					if (cache.Filter == null)
					{
						break;
					}
					found = cache;
					break;
				}
			}
			AnchorCollection<double> h = new AnchorCollection<double>();
			AnchorCollection<double> g = new AnchorCollection<double>();
			// The two anchor collections start empty and are filled from the sheet by
			// ApplyChartFontScale before they are passed on.
			StyleConverter3.ApplyChartFontScale((object)((WorksheetImpl)this.worksheet).SheetDataAccess as Worksheet2, h, g);

			// g is passed before h, the same order ToJson uses, so writing and restoring read the
			// two collections in matching positions.
			SlicerSerializer.RestoreSlicer(slicer, found, ((GrapeCity.Documents.Excel.Drawing.
				ShapeFormat)Shape).jx_, g, h, (object)((object)this.worksheet as
					WorksheetImpl).SheetDataAccess as Worksheet2, json);
		}

		/// <summary>
		/// Uses the same cache search as FromJson, so a cache without a Filter is written as null.
		/// </summary>
		public string ToJson()
		{
			JsonWriter2 writer = JsonWriterFactory.CreateStringWriter();
			SlicerCache3 found = null;
			foreach (GrapeCity.Documents.Excel.Drawing.ISlicerCache2 item in
				((Workbook)this.worksheet.Workbook).Model.kf.pv)
			{
				SlicerCache3 cache = item as SlicerCache3;
				if (cache != (SlicerCache3)null && this.slicer.CacheName == cache.Name)
				{
					if (cache.Filter == null)
					{
						break;
					}
					found = cache;
					break;
				}
			}
			AnchorCollection<double> h = new AnchorCollection<double>();
			AnchorCollection<double> g = new AnchorCollection<double>();
			StyleConverter3.ApplyChartFontScale((object)((WorksheetImpl)this.worksheet).SheetDataAccess as Worksheet2, h, g);

			new SlicerSerializer().WriteSlicer((object)((WorksheetImpl)this.worksheet).SheetDataAccess as Worksheet2, this.slicer, found, writer,
				g, h);
			return writer.ToString();
		}
	}

	/// <summary>
	/// Match case, orientation and range are stored in the sheet's PrintOptions, while Header is
	/// kept only in this object and is lost with it.
	/// </summary>
	internal class SheetSort : ISort
	{
		private readonly WorksheetImpl sheet;
		private ISortFields sortFields;
		private bool header;

		public bool MatchCase
		{
			get
			{
				return sheet.SheetDataAccess.PrintOptions.IsCheckCase;
			}
			set
			{
				sheet.SheetDataAccess.PrintOptions.IsCheckCase = value;
			}
		}

		public SortOrientation Orientation
		{
			get
			{
				// ColumnSort false maps to Columns; the setter stores the inverse, so the two stay
				// consistent.
				if (!sheet.SheetDataAccess.PrintOptions.ColumnSort)
					return SortOrientation.Columns;
				return SortOrientation.Rows;
			}
			set
			{
				sheet.SheetDataAccess.PrintOptions.ColumnSort = !(value == SortOrientation.Columns);
			}
		}

		public IRange Range
		{
			get
			{
				return RangeFactory.CreateFromItem(this.sheet, sheet.SheetDataAccess.PrintOptions.ex, SelectionScope.Cell);
			}
			set
			{
				// Only the first area of the range is stored; any further areas are dropped.
				sheet.SheetDataAccess.PrintOptions.ex = ((RangeImpl)value).bo_[0];
			}
		}

		public ISortFields SortFields
		{
			get
			{
				if (this.sortFields == null) sortFields = new SortFieldCollection(this, this.sheet.SheetDataAccess.PrintOptions, sheet);
				return sortFields;
			}
		}

		public bool Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;
			}
		}

		public SheetSort(WorksheetImpl sheet)
		{
			this.sheet = sheet;
		}

		public void Apply()
		{
			if (Range == null)
				throw new System.InvalidOperationException(Resources.LocalizedMessages.ExceptionRangeEmpty);
			System.Collections.Generic.List<SortFieldBase> fields = new System.Collections.Generic.List<SortFieldBase>();
			for (int i = 0; i < SortFields.Count; i++)
			{
				SortFieldBase field = SortFields[i] as SortFieldBase;
				fields.Add(field);
			}

			RangeImpl range = Range as RangeImpl;
			// With a header and column orientation the first row is left out of the sort: an area
			// at Row 0 with RowCount 10 becomes Row 1 with RowCount 9.
			if (Header && Orientation == SortOrientation.Columns)
			{
				CellRange5 area = range.bo_[0];
				area.Row += 1;
				area.RowCount -= 1;
				range = new RangeImpl(sheet, area, SelectionScope.Cell);
			}
			// The third argument is false here and true in TableSort.Apply.
			range.ad(Orientation, MatchCase, false, fields.ToArray());
		}
	}

	/// <summary>
	/// Orientation, match case and header live only in this object; the sort area and conditions
	/// come from the table definition's SortState.
	/// </summary>
	internal class TableSort : ISort
	{
		private readonly TableWrapper table;

		private readonly GrapeCity.Documents.Excel.Core.Table.TableDefinition definition;

		private ISortFields sortFields;

		private SortOrientation orientation;

		private bool matchCase;

		private bool header;

		internal IWorksheet2 Sheet => (definition.Worksheet as IWorksheet2);

		internal IRange SortRange
		{
			get
			{
				return RangeFactory.CreateFromItem(this.table.g, definition.SortState.ex, SelectionScope.Cell);
			}
		}

		public IRange Range
		{
			get
			{
				// SortState.ex covers the data body, so with a header row shown the range grows
				// one row up: Row 5 with RowCount 10 becomes Row 4 with RowCount 11.
				if (definition.ShowHeaderRow)
				{
					CellRange5 area = definition.SortState.ex;
					area.Row -= 1;
					area.RowCount += 1;
					return RangeFactory.CreateFromItem(table.g, area, SelectionScope.Cell);
				}
				return RangeFactory.CreateFromItem(this.table.g, definition.SortState.ex, SelectionScope.Cell);
			}
			set
			{
				// A table's sort range follows the table and cannot be set.
				throw new System.InvalidOperationException();
			}
		}

		public bool MatchCase
		{
			get { return this.matchCase; }
			set { this.matchCase = value; }
		}

		public SortOrientation Orientation
		{
			get { return this.orientation; }
			set
			{
				// Only column orientation is accepted; Rows throws NotSupportedException.
				if (value == SortOrientation.Rows)
				{
					throw new System.NotSupportedException(Resources.LocalizedMessages.ExceptionNotSupportedValue + value.ToString());
				}
				this.orientation = value;
			}
		}

		public ISortFields SortFields
		{
			get
			{
				if (sortFields == null) sortFields = new SortFieldCollection(this, this.definition.SortState, table.g);
				return this.sortFields;
			}
		}

		public bool Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;
			}
		}

		public TableSort(TableWrapper table, GrapeCity.Documents.Excel.Core.Table.TableDefinition definition)
		{
			this.table = table;
			this.definition = definition;
			// Goes through the setter, so the field starts as Columns.
			Orientation = SortOrientation.Columns;
		}

		public void Apply()
		{
			// Sorts SortRange, the data body, not Range, which can include the header row.
			if (SortRange == null) throw new System.InvalidOperationException(Resources.LocalizedMessages.ExceptionRangeEmpty);
			System.Collections.Generic.List<SortFieldBase> fields = new System.Collections.Generic.List<SortFieldBase>();
			for (int i = 0; i < SortFields.Count; i++)
			{
				fields.Add(SortFields[i] as SortFieldBase);
			}

			RangeImpl range = SortRange as RangeImpl;
			if (Header && Orientation == SortOrientation.Columns)
			{
				CellRange5 area = range.bo_[0];
				area.Row += 1;
				area.RowCount -= 1;
				// Builds the smaller range on the sheet taken from range.br_, not on a stored
				// sheet.
				range = new RangeImpl(range.br_, area, SelectionScope.Cell);
			}
			range.ad(Orientation, MatchCase, true, fields.ToArray());
		}
	}

	/// <summary>
	/// Sort state lives on the AutoFilterColumn's Definition, shared with the filter column.
	/// </summary>
	internal class ConfiguredSort : ISort
	{
		private SortState2 sortState;

		private AutoFilterColumn filterColumn;

		private readonly WorksheetImpl sheet;

		private ISortFields sortFields;

		public ConfiguredSort(WorksheetImpl sheet, AutoFilterColumn filterColumn)
		{
			this.sheet = sheet;
			this.filterColumn = filterColumn;
			// A missing definition is created with the filter range minus its first row: a filter
			// area at Row 0 with RowCount 20 gives a sort area at Row 1 with RowCount 19.
			if (filterColumn.Definition == null)
			{
				filterColumn.Definition = new SortState2();
				CellRange5 area = filterColumn.Range;
				area.Row += 1;
				area.RowCount -= 1;
				filterColumn.Definition.ex = area;
			}
			this.sortState = filterColumn.Definition;
		}

		public IRange Range
		{
			get { return RangeFactory.CreateFromItem(this.sheet, sortState.ex, SelectionScope.Cell); }
			set
			{
				// The inverse of the constructor step: the filter column's range is set one row
				// taller, starting one row above the new sort area.
				sortState.ex = ((RangeImpl)value).bo_[0];
				CellRange5 area = sortState.ex;
				area.Row -= 1;
				area.RowCount += 1;
				filterColumn.Range = area;
			}
		}

		public bool MatchCase
		{
			get { return sortState.IsCheckCase; }
			set { sortState.IsCheckCase = value; }
		}

		public SortOrientation Orientation
		{
			// Unlike SheetSort's setter, this one stores ColumnSort as true exactly when the value
			// is Rows.
			get { if (!sortState.ColumnSort) return SortOrientation.Columns; return SortOrientation.Rows; }
			set { sortState.ColumnSort = (value == SortOrientation.Rows); }
		}


		public ISortFields SortFields
		{
			get
			{
				if (sortFields == null) sortFields = new SortFieldCollection(this, sortState, sheet);
				return sortFields;
			}
			set
			{
				sortFields = value;
			}
		}

		public bool Header
		{
			// Header is always false and the setter ignores its value, so Apply's header branch
			// never runs for this class.
			get
			{
				return false;
			}
			set
			{
			}
		}

		public void Apply()
		{
			if (Range == null) throw new System.InvalidOperationException(Resources.LocalizedMessages.ExceptionRangeEmpty);
			System.Collections.Generic.List<SortFieldBase> fields = new System.Collections.Generic.List<SortFieldBase>();
			for (int i = 0; i < SortFields.Count; i++)
			{
				SortFieldBase field = SortFields[i] as SortFieldBase;
				fields.Add(field);
			}
			RangeImpl range = Range as RangeImpl;
			if (Header && Orientation == SortOrientation.Columns)
			{
				CellRange5 area = range.bo_[0];
				area.Row += 1;
				area.RowCount -= 1;
				range = new RangeImpl(sheet, area, SelectionScope.Cell);
			}
			range.ad(Orientation, MatchCase, false, fields.ToArray());
		}
	}

	/// <summary>
	/// The SortState's Conditions list is the source of truth; wrappers are cached per data object
	/// in a weak-key map, so repeated reads of the same condition return the same wrapper while
	/// that data is alive.
	/// </summary>
	internal class SortFieldCollection : ISortFields
	{
		private readonly WorksheetImpl sheet;
		private readonly SortState2 sortState;
		private readonly WeakKeyDictionary<SortFieldData, SortFieldBase> fieldCache = new WeakKeyDictionary<SortFieldData, SortFieldBase>();

		public ISortField this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
					throw new System.IndexOutOfRangeException();
				return this.GetOrCreateField(sortState.Conditions[index]);
			}
		}

		/// <summary>
		/// Looks up the cache first and creates and stores a wrapper only on a miss.
		/// </summary>
		private SortFieldBase GetOrCreateField(SortFieldData data)
		{
			SortFieldBase field;
			if (!this.fieldCache.TryGetValue(data, out field))
			{
				field = this.CreateField(data);
				this.fieldCache.Add(data, field);
			}
			return field;
		}

		private SortFieldBase CreateField(SortFieldData data)
		{
			// The wrapper type is chosen by the sort-on kind of the data; any other kind throws
			// ArgumentException.
			SortOnType sortOn = data.c;
			switch (sortOn)
			{
				case SortOnType.Values: return new ValueSortField(data, sheet);
				case SortOnType.CellColor: return new CellColorSortField(data, sheet);
				case SortOnType.FontColor: return new FontColorSortField(data, sheet);
				case SortOnType.CellIcon: return new IconSortField(data, sheet);
				default: throw new System.ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + data.c.ToString());
			}
		}

		public int Count => this.sortState.Conditions.Count;

		/// <summary>
		/// The field's data is appended to the conditions, and the given wrapper is registered when
		/// its data is not cached yet, so a later index read returns this same object.
		/// </summary>
		public void Add(ISortField sortField)
		{
			SortFieldBase field = (SortFieldBase)sortField;
			this.sortState.Conditions.Add(field.fieldData);
			if (!this.fieldCache.ContainsKey(field.fieldData))
				this.fieldCache.Add(field.fieldData, field);
		}

		internal void InsertField(int index, SortFieldBase field)
		{
			// Only the conditions list changes; a wrapper for the field is cached on the first
			// index read of it.
			this.sortState.Conditions.Insert(index, field.FieldData);
		}

		public void Clear()
		{
			// Clears the conditions only; cached wrappers stay in the weak-key map.
			this.sortState.Conditions.Clear();
		}

		public bool Remove(ISortField sortField)
		{
			return this.sortState.Conditions.Remove(((SortFieldBase)sortField).FieldData);
		}

		public SortFieldCollection(ISort sort, SortState2 sortState, WorksheetImpl sheet)
		{
			this.sortState = sortState;
			this.sheet = sheet;
		}

		internal int IndexOf(SortFieldBase field)
		{
			// Compares each wrapper with Equals; a field that is not found also gives 0, the same
			// value as the first position.
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Equals(field))
					return i;
			}
			return 0;
		}
	}

	/// <summary>
	/// A sort field wraps one SortFieldData; Key and Priority read and write that data directly.
	/// </summary>
	public abstract class SortFieldBase : ISortField
	{
		internal SortFieldData fieldData;

		internal WorksheetImpl sheet;

		private readonly SortOnType sortOn;

		internal abstract SortState GetSortCondition();

		public IRange Key
		{
			get { return RangeFactory.CreateFromItem(this.sheet, FieldData.ex, SelectionScope.Cell); }
		}

		public int Priority
		{
			// Priority is 1-based over the 0-based stored value: a stored 0 reads as 1, and
			// setting 3 stores 2.
			get { return FieldData.j + 1; }
			set { FieldData.j = value - 1; }
		}

		public virtual SortOnType SortOn
		{
			get { return sortOn; }
		}

		internal SortFieldData FieldData
		{
			get { return fieldData; }
			set { fieldData = value; }
		}

		protected SortFieldBase()
		{
		}
	}
}
