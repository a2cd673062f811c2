/*
 * Represents one cell reference repeated over a span of sheets, from SheetName to LastSheetName,
 * as a list of per-sheet ReferenceRange objects in refs, which ToRange rebuilds when rrd is true.
 * Aggregating members loop over a copy of refs and combine the results by sum, minimum, maximum or
 * first error. Iterator-style members walk refs in order through currEnumRange and currEnumRef.
 * Prepare resets that cursor to the first range. Owner must be set before ToRange rebuilds, since
 * the workbook is reached through it, and refs must be non-empty before Prepare.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  class MultiAreaReference : RangeReference
  {
    private RangeCursor formula;

    // Formula
    public RangeCursor Dirty
    {
      get
      {
        return formula;
      }
      private set
      {
        formula = value;
      }
    }

    /// <summary>
    /// The setter pushes the cursor onto every range already in refs; ranges that ToRange adds
    /// later receive Owner there.
    /// </summary>
    public override IEvaluationOptions Owner
    {
      get
      {
        return this.Dirty;
      }
      set
      {
        this.Dirty = value as RangeCursor;
        if (refs != null)
        {
          foreach (var r in refs)
          {
            r.Owner = this.Dirty;
          }
        }
      }
    }

    /// <summary>
    /// Template copied once per sheet in ToRange; Cells yields it, and IsSingleRow and
    /// IsSingleColumn read its flags.
    /// </summary>
    public CellReference Source;
    private List<ReferenceRange> refs = new List<ReferenceRange>();
    /// <summary>
    /// Enumeration cursor: the index into refs and the range at that index, both set by Prepare and
    /// advanced by the iterator members.
    /// </summary>
    private int currEnumRange;
    private ReferenceRange currEnumRef;

    // Count of ranges or references
    public override int AreaCount { get { return refs.Count; } }

    /// <summary>
    /// Returns currEnumRef and calls Prepare only while it is null, so after iteration has advanced
    /// it gives the current range rather than refs[0].
    /// </summary>
    private ReferenceRange FirstRef
    {
      get
      {
        if (currEnumRef == null)
          this.Prepare();
        return currEnumRef;
      }
    }

    public override int LastArea { get { return this.FirstRef.LastArea; } }
    public override int FirstRowIndex { get { return this.FirstRef.FirstRowIndex; } }
    public override int RowCount { get { return this.FirstRef.RowCount; } }
    public override int ColumnCount { get { return this.FirstRef.ColumnCount; } }
    public override int AreaStart { get { return currEnumRange; } }
    public override bool IsSingleRow
    {
      get
      {
        return Source.IsAbsolute;
      }
    }

    public override bool IsSingleColumn
    {
      get
      {
        return Source.IsRowAbsolute;
      }
    }

    public override bool IsSingleCell
    {
      get
      {
        return true;
      }
    }

    public override OperandKind Kind
    {
      get
      {
        return OperandKind.Reference;
      }
    }

    public override IEnumerable<CellReference> Cells
    {
      get
      {
        yield return Source;
      }
      set
      {
        throw new InvalidOperationException();
      }
    }

    public MultiAreaReference(CellReference r)
    {
      this.Source = r;
    }

    /// <summary>
    /// Shares the same cursor object, deep-copies each range through Copy, and carries over the
    /// enumeration position.
    /// </summary>
    public override RangeReference Copy()
    {
      MultiAreaReference ret = new MultiAreaReference(Source);
      ret.Dirty = this.Dirty;
      if (this.refs != null)
      {
        ret.refs = new List<ReferenceRange>();
        foreach (var r in this.refs)
        {
          ret.refs.Add(r.Copy() as ReferenceRange);
        }
      }
      ret.currEnumRange = this.currEnumRange;
      if (this.currEnumRef != null)
        ret.currEnumRef = this.currEnumRef.Copy() as ReferenceRange;
      return ret;
    }

    // Get Subexpression
    public override RangeReference GetItem(int i)
    {
      return this.refs[i];
    }

    // Get single Value
    public override CalcValue GetValue()
    {
      return this.FirstRef.GetValue();
    }

    /// <summary>
    /// Always yields a Value error, whatever the state.
    /// </summary>
    public override CalcValue GetValueFor(ICalcState state)
    {
      return new CalcValue { Error = CalcError.Value };
    }

    // Get Value by Relative Position
    public override CalcValue GetCell(int row, int col)
    {
      return this.FirstRef.GetCell(row, col);
    }

    // Get Value by Relative Position in the ith sub expression
    public override CalcValue GetCell(int row, int col, int i)
    {
      return this.refs[i].GetCell(row, col);
    }

    /// <summary>
    /// Keeps the largest non-NaN result and returns NaN if every range gives NaN; for example 3,
    /// NaN and 7 give 7, while ToNumberUnchecked keeps the smallest, 3.
    /// </summary>
    public override double ToNumberChecked(ref CalcError cv, bool tue)
    {
      double mv = double.NaN;

      // avoid modify exception when Recalc
      foreach (var re in new List<ReferenceRange>(refs))
      {
        var v = re.ToNumberChecked(ref cv, tue);
        if (!double.IsNaN(v))
        {
          if (double.IsNaN(mv) || mv < v)
          {
            mv = v;
          }
        }
      }
      return mv;
    }

    public override double ToNumberUnchecked(ref CalcError cv, bool tue)
    {
      double mv = double.NaN;

      // avoid modify exception when Recalc
      foreach (var re in new List<ReferenceRange>(refs))
      {
        var v = re.ToNumberUnchecked(ref cv, tue);
        if (!double.IsNaN(v))
        {
          if (double.IsNaN(mv) || mv > v)
          {
            mv = v;
          }
        }
      }
      return mv;
    }

    // Iterator
    public override bool TryGetValue(out CalcValue v)
    {
      if (currEnumRef != null && currEnumRef.TryGetValue(out v))
        return true;
      if (currEnumRange == refs.Count - 1)
      {
        this.Prepare();
      }
      else
      {
        currEnumRange++;
        currEnumRef = refs[currEnumRange];
        currEnumRef.Prepare();
        if (currEnumRef.TryGetValue(out v))
          return true;
      }
      v = default(CalcValue);
      return false;
    }

    // Iterator
    public override bool TryGetCell(out CalcValue v)
    {
      if (currEnumRef != null && currEnumRef.TryGetCell(out v))
        return true;
      if (currEnumRange == refs.Count - 1)
      {
        this.Prepare();
      }
      else
      {
        currEnumRange++;
        currEnumRef = refs[currEnumRange];
        currEnumRef.Prepare();
        if (currEnumRef.TryGetCell(out v))
          return true;
      }
      v = default(CalcValue);
      return false;
    }

    // Get error
    public override CalcError Calculate(bool get_single = false)
    {
      foreach (var re in new List<ReferenceRange>(refs))
      {
        var v = re.Calculate(get_single);
        if (v != CalcError.None)
        {
          return v;
        }
      }
      return CalcError.None;
    }

    // Iterator only for double
    public override bool TryGetNumber(out double d)
    {
      while (true)
      {
        if (currEnumRef.TryGetNumber(out d))
          return true;
        ++currEnumRange;
        if (currEnumRange >= refs.Count)
          break;
        currEnumRef = refs[currEnumRange];

        currEnumRef.Prepare();
      }
      d = default(double);
      return false;
    }

    /// <summary>
    /// Relies on IsNumeric to advance: it returns true while ranges remain and false, after
    /// resetting, once the last range is exhausted.
    /// </summary>
    public override bool TryGetNumberChecked(ref CalcError err, out double v)
    {
      while (IsNumeric())
      {
        if (currEnumRef.TryGetNumberChecked(ref err, out v))
          return true;
      }
      v = default(double);
      return false;
    }

    public override double ToDouble(ref CalcError err, CalcOperand need_result, out int count)
    {
      double ori = default(double);
      count = default(int);
      foreach (var re in new List<ReferenceRange>(refs))
      {
        int count_buf;
        ori += re.ToDouble(ref err, need_result, out count_buf);
        count += count_buf;
      }
      return ori;
    }

    public override double ToDouble(ref CalcError err, CompareOperator mode, object need_result, out int count)
    {
      double ori = default(double);
      count = default(int);
      foreach (var re in new List<ReferenceRange>(refs))
      {
        int count_buf;
        ori += re.ToDouble(ref err, mode, need_result, out count_buf);
        count += count_buf;
      }
      return ori;
    }

    public override double ToDouble(ref CalcError err, out int count, bool isOnlyNumber = true)
    {
      double ori = default(double);
      count = default(int);
      foreach (var re in new List<ReferenceRange>(refs))
      {
        int count_buf;
        ori += re.ToDouble(ref err, out count_buf, isOnlyNumber);
        count += count_buf;
      }
      return ori;
    }

    /// <summary>
    /// GetNumbers and Coerce consult only the first range.
    /// </summary>
    public override double[,] GetNumbers(ref CalcError err)
    {
      return refs[0].GetNumbers(ref err);
    }

    /// <summary>
    /// Picks the range-th sheet range and asks it for its own first area.
    /// </summary>
    public override CellGrid3 GetArea(int range = 0, PoolMode mode = PoolMode.None)
    {
      CheckArea(range);
      return refs[range].GetArea(0, mode);
    }

    public override int CountNonEmpty(CriteriaTypes mode = CriteriaTypes.All)
    {
      int ori = 0;

      foreach (var re in new List<ReferenceRange>(refs))
      {
        ori += re.CountNonEmpty(mode);
      }
      return ori;
    }

    public override int CountNonEmpty(ref CalcError err, CompareOperator mode, object need_result)
    {
      int ori = 0;

      foreach (var re in new List<ReferenceRange>(refs))
      {
        ori += re.CountNonEmpty(ref err, mode, need_result);
      }
      return ori;
    }

    public override CalcOperand Coerce(CalcOperand p, bool mer, CompareOperator mode, object need_result)
    {
      return refs[0].Coerce(p, mer, mode, need_result);
    }

    /// <summary>
    /// True when the current range is empty. On the last range, it resets through Prepare and
    /// returns false. Otherwise it moves to and prepares the next range and returns true.
    /// </summary>
    public override bool IsEmpty()
    {
      if (currEnumRef.IsEmpty())
        return true;
      if (currEnumRange == refs.Count - 1)
      {
        this.Prepare();
        return false;
      }
      currEnumRange++;
      currEnumRef = refs[currEnumRange];
      currEnumRef.Prepare();
      currEnumRef.IsEmpty();
      return true;
    }
    public override bool IsNumeric()
    {
      if (currEnumRef.IsNumeric())
        return true;
      if (currEnumRange == refs.Count - 1)
      {
        this.Prepare();
        return false;
      }
      currEnumRange++;
      currEnumRef = refs[currEnumRange];
      currEnumRef.Prepare();
      currEnumRef.IsNumeric();
      return true;
    }

    public override object ToObject()
    {
      var row_adresses = new List<object>();
      foreach (var re in refs)
        row_adresses.Add(re.ToObject());
      return row_adresses;
    }
    public override object ToNativeValue()
    {
      var col_adresses = new List<object>();
      foreach (var re in refs)
        col_adresses.Add(re.ToNativeValue());
      return col_adresses;
    }

    //　Move Position
    public override void Prepare()
    {
      currEnumRange = 0;
      currEnumRef = refs[0];
      currEnumRef.Prepare();
    }

    /// <summary>
    /// With rrd, it resolves the first and last sheet indexes, through ed when Source.SheetIndex is
    /// positive or by name through cy otherwise, and then rebuilds refs.
    /// </summary>
    public override IndexSpan ToRange(bool rrd)
    {
      if (rrd)
      {
        int sc;
        int ec;
        if (Source.SheetIndex > 0)
        {
          sc = this.Dirty.Workbook.ed(Source.SheetIndex, Source.SheetName);
          ec = this.Dirty.Workbook.ed(Source.SheetIndex, Source.LastSheetName);
        }
        else
        {
          ISheetCollection sct = this.Dirty.Workbook.cy;
          sc = sct.IndexOfSheet(sct[Source.SheetName]);
          ec = sct.IndexOfSheet(sct[Source.LastSheetName]);
        }
        refs.Clear();
        // A negative index on either end gives a single error-flagged range. If sc exceeds ec, the
        // loop adds no range.
        if (sc < 0 || ec < 0)
        {
          var r1 = Source;
          r1.Flags = CellReferenceFlags.Error;
          ReferenceRange temp1 = ReferenceRange.Create(r1, false);
          temp1.Owner = this.Owner;
          refs.Add(temp1);
        }
        else
        {
          for (int i = sc; i <= ec; i++)
          {
            var r1 = Source;
            r1.SheetIndex = Source.SheetIndex;
            if (Source.SheetIndex > 0)
            {
              r1.SheetName = this.Dirty.Workbook.ee(Source.SheetIndex, i);
            }
            else
            {
              r1.SheetName = this.Dirty.Workbook.cy[i].Name;
            }
            r1.LastSheetName = null;
            ReferenceRange temp1 = ReferenceRange.Create(r1, false);
            temp1.Owner = this.Owner;
            refs.Add(temp1);
          }
        }
      }
      // Intersects the spans by taking the largest lower bound and the smallest upper bound; spans
      // 2 to 50 and 5 to 40 give 5 to 40.
      IndexSpan d = new IndexSpan { iux = 0, iuy = int.MaxValue };
      foreach (var ref1 in refs)
      {
        var ret = ref1.ToRange(rrd);
        if (d.iux < ret.iux)
          d.iux = ret.iux;
        if (d.iuy > ret.iuy)
          d.iuy = ret.iuy;
      }
      return d;
    }
  }
}
