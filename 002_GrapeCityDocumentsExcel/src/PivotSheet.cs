/*
 * Keeps the pivot tables placed on one worksheet and answers the worksheet's questions about them:
 * which cells they cover, whether an edit, insert, delete, copy or move would cut into a table,
 * and which formats, texts and borders the tables contribute to an area. Row and column edits
 * either shift a table's origin or drop a table that the edit covers entirely. Loops that may
 * remove tables walk the list backward, because RemoveTable shortens Tables while the loop runs.
 * Copy and CloneTo clone tables onto another sheet; across workbooks they also copy pivot caches
 * into the target registry, resolve source names and remap format values, keeping each mapping
 * once per call. BuildItemMap turns filters of field names and item texts into item indexes for
 * ResolveReference, and the methods ending in TablesOf pass a cache change on to every table in
 * the workbook that uses that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
	internal class PivotSheet : DocumentBase, IPivotEngine, IFilterSheet
	{
		private readonly Worksheet3 sheet;

		/// <summary>
		/// Stays null until Tables is first read, so other code should go through Tables rather
		/// than this field.
		/// </summary>
		public ObjectCollection<PivotTableModel> TableStore;

		private INamedStyles styles;

		/// <summary>
		/// Short labels that BuildItemMap uses to turn a numeric date-group filter value into the
		/// text the grouped field shows; for example, 3 under Months becomes "Mar".
		/// </summary>
		private List<string> monthNames;

		private List<string> quarterNames;

		public ObjectCollection<PivotTableModel> Tables
		{
			get
			{
				if (this.TableStore == null)
				{
					this.TableStore = new ObjectCollection<PivotTableModel>(this);
				}
				return this.TableStore;
			}
		}

		public Worksheet3 Sheet => sheet;

		/// <summary>
		/// The bounds span the full grid of 1,048,576 rows by 16,384 columns.
		/// </summary>
		public CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, 1048576, 16384));

		public INamedStyles Cache
		{
			get
			{
				return this.styles;
			}
			set
			{
				this.styles = value;
			}
		}

		/// <summary>
		/// Every table's ranges go into one operand, which is then given the bounds. Unless the
		/// operand's j is set afterward, its range k supplies the extremes. Seeding the extremes
		/// with int.MaxValue and int.MinValue lets the checks below write the result only once real
		/// values have arrived; otherwise CellRange5.Empty is returned. Counts are end minus start,
		/// so rows 4 to 9 give Row 4 and RowCount 5.
		/// </summary>
		public CellRange5 GetUsedRange(CellRange5 bounds)
		{
			CellRange5 result = CellRange5.Empty;
			int num = int.MaxValue;
			int num2 = int.MinValue;
			int num3 = int.MaxValue;
			int num4 = int.MinValue;
			CalcOperand ranges = new CalcOperand();
			foreach (PivotTableModel item in this.Tables)
			{
				ranges.n(item.AllRanges.ToGrid());
			}
			ranges.q(bounds);
			if (!ranges.j)
			{
				CellRange5 e = ranges.k;
				num = Math.Min(num, e.StartRow);
				num2 = Math.Max(num2, e.EndRow);
				num3 = Math.Min(num3, e.StartColumn);
				num4 = Math.Max(num4, e.EndColumn);
			}
			if (num != int.MaxValue && num2 != int.MinValue)
			{
				result.Row = num;
				result.RowCount = num2 - num;
			}
			if (num3 != int.MaxValue && num4 != int.MinValue)
			{
				result.Column = num3;
				result.ColumnCount = num4 - num3;
			}
			return result;
		}

		/// <summary>
		/// namedStyles becomes Cache. AddTable reads it for the new table's source name, and Copy
		/// and CloneTo use it to resolve names in another workbook.
		/// </summary>
		public PivotSheet(Worksheet3 worksheet, INamedStyles namedStyles)
		{
			sheet = worksheet;
			Cache = namedStyles;
			monthNames = new List<string> { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
			quarterNames = new List<string> { "Qtr1", "Qtr2", "Qtr3", "Qtr4" };
		}

		/// <summary>
		/// Collects only each table's DataRange, whereas GetUsedRange takes all of a table's
		/// ranges.
		/// </summary>
		public CalcOperand GetAllRanges()
		{
			CalcOperand ranges = new CalcOperand();
			foreach (PivotTableModel item in this.Tables)
			{
				ranges.o(item.DataRange);
			}
			return ranges;
		}

		/// <summary>
		/// A null name becomes "PivotTable" plus one more than the current table count, so two
		/// existing tables give "PivotTable3". One PivotField is made for each entry of the cache's
		/// be list, and RefreshCells runs before the table joins Tables.
		/// </summary>
		public PivotTableModel AddTable(PivotCache2 pivotCache, string name, int topRow, int leftCol)
		{
			PivotTableModel table = new PivotTableModel(this.sheet);
			if (name == null)
			{
				name = "PivotTable" + (this.Tables.Count + 1).ToString();
			}
			table.customListName = name;
			table.TopRow = topRow;
			table.LeftCol = leftCol;
			table.cache = pivotCache;
			pivotCache.lof = true;
			for (int i = 0; i < pivotCache.be.Count; i++)
			{
				PivotField field = new PivotField(table, i);
				table.fields.Add(field);
			}
			table.sourceRef = this.Cache.TertiaryName;
			table.showNumbers = true;
			table.showMixed = true;
			table.showNulls = true;
			// Only a cache whose header is exactly "RichData" makes the table use "RichData" as
			// its data root.
			if (pivotCache.bi.Header != null && "RichData".Equals(pivotCache.bi.Header))
			{
				table.dataRoot = "RichData";
			}
			table.RefreshCells();
			this.Tables.Add(table);
			return table;
		}

		/// <summary>
		/// NotifyLayout runs while the table is still listed. The cache is passed to RemoveIfUnused
		/// only after the table has left Tables, and NotifyObservers runs last.
		/// </summary>
		public void RemoveTable(PivotTableModel table)
		{
			table.NotifyLayout();
			this.Tables.Remove(table);
			((PivotCacheRegistry)this.sheet.Workbook.ke).RemoveIfUnused(table.cache);
			table.NotifyObservers();
		}

		/// <summary>
		/// A table is removed only when a single area contains its whole DataRange. The break stops
		/// checking further areas for a table that is already gone.
		/// </summary>
		public void RemoveTablesIn(IEnumerable<CellRange5> areas)
		{
			for (int num = this.Tables.Count - 1; num >= 0; num--)
			{
				PivotTableModel table = this.Tables[num];
				foreach (CellRange5 item in areas)
				{
					if (item.ContainsRange(table.DataRange))
					{
						this.RemoveTable(table);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Throws only when an area meets a table without holding all of its DataRange. Areas that
		/// miss a table, or swallow it whole, pass, so a clear may remove whole tables but never
		/// part of one.
		/// </summary>
		public void ValidateNoPartialOverlap(IEnumerable<CellRange5> areas)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				foreach (CellRange5 item in areas)
				{
					if (item.Intersects(table.DataRange) && !item.ContainsRange(table.DataRange))
					{
						throw new InvalidOperationException(LocalizedMessages.ExceptionPivotCannotClear);
					}
				}
			}
		}

		/// <summary>
		/// True only when no area meets any table's DataRange; with no tables, or no areas, the
		/// result is true.
		/// </summary>
		public bool IsAreaFree(IEnumerable<CellRange5> areas)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				foreach (CellRange5 item in areas)
				{
					if (item.Intersects(table.DataRange))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Each table's box runs from row VisibleRowCount to RowEnd and from column ColStart to
		/// ColEnd with both ends included, hence the +1 counts. An area holding the whole box never
		/// blocks. With byRows, an area lying wholly left of the box blocks when its rows end
		/// strictly inside the table's rows or start strictly inside them. For example, box rows
		/// 5–10 and columns 3–6 with area rows 7–8 and columns 0–1 gives false. Any other area
		/// blocks only if it meets the box. Without byRows, the same test runs on areas lying
		/// wholly above the box, with rows and columns swapped.
		/// </summary>
		public bool CanInsertOrDeleteCells(CellRange5 area, bool byRows)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				int first = table.VisibleRowCount;
				int colEnd = table.ColEnd;
				int colStart = table.ColStart;
				int rowEnd = table.RowEnd;
				CellRange5 bounds = new CellRange5(first, colStart, rowEnd - first + 1, colEnd - colStart + 1);
				if (area.ContainsRange(bounds))
				{
					continue;
				}
				if (byRows)
				{
					if (area.EndColumn < colStart)
					{
						if (area.StartRow <= first)
						{
							if (area.EndRow <= first || area.EndRow >= table.RowEnd)
							{
								continue;
							}
							return false;
						}
						if (area.StartRow >= table.RowEnd)
						{
							continue;
						}
						return false;
					}
					if (!area.Intersects(bounds))
					{
						continue;
					}
					return false;
				}
				if (area.EndRow < first)
				{
					if (area.StartColumn <= table.ColStart)
					{
						if (area.EndColumn <= table.ColStart || area.EndColumn >= colEnd)
						{
							continue;
						}
						return false;
					}
					if (area.StartColumn >= colEnd)
					{
						continue;
					}
					return false;
				}
				if (area.Intersects(bounds))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsRowSpanFree(int start, int count)
		{
			int end = start + count;
			foreach (PivotTableModel table in this.Tables)
			{
				if (end > table.ColStart && start < table.ColEnd && (start > table.ColStart || end < table.ColEnd))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsColumnSpanFree(int start, int count)
		{
			int end = start + count;
			foreach (PivotTableModel table in this.Tables)
			{
				int first = table.VisibleRowCount;
				if (end > first && start < table.RowEnd && (start > first || end < table.RowEnd))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same box and side tests as CanInsertOrDeleteCells, with two differences. An
		/// area holding the whole box gets no early pass. The side test takes every area starting
		/// at or before the first column (byRows), or at or before the first row, instead of only
		/// areas lying wholly beside the box.
		/// </summary>
		public bool CanInsertOrDeleteArea(CellRange5 area, bool byRows)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				int first = table.VisibleRowCount;
				int colEnd = table.ColEnd;
				int colStart = table.ColStart;
				int rowEnd = table.RowEnd;
				CellRange5 bounds = new CellRange5(first, colStart, rowEnd - first + 1, colEnd - colStart + 1);
				if (byRows)
				{
					if (area.StartColumn <= colStart)
					{
						if (area.StartRow <= first)
						{
							if (area.EndRow <= first || area.EndRow >= table.RowEnd)
							{
								continue;
							}
							return false;
						}
						if (area.StartRow >= table.RowEnd)
						{
							continue;
						}
						return false;
					}
					if (!area.Intersects(bounds))
					{
						continue;
					}
					return false;
				}
				if (area.StartRow <= first)
				{
					if (area.StartColumn <= table.ColStart)
					{
						if (area.EndColumn <= table.ColStart || area.EndColumn >= colEnd)
						{
							continue;
						}
						return false;
					}
					if (area.StartColumn >= colEnd)
					{
						continue;
					}
					return false;
				}
				if (area.Intersects(bounds))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsRowFree(int index, int count)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				if (index > table.ColStart && index < table.ColEnd)
				{
					return false;
				}
			}
			return true;
		}

		public bool IsColumnFree(int index, int count)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				if (index > table.VisibleRowCount && index < table.RowEnd)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only tables whose first row is at or after index move down by count. ShiftOrigin takes
		/// the column offset first and the row offset second.
		/// </summary>
		public void InsertRows(int index, int count)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				if (index <= table.VisibleRowCount)
				{
					table.ShiftOrigin(0, count);
				}
			}
		}

		/// <summary>
		/// end is exclusive. A deletion ending at or before a table's first row moves the table up
		/// by count. One that runs from at or before the first row through RowEnd removes the
		/// table, and any other overlap leaves it in place. For example, deleting 3 rows at row 2
		/// from a table starting at row 6 gives end 5, so the table moves up to row 3.
		/// </summary>
		public void DeleteRows(int index, int count)
		{
			int end = index + count;
			for (int num2 = this.Tables.Count - 1; num2 >= 0; num2--)
			{
				PivotTableModel table = this.Tables[num2];
				int first = table.VisibleRowCount;
				if (end <= first)
				{
					table.ShiftOrigin(0, -count);
				}
				else if (index <= first && end >= table.RowEnd)
				{
					this.RemoveTable(table);
				}
			}
		}

		/// <summary>
		/// Only tables whose first column is at or after index move right by count.
		/// </summary>
		public void InsertColumns(int index, int count)
		{
			foreach (PivotTableModel table in this.Tables)
			{
				if (index <= table.ColStart)
				{
					table.ShiftOrigin(count, 0);
				}
			}
		}

		/// <summary>
		/// Mirrors DeleteRows on columns: a table is shifted left when the deletion ends at or
		/// before ColStart, and removed when the deletion spans ColStart through ColEnd.
		/// </summary>
		public void DeleteColumns(int index, int count)
		{
			int end = index + count;
			for (int num2 = this.Tables.Count - 1; num2 >= 0; num2--)
			{
				PivotTableModel table = this.Tables[num2];
				int colEnd = table.ColEnd;
				if (end <= table.ColStart)
				{
					table.ShiftOrigin(-count, 0);
				}
				else if (index <= table.ColStart && end >= colEnd)
				{
					this.RemoveTable(table);
				}
			}
		}

		/// <summary>
		/// With byColumns, a table moves right by columnCount when the range covers all of its rows
		/// and starts at or left of its first column. Otherwise a table moves down by rowCount when
		/// the range covers all of its columns and starts at or above its first row. Tables that
		/// are only partly covered stay where they are.
		/// </summary>
		public void ShiftTablesIntoRange(int row, int column, int rowCount, int columnCount, bool byColumns)
		{
			CellRange5 range = new CellRange5
			{
				Row = row,
				Column = column,
				RowCount = rowCount,
				ColumnCount = columnCount
			};
			foreach (PivotTableModel table in this.Tables)
			{
				int first = table.VisibleRowCount;
				int colEnd = table.ColEnd;
				if (byColumns)
				{
					if (range.StartRow <= first && range.EndRow >= table.RowEnd && range.StartColumn <= table.ColStart)
					{
						table.ShiftOrigin(range.ColumnCount, 0);
					}
				}
				else if (range.StartColumn <= table.ColStart && range.EndColumn >= colEnd && range.StartRow <= first)
				{
					table.ShiftOrigin(0, range.RowCount);
				}
			}
		}

		/// <summary>
		/// The reverse of ShiftTablesIntoRange. With byColumns, only tables whose rows the range
		/// fully covers are touched: a table moves left by columnCount if the range ends at or
		/// before ColStart, and is removed if the range spans ColStart through ColEnd. Without
		/// byColumns, the same rules apply on rows to tables whose columns the range fully covers.
		/// </summary>
		public void PullTablesIntoRange(int row, int column, int rowCount, int columnCount, bool byColumns)
		{
			CellRange5 range = new CellRange5
			{
				Row = row,
				Column = column,
				RowCount = rowCount,
				ColumnCount = columnCount
			};
			for (int num = this.Tables.Count - 1; num >= 0; num--)
			{
				PivotTableModel table = this.Tables[num];
				int first = table.VisibleRowCount;
				int colEnd = table.ColEnd;
				if (byColumns)
				{
					if (range.StartRow > first || range.EndRow < table.RowEnd)
					{
						continue;
					}
					if (range.EndColumn <= table.ColStart)
					{
						table.ShiftOrigin(-range.ColumnCount, 0);
					}
					else if (range.StartColumn <= table.ColStart && range.EndColumn >= colEnd)
					{
						this.RemoveTable(table);
					}
				}
				else if (range.StartColumn <= table.ColStart && range.EndColumn >= colEnd)
				{
					if (range.EndRow <= first)
					{
						table.ShiftOrigin(0, -range.RowCount);
					}
					else if (range.StartRow <= first && range.EndRow >= table.RowEnd)
					{
						this.RemoveTable(table);
					}
				}
			}
		}

		/// <summary>
		/// The first blocking table ends the loop, and a destination with no tables always allows
		/// the copy. A table whose grid range the target fully holds does not block unless this
		/// engine is the destination and r holds for the source. Copy uses the same test when it
		/// picks the tables to remove. Any other table blocks when r holds for the target.
		/// </summary>
		public bool CanCopyTo(CellRange5 source, CellRange5 target, IPivotEngine destination)
		{
			bool result = true;
			foreach (PivotTableModel table in destination.Tables)
			{
				CalcOperand ranges = table.AllRanges.ToGrid();
				if (target.ContainsRange(ranges.k))
				{
					if (this != destination || !ranges.r(source))
					{
						continue;
					}
					result = false;
					break;
				}
				if (ranges.r(target))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// The target is the source's size placed at row and column; the tests then match the range
		/// overload.
		/// </summary>
		public bool CanCopyTo(CellRange5 source, int row, int column, IPivotEngine destination)
		{
			CellRange5 target = source;
			target.Row = row;
			target.Column = column;
			bool result = true;
			foreach (PivotTableModel table in destination.Tables)
			{
				CalcOperand ranges = table.AllRanges.ToGrid();
				if (target.ContainsRange(ranges.k))
				{
					if (this != destination || !ranges.r(source))
					{
						continue;
					}
					result = false;
					break;
				}
				if (ranges.r(target))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Two checks must both pass. No destination table may satisfy r against the target unless
		/// the target holds its whole grid range. No table of this engine may satisfy r against the
		/// source unless the source holds it whole.
		/// </summary>
		public bool CanMoveTo(CellRange5 source, int row, int column, IPivotEngine destination)
		{
			CellRange5 target = source;
			target.Row = row;
			target.Column = column;
			bool result = true;
			foreach (PivotTableModel table in destination.Tables)
			{
				CalcOperand ranges = table.AllRanges.ToGrid();
				if (!target.ContainsRange(ranges.k) && ranges.r(target))
				{
					result = false;
					break;
				}
			}
			foreach (PivotTableModel table2 in this.Tables)
			{
				CalcOperand ranges2 = table2.AllRanges.ToGrid();
				if (!source.ContainsRange(ranges2.k) && ranges2.r(source))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Tiles the source across the target, using the whole-number quotients of the sizes as
		/// repeat counts. For example, a 2×3 source into a 5×7 target is copied 2 by 2 times, at
		/// row offsets 0 and 2 and column offsets 0 and 3, and the leftover row and column get
		/// nothing.
		/// </summary>
		public void Copy(CellRange5 source, CellRange5 target, IPivotEngine destination)
		{
			int num2 = target.RowCount / source.RowCount;
			int num3 = target.ColumnCount / source.ColumnCount;
			for (int i = 0; i < num2; i++)
			{
				for (int j = 0; j < num3; j++)
				{
					int row = target.Row + source.RowCount * i;
					int column = target.Column + source.ColumnCount * j;
					Copy(source, row, column, destination);
				}
			}
		}

		/// <summary>
		/// Does nothing when CanCopyTo refuses the copy.
		/// </summary>
		public void Copy(CellRange5 source, int row, int column, IPivotEngine destination)
		{
			if (!this.CanCopyTo(source, row, column, destination))
			{
				return;
			}
			CellRange5 target = source;
			target.Row = row;
			target.Column = column;
			int rowOffset = target.Row - source.Row;
			int columnOffset = target.Column - source.Column;
			// Destination tables lying fully inside the target are removed first, under the same
			// exemption that CanCopyTo makes.
			for (int num3 = destination.Tables.Count - 1; num3 >= 0; num3--)
			{
				PivotTableModel existing = destination.Tables[num3];
				CalcOperand ranges = existing.AllRanges.ToGrid();
				if (target.ContainsRange(ranges.k) && (this != destination || !ranges.r(source)))
				{
					destination.RemoveTable(existing);
				}
			}
			// Within one workbook the clones keep their cache, sourceRef and format values as
			// cloned. Across workbooks, the maps built once per call translate them: dictionary
			// maps an old cache index to a new one, dictionary2 maps a source name to its resolved
			// name, dictionary3 maps a new index to the copied cache, and dictionary4 maps old
			// format values to new ones.
			bool flag = this.Sheet.Workbook == destination.Sheet.Workbook;
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
			Dictionary<int, PivotCache2> dictionary3 = new Dictionary<int, PivotCache2>();
			Dictionary<int, int> dictionary4 = null;
			IWorkbookModel colorMap = null;
			if (!flag)
			{
				dictionary4 = new Dictionary<int, int>();
				colorMap = ((WorkbookContext)destination.Sheet.Workbook.kh).sr;
			}
			for (int k = 0; k < Tables.Count; k++)
			{
				PivotTableModel table = Tables[k];
				CalcOperand ranges2 = table.AllRanges.ToGrid();
				// Only tables whose whole grid range lies inside the source are cloned. Each clone
				// moves to the destination sheet and is shifted by the same offset as the block.
				if (source.ContainsRange(ranges2.k))
				{
					PivotTableModel copy = table.Clone();
					copy.Host = destination.Sheet;
					copy.ShiftOrigin(columnOffset, rowOffset);
					((DocumentBase)copy).e = null;
					bool flag2 = false;
					// A name already used in the destination becomes "PivotTable" plus one more
					// than the destination's table count, so 4 tables give "PivotTable5".
					if (copy.customListName != null && destination.Tables.Count > 0)
					{
						foreach (PivotTableModel other in destination.Tables)
						{
							if (other.customListName == copy.customListName)
							{
								flag2 = true;
								break;
							}
						}
					}
					if (flag2)
					{
						copy.customListName = "PivotTable" + (destination.Tables.Count + 1).ToString();
					}
					if (!flag)
					{
						// Each source cache index is copied into the destination registry once.
						// Its new index is the registry's count before the add, so later tables
						// sharing that cache reuse the same copy. When the cache's az is this
						// sheet, az becomes the destination sheet, and if bb is null, bd takes the
						// destination sheet's name while bc carries over. Otherwise az is cleared.
						if (!dictionary.TryGetValue(table.sheetIndex, out int cacheIndex))
						{
							cacheIndex = ((PivotCacheRegistry)destination.Sheet.Workbook.ke).ox.Count;
							dictionary.Add(table.sheetIndex, cacheIndex);
							PivotCache2 pivotCache = table.cache.o((PivotCacheSet)destination.Sheet.Workbook.ke);
							pivotCache.ay = null;
							if (table.cache.az == this.Sheet)
							{
								pivotCache.az = destination.Sheet;
								if (table.cache.bb == null)
								{
									pivotCache.bd = destination.Sheet.Name;
									pivotCache.bc = table.cache.bc;
								}
							}
							else
							{
								pivotCache.az = null;
							}
							((PivotCacheRegistry)destination.Sheet.Workbook.ke).ox.Add(pivotCache);
							dictionary3.Add(cacheIndex, pivotCache);
						}
						copy.sheetIndex = cacheIndex;
						copy.cache = dictionary3[cacheIndex];
						string value = null;
						// Each distinct sourceRef is resolved against the destination's Cache
						// once. A table without a sourceRef gets null.
						if (table.sourceRef != null && !dictionary2.TryGetValue(table.sourceRef, out value))
						{
							value = this.Cache.ResolveName(table.sourceRef, ((PivotSheet)destination).Cache);
							dictionary2.Add(table.sourceRef, value);
						}
						copy.sourceRef = value;
						this.RemapColors(copy.cellFormats, dictionary4, colorMap);
					}
					destination.Tables.Add(copy);
				}
				else if (ranges2.k.ContainsRange(source))
				{
					table.CopyFormatsTo(source, row, column, destination.Sheet);
				}
			}
		}

		/// <summary>
		/// Clears destination tables inside the target under the same exemption as Copy. Within one
		/// engine, each table lying inside the source is only shifted. Across engines, each such
		/// table is cloned onto the destination sheet, shifted, added there and then removed here.
		/// </summary>
		public void MoveTo(CellRange5 source, int row, int column, IPivotEngine destination)
		{
			if (!this.CanMoveTo(source, row, column, destination))
			{
				return;
			}
			CellRange5 target = source;
			target.Row = row;
			target.Column = column;
			int rowOffset = target.Row - source.Row;
			int columnOffset = target.Column - source.Column;
			for (int num3 = destination.Tables.Count - 1; num3 >= 0; num3--)
			{
				PivotTableModel existing = destination.Tables[num3];
				CalcOperand ranges = existing.AllRanges.ToGrid();
				if (target.ContainsRange(ranges.k) && (this != destination || !ranges.r(source)))
				{
					destination.RemoveTable(existing);
				}
			}
			for (int num4 = this.Tables.Count - 1; num4 >= 0; num4--)
			{
				PivotTableModel table = this.Tables[num4];
				CalcOperand ranges2 = table.AllRanges.ToGrid();
				if (!source.ContainsRange(ranges2.k))
				{
					continue;
				}
				if (this == destination)
				{
					table.ShiftOrigin(columnOffset, rowOffset);
					continue;
				}
				PivotTableModel copy = table.Clone();
				copy.Host = destination.Sheet;
				copy.ShiftOrigin(columnOffset, rowOffset);
				((DocumentBase)copy).e = null;
				destination.Tables.Add(copy);
				this.RemoveTable(table);
			}
		}

		/// <summary>
		/// Each table adds the formats of its DataRange and, when it has more than one range, of
		/// its first range. The list is then trimmed to the area. Any format whose border has a
		/// diagonal side gets its h edge reset, j and i set false, and all three diagonal flags
		/// cleared, so pivot formats never carry diagonal sides.
		/// </summary>
		public CellFormatList<CellFormat4> GetCellFormat(CalcOperand area)
		{
			CellFormatList<CellFormat4> formats = new CellFormatList<CellFormat4>();
			foreach (PivotTableModel table in this.Tables)
			{
				CalcOperand dataPart = area.aa();
				CalcOperand headerPart = area.aa();
				dataPart.q(table.DataRange);
				if (!dataPart.j)
				{
					formats.LayOver(table.GetCellFormats(dataPart.k));
				}
				if (table.AllRanges.Count > 1)
				{
					headerPart.q(table.AllRanges[0]);
					if (!headerPart.j)
					{
						formats.LayOver(table.GetCellFormats(headerPart.k));
					}
				}
			}
			formats.KeepRegion(area.aa());
			foreach (CellFormat4 item in (IEnumerable<CellFormat4>)formats)
			{
				if (item.Border != null && (item.Border.nay & (BorderSides.Diagonal | BorderSides.DiagonalDown | BorderSides.DiagonalUp)) != 0)
				{
					item.Border.h = default(BorderEdge);
					item.Border.j = false;
					item.Border.i = false;
					item.Border.nay &= ~(BorderSides.Diagonal | BorderSides.DiagonalDown | BorderSides.DiagonalUp);
				}
			}
			return formats;
		}

		/// <summary>
		/// Wraps the cell in a one-cell operand and picks that cell's format out of the area
		/// result.
		/// </summary>
		public CellFormat4 GetCellFormat(int row, int column)
		{
			CalcOperand area = new CalcOperand();
			area.o(new CellRange5(row, column, 1, 1));
			return this.GetCellFormat(area).b(row, column);
		}

		/// <summary>
		/// Follows the same pattern of DataRange first, then first range, as GetCellFormat, but
		/// gathers each table's cell texts instead of its formats.
		/// </summary>
		public RangeMap<string> GetTableNameRanges(CellRange5 area)
		{
			RangeMap<string> names = new RangeMap<string>();
			foreach (PivotTableModel table in this.Tables)
			{
				CellRange5 dataPart = area;
				CellRange5 headerPart = area;
				dataPart.Intersect(table.DataRange);
				if (!dataPart.IsEmpty)
				{
					names.z(table.GetCellTexts(dataPart));
				}
				if (table.AllRanges.Count > 1)
				{
					headerPart.Intersect(table.AllRanges[0]);
					if (!headerPart.IsEmpty)
					{
						names.z(table.GetCellTexts(headerPart));
					}
				}
			}
			names.ah(area);
			return names;
		}

		/// <summary>
		/// Gathers every table's row borders and keeps only what falls inside the area;
		/// GetTotalAreas does the same with column borders.
		/// </summary>
		public CellFormatList<BorderLine> GetFilterAreas(CellRange5 area)
		{
			CellFormatList<BorderLine> list = new CellFormatList<BorderLine>();
			foreach (PivotTableModel table in this.Tables)
			{
				list.LayOver(table.GetRowBorders(area));
			}
			list.KeepRange(area);
			return list;
		}

		public CellFormatList<BorderLine> GetTotalAreas(CellRange5 area)
		{
			CellFormatList<BorderLine> list = new CellFormatList<BorderLine>();
			foreach (PivotTableModel table in this.Tables)
			{
				list.LayOver(table.GetColumnBorders(area));
			}
			list.KeepRange(area);
			return list;
		}

		/// <summary>
		/// Clears the target sheet's pivot engine, then clones every table into it. Cross-workbook
		/// caches, names and format values are mapped as in Copy, with no offset and no renaming,
		/// since the target starts empty.
		/// </summary>
		public PivotSheet CloneTo(Worksheet3 target)
		{
			PivotSheet targetSheet = (PivotSheet)target.kz;
			bool flag = this.Sheet.Workbook == target.Workbook;
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
			Dictionary<int, PivotCache2> dictionary3 = new Dictionary<int, PivotCache2>();
			Dictionary<int, int> dictionary4 = null;
			IWorkbookModel colorMap = null;
			if (!flag)
			{
				dictionary4 = new Dictionary<int, int>();
				colorMap = ((WorkbookContext)target.Workbook.kh).sr;
			}
			targetSheet.Tables.Clear();
			foreach (PivotTableModel table in this.Tables)
			{
				PivotTableModel copy = table.Clone();
				copy.Host = target;
				((DocumentBase)copy).e = null;
				if (!flag)
				{
					if (!dictionary.TryGetValue(table.sheetIndex, out int cacheIndex))
					{
						cacheIndex = ((PivotCacheRegistry)target.Workbook.ke).ox.Count;
						dictionary.Add(table.sheetIndex, cacheIndex);
						PivotCache2 pivotCache = table.cache.o((PivotCacheSet)target.Workbook.ke);
						pivotCache.ay = null;
						if (table.cache.az == this.Sheet)
						{
							pivotCache.az = target;
							if (table.cache.bb == null)
							{
								pivotCache.bd = target.Name;
								pivotCache.bc = table.cache.bc;
							}
						}
						else
						{
							pivotCache.az = null;
						}
						((PivotCacheRegistry)target.Workbook.ke).ox.Add(pivotCache);
						dictionary3.Add(cacheIndex, pivotCache);
					}
					copy.sheetIndex = cacheIndex;
					copy.cache = dictionary3[cacheIndex];
					string value2 = null;
					if (table.sourceRef != null && !dictionary2.TryGetValue(table.sourceRef, out value2))
					{
						value2 = this.Cache.ResolveName(table.sourceRef, targetSheet.Cache);
						dictionary2.Add(table.sourceRef, value2);
					}
					copy.sourceRef = value2;
					this.RemapColors(copy.cellFormats, dictionary4, colorMap);
				}
				targetSheet.Tables.Add(copy);
			}
			return targetSheet;
		}

		/// <summary>
		/// Replaces each format's c, when it is zero or more, with what ApplyStyle returns for it
		/// against colorMap. colorIndexes keeps each answer, so two formats with c = 7 cost one
		/// call. Null or empty lists return at once.
		/// </summary>
		private void RemapColors(List<CellFormat3> formats, Dictionary<int, int> colorIndexes, IWorkbookModel colorMap)
		{
			if (formats == null || formats.Count == 0)
			{
				return;
			}
			foreach (CellFormat3 item in formats)
			{
				if (item.c >= 0)
				{
					if (!colorIndexes.TryGetValue(item.c, out int value))
					{
						value = ((Worksheet2)this.Sheet).ApplyStyle(item.c, colorMap);
						colorIndexes.Add(item.c, value);
					}
					item.c = value;
				}
			}
		}

		/// <summary>
		/// Finds the first table touching the reference, checks the data field name and that
		/// filters were given, builds the item map, and returns the table's ranges for those items.
		/// Each failure sets error to Ref and returns an empty list rather than null.
		/// </summary>
		public List<CellRange5> ResolveReference(string dataFieldName, CellReference reference, Dictionary<string, string> filters, ref CalcError error)
		{
			PivotTableModel table = this.FindTableAt(reference);
			if (table == null)
			{
				error = CalcError.Ref;
				return new List<CellRange5>();
			}
			if (table.IndexOfName(dataFieldName) == -1)
			{
				error = CalcError.Ref;
				return new List<CellRange5>();
			}
			if (filters == null)
			{
				error = CalcError.Ref;
				return new List<CellRange5>();
			}
			Dictionary<int, int> itemMap = this.BuildItemMap(filters, table, ref error);
			// BuildItemMap never clears error, so a non-zero error on entry also ends here with an
			// empty list.
			if (error != 0)
			{
				return new List<CellRange5>();
			}
			return table.GetItemRanges(itemMap, dataFieldName);
		}

		/// <summary>
		/// Maps each filter to an item index. A key matching a cache field's Text, ignoring case,
		/// stores that field's Index with the position of the matching item. A key matching only a
		/// data field stores that field's h with -1, and only when h is on the row or column axis.
		/// Any unmatched key, value or axis sets error to Ref and returns null. If filters holds
		/// two keys that differ only in case, both reach the same field and Dictionary.Add throws.
		/// </summary>
		internal Dictionary<int, int> BuildItemMap(Dictionary<string, string> filters, PivotTableModel table, ref CalcError error)
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			using (Dictionary<string, string>.Enumerator enumerator = filters.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, string> fieldPair = enumerator.Current;
					CellFormula field = table.cache.be.Find((CellFormula candidate) => string.Equals(fieldPair.Key, candidate.Text, StringComparison.OrdinalIgnoreCase));
					CellKey dataField = table.dataFields.Find((CellKey candidate) => string.Equals(fieldPair.Key, candidate.m, StringComparison.OrdinalIgnoreCase));
					if (field == null && dataField == null)
					{
						error = CalcError.Ref;
						return null;
					}
					if (field != null)
					{
						// A null value selects the first cache item whose Kind is PivotAxisCode.M.
						if (fieldPair.Value == null)
						{
							int num = field.Items.FindIndex((CellValue2 item) => item.Kind == PivotAxisCode.M);
							if (num != -1)
							{
								dictionary.Add(field.Index, num);
								continue;
							}
							error = CalcError.Ref;
							return null;
						}
						// For a field with Shared set, a non-negative number becomes the text the
						// group shows before matching. Days count from January 1 of the start
						// year, so 32 gives "1-Feb". Months takes 1–12 ("Mar" for 3) and Quarters
						// takes 1–4, and other numbers fall outside the lists and throw. Other
						// groupings go through FormatWithStyleIndex with the field's Length.
						// Non-numeric or negative values are matched as given.
						if (field.Shared != null)
						{
							string value = null;
							double result = -1.0;
							if (double.TryParse(fieldPair.Value, out result) && result >= 0.0 && field.Shared != null)
							{
								switch (field.Shared.Format)
								{
								case GroupByType.Days:
								{
									DateTime d = new DateTime(field.Shared.StartDate.Year, 1, 1).AddDays(result - 1.0);
									value = Convert.ToInt32(d.Day).ToString() + "-" + monthNames[d.Month - 1];
									break;
								}
								case GroupByType.Months:
									value = monthNames[Convert.ToInt32(result) - 1];
									break;
								case GroupByType.Quarters:
									value = quarterNames[Convert.ToInt32(result) - 1];
									break;
								default:
									value = ((Worksheet2)table.Host).FormatWithStyleIndex(field.Length, (object)result);
									break;
								}
							}
							else
							{
								value = fieldPair.Value;
							}
							// Each item's t is compared ignoring case, and the item's x is stored.
							FilterItem item1 = table.fields[field.Index].Items.Find((FilterItem candidate) => string.Equals(value, candidate.t, StringComparison.OrdinalIgnoreCase));
							if (item1 == null)
							{
								error = CalcError.Ref;
								return null;
							}
							dictionary.Add(field.Index, item1.x);
						}
						else
						{
							// A field without Shared that has IsRelative set and sits on an axis
							// gets numeric formatting without date grouping. Any other field
							// matches the value as given.
							if (field.IsRelative && (table.rowAxis.Contains(field.Index) || table.colAxis.Contains(field.Index)))
							{
								double result2 = -1.0;
								string value2 = null;
								if (double.TryParse(fieldPair.Value, out result2) && result2 >= 0.0)
								{
									value2 = ((Worksheet2)table.Host).FormatWithStyleIndex(field.Length, (object)result2);
								}
								else
								{
									value2 = fieldPair.Value;
								}
								FilterItem item2 = table.fields[field.Index].Items.Find((FilterItem candidate) => string.Equals(value2, candidate.t, StringComparison.OrdinalIgnoreCase));
								if (item2 == null)
								{
									error = CalcError.Ref;
									return null;
								}
								dictionary.Add(field.Index, item2.x);
								continue;
							}
							FilterItem item3 = table.fields[field.Index].Items.Find((FilterItem candidate) => string.Equals(fieldPair.Value, candidate.t, StringComparison.OrdinalIgnoreCase));
							if (item3 == null)
							{
								error = CalcError.Ref;
								return null;
							}
							dictionary.Add(field.Index, item3.x);
						}
					}
					else if (table.rowAxis.Contains(dataField.h) || table.colAxis.Contains(dataField.h))
					{
						dictionary.Add(dataField.h, -1);
					}
					else
					{
						error = CalcError.Ref;
						return null;
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Returns the first table, in list order, whose DataRange intersects the reference's
		/// rectangle, or null when none does.
		/// </summary>
		private PivotTableModel FindTableAt(CellReference reference)
		{
			CellRange5 range = new CellRange5(reference.StartRow, reference.StartColumn, reference.RowCount, reference.ColumnCount);
			foreach (PivotTableModel table in this.Tables)
			{
				if (table.DataRange.Intersects(range))
				{
					return table;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the first table whose DataBounds holds the whole range and returns the text of the
		/// range's top-left cell, or null when no table qualifies.
		/// </summary>
		public string GetItemName(CellRange5 range, bool flag)
		{
			PivotTableModel found = null;
			foreach (PivotTableModel table in this.Tables)
			{
				if (table.DataBounds.ContainsRange(range))
				{
					found = table;
					break;
				}
			}
			if (found == null)
			{
				return null;
			}
			return found.GetCellText(range.Row, range.Column, flag);
		}

		/// <summary>
		/// Scans every worksheet of the workbook, not just this one, and calls AddField on each
		/// table whose cache equals pivotCache. The methods below follow the same scan with Build
		/// or RemoveField.
		/// </summary>
		public void InvalidateTablesOf(PivotCache2 pivotCache)
		{
			foreach (Worksheet3 worksheet in sheet.Workbook.Worksheets)
			{
				foreach (PivotTableModel table in ((IPivotEngine)worksheet.kz).Tables)
				{
					if (table.cache.Equals((object)pivotCache))
					{
						table.AddField();
					}
				}
			}
		}

		public void ResetTablesOf(PivotCache2 pivotCache)
		{
			foreach (Worksheet3 worksheet in sheet.Workbook.Worksheets)
			{
				foreach (PivotTableModel table in ((IPivotEngine)worksheet.kz).Tables)
				{
					if (table.cache.Equals((object)pivotCache))
					{
						table.Build();
					}
				}
			}
		}

		/// <summary>
		/// index is passed unchanged to RemoveField on every matching table.
		/// </summary>
		public void UpdateTablesOf(PivotCache2 pivotCache, int index)
		{
			foreach (Worksheet3 worksheet in sheet.Workbook.Worksheets)
			{
				foreach (PivotTableModel table in ((IPivotEngine)worksheet.kz).Tables)
				{
					if (table.cache.Equals((object)pivotCache))
					{
						table.RemoveField(index);
					}
				}
			}
		}

		public void RefreshTablesOf(PivotCache2 pivotCache)
		{
			foreach (Worksheet3 worksheet in sheet.Workbook.Worksheets)
			{
				foreach (PivotTableModel table in ((IPivotEngine)worksheet.kz).Tables)
				{
					if (table.cache.Equals((object)pivotCache))
					{
						table.Build();
					}
				}
			}
		}

		/// <summary>
		/// Checks only this sheet's tables. A cache shared by several of them is simply set again.
		/// </summary>
		public void RenameSource(string oldName, string newName)
		{
			foreach (PivotTableModel table in Tables)
			{
				if (table.cache.bd == oldName)
				{
					table.cache.bd = newName;
				}
			}
		}

		/// <summary>
		/// Returns early when there are no areas or no tables. A table whose SelectionRanges is
		/// null is refreshed before that value is read. The table's selection is then combined with
		/// all the areas through p, and unless j holds afterward, the table's whole cellFormats
		/// list is cleared.
		/// </summary>
		public void ClearOverlappingItems(IEnumerable<CellRange5> areas)
		{
			if (areas == null || !areas.Any())
			{
				return;
			}
			if (Tables.Count == 0)
			{
				return;
			}
			CalcOperand ranges = new CalcOperand();
			foreach (CellRange5 item in areas)
			{
				ranges.o(item);
			}
			foreach (PivotTableModel table in Tables)
			{
				if (table.SelectionRanges == null)
				{
					table.Refresh();
				}
				CalcOperand selection = table.SelectionRanges.aa();
				selection.p(ranges);
				if (!selection.j && table.cellFormats != null)
				{
					table.cellFormats.Clear();
				}
			}
		}
	}
}
