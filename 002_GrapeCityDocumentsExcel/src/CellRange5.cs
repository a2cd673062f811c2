/*
 * Represents a rectangular block of sheet cells as a zero-based start row and column plus row and
 * column counts, with exclusive ends (end = start + count). A span that starts at 0 with
 * int.MaxValue items marks a whole axis, and Normalize, Parse and Format produce that form from
 * negative input. Normalize, Offset, Intersect, ExpandTo and the insert and remove methods change
 * the struct in place, so they must be called on a variable. Called on a copy, such as a list
 * element or a readonly field, they leave the stored value unchanged. Parse reads A1-style text
 * and Format writes it back.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal partial struct CellRange5 : IEquatable<CellRange5>
  {
    /// <summary>
    /// Equal to a default-constructed value; IsEmpty is true for it because both counts are zero.
    /// </summary>
    public static readonly CellRange5 Empty = new CellRange5(0, 0, 0, 0);
    /// <summary>
    /// Both the entire-row and entire-column tests are true for this value, so Format writes it as
    /// two corner cells with the ends capped at 16384 columns and 1048576 rows.
    /// </summary>
    public static readonly CellRange5 MaxRange = new CellRange5(0, 0, 2147483647, 2147483647);
    private int row;
    private int column;
    private int rowCount;
    private int columnCount;

    public int Row
    {
      get => this.row;
      set => this.row = value;
    }

    public int Column
    {
      get => this.column;
      set => this.column = value;
    }

    public int RowCount
    {
      get => this.rowCount;
      set => this.rowCount = value;
    }

    public int ColumnCount
    {
      get => this.columnCount;
      set => this.columnCount = value;
    }

    /// <summary>
    /// Entire-row means the column span starts at 0 and has int.MaxValue columns, so the rows are
    /// covered at full width.
    /// </summary>
    public bool IsEntireRow => this.Column == 0 && this.ColumnCount == int.MaxValue;

    public bool IsEntireColumn => this.Row == 0 && this.RowCount == int.MaxValue;

    /// <summary>
    /// True only for a one-row band that spans all columns; a one-row block across a few columns
    /// gives false.
    /// </summary>
    public bool IsSingleRow => this.RowCount == 1 && this.IsEntireRow;

    public bool IsSingleColumn => this.ColumnCount == 1 && this.IsEntireColumn;

    public int StartColumn => this.Column;

    public int StartRow => this.Row;

    /// <summary>
    /// Ends are exclusive: a range at column 2 with 3 columns has EndColumn 5 and covers columns 2,
    /// 3 and 4.
    /// </summary>
    public int EndColumn => this.Column + this.ColumnCount;

    public int EndRow => this.Row + this.RowCount;

    /// <summary>
    /// A zero count on either axis makes the range empty, wherever it sits.
    /// </summary>
    public bool IsEmpty => this.ColumnCount == 0 || this.RowCount == 0;

    public CellRange5(int row, int column, int rowCount, int columnCount)
    {
      this.row = row;
      this.column = column;
      this.rowCount = rowCount;
      this.columnCount = columnCount;
    }

    /// <summary>
    /// A negative row or column turns that axis into a whole-axis span starting at 0; non-negative
    /// values are left as they are.
    /// </summary>
    public void Normalize()
    {
      if (this.Row < 0)
      {
        this.Row = 0;
        this.RowCount = int.MaxValue;
      }
      if (this.Column >= 0)
        return;
      this.Column = 0;
      this.ColumnCount = int.MaxValue;
    }

    /// <summary>
    /// Takes the column first. The test is half-open, so a cell at EndColumn or EndRow lies
    /// outside.
    /// </summary>
    public bool ContainsCell(int column, int row) => column >= this.StartColumn && column < this.EndColumn && row >= this.StartRow && row < this.EndRow;

    /// <summary>
    /// Inclusive on all four edges, so a range contains itself.
    /// </summary>
    public bool ContainsRange(CellRange5 other) => other.StartColumn >= this.StartColumn && other.EndColumn <= this.EndColumn && other.StartRow >= this.StartRow && other.EndRow <= this.EndRow;

    public void Offset(int columnOffset, int rowOffset)
    {
      this.Column += columnOffset;
      this.Row += rowOffset;
    }

    /// <summary>
    /// Shrinks this range to the overlap of the two. Example: row 0, column 0, 3 by 3 intersected
    /// with row 2, column 1, 4 by 4 gives left 1, top 2, right 3 and bottom 3, so column 1, row 2,
    /// two columns and one row. With no overlap, including ranges that only touch, all four fields
    /// become 0.
    /// </summary>
    public void Intersect(CellRange5 other)
    {
      CellRange5 current = this;
      CellRange5 range = other;
      int left = Math.Max(current.Column, range.Column);
      int top = Math.Max(current.Row, range.Row);
      int right = Math.Min(current.EndColumn, range.EndColumn);
      int bottom = Math.Min(current.EndRow, range.EndRow);
      if (left >= right || top >= bottom)
      {
        this.Column = 0;
        this.Row = 0;
        this.ColumnCount = 0;
        this.RowCount = 0;
      }
      else
      {
        this.Column = left;
        this.Row = top;
        this.ColumnCount = right - left;
        this.RowCount = bottom - top;
      }
    }

    /// <summary>
    /// Uses strict comparisons, so ranges that only share an edge, such as column spans ending at 3
    /// and starting at 3, do not intersect.
    /// </summary>
    public bool Intersects(CellRange5 other)
    {
      CellRange5 current = this;
      CellRange5 range = other;
      return current.StartColumn < range.EndColumn && current.EndColumn > range.StartColumn && current.StartRow < range.EndRow && current.EndRow > range.StartRow;
    }

    /// <summary>
    /// Returns the smallest range covering both, built from the minimum starts and the maximum
    /// exclusive ends. Example: Row 1 with 2 rows and Row 5 with 1 row give top 1 and bottom 6, so
    /// RowCount 5. Empty inputs are not skipped here, unlike in ExpandTo.
    /// </summary>
    public static CellRange5 Union(CellRange5 first, CellRange5 second)
    {
      int left = Math.Min(first.StartColumn, second.StartColumn);
      int right = Math.Max(first.EndColumn, second.EndColumn);
      int top = Math.Min(first.StartRow, second.StartRow);
      int bottom = Math.Max(first.EndRow, second.EndRow);
      return new CellRange5()
      {
        Row = top,
        Column = left,
        RowCount = bottom - top,
        ColumnCount = right - left
      };
    }

    /// <summary>
    /// Grows this range in place to the bounding box of both. An empty other changes nothing, and
    /// an empty this simply takes other's values.
    /// </summary>
    internal void ExpandTo(CellRange5 other)
    {
      if (other.IsEmpty)
        return;
      if (this.IsEmpty)
      {
        this.Row = other.Row;
        this.RowCount = other.RowCount;
        this.Column = other.Column;
        this.ColumnCount = other.ColumnCount;
      }
      else
      {
        int top = Math.Min(this.Row, other.Row);
        // The old end is read before RowCount and Row are rewritten, since EndRow is derived from
        // both.
        int endRow = this.EndRow;
        this.RowCount = Math.Max(endRow, other.EndRow) - top;
        this.Row = top;
        int left = Math.Min(this.Column, other.Column);
        int endColumn = this.EndColumn;
        this.ColumnCount = Math.Max(endColumn, other.EndColumn) - left;
        this.Column = left;
      }
    }

    /// <summary>
    /// Drops any sheet name before the last '!'. One part then gives a single cell, and two parts
    /// joined by ':' give the block between them. Null or empty text returns Empty, and three or
    /// more parts return an all-zero range.
    /// </summary>
    public static CellRange5 Parse(string reference)
    {
      if (string.IsNullOrEmpty(reference))
        return CellRange5.Empty;
      int sheetSeparator = reference.LastIndexOf('!');
      if (sheetSeparator >= 0)
        reference = reference.Substring(sheetSeparator + 1);
      string[] parts = reference.Split(':', StringSplitOptions.None);
      if (parts.Length == 1)
      {
        int row = CellReferenceHelper.GetRow(parts[0]);
        int column = CellReferenceHelper.GetColumn(parts[0]);
        CellRange5 range = new CellRange5()
        {
          Row = row,
          Column = column,
          RowCount = 1,
          ColumnCount = 1
        };
        // A negative row from the lookup widens the single reference to all rows, and a negative
        // column widens it to all columns.
        if (range.Row < 0)
        {
          range.Row = 0;
          range.RowCount = int.MaxValue;
        }
        if (range.Column < 0)
        {
          range.Column = 0;
          range.ColumnCount = int.MaxValue;
        }
        return range;
      }
      if (parts.Length != 2)
        return new CellRange5();
      int row1 = CellReferenceHelper.GetRow(parts[0]);
      int row2 = CellReferenceHelper.GetRow(parts[1]);
      int column1 = CellReferenceHelper.GetColumn(parts[0]);
      int column2 = CellReferenceHelper.GetColumn(parts[1]);
      CellRange5 result = new CellRange5();
      // Starts take the smaller lookup and counts reach the larger one inclusively. For rows 1 and
      // 4 this gives Row 1 and RowCount 4, whichever part comes first.
      result.Row = Math.Min(row1, row2);
      result.Column = Math.Min(column1, column2);
      // Only when both parts yield -1 does the range cover every row.
      if (row1 == -1 && row2 == -1)
      {
        result.Row = 0;
        result.RowCount = int.MaxValue;
      }
      else
        result.RowCount = Math.Max(row1, row2) - result.Row + 1;
      if (column1 == -1 && column2 == -1)
      {
        result.Column = 0;
        result.ColumnCount = int.MaxValue;
      }
      else
        result.ColumnCount = Math.Max(column1, column2) - result.Column + 1;
      return result;
    }

    public override string ToString() => this.Format(false);

    /// <summary>
    /// Writes A1-style text, prefixing each column and row with '$' when absolute is true; an empty
    /// range gives an empty string. Negative starts or counts are treated as whole-axis spans on a
    /// local copy, so this value is not changed.
    /// </summary>
    public string Format(bool absolute)
    {
      if (this.IsEmpty)
        return string.Empty;
      CellRange5 range = this;
      if (range.Row < 0 || range.RowCount < 0)
      {
        range.Row = 0;
        range.RowCount = int.MaxValue;
      }
      if (range.Column < 0 || range.ColumnCount < 0)
      {
        range.Column = 0;
        range.ColumnCount = int.MaxValue;
      }
      string prefix = absolute ? "$" : string.Empty;
      string startColumn = prefix + CellReferenceHelper.e(range.Column);
      // Rows are stored zero-based and written one-based, so Row 0 prints as 1.
      string startRow = prefix + (range.Row + 1).ToString();
      long endColumnValue = range.EndColumn;
      // EndColumn is exclusive, so 1 is taken off before conversion; an end above 16384 is first
      // capped at 16384.
      string endColumn = prefix + CellReferenceHelper.e((Math.Abs(endColumnValue) > 16384L ? 16384 : range.EndColumn) - 1);
      long endRowValue = range.EndRow;
      // The exclusive zero-based EndRow equals the inclusive one-based last row, so it needs no
      // adjustment: Row 2 with 3 rows prints as 3:5. An end above 1048576 is capped.
      string endRow = prefix + (Math.Abs(endRowValue) > 1048576L ? 1048576 : range.EndRow).ToString();
      // Whole-row bands print row numbers only and whole-column bands print column parts only. A
      // range that is both prints full corner cells.
      if (range.IsEntireRow)
      {
        if (!range.IsEntireColumn)
          return startRow + ":" + endRow;
        return startColumn + startRow + ":" + endColumn + endRow;
      }
      if (range.IsEntireColumn)
        return startColumn + ":" + endColumn;
      // A one-by-one range prints as a single cell; anything larger prints as start:end.
      return range.ColumnCount > 1 || range.RowCount > 1 ? startColumn + startRow + ":" + endColumn + endRow : startColumn + startRow;
    }

    /// <summary>
    /// Compares position and size field by field, so two empty ranges at different places are not
    /// equal.
    /// </summary>
    public bool Equals(CellRange5 other) => this.Row == other.Row && this.Column == other.Column && this.RowCount == other.RowCount && this.ColumnCount == other.ColumnCount;

    /// <summary>
    /// Cuts the range into one-column slices when axis is Column and into one-row slices for any
    /// other axis value. Each slice keeps the full span of the other axis, and a zero count yields
    /// an empty list.
    /// </summary>
    public List<CellRange5> Split(AxisKind axis)
    {
      List<CellRange5> rangeList = new List<CellRange5>();
      if (axis == AxisKind.Column)
      {
        for (int index = 0; index < this.ColumnCount; ++index)
        {
          CellRange5 range = new CellRange5(this.Row, this.Column, this.RowCount, this.ColumnCount);
          range.Column += index;
          range.ColumnCount = 1;
          rangeList.Add(range);
        }
      }
      else
      {
        for (int index = 0; index < this.RowCount; ++index)
        {
          CellRange5 range = new CellRange5(this.Row, this.Column, this.RowCount, this.ColumnCount);
          range.Row += index;
          range.RowCount = 1;
          rangeList.Add(range);
        }
      }
      return rangeList;
    }

    /// <summary>
    /// Orders by row first and then by column, comparing start positions only.
    /// </summary>
    public bool IsBefore(CellRange5 other)
    {
      if (this.Row < other.Row)
        return true;
      return this.Row == other.Row && this.Column < other.Column;
    }

    /// <summary>
    /// Updates this range for count rows inserted at index. Inserting at or above the start moves
    /// the range down, inserting strictly inside grows it, and inserting at or after the end leaves
    /// it alone. Example: Row 5 with 3 rows and 2 rows inserted at 6 gives RowCount 5; inserting
    /// them at 5 gives Row 7.
    /// </summary>
    public void InsertRows(int index, int count)
    {
      if (index <= this.row)
      {
        this.row += count;
      }
      else
      {
        if (index >= this.row + this.rowCount)
          return;
        this.rowCount += count;
      }
    }

    public void RemoveRows(int index, int count)
    {
      // A removal lying wholly above the range only shifts it up by count.
      if (index + count <= this.row)
      {
        this.row -= count;
      }
      else if (index <= this.row)
      {
        // The removal cuts off the top part, and the surviving rows move up to index. Example: Row
        // 5 with 5 rows (rows 5 to 9) and rows 3 to 6 removed gives RowCount 10 - 7 = 3 and Row 3.
        // When the removal reaches the end, the count drops to 0 and Row stays.
        if (index + count < this.row + this.rowCount)
        {
          this.rowCount = this.row + this.rowCount - (index + count);
          this.row = index;
        }
        else
          this.rowCount = 0;
      }
      else
      {
        // A removal starting at or after the exclusive end leaves the range as is. Otherwise, for
        // example, Row 5 with 5 rows and 4 rows removed from 8 loses min(4, 2) = 2 rows, leaving
        // 3.
        if (index >= this.row + this.rowCount)
          return;
        // The count is reduced only by the part of the removal that lies inside the range.
        this.rowCount -= Math.Min(count, this.row + this.rowCount - index);
      }
    }

    /// <summary>
    /// Applies the InsertRows rules to columns.
    /// </summary>
    public void InsertColumns(int index, int count)
    {
      if (index <= this.column)
      {
        this.column += count;
      }
      else
      {
        if (index >= this.column + this.columnCount)
          return;
        this.columnCount += count;
      }
    }

    /// <summary>
    /// Applies the RemoveRows rules to columns, with the same three cases.
    /// </summary>
    public void RemoveColumns(int index, int count)
    {
      if (index + count <= this.column)
      {
        this.column -= count;
      }
      else if (index <= this.column)
      {
        if (index + count < this.column + this.columnCount)
        {
          this.columnCount = this.column + this.columnCount - (index + count);
          this.column = index;
        }
        else
          this.columnCount = 0;
      }
      else
      {
        if (index >= this.column + this.columnCount)
          return;
        this.columnCount -= Math.Min(count, this.column + this.columnCount - index);
      }
    }

    /// <summary>
    /// Applies an inserted block only when its rows (for a column insert) or its columns (for a row
    /// insert) fully cover this range's. Otherwise this range is unchanged, so a column insert of
    /// partial height does not move it.
    /// </summary>
    public void ApplyInsert(CellRange5 range, bool columns)
    {
      if (columns)
      {
        if (range.StartRow > this.StartRow || range.EndRow < this.EndRow)
          return;
        this.InsertColumns(range.StartColumn, range.ColumnCount);
      }
      else
      {
        if (range.StartColumn > this.StartColumn || range.EndColumn < this.EndColumn)
          return;
        this.InsertRows(range.StartRow, range.RowCount);
      }
    }

    /// <summary>
    /// Makes the same coverage check as ApplyInsert, then calls RemoveColumns or RemoveRows with
    /// the block's start and count.
    /// </summary>
    public void ApplyRemove(CellRange5 range, bool columns)
    {
      if (columns)
      {
        if (range.StartRow > this.StartRow || range.EndRow < this.EndRow)
          return;
        this.RemoveColumns(range.StartColumn, range.ColumnCount);
      }
      else
      {
        if (range.StartColumn > this.StartColumn || range.EndColumn < this.EndColumn)
          return;
        this.RemoveRows(range.StartRow, range.RowCount);
      }
    }
  }
}
