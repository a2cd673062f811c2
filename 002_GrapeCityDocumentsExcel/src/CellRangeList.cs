/*
 * Keeps an ordered list of cell ranges behind the IList interface, forwarding each list operation
 * to an inner List. On top of that it parses and writes range text separated by spaces or commas.
 * It also checks whether other ranges fall inside its own and converts to and from CalcOperand
 * runs. In those runs a full-width or full-height span starts at 0 with the operand's maximum
 * count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
  internal class CellRangeList : IList<CellRange5>, ICollection<CellRange5>, IEnumerable<CellRange5>, IEnumerable
  {
    private readonly List<CellRange5> ranges = new List<CellRange5>();

    /// <summary>
    /// Returns the row of the first range in list order, not the smallest row; returns -1 when the
    /// list is empty.
    /// </summary>
    public int FirstRow => this.ranges.Count == 0 ? -1 : this.ranges[0].Row;

    public int FirstColumn => this.ranges.Count == 0 ? -1 : this.ranges[0].Column;

    public CellRangeList()
    {
    }

    /// <summary>
    /// Copies the items into a new list.
    /// </summary>
    public CellRangeList(IEnumerable<CellRange5> items) => this.ranges = items.ToList<CellRange5>();

    /// <summary>
    /// Keeps the caller's list itself, so later changes through either reference are seen by both.
    /// </summary>
    public CellRangeList(List<CellRange5> items) => this.ranges = items;

    public int IndexOf(CellRange5 item) => this.ranges.IndexOf(item);

    public void Insert(int index, CellRange5 item) => this.ranges.Insert(index, item);

    public void RemoveAt(int index) => this.ranges.RemoveAt(index);

    public CellRange5 this[int index]
    {
      get => this.ranges[index];
      set => this.ranges[index] = value;
    }

    public void Add(CellRange5 item) => this.ranges.Add(item);

    public void Clear() => this.ranges.Clear();

    /// <summary>
    /// Tests for an exact match by value; ContainsAll tests containment instead.
    /// </summary>
    public bool Contains(CellRange5 item) => this.ranges.Contains(item);

    public bool ContainsAll(IEnumerable<CellRange5> others) => this.ContainsAllItems(others.ToList<CellRange5>());

    /// <summary>
    /// True when each item in others lies inside a single range of this list. A range covered only
    /// by two ranges together counts as missing, and an empty others gives true.
    /// </summary>
    public bool ContainsAllItems(List<CellRange5> others)
    {
      foreach (CellRange5 item in others)
      {
        bool found = false;
        foreach (CellRange5 range in this.ranges)
        {
          if (range.ContainsRange(item))
          {
            found = true;
            break;
          }
        }
        if (!found)
          return false;
      }
      return true;
    }

    public void CopyTo(CellRange5[] array, int arrayIndex) => this.ranges.CopyTo(array, arrayIndex);

    public int Count => this.ranges.Count;

    public bool IsReadOnly => false;

    public bool Remove(CellRange5 item) => this.ranges.Remove(item);

    public IEnumerator<CellRange5> GetEnumerator() => (IEnumerator<CellRange5>) this.ranges.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.ranges.GetEnumerator();

    /// <summary>
    /// Joins ranges with single spaces, which is the default separator Parse reads.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      foreach (CellRange5 range in this.ranges)
      {
        if (stringBuilder.Length > 0)
          stringBuilder.Append(' ');
        stringBuilder.Append(range.ToString());
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Hands each range to a new operand in list order.
    /// </summary>
    public CalcOperand ToGrid()
    {
      CalcOperand operand = new CalcOperand();
      foreach (CellRange5 range in this)
        operand.o(range);
      return operand;
    }

    public static CellRangeList FromGrid(CalcOperand operand)
    {
      // Returns null when operand is null or operand.j is true.
      if (operand == null || operand.j)
        return (CellRangeList) null;
      CellRangeList list = new CellRangeList();
      for (int index = 0; index < operand.i; ++index)
      {
        CellRun run = operand[index];
        int column = run.ivk;
        int columnCount = run.d;
        // A run covering column 0 with CalcOperand.MaxColumns columns is marked -1, and Normalize
        // below turns that into column 0 with int.MaxValue columns. Rows get the same treatment
        // against MaxRows.
        if (column == 0 && columnCount == CalcOperand.MaxColumns)
        {
          column = -1;
          columnCount = -1;
        }
        for (int bandIndex = 0; bandIndex < run.e.SpanCount; ++bandIndex)
        {
          int row = run.e[bandIndex].iux;
          int rowCount = run.e[bandIndex].c;
          if (row == 0 && rowCount == CalcOperand.MaxRows)
          {
            row = -1;
            rowCount = -1;
          }
          // Bands with zero rows or zero columns are skipped.
          if (rowCount != 0 && columnCount != 0)
          {
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            range.Normalize();
            list.Add(range);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Splits on spaces, or on commas when separator is Comma, drops empty pieces and parses each
    /// piece with CellRange5.Parse. Example: "A1 C3:D4" gives two ranges. Null, empty or
    /// separator-only text returns null rather than an empty list.
    /// </summary>
    public static CellRangeList Parse(string text, ListSeparator separator = ListSeparator.Space)
    {
      if (string.IsNullOrEmpty(text))
        return (CellRangeList) null;
      char[] chArray = new char[1]{ ' ' };
      if (separator == ListSeparator.Comma)
        chArray = new char[1]{ ',' };
      string[] strArray = text.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
      if (strArray.Length == 0)
        return (CellRangeList) null;
      CellRangeList list = new CellRangeList();
      foreach (string part in strArray)
        list.Add(CellRange5.Parse(part));
      return list;
    }

    /// <summary>
    /// The copy has its own list, so adding or removing there leaves this list alone; the ranges
    /// are structs and are copied by value.
    /// </summary>
    public CellRangeList Clone()
    {
      List<CellRange5> rangeList = new List<CellRange5>();
      foreach (CellRange5 range in this)
        rangeList.Add(range);
      return new CellRangeList(rangeList);
    }
  }
}
