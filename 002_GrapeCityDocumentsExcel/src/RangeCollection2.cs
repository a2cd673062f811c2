/*
 * Keeps a sheet's list of CellRange5 rectangles in step as rows, columns and regions are inserted
 * or deleted, and checks and performs moves, copies and pastes so that stored ranges are not cut
 * partway. RangeIndex maps each range to its list position and is built lazily; mutators clear it
 * so the next read rebuilds it, while AppendRange extends a built one. CellRange5 is a struct, so
 * each edited copy has to be written back into the list or into a replacement list.
 */
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class RangeCollection2
  {
    private RangeMap<int> rangeIndex;
    private List<CellRange5> ranges = new List<CellRange5>();
    private readonly Worksheet4 sheet;

    /// <summary>
    /// Returns the live list, not a copy, so adding to it directly leaves a built RangeIndex out of
    /// step. Reset and the Delete methods swap in a new list, so a reference taken earlier stops
    /// tracking the collection.
    /// </summary>
    public List<CellRange5> Ranges => this.ranges;

    public RangeMap<int> RangeIndex
    {
      get
      {
        // Each range is passed to ac with its list position, so the ints the map yields are
        // positions in ranges.
        if (this.rangeIndex == null)
        {
          this.rangeIndex = new RangeMap<int>();
          for (int index = 0; index < this.ranges.Count; ++index)
            this.rangeIndex.ac(this.ranges[index], index);
        }
        return this.rangeIndex;
      }
    }

    /// <summary>
    /// Bounding box of the stored ranges within the whole sheet, which spans Excel's 1048576 rows
    /// and 16384 columns.
    /// </summary>
    public CellRange5 UsedRange => this.GetBoundingBox(new CellRange5(0, 0, 1048576 /*0x100000*/, 16384 /*0x4000*/));

    public RangeCollection2(Worksheet4 a) => this.sheet = a;

    /// <summary>
    /// Removes only stored ranges lying wholly inside a; ranges that merely overlap it stay.
    /// Scanning backwards keeps the positions still to visit valid.
    /// </summary>
    public void RemoveIntersecting(CellRange5 a)
    {
      for (int index = this.ranges.Count - 1; index >= 0; --index)
      {
        if (a.ContainsRange(this.ranges[index]))
        {
          this.ranges.RemoveAt(index);
          this.rangeIndex = null;
        }
      }
    }

    /// <summary>
    /// Takes the minimum start and maximum end over non-empty ranges, or returns CellRange5.Empty
    /// when there are none. Example: StartRow 2 to EndRow 5 plus StartRow 8 to EndRow 12 gives Row
    /// 2 and RowCount 12 - 2 = 10.
    /// </summary>
    public CellRange5 GetBoundingBox(CellRange5 a)
    {
      CellRange5 bounds = CellRange5.Empty;
      if (this.ranges.Count > 0)
      {
        int minRow = int.MaxValue;
        int maxRow = int.MinValue;
        int minColumn = int.MaxValue;
        int maxColumn = int.MinValue;
        foreach (CellRange5 range in this.Ranges)
        {
          range.Intersect(a);
          if (!range.IsEmpty)
          {
            if (range.EndRow >= 1048576 /*0x100000*/)
            {
              // A range reaching the last sheet row sets the start to -1, adding only its StartRow
              // to the maximum; later Math.Min calls never raise that -1 again. Columns work the
              // same way against 16384.
              minRow = -1;
              maxRow = System.Math.Max(maxRow, range.StartRow);
            }
            else
            {
              minRow = System.Math.Min(minRow, range.StartRow);
              maxRow = System.Math.Max(maxRow, range.EndRow);
            }
            if (range.EndColumn >= 16384 /*0x4000*/)
            {
              minColumn = -1;
              maxColumn = System.Math.Max(maxColumn, range.StartColumn);
            }
            else
            {
              minColumn = System.Math.Min(minColumn, range.StartColumn);
              maxColumn = System.Math.Max(maxColumn, range.EndColumn);
            }
          }
        }
        bounds.Row = minRow;
        bounds.RowCount = maxRow - minRow;
        bounds.Column = minColumn;
        bounds.ColumnCount = maxColumn - minColumn;
      }
      return bounds;
    }

    /// <summary>
    /// Allows inserting b rows at a when a is at or past the EndRow of the index's n, or when that
    /// EndRow plus b stays within 1048576. For example, EndRow 1048570 allows b = 6 but not b = 7.
    /// </summary>
    public bool CanInsertRows(int a, int b)
    {
      int lastRow = this.RangeIndex.n.EndRow;
      return a >= lastRow || lastRow + b <= 1048576 /*0x100000*/;
    }

    /// <summary>
    /// Ranges starting at or below row a move down by b, and a range with a strictly inside it
    /// grows by b. Example with a = 5 and b = 2: StartRow 6 becomes 8, and StartRow 3 with EndRow 9
    /// gains 2 rows.
    /// </summary>
    public void InsertRows(int a, int b)
    {
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (a <= range.StartRow)
        {
          range.Offset(0, b);
          this.ranges[index] = range;
          this.rangeIndex = null;
        }
        else if (a < range.EndRow)
        {
          range.RowCount += b;
          this.ranges[index] = range;
          this.rangeIndex = null;
        }
      }
    }

    /// <summary>
    /// Builds the list of ranges that survive deleting b rows from a, dropping ranges with RowCount
    /// 0. Example with a = 3 and b = 4 (end 7): StartRow 8 moves to 4; StartRow 5 with EndRow 10
    /// keeps RowCount 10 - 7 = 3 from row 3; StartRow 4 with EndRow 6 is dropped; StartRow 1 with
    /// EndRow 5 loses min(7, 5) - 3 = 2 rows.
    /// </summary>
    public void DeleteRows(int a, int b)
    {
      int end = a + b;
      List<CellRange5> remaining = new List<CellRange5>();
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (range.RowCount != 0)
        {
          if (a <= range.StartRow)
          {
            if (end <= range.StartRow)
              range.Offset(0, -b);
            else if (end < range.EndRow)
            {
              range.RowCount = range.EndRow - end;
              range.Row = a;
            }
            else
              continue;
          }
          else if (a < range.EndRow)
          {
            int removed = System.Math.Min(end, range.EndRow) - a;
            range.RowCount -= removed;
          }
          remaining.Add(range);
        }
      }
      this.ranges = remaining;
      this.rangeIndex = null;
    }

    /// <summary>
    /// Column counterpart of CanInsertRows, using the n EndColumn and the 16384-column limit.
    /// </summary>
    public bool CanInsertColumns(int a, int b)
    {
      int lastColumn = this.RangeIndex.n.EndColumn;
      return a >= lastColumn || lastColumn + b <= 16384 /*0x4000*/;
    }

    /// <summary>
    /// Column counterpart of InsertRows: ranges at or right of column a shift right by b, and
    /// ranges straddling a widen by b.
    /// </summary>
    public void InsertColumns(int a, int b)
    {
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (a <= range.StartColumn)
        {
          range.Offset(b, 0);
          this.ranges[index] = range;
          this.rangeIndex = null;
        }
        else if (a < range.EndColumn)
        {
          range.ColumnCount += b;
          this.ranges[index] = range;
          this.rangeIndex = null;
        }
      }
    }

    /// <summary>
    /// Mirrors DeleteRows on columns, shifting, trimming or dropping ranges against the span a to a
    /// + b. Ranges with RowCount 0 are dropped here as well.
    /// </summary>
    public void DeleteColumns(int a, int b)
    {
      int end = a + b;
      List<CellRange5> remaining = new List<CellRange5>();
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (range.RowCount != 0)
        {
          if (a <= range.StartColumn)
          {
            if (end <= range.StartColumn)
              range.Offset(-b, 0);
            else if (end < range.EndColumn)
            {
              range.ColumnCount = range.EndColumn - end;
              range.Column = a;
            }
            else
              continue;
          }
          else if (a < range.EndColumn)
          {
            int removed = System.Math.Min(end, range.EndColumn) - a;
            range.ColumnCount -= removed;
          }
          remaining.Add(range);
        }
      }
      this.ranges = remaining;
      this.rangeIndex = null;
    }

    /// <summary>
    /// Returns false when region a would cut through a stored range. With b true, a range is cut
    /// when a starts left of its EndColumn and a's StartRow or EndRow lies strictly between the
    /// range's StartRow and EndRow. With b false, rows and columns swap roles.
    /// </summary>
    public bool IsRegionFree(CellRange5 a, bool b)
    {
      foreach (CellRange5 range in this.ranges)
      {
        if (b)
        {
          if (a.StartColumn < range.EndColumn && (a.StartRow > range.StartRow && a.StartRow < range.EndRow || a.EndRow > range.StartRow && a.EndRow < range.EndRow))
            return false;
        }
        else if (a.StartRow < range.EndRow && (a.StartColumn > range.StartColumn && a.StartColumn < range.EndColumn || a.EndColumn > range.StartColumn && a.EndColumn < range.EndColumn))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Same test as IsRegionFree; RemoveRegion uses it as its guard.
    /// </summary>
    public bool IsRegionFreeOfRanges(CellRange5 a, bool b)
    {
      foreach (CellRange5 range in this.ranges)
      {
        if (b)
        {
          if (a.StartColumn < range.EndColumn && (a.StartRow > range.StartRow && a.StartRow < range.EndRow || a.EndRow > range.StartRow && a.EndRow < range.EndRow))
            return false;
        }
        else if (a.StartRow < range.EndRow && (a.StartColumn > range.StartColumn && a.StartColumn < range.EndColumn || a.EndColumn > range.StartColumn && a.EndColumn < range.EndColumn))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Inserts a c-by-d region at (a, b) and does nothing if the region would split a range. With e
    /// true, only ranges whose rows fit within the region's rows change: those at or right of its
    /// StartColumn shift right by d, and those straddling it widen by d. With e false, rows and
    /// columns swap roles.
    /// </summary>
    public void InsertRegion(int a, int b, int c, int d, bool e)
    {
      CellRange5 region = new CellRange5()
      {
        Row = a,
        Column = b,
        RowCount = c,
        ColumnCount = d
      };
      if (!this.IsRegionFree(region, e))
        return;
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (e)
        {
          if (region.StartRow <= range.StartRow && region.EndRow >= range.EndRow)
          {
            if (region.StartColumn <= range.StartColumn)
            {
              range.Offset(region.ColumnCount, 0);
              this.rangeIndex = null;
            }
            else if (region.StartColumn < range.EndColumn)
            {
              range.ColumnCount += region.ColumnCount;
              this.rangeIndex = null;
            }
          }
        }
        else if (region.StartColumn <= range.StartColumn && region.EndColumn >= range.EndColumn)
        {
          if (region.StartRow <= range.StartRow)
          {
            range.Offset(0, region.RowCount);
            this.rangeIndex = null;
          }
          else if (region.StartRow < range.EndRow)
          {
            range.RowCount += region.RowCount;
            this.rangeIndex = null;
          }
        }
        // Writes the struct copy back on every pass, whether or not it changed.
        this.ranges[index] = range;
      }
    }

    /// <summary>
    /// Removes a c-by-d region at (a, b) under the same guard. With e true, ranges whose rows fit
    /// within the region's rows are shifted left, trimmed to their tail past region.EndColumn,
    /// shortened, or dropped when fully covered, as DeleteColumns does. With e false, rows and
    /// columns swap roles.
    /// </summary>
    public void RemoveRegion(int a, int b, int c, int d, bool e)
    {
      CellRange5 region = new CellRange5()
      {
        Row = a,
        Column = b,
        RowCount = c,
        ColumnCount = d
      };
      if (!this.IsRegionFreeOfRanges(region, e))
        return;
      List<CellRange5> remaining = new List<CellRange5>();
      for (int index = 0; index < this.ranges.Count; ++index)
      {
        CellRange5 range = this.ranges[index];
        if (e)
        {
          if (region.StartRow <= range.StartRow && region.EndRow >= range.EndRow)
          {
            if (region.StartColumn <= range.StartColumn)
            {
              if (region.EndColumn > range.StartColumn)
              {
                if (region.EndColumn < range.EndColumn)
                {
                  range.ColumnCount = range.EndColumn - region.EndColumn;
                  range.Column = region.StartColumn;
                }
                else
                  continue;
              }
              else
                range.Offset(-region.ColumnCount, 0);
            }
            else if (region.StartColumn < range.EndColumn)
            {
              int removed = System.Math.Min(region.EndColumn, range.EndColumn) - region.StartColumn;
              range.ColumnCount -= removed;
            }
          }
        }
        else if (region.StartColumn <= range.StartColumn && region.EndColumn >= range.EndColumn)
        {
          if (region.StartRow <= range.StartRow)
          {
            if (region.EndRow > range.StartRow)
            {
              if (region.EndRow < range.EndRow)
              {
                range.RowCount = range.EndRow - region.EndRow;
                range.Row = region.StartRow;
              }
              else
                continue;
            }
            else
              range.Offset(0, -region.RowCount);
          }
          else if (region.StartRow < range.EndRow)
          {
            int removed = System.Math.Min(region.EndRow, range.EndRow) - region.StartRow;
            range.RowCount -= removed;
          }
        }
        remaining.Add(range);
      }
      this.ranges = remaining;
      this.rangeIndex = null;
    }

    /// <summary>
    /// Checks that moving source a onto b keeps every range in c's store whole; c must be a
    /// WorksheetRangeView or the cast throws. Whole-row or whole-column sources always pass. A
    /// target range that b touches blocks the move if it sticks out of b, or if it sits in this
    /// same store and a overlaps it without containing it.
    /// </summary>
    public bool CanMoveTo(CellRange5 a, CellRange5 b, IPivotSheet c)
    {
      RangeCollection2 target = ((WorksheetRangeView) c).CellStore;
      if (a.IsEntireRow || a.IsEntireColumn)
        return true;
      foreach (CellRange5 range in target.Ranges)
      {
        if (b.Intersects(range))
        {
          if (!b.ContainsRange(range) || this != target || !a.Intersects(range) || a.ContainsRange(range))
          {
            if (!b.ContainsRange(range))
              return false;
          }
          else
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Same test as CanMoveTo, for a same-size destination whose top-left is row b, column c.
    /// </summary>
    public bool CanPasteAt(CellRange5 a, int b, int c, IPivotSheet d)
    {
      if (a.IsEntireRow || a.IsEntireColumn)
        return true;
      CellRange5 destination = a;
      destination.Row = b;
      destination.Column = c;
      RangeCollection2 target = ((WorksheetRangeView) d).CellStore;
      foreach (CellRange5 range in target.Ranges)
      {
        if (destination.Intersects(range))
        {
          if (!destination.ContainsRange(range) || this != target || !a.Intersects(range) || a.ContainsRange(range))
          {
            if (!destination.ContainsRange(range))
              return false;
          }
          else
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Stricter than CanPasteAt and without the whole-row shortcut. A target range inside the
    /// destination also blocks when it is in this store and a touches it at all, and every range
    /// here that a touches must lie wholly in a.
    /// </summary>
    public bool CanMoveAt(CellRange5 a, int b, int c, IPivotSheet d)
    {
      CellRange5 destination = a;
      destination.Row = b;
      destination.Column = c;
      RangeCollection2 target = ((WorksheetRangeView) d).CellStore;
      foreach (CellRange5 range in target.Ranges)
      {
        if (destination.Intersects(range))
        {
          if (!destination.ContainsRange(range) || this != target || !a.Intersects(range))
          {
            if (!destination.ContainsRange(range))
              return false;
          }
          else
            return false;
        }
      }
      foreach (CellRange5 range in this.Ranges)
      {
        if (a.Intersects(range) && !a.ContainsRange(range))
          return false;
      }
      return true;
    }

    /// <summary>
    /// After removing ranges wholly inside b from c's store, tiles b with copies of a's ranges,
    /// repeating a b.RowCount / a.RowCount times down and b.ColumnCount / a.ColumnCount times
    /// across. Example: a with 3 rows at row 2 and b with 7 rows at row 10 gives two row repeats at
    /// offsets 8 and 11, and the seventh row gets none.
    /// </summary>
    public void TileRanges(CellRange5 a, CellRange5 b, IPivotSheet c)
    {
      RangeCollection2 target = ((WorksheetRangeView) c).CellStore;
      target.RemoveIntersecting(b);
      List<CellRange5> sourceRanges = new List<CellRange5>();
      // Whole-row or whole-column sources take only ranges lying wholly inside a. Other sources
      // take a range whose Row and Column cell is in a, clipped to a, and only if the clipped part
      // spans more than one cell.
      if (a.IsEntireRow || a.IsEntireColumn)
      {
        foreach (CellRange5 range in this.GetIntersecting(a))
        {
          if (a.ContainsRange(range))
            sourceRanges.Add(range);
        }
      }
      else
      {
        foreach (CellRange5 range in this.GetIntersecting(a))
        {
          if (a.Intersects(range) && a.ContainsCell(range.Column, range.Row))
          {
            CellRange5 clipped = range;
            clipped.Intersect(a);
            if (clipped.RowCount > 1 || clipped.ColumnCount > 1)
              sourceRanges.Add(clipped);
          }
        }
      }
      if (sourceRanges.Count <= 0)
        return;
      int rowRepeats = b.RowCount / a.RowCount;
      int columnRepeats = b.ColumnCount / a.ColumnCount;
      List<CellRange5> pending = new List<CellRange5>();
      bool addDirectly = this == target && b.Intersects(a);
      for (int rowIndex = 0; rowIndex < rowRepeats; ++rowIndex)
      {
        int rowOffset = b.Row - a.Row + rowIndex * a.RowCount;
        for (int columnIndex = 0; columnIndex < columnRepeats; ++columnIndex)
        {
          int columnOffset = b.Column - a.Column + columnIndex * a.ColumnCount;
          for (int sourceIndex = 0; sourceIndex < sourceRanges.Count; ++sourceIndex)
          {
            CellRange5 copy = sourceRanges[sourceIndex];
            copy.Offset(columnOffset, rowOffset);
            bool blocked = false;
            // For whole-row or whole-column sources, a copy is skipped when it overlaps any range
            // from c.GetExpanded for the shifted source that is not wholly inside that shifted
            // source.
            if (a.IsEntireRow || a.IsEntireColumn)
            {
              CellRange5 shifted = a;
              shifted.Offset(columnOffset, rowOffset);
              foreach (CellRange5 expanded in c.GetExpanded(shifted, false))
              {
                if (!shifted.ContainsRange(expanded) && copy.Intersects(expanded))
                {
                  blocked = true;
                  break;
                }
              }
            }
            if (!blocked)
            {
              // When the target is this store and the two areas overlap, copies go in at once;
              // otherwise they are appended together after the loops.
              if (addDirectly)
              {
                target.ranges.Add(copy);
                target.rangeIndex = null;
              }
              else
                pending.Add(copy);
            }
          }
        }
      }
      if (pending.Count <= 0)
        return;
      target.ranges.AddRange(pending);
      target.rangeIndex = null;
    }

    /// <summary>
    /// The destination has a's size, so TileRanges makes exactly one copy.
    /// </summary>
    public void CopyRangeTo(CellRange5 a, int b, int c, IPivotSheet d)
    {
      CellRange5 destination = a;
      destination.Row = b;
      destination.Column = c;
      this.TileRanges(a, destination, d);
    }

    /// <summary>
    /// Does nothing unless CanMoveAt allows the move. Target ranges wholly inside the destination
    /// are each passed to d.Expand. Ranges wholly inside a are then removed here, shifted by (c -
    /// a.Column, b - a.Row), and the shifted list goes to d.Clear.
    /// </summary>
    public void MoveRange(CellRange5 a, int b, int c, IPivotSheet d)
    {
      if (!this.CanMoveAt(a, b, c, d))
        return;
      CellRange5 destination = a;
      destination.Row = b;
      destination.Column = c;
      int rowOffset = b - a.Row;
      int columnOffset = c - a.Column;
      List<CellRange5> targetRanges = d.GetRanges(false).ToList<CellRange5>();
      for (int index = targetRanges.Count - 1; index >= 0; --index)
      {
        CellRange5 range = targetRanges[index];
        if (destination.ContainsRange(range))
        {
          targetRanges.RemoveAt(index);
          d.Expand(range);
        }
      }
      List<CellRange5> moved = new List<CellRange5>();
      // Iterates over a snapshot so RemoveRange can change the live list during the loop.
      List<CellRange5> current = this.Ranges.ToList<CellRange5>();
      for (int index = current.Count - 1; index >= 0; --index)
      {
        CellRange5 range = current[index];
        if (a.Intersects(range) && a.ContainsRange(range))
        {
          current.RemoveAt(index);
          this.RemoveRange(range);
          range.Offset(columnOffset, rowOffset);
          moved.Add(range);
        }
      }
      d.Clear(moved);
    }

    /// <summary>
    /// Grows a until every stored range it touches lies wholly inside it, looping because each
    /// growth can reach new ranges. Returns a unchanged when there are no ranges or when both Row
    /// and Column are negative. Example: rows 5 to 6 touching a range on rows 4 to 8 grows to rows
    /// 4 to 8, then is checked again.
    /// </summary>
    public CellRange5 NormalizeRange(CellRange5 a)
    {
      if (this.ranges.Count == 0)
        return a;
      if (a.Row < 0 && a.Column < 0)
        return a;
      bool changed = true;
      while (changed)
      {
        changed = false;
        IEnumerable<CellRange5> intersecting = this.GetIntersecting(a);
        foreach (CellRange5 range in intersecting)
        {
          if (!a.ContainsRange(range))
          {
            changed = true;
            break;
          }
        }
        if (changed)
        {
          foreach (CellRange5 range in intersecting)
            a.ExpandTo(range);
        }
      }
      return a;
    }

    /// <summary>
    /// Returns false at once on an empty store; otherwise returns true on the first range of a for
    /// which the index's ai call is true.
    /// </summary>
    public bool IntersectsAny(IEnumerable<CellRange5> a)
    {
      if (this.ranges.Count == 0)
        return false;
      foreach (CellRange5 range in a)
      {
        if (this.RangeIndex.ai(range))
          return true;
      }
      return false;
    }

    /// <summary>
    /// The int from the index's b call is used as a position in ranges; CellRange5.Empty comes back
    /// when it is negative or found is false.
    /// </summary>
    public CellRange5 FindRangeAt(int a, int b)
    {
      if (this.ranges.Count == 0)
        return CellRange5.Empty;
      bool found;
      int index = this.RangeIndex.b(a, b, out found);
      return index < 0 || !found ? CellRange5.Empty : this.ranges[index];
    }

    /// <summary>
    /// Returns true only when a is non-empty and no two of its ranges intersect. A negative Row or
    /// Column is first widened to all 1048576 rows or 16384 columns, and every pair is compared
    /// once.
    /// </summary>
    public bool AreDisjoint(IEnumerable<CellRange5> a)
    {
      if (!a.Any<CellRange5>())
        return false;
      List<CellRange5> normalized = new List<CellRange5>();
      foreach (CellRange5 item in a)
      {
        CellRange5 range = item;
        if (range.Row < 0)
        {
          range.Row = 0;
          range.RowCount = 1048576 /*0x100000*/;
        }
        if (range.Column < 0)
        {
          range.Column = 0;
          range.ColumnCount = 16384 /*0x4000*/;
        }
        normalized.Add(range);
      }
      for (int index1 = 0; index1 < normalized.Count - 1; ++index1)
      {
        for (int index2 = index1 + 1; index2 < normalized.Count; ++index2)
        {
          if (normalized[index1].Intersects(normalized[index2]))
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns unchanged unless the sheet's Views.IsMerged(a) is true. A negative Row or Column is
    /// widened to the full sheet, and single-cell ranges are skipped.
    /// </summary>
    public void AddRangesExpanded(IEnumerable<CellRange5> a)
    {
      if (!this.sheet.Views.IsMerged(a))
        return;
      foreach (CellRange5 item in a)
      {
        CellRange5 range = item;
        if (range.Row < 0)
        {
          range.Row = 0;
          range.RowCount = 1048576 /*0x100000*/;
        }
        if (range.Column < 0)
        {
          range.Column = 0;
          range.ColumnCount = 16384 /*0x4000*/;
        }
        if (range.RowCount != 1 || range.ColumnCount != 1)
        {
          // Each pass removes every stored range overlapping the new one and grows the new one
          // over it, which can reach further ranges. The range is appended only after a pass
          // absorbs nothing, so no stored range overlaps it.
          bool merged;
          do
          {
            merged = false;
            for (int index = this.ranges.Count - 1; index >= 0; --index)
            {
              CellRange5 existing = this.ranges[index];
              if (existing.Intersects(range))
              {
                merged = true;
                range.ExpandTo(existing);
                this.ranges.RemoveAt(index);
              }
            }
            if (!merged)
              this.AppendRange(range);
          }
          while (merged);
        }
      }
      // Cleared because the RemoveAt calls above leave any built index out of step.
      this.rangeIndex = null;
    }

    /// <summary>
    /// Removes every stored range overlapping any range in a, scanning backwards so removals skip
    /// nothing.
    /// </summary>
    public void RemoveRanges(IEnumerable<CellRange5> a)
    {
      foreach (CellRange5 range in a)
      {
        for (int index = this.ranges.Count - 1; index >= 0; --index)
        {
          if (this.ranges[index].Intersects(range))
          {
            this.ranges.RemoveAt(index);
            this.rangeIndex = null;
          }
        }
      }
    }

    /// <summary>
    /// Removes only the stored range equal to a that sits nearest the end.
    /// </summary>
    public void RemoveRange(CellRange5 a)
    {
      for (int index = this.ranges.Count - 1; index >= 0; --index)
      {
        if (this.ranges[index].Equals(a))
        {
          this.ranges.RemoveAt(index);
          this.rangeIndex = null;
          break;
        }
      }
    }

    /// <summary>
    /// Scanning from the end, a range already seen is removed, so the highest-positioned copy
    /// survives; for example, [A, B, A] becomes [B, A].
    /// </summary>
    public void RemoveDuplicates()
    {
      this.rangeIndex = null;
      List<CellRange5> seen = new List<CellRange5>();
      for (int index = this.ranges.Count - 1; index >= 0; --index)
      {
        bool duplicate = false;
        foreach (CellRange5 range in seen)
        {
          if (this.ranges[index].Equals(range))
          {
            duplicate = true;
            this.ranges.RemoveAt(index);
            break;
          }
        }
        if (!duplicate)
          seen.Add(this.ranges[index]);
      }
    }

    /// <summary>
    /// Registers a before the list grows, because ranges.Count at this point is the position it
    /// will take; with no built index, the next RangeIndex read covers it.
    /// </summary>
    public void AppendRange(CellRange5 a)
    {
      if (this.rangeIndex != null)
        this.rangeIndex.ac(a, this.ranges.Count);
      this.ranges.Add(a);
    }

    /// <summary>
    /// Runs lazily against the current list, yielding ranges at the positions that the index's f
    /// call gives for a.
    /// </summary>
    public IEnumerable<CellRange5> GetIntersecting(CellRange5 a)
    {
      foreach (int index in this.RangeIndex.f(a))
        yield return this.ranges[index];
    }

    /// <summary>
    /// After calling ag(a) on the map from au, yields nothing when its l is true, and otherwise
    /// yields the ranges at the positions from its e call.
    /// </summary>
    public IEnumerable<CellRange5> GetMatching(CalcOperand a)
    {
      RangeMap<int> map = this.RangeIndex.au();
      map.ag(a);
      if (map.l)
        yield break;
      foreach (int index in map.e())
        yield return this.ranges[index];
    }

    /// <summary>
    /// Like FindRangeAt, but returns null instead of Empty when found is false.
    /// </summary>
    public CellRange5? FindRangeOrNull(int a, int b)
    {
      bool found;
      int index = this.RangeIndex.b(a, b, out found);
      return found ? new CellRange5?(this.ranges[index]) : new CellRange5?();
    }

    public void RemoveFlagged()
    {
      for (int index = this.ranges.Count - 1; index >= 0; --index)
      {
        // Removes only ranges that are empty, and drops the index when one is removed.
        if (this.ranges[index].IsEmpty)
        {
          this.ranges.RemoveAt(index);
          this.rangeIndex = null;
        }
      }
    }

    /// <summary>
    /// Replaces the list rather than clearing it, so lists obtained earlier through Ranges keep
    /// their contents.
    /// </summary>
    internal void Reset()
    {
      this.ranges = new List<CellRange5>();
      this.rangeIndex = null;
    }
  }
}
