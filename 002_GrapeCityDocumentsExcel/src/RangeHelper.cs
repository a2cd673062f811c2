/*
 * Inspects sets of cell ranges: GetKinds summarizes which kinds of selection they hold, and
 * Overlaps checks whether any two share a cell.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  internal static class RangeHelper
  {
    /// <summary>
    /// Each range adds one flag: Sheet when it spans all rows and all columns, Column for all rows
    /// only, Row for all columns only, and Cell otherwise. Null or empty input gives None.
    /// </summary>
    public static SelectionKinds GetKinds(IEnumerable<CellRange5> ranges)
    {
      if (ranges == null)
        return SelectionKinds.None;
      SelectionKinds kinds = SelectionKinds.None;
      foreach (CellRange5 range in ranges)
      {
        if (range.IsEntireRow && range.IsEntireColumn)
          kinds |= SelectionKinds.Sheet;
        else if (range.IsEntireColumn)
          kinds |= SelectionKinds.Column;
        else if (range.IsEntireRow)
          kinds |= SelectionKinds.Row;
        else
          kinds |= SelectionKinds.Cell;
      }
      return kinds;
    }

    /// <summary>
    /// Compares every pair once, so the cost grows with the square of the count. Ranges that only
    /// touch at an edge do not count as overlapping.
    /// </summary>
    public static bool Overlaps(IEnumerable<CellRange5> ranges)
    {
      List<CellRange5> list = ranges.ToList<CellRange5>();
      for (int index1 = 0; index1 < list.Count - 1; ++index1)
      {
        for (int index2 = index1 + 1; index2 < list.Count; ++index2)
        {
          if (list[index2].EndColumn > list[index1].StartColumn && list[index2].EndRow > list[index1].StartRow && list[index2].StartColumn < list[index1].EndColumn && list[index2].StartRow < list[index1].EndRow)
            return true;
        }
      }
      return false;
    }
  }
}
