/*
 * Keeps a sheet's multi-cell spans as a list of CellRange5 rects plus an optional CalcOperand of
 * further span ranges, and rewrites them as a template sheet is copied, filled, shifted and laid
 * out. Lookup is a RangeMap built lazily from rects that maps each rect to its list index. Any
 * change that moves or removes entries sets it back to null so the next read rebuilds it, while
 * AddRect updates a live one in place. Load fills the set from a sheet, the pattern, move and
 * layout methods transform it, and WriteTo or FillPattern push rects into an IPivotSheet.
 * Single-cell ranges are never added through AddRect, AddMerged or ApplyLayout.
 */
using GrapeCity.Documents.Excel.Template;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
	/// <summary>
	/// RangeSet (cell span range)
	/// 包含了：span区域，区域范围
	/// </summary>
	internal class RangeSet
	{
		/// <summary>
		/// Spans as cell ranges; positions in this list are the values stored in Lookup, so
		/// reordering or removing entries must clear lookup.
		/// </summary>
		private List<CellRange5> rects = new List<CellRange5>();


		/// <summary>
		/// Filled by ApplyLayout with the rects as they were before mapping, followed by each
		/// single source cell whose mapped extent grew past one cell.
		/// </summary>
		private List<CellRange5> sources = new List<CellRange5>();


		/// <summary>
		/// 是否无 span 区域
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// Empty only when there are no rects and spanRanges is either null or has j set to
				// true.
				return (rects == null || rects.Count == 0) && (spanRanges == null || spanRanges.j);
			}
		}


		/// <summary>
		/// Source areas: tmp object for update spans
		/// </summary>
		public List<CellRange5> Sources
		{
			get
			{
				return sources;
			}
		}


		/// <summary>
		/// 跨越的区域集合
		/// </summary>
		public List<CellRange5> Rects
		{
			get
			{
				return rects;
			}
		}


		/// <summary>
		/// Lazily built index from rect to position in rects; null means stale, and the Lookup
		/// getter rebuilds it.
		/// </summary>
		private RangeMap<int> lookup;


		/// <summary>
		/// After Load and MoveRects this is held as null rather than as a value whose j is true.
		/// </summary>
		private CalcOperand spanRanges;


		/// <summary>
		/// 跨越区域与其索引的映射
		/// </summary>
		public RangeMap<int> Lookup
		{
			get
			{
				if (lookup == null)
				{
					lookup = new RangeMap<int>();
					// Adds every rect under its list index, so an index returned by the map can be
					// used directly on rects.
					for (int num = 0; num < rects.Count; num++)
					{
						lookup.ac(rects[num], num);
					}
				}
				return lookup;
			}
		}


		public void Load(Worksheet4 sheet)
		{
			// A new list is made from the store's ranges, so later edits to rects do not change
			// that collection.
			rects = new List<CellRange5>(sheet.CellStore.Ranges);
			spanRanges = sheet.GetTextRanges(true);
			if (rects.Count > 0 && spanRanges != null && !spanRanges.j)
			{
				spanRanges.v(Lookup.av());
			}
			// A spanRanges whose j is true is stored as null, the form the other methods test for
			// first.
			if (spanRanges != null && spanRanges.j)
			{
				spanRanges = null;
			}
		}


		/// <summary>
		/// Tiles the spans that Lookup.f finds for source across target and adds them to result;
		/// when none are found, result instead loses every rect intersecting target. Repeat counts
		/// use integer division, so a partial repeat is dropped: source at row 2 with RowCount 2
		/// and target at row 10 with RowCount 5 give row offset 8 and 2 repeats, placing a span
		/// from row 2 at rows 10 and 12.
		/// </summary>
		public void CopyPattern(CellRange5 source, CellRange5 target, RangeSet result)
		{
			if (rects != null)
			{
				List<int> list = Lookup.f(source);
				if (list.Count > 0)
				{
					int num = target.Row - source.Row;
					int num2 = target.Column - source.Column;
					int num3 = target.RowCount / source.RowCount;
					int num4 = target.ColumnCount / source.ColumnCount;
					foreach (int item in list)
					{
						CellRange5 span = rects[item];
						for (int i = 0; i < num4; i++)
						{
							for (int j = 0; j < num3; j++)
							{
								CellRange5 copy = span;
								copy.Row = span.Row + num + source.RowCount * j;
								copy.Column = span.Column + num2 + source.ColumnCount * i;
								result.AddRect(copy);
							}
						}
					}
				}
				else
				{
					result.RemoveIntersecting(target);
				}
			}
			else if (result.rects != null)
			{
				result.RemoveIntersecting(target);
			}
		}


		/// <summary>
		/// Adds every rect, but not spanRanges, to the target sheet.
		/// </summary>
		public void WriteTo(IPivotSheet sheet)
		{
			if (rects == null)
			{
				return;
			}
			foreach (CellRange5 item in rects)
			{
				sheet.AddRange(item);
			}
		}


		/// <summary>
		/// Writes tiled copies of every rect, not only those inside source, to sheet with the same
		/// offsets and integer-division repeat counts as CopyPattern; this set itself is left
		/// unchanged.
		/// </summary>
		public void FillPattern(IPivotSheet sheet, CellRange5 source, CellRange5 target)
		{
			if (rects != null)
			{
				int num = target.Row - source.Row;
				int num2 = target.Column - source.Column;
				int num3 = target.RowCount / source.RowCount;
				int num4 = target.ColumnCount / source.ColumnCount;
				foreach (CellRange5 item in rects)
				{
					for (int i = 0; i < num4; i++)
					{
						int j = item.Column + num2 + source.ColumnCount * i;
						for (int k = 0; k < num3; k++)
						{
							int i2 = item.Row + num + source.RowCount * k;
							sheet.AddRange(new CellRange5(i2, j, item.RowCount, item.ColumnCount));
						}
					}
				}
			}
		}


		/// <summary>
		/// Appends other's rects, taking a new list copy when this set has none; lookup is cleared
		/// because it no longer covers every index.
		/// </summary>
		public void AppendAll(RangeSet other)
		{
			if (other == null || other.rects == null)
			{
				return;
			}
			lookup = null;
			if (rects == null)
			{
				rects = new List<CellRange5>(other.rects);
			}
			else
			{
				rects.AddRange(other.rects);
			}
		}


		/// <summary>
		/// Returns null when the set holds nothing; otherwise a new set holding the rects and span
		/// ranges that remain after filtering by spans.
		/// </summary>
		public RangeSet FilterBySpans(CalcOperand spans)
		{
			if ((rects == null || rects.Count == 0) && (spanRanges == null || spanRanges.j))
			{
				return null;
			}
			RangeSet result = new RangeSet();
			// When Lookup.l is false, the map from Lookup.au is given spans through ag and each
			// index yielded by e picks a rect; the result's indices restart at zero, so its own
			// lookup is built fresh when first read.
			if (!Lookup.l)
			{
				RangeMap<int> map = Lookup.au();
				map.ag(spans);
				foreach (int item in map.e())
				{
					result.rects.Add(rects[item]);
				}
			}
			if (spanRanges != null && !spanRanges.j)
			{
				// The aa result, after p(spans), is kept only when its j is false, matching the
				// null convention for spanRanges.
				CalcOperand filtered = spanRanges.aa();
				filtered.p(spans);
				if (!filtered.j)
				{
					result.spanRanges = filtered;
				}
			}
			return result;
		}


		/// <summary>
		/// Like AppendAll but leaves lookup intact when other has no rects; other is dereferenced
		/// without a null check.
		/// </summary>
		public void AppendRects(RangeSet other)
		{
			if (other.rects != null && other.rects.Count != 0)
			{
				lookup = null;
				if (rects == null)
				{
					rects = new List<CellRange5>(other.rects);
				}
				else
				{
					rects.AddRange(other.rects);
				}
			}
		}


		/// <summary>
		/// Moves every rect and span range by the given offsets and trims them to the bounds
		/// 1048576 rows by 16384 columns.
		/// </summary>
		public void MoveRects(int rowOffset, int columnOffset)
		{
			// A live lookup is moved with ar and then given the full range through ah instead of
			// being rebuilt.
			if (lookup != null)
			{
				lookup.ar(rowOffset, columnOffset);
				lookup.ah(new CellRange5(0, 0, 1048576, 16384));
			}
			if (rects != null)
			{
				for (int i = 0; i < rects.Count; i++)
				{
					CellRange5 value = rects[i];
					// Offset takes the column shift first and the row shift second, as in the
					// insert and delete methods below.
					value.Offset(columnOffset, rowOffset);
					// A rect whose moved start is beyond the bounds, or that ends up as a single
					// cell, is not written back, so that entry keeps its unmoved value. Example:
					// Row 1048570 with RowCount 10 ends past 1048576, so RowCount becomes 6.
					if (value.Row < 1048576 && value.Column < 16384)
					{
						if (value.EndRow > 1048576)
						{
							value.RowCount = 1048576 - value.Row;
						}
						if (value.EndColumn > 16384)
						{
							value.ColumnCount = 16384 - value.Column;
						}
						if (value.RowCount != 1 || value.ColumnCount != 1)
						{
							rects[i] = value;
						}
					}
				}
			}
			if (spanRanges != null)
			{
				spanRanges.w(rowOffset, columnOffset);
				spanRanges.q(new CellRange5(0, 0, 1048576, 16384));
				// A spanRanges whose j becomes true after the move is replaced by null.
				if (spanRanges.j)
				{
					spanRanges = null;
				}
			}
		}


		/// <summary>
		/// Maps every rect and every cell of spanRanges through the layout's row and column maps,
		/// recording the pre-layout ranges in sources. Mapped extents starting at or past the
		/// bounds are skipped and ends past them are clamped; a mapped rect is kept only if it
		/// covers more than one cell and has positive size.
		/// </summary>
		public void ApplyLayout(GrapeCity.Documents.Excel.Template.PageMapper layout)
		{
			sources = new List<CellRange5>();
			if (rects != null && rects.Count > 0)
			{
				var list = new List<CellRange5>();
				sources.AddRange(rects);
				foreach (var item in rects)
				{
					// MapSpan gives a start and end pair, and the new size is end minus start: a
					// rect with Row 4 and EndRow 6 mapped to (10, 15) gets Row 10 and RowCount 5.
					var fr = layout.rowMap.MapSpan(item.Row, item.EndRow);
					var num = fr.Item1;
					var num2 = fr.Item2;
					if (num >= 1048576)
					{
						continue;
					}
					if (num2 >= 1048576)
					{
						num2 = 1048576;
					}
					var fr2 = layout.columnMap.MapSpan(item.Column, item.EndColumn);
					var num3 = fr2.Item1;
					var num4 = fr2.Item2;
					if (num3 >= 16384)
					{
						continue;
					}
					if (num4 >= 16384)
					{
						num4 = 16384;
					}
					var item2 = new CellRange5(num, num3, num2 - num, num4 - num3);
					if (item2.RowCount != 1 || item2.ColumnCount != 1)
					{
						if (item2.RowCount > 0 && item2.ColumnCount > 0)
						{
							list.Add(item2);
						}
					}
				}
				// The mapped list replaces rects, so the lookup built on old indices is dropped.
				rects = list;
				lookup = null;
			}
			if (spanRanges != null && !spanRanges.j)
			{
				// An index found in SplitOffsets uses its stored start and end pair; any other
				// index maps through MapIndex to a one-cell extent.
				var colMap = layout.columnMap.SplitOffsets;
				var rowMap = layout.rowMap.SplitOffsets;
				foreach (var item3 in spanRanges)
				{
					// Each column i from item3.ivk up to item3.ivl is paired with each row from
					// the item3.e spans, and every pair is treated as a one-cell source.
					for (int i = item3.ivk; i < item3.ivl; i++)
					{
						int num;
						int num2;
						if (colMap.TryGetValue(i, out var fr3))
						{
							num = fr3.Item1;
							num2 = fr3.Item2;
						}
						else
						{
							num = layout.columnMap.MapIndex(i);
							num2 = num + 1;
						}
						if (num >= 16384)
						{
							continue;
						}
						if (num2 >= 16384)
						{
							num2 = 16384;
						}
						var num3 = num2 - num;
						foreach (IndexSpan item4 in (IEnumerable<IndexSpan>)item3.e)
						{
							for (int j = item4.iux; j < item4.iuy; j++)
							{
								int num4;
								int num5;
								if (rowMap.TryGetValue(j, out var fr4))
								{
									num4 = fr4.Item1;
									num5 = fr4.Item2;
								}
								else
								{
									num4 = layout.rowMap.MapIndex(j);
									num5 = num4 + 1;
								}
								if (num4 >= 1048576)
								{
									continue;
								}
								if (num5 >= 1048576)
								{
									num5 = 1048576;
								}
								var num6 = num5 - num4;
								// Only cells whose mapped extent exceeds one cell become spans:
								// column 3 stored as (5, 8) with an unsplit row gives a rect one
								// row high and three columns wide at column 5, and the original
								// cell goes into sources.
								if (num3 > 1 || num6 > 1)
								{
									sources.Add(new CellRange5(j, i, 1, 1));
									rects.Add(new CellRange5(num4, num, num6, num3));
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// 在span中剔除与指定区域相交的span
		/// </summary>
		public void RemoveIntersecting(CellRange5 range)
		{
			// Walks backwards so RemoveAt does not skip the entry that slides into the freed slot.
			for (int num = rects.Count - 1; num >= 0; num--)
			{
				CellRange5 span = rects[num];
				if (range.Intersects(span))
				{
					rects.RemoveAt(num);
					lookup = null;
				}
			}
		}


		/// <summary>
		/// 行方向插入
		/// </summary>
		public void InsertColumns(int index, int count)
		{
			// Works on the row axis: rects starting at or after index move down by count, rects
			// that index falls inside grow by count, and rects ending at or before index stay.
			// Example: index 5, count 2 moves a rect at row 7 to row 9 and makes a rect from row 3
			// with EndRow 8 two rows taller.
			for (int num = 0; num < rects.Count; num++)
			{
				CellRange5 item = rects[num];
				if (index <= item.StartRow)
				{
					item.Offset(0, count);
					rects[num] = item;
					lookup = null;
				}
				else if (index < item.EndRow)
				{
					item.RowCount += count;
					rects[num] = item;
					lookup = null;
				}
			}
		}


		/// <summary>
		/// 行方向清除
		/// </summary>
		public void DeleteColumns(int index, int count)
		{
			// num is the first row after the deleted block. For index 5, count 3 (num 8): a rect
			// from row 6 with EndRow 10 becomes Row 5, RowCount 2; a rect from row 2 with EndRow 7
			// loses min(8, 7) - 5 = 2 rows; a rect from row 9 moves up by 3; a rect lying wholly
			// in rows 5 to 7 is dropped, as is any rect with RowCount 0.
			int num = index + count;
			List<CellRange5> list = new List<CellRange5>();
			for (int i = 0; i < rects.Count; i++)
			{
				CellRange5 item = rects[i];
				if (item.RowCount == 0)
				{
					continue;
				}
				if (index <= item.StartRow)
				{
					if (num <= item.StartRow)
					{
						item.Offset(0, -count);
					}
					else
					{
						if (num >= item.EndRow)
						{
							continue;
						}
						item.RowCount = item.EndRow - num;
						item.Row = index;
					}
				}
				else if (index < item.EndRow)
				{
					int num2 = Math.Min(num, item.EndRow) - index;
					item.RowCount -= num2;
				}
				list.Add(item);
			}
			// A new list replaces rects, so lookup must be rebuilt.
			rects = list;
			lookup = null;
		}


		/// <summary>
		/// 列方向插入
		/// </summary>
		public void InsertRows(int index, int count)
		{
			// Column-axis counterpart of InsertColumns: the same shift-or-grow rule applied to
			// StartColumn, EndColumn and ColumnCount.
			for (int num = 0; num < rects.Count; num++)
			{
				CellRange5 item = rects[num];
				if (index <= item.StartColumn)
				{
					item.Offset(count, 0);
					rects[num] = item;
					lookup = null;
				}
				else if (index < item.EndColumn)
				{
					item.ColumnCount += count;
					rects[num] = item;
					lookup = null;
				}
			}
		}


		/// <summary>
		/// 列方向清除
		/// </summary>
		public void DeleteRows(int index, int count)
		{
			// Column-axis counterpart of DeleteColumns, with the same shift, trim or drop cases
			// applied to StartColumn, EndColumn and ColumnCount.
			int num = index + count;
			List<CellRange5> list = new List<CellRange5>();
			for (int i = 0; i < rects.Count; i++)
			{
				CellRange5 item = rects[i];
				if (item.RowCount == 0)
				{
					continue;
				}
				if (index <= item.StartColumn)
				{
					if (num <= item.StartColumn)
					{
						item.Offset(-count, 0);
					}
					else
					{
						if (num >= item.EndColumn)
						{
							continue;
						}
						item.ColumnCount = item.EndColumn - num;
						item.Column = index;
					}
				}
				else if (index < item.EndColumn)
				{
					int num2 = Math.Min(num, item.EndColumn) - index;
					item.ColumnCount -= num2;
				}
				list.Add(item);
			}
			rects = list;
			lookup = null;
		}


		/// <summary>
		/// Returns range unchanged when there are no rects or both Row and Column are negative.
		/// Otherwise, while some rect from EnumerateOverlaps is not inside range by ContainsRange,
		/// ExpandTo is applied with every overlapping rect and the search repeats, since the
		/// changed range can meet further rects.
		/// </summary>
		public CellRange5 SubtractFrom(CellRange5 range)
		{
			if (rects.Count == 0)
			{
				return range;
			}
			if (range.Row < 0 && range.Column < 0)
			{
				return range;
			}
			bool flag = true;
			while (flag)
			{
				flag = false;
				var collection = EnumerateOverlaps(range);
				foreach (CellRange5 item in collection)
				{
					if (!range.ContainsRange(item))
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					foreach (CellRange5 item2 in collection)
					{
						range.ExpandTo(item2);
					}
					continue;
				}
				break;
			}
			return range;
		}


		public bool IntersectsAny(IEnumerable<CellRange5> ranges)
		{
			if (rects.Count == 0)
			{
				return false;
			}
			foreach (CellRange5 item in ranges)
			{
				// Uses the lookup instead of scanning rects, building it on first use.
				if (Lookup.ai(item))
				{
					return true;
				}
			}
			return false;
		}


		public CellRange5 RectAt(int row, int column)
		{
			if (rects.Count == 0)
			{
				return CellRange5.Empty;
			}
			bool flag = false;
			// b returns an index and sets flag; a negative index or a false flag gives
			// CellRange5.Empty.
			int num = Lookup.b(row, column, out flag);
			if (num < 0 | !flag)
			{
				return CellRange5.Empty;
			}
			return rects[num];
		}


		public bool IsNonOverlapping(IEnumerable<CellRange5> ranges)
		{
			// Returns false for no ranges. A negative Row or Column is widened to the full height
			// 1048576 or width 16384 before every pair is tested with Intersects.
			if (!ranges.Any())
			{
				return false;
			}
			List<CellRange5> list = new List<CellRange5>();
			foreach (CellRange5 current in ranges)
			{
				CellRange5 item = current;
				if (item.Row < 0)
				{
					item.Row = 0;
					item.RowCount = 1048576;
				}
				if (item.Column < 0)
				{
					item.Column = 0;
					item.ColumnCount = 16384;
				}
				list.Add(item);
			}
			for (int i = 0; i < list.Count - 1; i++)
			{
				for (int j = i + 1; j < list.Count; j++)
				{
					if (list[i].Intersects(list[j]))
					{
						return false;
					}
				}
			}
			return true;
		}


		/// <summary>
		/// Widens negative coordinates as IsNonOverlapping does and skips single cells; each range
		/// absorbs the rects it intersects through ExpandTo, removing them, and the scan repeats
		/// because the changed range may meet rects it missed before it is finally added.
		/// </summary>
		public void AddMerged(IEnumerable<CellRange5> ranges)
		{
			foreach (CellRange5 item2 in ranges)
			{
				CellRange5 item = item2;
				if (item.Row < 0)
				{
					item.Row = 0;
					item.RowCount = 1048576;
				}
				if (item.Column < 0)
				{
					item.Column = 0;
					item.ColumnCount = 16384;
				}
				if (item.RowCount == 1 && item.ColumnCount == 1)
				{
					continue;
				}
				bool flag;
				do
				{
					flag = false;
					for (int num = rects.Count - 1; num >= 0; num--)
					{
						CellRange5 existing = rects[num];
						if (existing.Intersects(item))
						{
							flag = true;
							item.ExpandTo(existing);
							rects.RemoveAt(num);
						}
					}
					if (!flag)
					{
						AddRect(item);
					}
				}
				while (flag);
			}
			// RemoveAt shifted indices, so lookup is cleared at the end.
			lookup = null;
		}


		/// <summary>
		/// 移除与给定区域相交的跨越区域
		/// </summary>
		public void RemoveOverlapsWith(IEnumerable<CellRange5> ranges)
		{
			foreach (CellRange5 item in ranges)
			{
				for (int num = rects.Count - 1; num >= 0; num--)
				{
					if (rects[num].Intersects(item))
					{
						rects.RemoveAt(num);
						lookup = null;
					}
				}
			}
		}


		/// <summary>
		/// Removes at most one rect equal to range, the last such entry in the list.
		/// </summary>
		public void RemoveRect(CellRange5 range)
		{
			for (int num = rects.Count - 1; num >= 0; num--)
			{
				if (rects[num].Equals(range))
				{
					rects.RemoveAt(num);
					lookup = null;
					break;
				}
			}
		}


		/// <summary>
		/// Scans from the end, so of equal rects the one with the highest index is kept.
		/// </summary>
		public void RemoveDuplicates()
		{
			lookup = null;
			List<CellRange5> list = new List<CellRange5>();
			for (int num = rects.Count - 1; num >= 0; num--)
			{
				bool flag = false;
				foreach (CellRange5 item in list)
				{
					if (rects[num].Equals(item))
					{
						flag = true;
						rects.RemoveAt(num);
						break;
					}
				}
				if (!flag)
				{
					list.Add(rects[num]);
				}
			}
		}


		/// <summary>
		/// Ignores 1-by-1 ranges; a live lookup gets the new rect under the index it is about to
		/// take, so it stays valid without a rebuild.
		/// </summary>
		public void AddRect(CellRange5 range)
		{
			if (range.RowCount > 1 || range.ColumnCount > 1)
			{
				if (lookup != null)
				{
					lookup.ac(range, rects.Count);
				}
				rects.Add(range);
			}
		}


		/// <summary>
		/// As an iterator this reads Lookup only when enumeration starts, not at the call.
		/// </summary>
		public IEnumerable<CellRange5> EnumerateOverlaps(CellRange5 range)
		{
			foreach (int index in Lookup.f(range))
			{
				yield return rects[index];
			}
		}


		public CellRange5? RectOrNull(int row, int column)
		{
			bool flag;
			int i = Lookup.b(row, column, out flag);
			// The lookup's flag tells whether a span covers the cell; returns null when none does.
			if (!flag)
			{
				return null;
			}
			return rects[i];
		}


		/// <summary>
		/// Drops every rect whose IsEmpty is true; lookup is cleared first because indices change.
		/// </summary>
		public void RemoveFlagged()
		{
			lookup = null;
			for (int num = rects.Count - 1; num >= 0; num--)
			{
				if (rects[num].IsEmpty)
				{
					rects.RemoveAt(num);
				}
			}
		}


		/// <summary>
		/// Empties rects only; spanRanges and sources keep their values.
		/// </summary>
		internal void Reset()
		{
			rects = new List<CellRange5>();
			lookup = null;
		}


		/// <summary>
		/// Copies rects into a new list and spanRanges through aa; sources and lookup are not
		/// carried over, so the clone builds its lookup when first read.
		/// </summary>
		public RangeSet Clone()
		{
			RangeSet result = new RangeSet();
			if (rects != null)
			{
				result.rects = new List<CellRange5>(rects);
			}
			if (spanRanges != null)
			{
				result.spanRanges = spanRanges.aa();
			}
			return result;
		}
	}
}
