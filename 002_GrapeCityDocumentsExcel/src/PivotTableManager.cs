/*
 * Keeps the pivot tables placed on one worksheet and answers the sheet's structural questions
 * about them: which cells they occupy, whether an insert, delete, shift, move or copy of cells
 * would cut through one, and how their positions change when such an edit goes ahead. Tables enter
 * through AddPivotTable and leave through RemovePivotTable, which the delete, overlap, copy and
 * move paths call. Copy, MoveTablesTo and CloneTo clone tables into another manager reached
 * through CalcInfo; when that manager's worksheet sits in another workbook, they clone each pivot
 * cache once, translate ExtraText through Cache and remap format style indexes. The lookup methods
 * near the end turn a data field name plus name/item filters into the table cells those filters
 * address, reporting CalcError.Ref on any miss. The workbook-wide methods walk every worksheet's
 * manager, obtained by casting the sheet's Hyperlinks, and update the tables bound to a given
 * pivot cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Other code reaches a sheet's manager through the CalcInfo interface. The copy, move and
	/// workbook-wide methods here do the same: they take a CalcInfo argument or cast a worksheet's
	/// Hyperlinks to it.
	/// </summary>
	internal class PivotTableManager : SheetBase, CalcInfo, IUsedRangeProvider
	{
        private readonly IWorksheet2 worksheet;

        /// <summary>
        /// Backing list for Tables. It stays null until Tables is first read, and that first read
        /// creates it with this manager as its argument. Every method in this class goes through
        /// Tables, so none of them sees the null.
        /// </summary>
        public qd<PivotTableModel> tables;

        public qd<PivotTableModel> Tables
        {
            get
            {
                if (tables == null)
                {
                    tables = new qd<PivotTableModel>(this);
                }
                return tables;
            }
        }

        public IWorksheet2 Worksheet => worksheet;

        public CellRange UsedRange
        {
            get
            { 
                // Searches a range built from 1048576 and 16384, which are the row and column
                // limits of an Excel worksheet.
                return GetUsedRange(new CellRange(0, 0, 1048576, 16384));
            }
        }

        /// <summary>
        /// The style sheet given to the constructor. AddPivotTable copies its vv into a new table's
        /// ExtraText. Copy and CloneTo call its arf to translate a table's ExtraText into the
        /// target manager's style sheet.
        /// </summary>
        private TableStyleSheet cache = null;
        public TableStyleSheet Cache
        {
            get => cache;
            set => cache = value;
        }

        /// <summary>
        /// Starts from CellRange.jar and merges every table's AreaList.c() into one CellRange3. It
        /// then calls q with the given range and, unless j is set afterwards, copies the bounds of
        /// k into the result. The four min/max variables each receive one value, so their sentinels
        /// only survive when j is true.
        /// </summary>
        public CellRange GetUsedRange(CellRange range)
        {
            var result = CellRange.jar;
            var n1 = int.MaxValue;
            var n2 = int.MinValue;
            var n3 = int.MaxValue;
            var n4 = int.MinValue;
            var ranges = new CellRange3();
            foreach (var t in Tables)
            {
                ranges.n(t.AreaList.c());
            }
            ranges.q(range);
            if (!ranges.j)
            {
                var fr = ranges.k;
                n1 = Math.Min(n1, fr.p);
                n2 = Math.Max(n2, fr.r);
                n3 = Math.Min(n3, fr.o);
                n4 = Math.Max(n4, fr.q);
            }
            // When j was true, both tests fail and the result is CellRange.jar unchanged.
            // Otherwise, k with p 2 and r 10 gives result.g 2 and result.i 8, and o and q fill h
            // and j the same way.
            if (n1 != int.MaxValue && n2 != int.MinValue)
            {
                result.g = n1;
                result.i = n2 - n1;
            }
            if (n3 != int.MaxValue && n4 != int.MinValue)
            {
                result.h = n3;
                result.j = n4 - n3;
            }
            return result;
        }

        public PivotTableManager(IWorksheet2 worksheet, TableStyleSheet styleSheet)
        {
            this.worksheet = worksheet;
            this.Cache = styleSheet;
        }

        /// <summary>
        /// Unlike GetUsedRange, this adds only each table's Area through o, not its whole AreaList.
        /// </summary>
        public CellRange3 CollectTableRanges()
        {
            CellRange3 ranges = new CellRange3();
            foreach (PivotTableModel table in Tables)
            {
                ranges.o(table.Area);
            }
            return ranges;
        }

        /// <summary>
        /// Builds a PivotTableModel on this manager's worksheet at row and col, binds it to cache
        /// pc and appends it to Tables. The name argument is stored as the table's CellStyleName.
        /// </summary>
        public PivotTableModel AddPivotTable(PivotTable2 pc, string name, int row, int col)
        {
            var table = new PivotTableModel(worksheet);

            if (name == null)
            {
                // A null name falls back to a count-based one: with two tables already present,
                // the new table gets PivotTable3.
                name = "PivotTable" + (Tables.Count + 1).ToString();
            }

            table.CellStyleName = name;
            table.FirstRow = row;
            table.FirstColumn = col;

            table.PivotCache = pc;
            // pc must be non-null, because lyq is set on it here before its Fields are read.
            pc.lyq = true;
            // Creates one PivotField per cache field and passes the field's position i. As a
            // result table.Fields lines up index for index with pc.Fields, which FindFieldItem and
            // GetNumberFormatId rely on when they index table.Fields by a cache field's Index.
            for (var i = 0; i < pc.Fields.Count; i++)
            {
                var item = new PivotField(table, i);
                table.Fields.Add(item);
            }

            table.ExtraText = this.Cache.vv;
            table.AllowZoom = true;
            table.AllowPaste = true;
            table.AllowCopy = true;

            // ProviderName becomes RichData only when the cache's RichDataStore.f equals the
            // literal RichData exactly, with an ordinal, case-sensitive comparison.
            if (pc.RichDataStore.f != null && "RichData".Equals(pc.RichDataStore.f))
                table.ProviderName = "RichData";

            // NotifyRefreshed runs before the table joins Tables, so anything it triggers does not
            // yet see the new table in this manager.
            table.NotifyRefreshed();

            Tables.Add(table);
            return table;
        }

		/// <summary>
		/// Runs in a fixed order: the table is reset first, then dropped from Tables, then its
		/// PivotCache is passed to the workbook-level manager's RemoveUnboundTable. Observers are
		/// notified last, once the table is gone from every list.
		/// </summary>
		public void RemovePivotTable(PivotTableModel table)
		{
			table.OnAfterReset();
			Tables.Remove(table);
			((TableManagerBase)worksheet.Workbook.ko).RemoveUnboundTable(table.PivotCache);
			table.NotifyObservers();
		}

		public void RemoveTablesOverlapping(IEnumerable<CellRange> ranges)
		{
			// Walks backwards because RemovePivotTable shrinks Tables. The break after a removal
			// stops a second matching range from removing the same table again.
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				foreach (var current2 in ranges)
				{
					bool flag = current2.c(table.Area);
					if (flag)
					{
						RemovePivotTable(table);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Throws InvalidOperationException for the first range where f holds against a table's
		/// Area but c does not. A range for which c holds, or for which f does not hold, is
		/// accepted.
		/// </summary>
		public void ValidateNoPartialOverlap(IEnumerable<CellRange> ranges)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				foreach (var current in ranges)
				{
					bool flag = current.f(table.Area) && !current.c(table.Area);
					if (flag)
					{
						throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.ResourceStrings.ExceptionPivotCannotClear2);
					}
				}
			}
		}

		/// <summary>
		/// Returns false as soon as any range satisfies f against any table's Area, and true when
		/// no pair does or when there are no tables.
		/// </summary>
		public bool IsRangeFree(IEnumerable<CellRange> ranges)
		{
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				foreach (var current in ranges)
				{
					bool flag = current.f(table.Area);
					if (flag)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Decides per table whether inserting range is allowed. Tables for which
		/// range.c(tableRange) holds are skipped, and any one rejecting table makes the result
		/// false. bRow selects which of two mirrored rule sets applies.
		/// </summary>
		public bool CanInsertCells(CellRange range, bool bRow)
		{
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				int left = table.HeaderStartRow;
				int right = table.EndColumn;
				int top = table.StartColumn;
				int bottom = table.EndRow;
				// Builds the table block from its own properties. For example, HeaderStartRow 3,
				// EndRow 10, StartColumn 2 and EndColumn 5 give CellRange(3, 2, 8, 4).
				CellRange tableRange = new CellRange(left, top, bottom - left + 1, right - top + 1);
                if (!range.c(tableRange))
				{
                    if (bRow)
					{
						// Row case: when range.q is below StartColumn, a range.p at or before
						// HeaderStartRow is rejected unless range.r is at or before HeaderStartRow
						// or at or after EndRow. A later range.p is rejected unless it is at or
						// after EndRow. Otherwise any f overlap with the block rejects.
						bool flag2 = range.q < top;
						if (flag2)
						{
							bool flag3 = range.p <= left;
							if (flag3)
							{
								bool flag4 = range.r <= left || range.r >= table.EndRow;
								if (!flag4)
								{
									return false;
								}
							}
							else
							{
								bool flag5 = range.p >= table.EndRow;
								if (!flag5)
								{
									return false;
								}
							}
						}
						else
						{
							bool flag6 = range.f(tableRange);
							if (flag6)
							{
								return false;
							}
						}
					}
					else
					{
						// Column case mirrors the row case: the test is on range.r against
						// HeaderStartRow, and range.o and range.q are compared with StartColumn
						// and EndColumn.
						bool flag7 = range.r < left;
						if (flag7)
						{
							bool flag8 = range.o <= table.StartColumn;
							if (flag8)
							{
								bool flag9 = range.q <= table.StartColumn || range.q >= right;
								if (!flag9)
								{
									return false;
								}
							}
							else
							{
								bool flag10 = range.o >= right;
								if (!flag10)
								{
									return false;
								}
							}
						}
						else
						{
							bool flag11 = range.f(tableRange);
							if (flag11)
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Compares the span from startRow to startRow + count with each table's StartColumn and
		/// EndColumn, and rejects a span that overlaps a table without covering it. For example,
		/// startRow 4 and count 2 against 3..8 overlap and 4 &gt; 3, so the result is false.
		/// startRow 3 and count 6 give 9, which covers the table and is allowed.
		/// </summary>
		public bool CanShiftRows(int startRow, int count)
		{
			int num = startRow + count;
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = num > table.StartColumn && startRow < table.EndColumn;
				if (flag)
				{
					bool flag2 = startRow > table.StartColumn || num < table.EndColumn;
					if (flag2)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Same test as CanShiftRows, but against each table's HeaderStartRow and EndRow.
		/// </summary>
		public bool CanShiftColumns(int startColumn, int count)
		{
			int num = startColumn + count;
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				int start = table.HeaderStartRow;
				bool flag = num > start && startColumn < table.EndRow;
				if (flag)
				{
					bool flag2 = startColumn > start || num < table.EndRow;
					if (flag2)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same rule shape as CanInsertCells, with three differences. No table is skipped
		/// up front. The row branch is chosen by range.o at or before StartColumn instead of
		/// range.q below it. The column branch is chosen by range.p at or before HeaderStartRow.
		/// </summary>
		public bool CanDeleteCells(CellRange range, bool bRow)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				int u1 = table.HeaderStartRow;
				int u2 = table.EndColumn;
				int u3 = table.StartColumn;
				int u4 = table.EndRow;
				CellRange tableRange = new CellRange(u1, u3, u4 - u1 + 1, u2 - u3 + 1);
				if (bRow)
				{
					bool flag2 = range.o <= u3;
					if (flag2)
					{
						bool flag3 = range.p <= u1;
						if (flag3)
						{
							bool flag4 = range.r <= u1 || range.r >= table.EndRow;
							if (!flag4)
							{
								return false;
							}
						}
						else
						{
							bool flag5 = range.p >= table.EndRow;
							if (!flag5)
							{
								return false;
							}
						}
					}
					else
					{
						bool flag6 = range.f(tableRange);
						if (flag6)
						{
							return false;
						}
					}
				}
				else
				{
					bool flag7 = range.p <= u1;
					if (flag7)
					{
						bool flag8 = range.o <= u3;
						if (flag8)
						{
							bool flag9 = range.q <= u3 || range.q >= u2;
							if (!flag9)
							{
								return false;
							}
						}
						else
						{
							bool flag10 = range.o >= u2;
							if (!flag10)
							{
								return false;
							}
						}
					}
					else
					{
						bool flag11 = range.f(tableRange);
						if (flag11)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false when startRow lies strictly between a table's StartColumn and EndColumn. A
		/// startRow equal to either bound counts as free.
		/// </summary>
		public bool IsRowFree(int startRow, int count)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = startRow > table.StartColumn && startRow < table.EndColumn;
				if (flag)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false when startColumn lies strictly between a table's HeaderStartRow and
		/// EndRow.
		/// </summary>
		public bool IsColumnFree(int startColumn, int count)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = startColumn > table.HeaderStartRow && startColumn < table.EndRow;
				if (flag)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Offsets, by (0, count), every table whose HeaderStartRow is at or after startRow.
		/// </summary>
		public void ShiftTablesRight(int startRow, int count)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				int left = table.HeaderStartRow;
				bool flag = startRow <= left;
				if (flag)
				{
					table.Offset(0, count);
				}
			}
		}

		/// <summary>
		/// Takes num = startRow + count. Tables starting at or after num move back by count, and
		/// tables spanning from startRow through num are removed. For example, with startRow 2 and
		/// count 3, a table at HeaderStartRow 6 moves by (0, -3) and one spanning 2..4 is removed.
		/// One spanning 3..8 is left as it is.
		/// </summary>
		public void DeleteColumnsShift(int startRow, int count)
		{
			int num = startRow + count;
			// Iterates backwards because RemovePivotTable can drop the current table from Tables.
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				int left = table.HeaderStartRow;
				bool flag = num <= left;
				if (flag)
				{
					table.Offset(0, -count);
				}
				else
				{
					bool flag2 = startRow <= left && num >= table.EndRow;
					if (flag2)
					{
						RemovePivotTable(table);
					}
				}
			}
		}

		/// <summary>
		/// Offsets, by (count, 0), every table whose StartColumn is at or after startColumn.
		/// </summary>
		public void ShiftTablesDown(int startColumn, int count)
		{
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = startColumn <= table.StartColumn;
				if (flag)
				{
					table.Offset(count, 0);
				}
			}
		}

		/// <summary>
		/// Mirror of DeleteColumnsShift on StartColumn and EndColumn: tables at or after num move
		/// by (-count, 0), and tables spanning startColumn through num are removed.
		/// </summary>
		public void DeleteRowsShift(int startColumn, int count)
		{
			int num = startColumn + count;
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				int right = table.EndColumn;
				bool flag = num <= table.StartColumn;
				if (flag)
				{
					table.Offset(-count, 0);
				}
				else
				{
					bool flag2 = startColumn <= table.StartColumn && num >= right;
					if (flag2)
					{
						RemovePivotTable(table);
					}
				}
			}
		}

		/// <summary>
		/// The initializer maps startRow, startColumn, rowCount and columnCount to g, h, i and j.
		/// With includeNoDetail, a table whose HeaderStartRow..EndRow lies within range.p..range.r
		/// and whose StartColumn is at or after range.o is offset by (columnCount, 0). Without it,
		/// the column bounds must lie within range.o..range.q, and the table is offset by (0,
		/// rowCount).
		/// </summary>
		public void ShiftRangeRight(int startRow, int startColumn, int rowCount, int columnCount, bool includeNoDetail)
		{
			CellRange range = new CellRange
			{
				g = startRow,
				h = startColumn,
				i = rowCount,
				j = columnCount
			};
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				int num = table.HeaderStartRow;
				int num2 = table.EndColumn;
				if (includeNoDetail)
				{
					bool flag = range.p <= num && range.r >= table.EndRow && range.o <= table.StartColumn;
					if (flag)
					{
						table.Offset(range.j, 0);
					}
				}
				else
				{
					bool flag2 = range.o <= table.StartColumn && range.q >= num2 && range.p <= num;
					if (flag2)
					{
						table.Offset(0, range.i);
					}
				}
			}
		}

		/// <summary>
		/// With includeNoDetail, tables whose rows lie within range.p..range.r either move by
		/// (-columnCount, 0), when range.q is at or before StartColumn, or are removed when
		/// range.o..range.q covers their columns. Without it, tables whose columns lie within
		/// range.o..range.q either move by (0, -rowCount) or are removed when the rows are covered.
		/// All other tables stay put.
		/// </summary>
		public void DeleteRangeShift(int startRow, int startColumn, int rowCount, int columnCount, bool includeNoDetail)
		{
			CellRange range = new CellRange
			{
				g = startRow,
				h = startColumn,
				i = rowCount,
				j = columnCount
			};
			for (int i = Tables.Count - 1; i >= 0; i--)
			{
				var table = Tables[i];
				int start = table.HeaderStartRow;
				int num = table.EndColumn;
				if (includeNoDetail)
				{
					bool flag = range.p <= start && range.r >= table.EndRow;
					if (flag)
					{
						bool flag2 = range.q <= table.StartColumn;
						if (flag2)
						{
							table.Offset(-range.j, 0);
						}
						else
						{
							bool flag3 = range.o <= table.StartColumn && range.q >= num;
							if (flag3)
							{
								RemovePivotTable(table);
							}
						}
					}
				}
				else
				{
					bool flag3 = range.o <= table.StartColumn && range.q >= num;
					if (flag3)
					{
						bool flag4 = range.r <= start;
						if (flag4)
						{
							table.Offset(0, -range.i);
						}
						else
						{
							bool flag5 = range.p <= start && range.r >= table.EndRow;
							if (flag5)
							{
								RemovePivotTable(table);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks every table of the destination manager. A table whose areas.k satisfies c against
		/// dest_range blocks the move only when it belongs to this same manager and its areas
		/// satisfy r against src_range. Any other table whose areas satisfy r against dest_range
		/// also blocks it.
		/// </summary>
		public bool CanMoveRange(CellRange src_range, CellRange dest_range, CalcInfo destTableCollection)
		{
			bool result = true;
			for (int i = 0; i < destTableCollection.Tables.Count; i++)
			{
				var table = destTableCollection.Tables[i];
                CellRange3 areas = table.AreaList.c();
				bool flag = dest_range.c(areas.k);
				if (flag)
				{
					// Tables of a different manager, or ones not touching the source range, are
					// passed over here. Copy and MoveTablesTo later remove these same tables from
					// the destination.
					bool flag2 = this != destTableCollection || !areas.r(src_range);
					if (flag2)
					{
						continue;
					}
					result = false;
					break;
				}
				bool flag3 = areas.r(dest_range);
				if (flag3)
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Same test as CanMoveRange, with the destination taken as src_range after its g and h are
		/// set to destRow and destCol.
		/// </summary>
		public bool CanMoveRangeTo(CellRange src_range, int destRow, int destCol, CalcInfo destTableCollection)
		{
			CellRange destRange = src_range;
			destRange.g = destRow;
			destRange.h = destCol;
			bool result = true;
			for (int i = 0; i < destTableCollection.Tables.Count; i++)
			{
				var table = destTableCollection.Tables[i];
				CellRange3 areas = table.AreaList.c();
				bool flag = destRange.c(areas.k);
				if (flag)
				{
					bool flag2 = this != destTableCollection || !areas.r(src_range);
					if (flag2)
					{
						continue;
					}
					result = false;
					break;
				}
				else
				{
					bool flag3 = areas.r(destRange);
					if (flag3)
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The first loop fails when a destination table whose areas.k does not satisfy c against
		/// the destination range still has areas satisfying r against it. The second loop applies
		/// the same test to this manager's tables against src_range. Either loop alone can make the
		/// result false.
		/// </summary>
		public bool CanCopyRangeTo(CellRange src_range, int destRow, int destCol, CalcInfo destTableCollection)
		{
			CellRange destRange = src_range;
			destRange.g = destRow;
			destRange.h = destCol;
			bool result = true;
			for (int i = 0; i < destTableCollection.Tables.Count; i++)
			{
				var table = destTableCollection.Tables[i];
				CellRange3 areas = table.AreaList.c();
				bool flag = destRange.c(areas.k);
				if (!flag)
				{
					bool flag2 = areas.r(destRange);
					if (flag2)
					{
						result = false;
						break;
					}
				}
			}
			for (int j = 0; j < Tables.Count; j++)
			{
				var table = Tables[j];
				CellRange3 areas = table.AreaList.c();
				bool flag3 = src_range.c(areas.k);
				if (!flag3)
				{
					bool flag4 = areas.r(src_range);
					if (flag4)
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		public void Copy(CellRange src_range, CellRange dest_range, CalcInfo destCollection)
		{
			// Integer division decides how many whole copies of the source fit, and any remainder
			// is dropped. For example, source i 2 and j 3 with destination g 10, h 0, i 5 and j 6
			// give copies at (10,0), (10,3), (12,0) and (12,3). A zero source i or j throws
			// DivideByZeroException.
			int num = dest_range.i / src_range.i;
			int num2 = dest_range.j / src_range.j;
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < num2; j++)
				{
					int destRow = dest_range.g + src_range.i * i;
					int destCol = dest_range.h + src_range.j * j;
					Copy(src_range, destRow, destCol, destCollection);
				}
			}
		}

		/// <summary>
		/// Does nothing unless CanMoveRangeTo accepts the move. Otherwise it clears the destination
		/// tables in the way, clones every source table for which src_range.c(areas.k) holds into
		/// destCollection, and shifts the remaining tables that meet the source through ShiftRange.
		/// </summary>
		public void Copy(CellRange src_range, int destRow, int destCol, CalcInfo destCollection)
		{
			bool flag = CanMoveRangeTo(src_range, destRow, destCol, destCollection);
			if (flag)
			{
				CellRange destrg1 = src_range;
				destrg1.g = destRow;
				destrg1.h = destCol;
				int rowOffset = destrg1.g - src_range.g;
				int colOffset = destrg1.h - src_range.h;
				// Goes backwards because removal shrinks destCollection.Tables. It is the same
				// exemption as in CanMoveRangeTo, inverted: only a same-manager table touching
				// src_range survives.
				for (int i = destCollection.Tables.Count - 1; i >= 0; i--)
				{
					var table = destCollection.Tables[i];
                    CellRange3 areas = table.AreaList.c();
					bool flag2 = destrg1.c(areas.k);
					if (flag2)
					{
						bool flag3 = this != destCollection || !areas.r(src_range);
						if (flag3)
						{
							destCollection.RemovePivotTable(table);
						}
					}
				}
				bool flag4 = Worksheet.Workbook == destCollection.Worksheet.Workbook;
				// These maps live for the whole call. dictionary maps a source storedIndex to its
				// new index in the target workbook, and dictionary3 maps that index to the cloned
				// cache. dictionary2 memoises ExtraText translations, and dictionary4 memoises
				// style indexes. The last two are needed only across workbooks.
				Dictionary<int, int> dictionary = new Dictionary<int, int>();
				Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
				Dictionary<int, PivotTable2> dictionary3 = new Dictionary<int, PivotTable2>();
				Dictionary<int, int> dictionary4 = null;
				DxfTable styles = null;
				if (!flag4)
				{
					dictionary4 = new Dictionary<int, int>();
					styles = ((WorkbookFormats)destCollection.Worksheet.Workbook.kr).sy;
				}
				for (int j = 0; j < Tables.Count; j++)
				{
					var table = Tables[j];
                    CellRange3 areas = table.AreaList.c();
					bool flag5 = src_range.c(areas.k);
					if (flag5)
					{
						PivotTableModel pvt = table.Clone();
						pvt.Sheet = destCollection.Worksheet;
						pvt.Offset(colOffset, rowOffset);
						((SheetBase)pvt).e = null;
                        bool flag6 = false;
						// On a CellStyleName clash the clone is renamed from the destination
						// count: with two destination tables, it becomes PivotTable3.
						if (pvt.CellStyleName != null && destCollection.Tables.Count > 0)
						{
							for (int m = 0; m < destCollection.Tables.Count; m++)
							{
								var existing = destCollection.Tables[m];
								if (existing.CellStyleName == pvt.CellStyleName)
								{
									flag6 = true;
									break;
								}
							}
						}
						if (flag6)
						{
							pvt.CellStyleName = "PivotTable" + (destCollection.Tables.Count + 1).ToString();
						}
						if (!flag4)
						{
							int key;
							// The key is the target workbook's cache count before the add, so it
							// is the new cache's position. Later source tables sharing the same
							// storedIndex reuse that one cache copy instead of cloning it again.
							bool flag7 = !dictionary.TryGetValue(table.storedIndex, out key);
							if (flag7)
							{
								key = ((TableManagerBase)destCollection.Worksheet.Workbook.ko).Tables.Count;
								dictionary.Add(table.storedIndex, key);
								PivotTable2 cacheCopy = table.PivotCache.Clone((TableManager)destCollection.Worksheet.Workbook.ko);
								cacheCopy.Tag = null;
								// A cache whose Sheet is this worksheet is rebound to the
								// destination sheet, and when it has no TableName its SheetName
								// and CacheType are set as well. A cache pointing anywhere else
								// gets a null Sheet.
								flag7 = table.PivotCache.Sheet == Worksheet;
								if (flag7)
								{
									cacheCopy.Sheet = destCollection.Worksheet;
									bool flag8 = table.PivotCache.TableName == null;
									if (flag8)
									{
										cacheCopy.SheetName = destCollection.Worksheet.Name;
										cacheCopy.CacheType = table.PivotCache.CacheType;
									}
								}
								else
								{
									cacheCopy.Sheet = null;
								}
								((TableManagerBase)destCollection.Worksheet.Workbook.ko).Tables.Add(cacheCopy);
								dictionary3.Add(key, cacheCopy);
							}
							pvt.storedIndex = key;
							pvt.PivotCache = dictionary3[key];
                            string value = null;
                            if (table.ExtraText != null && !dictionary2.TryGetValue(table.ExtraText, out value))
							{
                                value = Cache.arf(table.ExtraText, ((PivotTableManager)destCollection).Cache);
                                dictionary2.Add(table.ExtraText, value);
							}
							pvt.ExtraText = value;
							RemapStyleIndexes(pvt.Formats, dictionary4, styles);
						}
						destCollection.Tables.Add(pvt);
					}
					else
					{
						// Tables that only partly overlap, where areas.k satisfies c against
						// src_range, are not cloned. They are handed to ShiftRange with the
						// destination position and sheet.
						bool flag9 = areas.k.c(src_range);
						if (flag9)
						{
							table.ShiftRange(src_range, destRow, destCol, destCollection.Worksheet);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gated by CanCopyRangeTo. It first removes destination tables for which destrg.c holds,
		/// sparing same-manager tables that touch src_range. It then walks this manager's tables
		/// backwards and relocates every one for which src_range.c(areas.k) holds.
		/// </summary>
		public void MoveTablesTo(CellRange src_range, int destRow, int destCol, CalcInfo destCollection)
		{
			bool flag = CanCopyRangeTo(src_range, destRow, destCol, destCollection);
			if (flag)
			{
				CellRange destrg = src_range;
				destrg.g = destRow;
				destrg.h = destCol;
				int rowOffset = destrg.g - src_range.g;
				int colOffset = destrg.h - src_range.h;
				for (int i = destCollection.Tables.Count - 1; i >= 0; i--)
				{
					var table = destCollection.Tables[i];
                    CellRange3 areas = table.AreaList.c();
					bool flag2 = destrg.c(areas.k) && (this != destCollection || !areas.r(src_range));
					if (flag2)
					{
						destCollection.RemovePivotTable(table);
					}
				}
				for (int j = Tables.Count - 1; j >= 0; j--)
				{
					var table = Tables[j];
                    CellRange3 areas = table.AreaList.c();
					bool flag3 = src_range.c(areas.k);
					if (flag3)
					{
						// Within the same manager a table is offset in place. Otherwise a clone is
						// added to the destination and the original is removed, which is why this
						// loop runs backwards.
						bool flag4 = this == destCollection;
						if (flag4)
						{
							table.Offset(colOffset, rowOffset);
						}
						else
						{
							PivotTableModel moved = table.Clone();
							moved.Sheet = destCollection.Worksheet;
							moved.Offset(colOffset, rowOffset);
							((SheetBase)moved).e = null;
							destCollection.Tables.Add(moved);
							RemovePivotTable(table);
						}
					}
				}
			}
		}

		/// <summary>
		/// For each table, it gathers styles from GetDataCells over the part of selectRange left
		/// after q with the table's Area. When the table has more than one area, it does the same
		/// for AreaList[0]. Both use fresh aa() copies, so selectRange itself is never passed to q.
		/// </summary>
		public RangeMap<CellStyle> GetBorderCells(CellRange3 selectRange)
		{
			RangeMap<CellStyle> map = new RangeMap<CellStyle>();
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				CellRange3 areaCells = selectRange.aa();
				CellRange3 headerCells = selectRange.aa();
				areaCells.q(table.Area);
				bool flag = !areaCells.j;
				if (flag)
				{
					map.d(table.GetDataCells(areaCells.k));
				}
				bool flag2 = table.AreaList.Count > 1;
				if (flag2)
				{
					headerCells.q(table.AreaList[0]);
					bool flag3 = !headerCells.j;
					if (flag3)
					{
						map.d(table.GetDataCells(headerCells.k));
					}
				}
			}
			// After k with the selection, each collected style that has any diagonal BorderFlags
			// bit in nqw.nop loses those bits, gets a default h, and has j and i set to false.
			map.k(selectRange.aa());
			foreach (CellStyle style in map.d)
			{
				bool flag4 = style.nqw != null && (style.nqw.nop & (BorderFlags.Diagonal | BorderFlags.DiagonalDown | BorderFlags.DiagonalUp)) != 0;
				if (flag4)
				{
					style.nqw.h = default(BorderPair);
					style.nqw.j = false;
					style.nqw.i = false;
					style.nqw.nop &= (~(BorderFlags.Diagonal | BorderFlags.DiagonalDown | BorderFlags.DiagonalUp));
				}
			}
			return map;
		}

		/// <summary>
		/// Wraps the cell (i, j) as a one-cell CellRange3 and reads that cell back from the
		/// GetBorderCells map through b.
		/// </summary>
		public CellStyle GetBorderAt(int i, int j)
		{
			CellRange3 ranges = new CellRange3();
			ranges.o(new CellRange(i, j, 1, 1));
			return GetBorderCells(ranges).b(i, j);
		}

		/// <summary>
		/// Same pattern as GetBorderCells with a plain CellRange: e against Area and then
		/// AreaList[0], label text from GetLabelCells where s is false, and a final ah with the
		/// selection.
		/// </summary>
		public RangeMap<string> GetTableCellTexts(CellRange selectRange)
		{
			RangeMap<string> texts = new RangeMap<string>();
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				CellRange range1 = selectRange;
				CellRange range2 = selectRange;
				range1.e(table.Area);
				bool flag = !range1.s;
				if (flag)
				{
					texts.z(table.GetLabelCells(range1));
				}
				bool flag2 = table.AreaList.Count > 1;
				if (flag2)
				{
					range2.e(table.AreaList[0]);
					bool flag3 = !range2.s;
					if (flag3)
					{
						texts.z(table.GetLabelCells(range2));
					}
				}
			}
			texts.ah(selectRange);
			return texts;
		}

		/// <summary>
		/// Merges GetItemCells from every table for the region, then applies l with the region.
		/// </summary>
		public RangeMap<BorderLine> GetLabelRanges(CellRange region)
		{
			RangeMap<BorderLine> map = new RangeMap<BorderLine>();
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				map.d(table.GetItemCells(region));
			}
			map.l(region);
			return map;
		}

		/// <summary>
		/// Same as GetLabelRanges, but collects GetTotalCells.
		/// </summary>
		public RangeMap<BorderLine> GetValueRanges(CellRange region)
		{
			RangeMap<BorderLine> map = new RangeMap<BorderLine>();
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				map.d(table.GetTotalCells(region));
			}
			map.l(region);
			return map;
		}

		/// <summary>
		/// Fills the manager reached through dest.Hyperlinks with clones of every table, after
		/// first clearing that manager's list. Unlike Copy, nothing is offset or renamed. The
		/// cache, ExtraText and style remapping only runs when dest belongs to another workbook.
		/// </summary>
		public PivotTableManager CloneTo(IWorksheet2 dest)
		{
			PivotTableManager target = (PivotTableManager)dest.Hyperlinks;
			bool flag = Worksheet.Workbook == dest.Workbook;
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
			Dictionary<int, PivotTable2> dictionary3 = new Dictionary<int, PivotTable2>();
			Dictionary<int, int> dictionary4 = null;
			DxfTable styles = null;
			if (!flag)
			{
				dictionary4 = new Dictionary<int, int>();
				styles = ((WorkbookFormats)dest.Workbook.kr).sy;
			}
			target.Tables.Clear();
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				PivotTableModel pvt = table.Clone();
				pvt.Sheet = dest;
				((SheetBase)pvt).e = null;
				if (!flag)
				{
					int key;
					bool flag2 = !dictionary.TryGetValue(table.storedIndex, out key);
					if (flag2)
					{
						key = ((TableManagerBase)dest.Workbook.ko).Tables.Count;
						dictionary.Add(table.storedIndex, key);
						PivotTable2 cacheCopy = table.PivotCache.Clone((TableManager)dest.Workbook.ko);
						cacheCopy.Tag = null;
						flag2 = table.PivotCache.Sheet == Worksheet;
						if (flag2)
						{
							cacheCopy.Sheet = dest;
							bool flag3 = table.PivotCache.TableName == null;
							if (flag3)
							{
								cacheCopy.SheetName = dest.Name;
								cacheCopy.CacheType = table.PivotCache.CacheType;
							}
						}
						else
						{
							cacheCopy.Sheet = null;
						}
						((TableManagerBase)dest.Workbook.ko).Tables.Add(cacheCopy);
						dictionary3.Add(key, cacheCopy);
					}
					pvt.storedIndex = key;
					pvt.PivotCache = dictionary3[key];
					string value = null;
					bool flag4 = table.ExtraText != null && !dictionary2.TryGetValue(table.ExtraText, out value);
					if (flag4)
					{
						value = Cache.arf(table.ExtraText, target.Cache);
						dictionary2.Add(table.ExtraText, value);
					}
					pvt.ExtraText = value;
					RemapStyleIndexes(pvt.Formats, dictionary4, styles);
				}
				target.Tables.Add(pvt);
			}
			return target;
		}

		/// <summary>
		/// Ordinal, case-insensitive comparison. A null s2 gives false, and so does a null s1
		/// against a non-null s2.
		/// </summary>
		private static bool EqualsIgnoreCase(string s1, string s2)
		{
			return s2 != null && string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Null or empty rules are left alone, and rules with a negative c keep their value. Every
		/// other c is replaced through the styleIndexes memo, which calls FindIndexFrom only on
		/// first sight, so equal indexes across all tables of one copy map to one target style.
		/// </summary>
		private void RemapStyleIndexes(List<CellFormatRule> rules, Dictionary<int, int> styleIndexes, DxfTable styles)
		{
			if (rules != null)
			{
				if (rules.Count != 0)
				{
					for (int i = 0; i < rules.Count; i++)
					{
						var rule = rules[i];
						bool flag = rule.c < 0;
						if (!flag)
						{
							bool flag2 = !styleIndexes.TryGetValue(rule.c, out var value);
							if (flag2)
							{
								value = Worksheet.FindIndexFrom(rule.c, styles);
								styleIndexes.Add(rule.c, value);
							}
							rule.c = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads a grouped field's item text for a whole-number key. The key is shifted by one for
		/// Seconds, Minutes and Hours, used as is for Months, Quarters and for Days when Scale is
		/// 1.0, and rebased on StartDate.Year for Years. An index outside Items gives false. For
		/// example, hour key 5 reads Items[6].
		/// </summary>
		private static bool TryGetGroupItemText(CalcRangeInfo info, double number, out string text)
		{
			text = null;
			bool flag = !TryGetIndex(number, out var num) || info == null || info.Items == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num2;
				switch (info.Mode)
				{
				case CalcAnchor.Seconds:
				case CalcAnchor.Minutes:
				case CalcAnchor.Hours:
					num2 = (num + 1);
					break;
				case CalcAnchor.Days:
				{
					bool flag2 = info.Scale != 1.0;
					if (flag2)
					{
						result = false;
						return result;
					}
					num2 = num;
					break;
				}
				case CalcAnchor.Months:
				case CalcAnchor.Quarters:
					num2 = num;
					break;
				case CalcAnchor.Years:
					// A key equal to StartDate.Year maps to item 1.
					num2 = (num - info.StartDate.Year + 1);
					break;
				default:
					result = false;
					return result;
				}
				bool flag3 = num2 < 0 || num2 >= info.Items.Count;
				if (flag3)
				{
					result = false;
				}
				else
				{
					text = Convert.ToString(info.Items[num2].Value, CultureInfo.InvariantCulture);
					result = (text != null);
				}
			}
			return result;
		}

		/// <summary>
		/// Accepts values from 0 up to int.MaxValue that are within 1E-10 of a whole number. So
		/// 3.00000000000001 yields 3, while 2.5 and -1 yield false.
		/// </summary>
		private static bool TryGetIndex(double number, out int index)
		{
			index = 0;
			bool flag = number < 0.0 || number > 2147483647.0;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				double num = Math.Round(number);
				bool flag2 = Math.Abs(number - num) > 1E-10;
				bool flag3 = flag2;
				if (flag3)
				{
					result = false;
				}
				else
				{
					index = Convert.ToInt32(num, CultureInfo.InvariantCulture);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Finds the first cache field whose Text or Label matches name. If that field's
		/// Range.RowOffset indexes an inactive field whose Range.ColumnOffset points back to this
		/// field's Index and has Positions, that other field is returned instead.
		/// </summary>
		private static CalcOperandSet FindCacheField(PivotTableModel table, string name)
		{
			var field = table.PivotCache.Fields.Find(delegate (CalcOperandSet candidate)
			{
                return EqualsIgnoreCase(name, candidate.Text) || EqualsIgnoreCase(name, candidate.Label);
			});
			bool flag = field == null;
			CalcOperandSet result;
			if (flag)
			{
				result = null;
			}
			else
			{
				CalcRangeInfo info = field.Range;
                bool flag2 = info != null && info.RowOffset >= 0 && info.RowOffset < table.PivotCache.Fields.Count;
				if (flag2)
				{
					var baseField = table.PivotCache.Fields[info.RowOffset];
					bool flag3 = !baseField.IsActive && baseField.Range != null && baseField.Range.ColumnOffset == field.Index && baseField.Range.Positions.Count > 0;
					if (flag3)
					{
						result = baseField;
						return result;
					}
				}
				result = field;
			}
			return result;
		}

		/// <summary>
		/// Matches name against item.w or item.v. When useCacheItems is set and item.aa is a valid
		/// index, it also matches against the Source of the cache field's item at aa.
		/// </summary>
		private static bool MatchesItem(CalcOperandSet field, PivotFieldItem item, string name, bool useCacheItems)
		{
			bool flag = EqualsIgnoreCase(name, item.w) || EqualsIgnoreCase(name, item.v);
			bool result;
			if (flag)
			{
				result = true;
			}
			else
			{
				bool flag2 = useCacheItems && item.aa >= 0 && item.aa < field.Items.Count;
				if (flag2)
				{
					CalcValue value = field.Items[item.aa];
					bool flag3 = EqualsIgnoreCase(name, value.Source);
					if (flag3)
					{
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
        }

		/// <summary>
		/// The extra match against cache items is skipped only for merged fields whose table field
		/// has a non-negative NumberFormatId.
		/// </summary>
		private static PivotFieldItem FindFieldItem(PivotTableModel table, CalcOperandSet field, string name)
		{
			PivotField pivotField = table.Fields[field.Index];
            bool flag = !field.IsMerged || pivotField.NumberFormatId < 0;
			return pivotField.Items.Find(delegate (PivotFieldItem item)
			{
				return MatchesItem(field, item, name, flag);
            });
        }

		/// <summary>
		/// Uses the table field's own NumberFormatId when it is zero or more, otherwise the cache
		/// field's Priority.
		/// </summary>
		private static int GetNumberFormatId(PivotTableModel table, CalcOperandSet field)
		{
			int id = table.Fields[field.Index].NumberFormatId;
			bool flag = id < 0;
			int result;
			if (flag)
			{
				result = field.Priority;
			}
			else
			{
				result = id;
			}
			return result;
		}

		/// <summary>
		/// Maps each filter to a field index and item index, keyed by field name with the item as
		/// value. Any miss sets error to CalcError.Ref and returns null, discarding the entries
		/// mapped so far. error is never reset to None here. Two filters resolving to the same
		/// field make Add throw ArgumentException.
		/// </summary>
		internal static Dictionary<int, int> BuildItemIndexMap(Dictionary<string, string> filters, PivotTableModel table, ref CalcError error)
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<string, string> entry in filters)
			{
				CalcOperandSet field = FindCacheField(table, entry.Key);
				var dataField = table.DataFields.Find(delegate (DataFieldModel candidate)
				{
					return EqualsIgnoreCase(entry.Key, candidate.m);
				});
				bool flag = field == null && dataField == null;
				if (flag)
				{
                    error = CalcError.Ref;
					dictionary = null;
					break;
				}
				bool flag2 = field != null;
				if (flag2)
				{
					bool flag3 = entry.Value == null;
					if (flag3)
					{
						// A null item value selects the first cache entry whose Kind is
						// CalcKind.M.
						int num = field.Entries.FindIndex((CalcValue value) => value.Kind == CalcKind.M);
						bool flag4 = num != -1;
						if (flag4)
						{
							dictionary.Add(field.Index, num);
						}
						else
						{
                            error = CalcError.Ref;
							dictionary = null;
							break;
						}
					}
					else
					{
						bool flag5 = field.Range != null;
						if (flag5)
						{
							double num2 = -1.0;
							string text;
							// Values that parse with the current culture as non-negative numbers
							// are turned into item text, through the group item first and
							// otherwise through the field's number format. Any other value is
							// matched as written.
							bool flag6 = double.TryParse(entry.Value, out num2) && num2 >= 0.0;
							if (flag6)
							{
                                bool flag7 = !TryGetGroupItemText(field.Range, num2, out text);
								if (flag7)
								{
									text = table.Sheet.SetValueByIndex(GetNumberFormatId(table, field), num2);
								}
							}
							else
							{
								text = entry.Value;
							}
							PivotFieldItem item = FindFieldItem(table, field, text);
							bool flag8 = item == null;
							if (flag8)
							{
                                error = CalcError.Ref;
								dictionary = null;
								break;
							}
							dictionary.Add(field.Index, item.aa);
						}
                        else
                        {
                            // A merged field with no Range, placed on the row or column axis, gets
                            // the same numeric-to-text formatting, minus the group lookup.
                            // Otherwise the raw value is matched.
                            bool flag9 = field.IsMerged;
                            if (flag9)
                            {
                                bool flag10 = table.RowAxisItems.Contains(field.Index) || table.ColumnAxisItems.Contains(field.Index);
                                if (flag10)
                                {
                                    double num2 = -1.0;
                                    string text;
                                    if (double.TryParse(entry.Value, out num2) && num2 >= 0.0)
                                    {
                                        text = table.Sheet.SetValueByIndex(GetNumberFormatId(table, field), num2);
                                    }
                                    else
                                    {
                                        text = entry.Value;
                                    }
                                    PivotFieldItem axisItem = FindFieldItem(table, field, text);
                                    if (axisItem == null)
                                    {
                                        error = CalcError.Ref;
                                        dictionary = null;
                                        break;
                                    }
                                    dictionary.Add(field.Index, axisItem.aa);
                                    continue;
                                }
                            }
                            PivotFieldItem item = FindFieldItem(table, field, entry.Value);
                            if (item == null)
                            {
                                error = CalcError.Ref;
                                dictionary = null;
                                break;
                            }
                            dictionary.Add(field.Index, item.aa);
                        }
					}
				}
				else
				{
					// A name that matched only a data field is accepted when that field's h sits
					// on the row or column axis, and it is recorded with item index -1.
					bool flag11 = table.RowAxisItems.Contains(dataField.h) || table.ColumnAxisItems.Contains(dataField.h);
					if (flag11)
					{
						dictionary.Add(dataField.h, -1);
					}
					else
					{
                        error = CalcError.Ref;
						dictionary = null;
						break;
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Returns the first table whose Area satisfies f against the range built from the cell's
		/// m, n, y and z, or null.
		/// </summary>
		private PivotTableModel FindTableAt(CellResult cell)
		{
			CellRange range = new CellRange(cell.m, cell.n, cell.y, cell.z);
			PivotTableModel result;
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = table.Area.f(range);
				if (flag)
				{
					result = table;
					return result;
				}
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Picks the first table whose DataArea satisfies c against cell and returns its
		/// GetCellAddress for the cell's g and h. It returns null when no table matches.
		/// </summary>
		public string GetCellText(CellRange cell, bool isDataOrGrandTotal)
		{
			PivotTableModel found = null;
			for (int i = 0; i < Tables.Count; i++)
			{
				var table = Tables[i];
				bool flag = table.DataArea.c(cell);
				if (flag)
				{
					found = table;
					break;
				}
			}
			bool flag2 = found == null;
			string result;
			if (flag2)
			{
				result = null;
			}
			else
			{
				result = found.GetCellAddress(cell.g, cell.h, isDataOrGrandTotal);
			}
			return result;
		}

		/// <summary>
		/// Each failure, in order, sets CalcError.Ref and returns an empty list, never null: no
		/// table at cell, unknown dataFieldName, null filters, then a filter miss.
		/// </summary>
		public List<CellRange> ResolveFilterRanges(string dataFieldName, CellResult cell, Dictionary<string, string> filters, ref CalcError error)
		{
			var table = FindTableAt(cell);
			bool flag = table == null;
			List<CellRange> result;
			if (flag)
			{
				error = CalcError.Ref;
				result = new List<CellRange>();
			}
			else
			{
				int num = table.GetFieldIndex(dataFieldName);
				bool flag2 = num == -1;
				if (flag2)
				{
                    error = CalcError.Ref;
					result = new List<CellRange>();
				}
				else
				{
					bool flag3 = filters == null;
					if (flag3)
					{
                        error = CalcError.Ref;
						result = new List<CellRange>();
					}
					else
					{
						var dictionary = BuildItemIndexMap(filters, table, ref error);
						// Checks the caller's error as well, so an error that already arrived set
						// to something other than None also yields an empty list.
						bool flag4 = error != CalcError.None;
						if (flag4)
						{
							result = new List<CellRange>();
						}
						else
						{
							result = table.GetCellRegions(dictionary, dataFieldName);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Visits every worksheet of the workbook and calls AddField on each table whose PivotCache
		/// equals pivotCache, walking each sheet's list from last to first.
		/// </summary>
		public void InvalidateCaches(PivotTable2 pivotCache)
		{
			foreach (IWorksheet2 sheet in Worksheet.Workbook.Worksheets)
			{
				for (int i = ((CalcInfo)sheet.Hyperlinks).Tables.Count - 1; i >= 0; i--)
				{
					PivotTableModel table = ((CalcInfo)sheet.Hyperlinks).Tables[i];
					bool flag = table.PivotCache.Equals(pivotCache);
					if (flag)
					{
						table.AddField();
					}
				}
			}
		}

		/// <summary>
		/// Workbook-wide like InvalidateCaches, but calls ReloadFields on each table bound to
		/// pivotCache.
		/// </summary>
		public void RefreshCachedTables(PivotTable2 pivotCache)
		{
			foreach (IWorksheet2 sheet in Worksheet.Workbook.Worksheets)
			{
				for (int i = ((CalcInfo)sheet.Hyperlinks).Tables.Count - 1; i >= 0; i--)
				{
					PivotTableModel table = ((CalcInfo)sheet.Hyperlinks).Tables[i];
					bool flag = table.PivotCache.Equals(pivotCache);
					if (flag)
					{
						table.ReloadFields();
					}
				}
			}
        }

        /// <summary>
        /// Workbook-wide, and calls RemoveField with index on each table bound to pivotCache.
        /// </summary>
        public void ResizeCachedTables(PivotTable2 pivotCache, int index)
        {
            foreach (IWorksheet2 sheet in Worksheet.Workbook.Worksheets)
            {
                for (int i = ((CalcInfo)sheet.Hyperlinks).Tables.Count - 1; i >= 0; i--)
                {
                    PivotTableModel table = ((CalcInfo)sheet.Hyperlinks).Tables[i];
                    bool flag = table.PivotCache.Equals(pivotCache);
                    if (flag)
                    {
                        table.RemoveField(index);
                    }
                }
            }
        }

        /// <summary>
        /// Workbook-wide, and calls ReloadFields on each table bound to pivotCache.
        /// </summary>
        public void RefreshTablesOfCache(PivotTable2 pivotCache)
        {
            foreach (IWorksheet2 sheet in Worksheet.Workbook.Worksheets)
            {
                for (int i = ((CalcInfo)sheet.Hyperlinks).Tables.Count - 1; i >= 0; i--)
                {
                    PivotTableModel table = ((CalcInfo)sheet.Hyperlinks).Tables[i];
                    bool flag = table.PivotCache.Equals(pivotCache);
                    if (flag)
                    {
                        table.ReloadFields();
                    }
                }
            }
        }

        /// <summary>
        /// Only touches this sheet's tables, and compares SheetName with ordinal equality, so a
        /// difference in case does not match.
        /// </summary>
        public void RenameCacheSource(string oldName, string newName)
        {
            for (int i = Tables.Count - 1; i >= 0; i--)
            {
                PivotTableModel table = Tables[i];
                bool flag = table.PivotCache.SheetName == oldName;
                if (flag)
                {
                    table.PivotCache.SheetName = newName;
                }
            }
        }

        /// <summary>
        /// Returns early for null or empty ranges or when there are no tables. Otherwise it joins
        /// the ranges into one CellRange3 and clears a table's Formats when an aa() copy of its
        /// SelectedRegions, after p with that union, is not j.
        /// </summary>
        public void ClearSubtotalRanges(IEnumerable<CellRange> ranges)
        {
            bool flag = ranges == null || !ranges.Any();
            if (!flag)
            {
                bool flag2 = Tables.Count == 0;
                if (!flag2)
                {
                    CellRange3 r = new CellRange3();
                    foreach (CellRange current in ranges)
                    {
                        r.o(current);
                    }
                    for (int i = 0; i < Tables.Count; i++)
                    {
                        PivotTableModel table = Tables[i];
                        bool flag3 = table.SelectedRegions == null;
                        if (flag3)
                        {
                            // A missing SelectedRegions is filled by RequestRefresh before the
                            // copy is taken.
                            table.RequestRefresh();
                        }
                        CellRange3 selected = table.SelectedRegions.aa();
                        selected.p(r);
                        bool flag4 = !selected.j && table.Formats != null;
                        if (flag4)
                        {
                            table.Formats.Clear();
                        }
                    }
                }
            }
        }
    }
}
