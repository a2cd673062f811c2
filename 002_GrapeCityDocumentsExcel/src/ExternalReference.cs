/*
 * Wraps one ReferenceRange, cons, and forwards the RangeReference operations to it. Most value,
 * number, count and search queries first check is_out_range. When it is set, they answer with
 * exref_cached_value's error, an empty result or a default instead of reading cells. ToRange sets
 * that flag: an invalid reference gives a Ref error, and a row-relative one is tested against the
 * row window sr to er and clamped to it. With rrd true and a positive erid, ToRange first calls
 * Rebind, which asks the owning cursor's workbook for a fresh reference and window, so Owner must
 * hold a RangeCursor before either runs.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  class ExternalReference : RangeReference
  {
    /// <summary>
    /// Range that receives every forwarded call; it is built in the constructor and replaced
    /// whenever Rebind runs.
    /// </summary>
    ReferenceRange cons;
    /// <summary>
    /// When true, the guarded members skip cons and report exref_cached_value or a default; ToRange
    /// sets it, and Rebind sets it from the new reference's validity.
    /// </summary>
    bool is_out_range;
    /// <summary>
    /// Row window that ToRange uses for row-relative references: sr is the first row and er lies
    /// one past the last, so Rebind with sr 10 and v 5 gives er 15.
    /// </summary>
    int sr;
    int er;
    #region ExternReference

    /// <summary>
    /// These values are passed unchanged back into ek by Rebind and into the constructor by Copy;
    /// only an erid above zero lets ToRange rebind.
    /// </summary>
    readonly int erid = -1;
    readonly string erif;
    readonly TableArea er_sheet;
    readonly string er_sr;
    readonly string er_er;

    #endregion 

    // Formula
    RangeCursor fml;
    public RangeCursor Dirty
    {
      get
      {
        return fml;
      }
      set
      {
        fml = value;
      }
    }

    /// <summary>
    /// The setter keeps the value only if it is a RangeCursor, since the as cast leaves Dirty null
    /// otherwise, and hands that same cursor to cons.IsBlank.
    /// </summary>
    public override IEvaluationOptions Owner
    {
      get
      {
        return Dirty;
      }
      set
      {
        Dirty = value as RangeCursor;
        // set for exref
        cons.IsBlank = Dirty;
      }
    }

    public override OperandKind Kind
    {
      get
      {
        return OperandKind.Reference;
      }
    }

    public override bool IsSingleCell
    {
      get
      {
        return cons.IsSingleCell;
      }
    }

    public override bool IsSingleRow
    {
      get
      {
        return cons.IsSingleRow;
      }
    }

    public override bool IsSingleColumn
    {
      get
      {
        return cons.IsSingleColumn;
      }
    }

    public override IEnumerable<CellReference> Cells
    {
      get
      {
        return cons.Cells;
      }
      set
      {
        throw new InvalidOperationException();
      }
    }

    public override int AreaCount
    {
      get
      {
        return cons.AreaCount;
      }
    }

    public override int AreaStart
    {
      get
      {
        return cons.AreaStart;
      }
    }

    public override int LastArea
    {
      get
      {
        return cons.LastArea;
      }
    }

    public override int FirstRowIndex
    {
      get
      {
        return cons.FirstRowIndex;
      }
    }

    public override int RowCount
    {
      get
      {
        return cons.RowCount;
      }
    }

    public override int ColumnCount
    {
      get
      {
        return cons.ColumnCount;
      }
    }

    /// <summary>
    /// Error reported while out of range; it starts as a Value error, and Rebind can set
    /// is_out_range without changing it, so whatever error is held then is returned.
    /// </summary>
    CalcValue exref_cached_value = new CalcValue { Error = CalcError.Value };
    /// <summary>
    /// Stores the lookup arguments for later Rebind calls and builds cons from r; fml stays null
    /// until Owner is assigned.
    /// </summary>
    public ExternalReference(int erid, string erif, TableArea er_sheet, string er_sr, string er_er, CellReference r, int sr, int er)
    {
      this.erid = erid;
      this.erif = erif;
      this.er_sheet = er_sheet;
      this.er_sr = er_sr;
      this.er_er = er_er;
      this.cons = ReferenceRange.Create(r, false);
      this.sr = sr;
      this.er = er;
    }

    public override void Prepare()
    {
      cons.Prepare();
    }

    public override int SearchLinear(CellValueType2 search_type, bool match_entire_cell_only, int row, int col, int count, out CalcValue v)
    {
      if (is_out_range)
      {
        v = default(CalcValue);
        return -1;
      }
      return cons.SearchLinear(search_type, match_entire_cell_only, row, col, count, out v);
    }

    public override int Lookup(CalcValue value, bool match_entire_cell_only, int row, int col, bool search_backwards, bool by_row)
    {
      if (is_out_range) return -1;
      return cons.Lookup(value, match_entire_cell_only, row, col, search_backwards, by_row);
    }

    public override bool IsEmpty()
    {
      if (is_out_range)
        return false;
      return cons.IsEmpty();
    }

    public override bool IsNumeric()
    {
      if (is_out_range)
        return false;
      return cons.IsNumeric();
    }
    /// <summary>
    /// Out of range, returns the cached error, which is Value or Ref, instead of evaluating cons.
    /// </summary>
    public override CalcError Calculate(bool get_single = false)
    {
      if (is_out_range)
        return exref_cached_value.Error;
      return cons.Calculate(get_single);
    }

    public override bool TryGetNumber(out double d)
    {
      if (is_out_range)
      {
        d = default(double);
        return false;
      }
      return cons.TryGetNumber(out d);
    }

    public override double[,] GetNumbers(ref CalcError err)
    {
      if (is_out_range)
      {
        err = exref_cached_value.Error;
        return null;
      }
      return cons.GetNumbers(ref err);
    }

    /// <summary>
    /// Out of range, callers get a 1 by 1 grid whose single cell holds the cached error rather than
    /// null.
    /// </summary>
    public override CellGrid3 GetArea(int range = 0, PoolMode mode = PoolMode.None)
    {
      if (is_out_range)
      {
        var grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        grid[0, 0] = new CalcValue { Error = exref_cached_value.Error };
        return grid;
      }
      else
      {
        return cons.GetArea(range, mode);
      }
    }

    public override bool TryGetNumberChecked(ref CalcError err, out double v)
    {
      if (is_out_range)
      {
        v = default(double);
        return false;
      }
      return cons.TryGetNumberChecked(ref err, out v);
    }

    public override bool TryGetValue(out CalcValue v)
    {
      if (is_out_range)
      {
        v = default(CalcValue);
        return false;
      }
      return cons.TryGetValue(out v);
    }

    public override bool TryGetCell(out CalcValue v)
    {
      if (is_out_range)
      {
        v = default(CalcValue);
        return false;
      }
      return cons.TryGetCell(out v);
    }

    public override CalcValue GetValue()
    {
      if (is_out_range)
        return this.exref_cached_value;
      return cons.GetValue();
    }

    public override CalcValue GetValueFor(ICalcState state)
    {
      if (is_out_range)
        return exref_cached_value;
      return cons.GetValueFor(state);
    }

    /// <summary>
    /// Keeps any error already in err, so the first error wins, and returns an empty sequence when
    /// out of range.
    /// </summary>
    public override IEnumerable<CellReference> ShiftReferences(string card, ref CalcError err)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        return new CellReference[0];
      }
      return cons.ShiftReferences(card, ref err);
    }

    // 範囲を取得します。
    public override RangeReference GetItem(int i)
    {
      // Unlike the guarded members, this and GetPrecedents forward to cons even when is_out_range
      // is set.
      return cons.GetItem(i);
    }

    // 〔pos : 位置/index: 番号〕は相対位置を指定して値を取得する。
    public override CalcValue GetCell(int row, int col)
    {
      if (is_out_range)
        return this.exref_cached_value;
      return cons.GetCell(row, col);
    }

    public override CalcValue GetCell(int row, int col, int i)
    {
      if (is_out_range)
        return this.exref_cached_value;
      return cons.GetCell(row, col, i);
    }

    public override double ToDouble(ref CalcError err, CalcOperand need_result, out int count)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        count = default(int);
        return default(double);
      }
      return cons.ToDouble(ref err, need_result, out count);
    }

    public override double ToDouble(ref CalcError err, CompareOperator mode, object need_result, out int count)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        count = default(int);
        return default(double);
      }
      return cons.ToDouble(ref err, mode, need_result, out count);
    }

    public override double ToDouble(ref CalcError err, out int count, bool bool_count = true)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        count = default(int);
        return default(double);
      }
      return cons.ToDouble(ref err, out count, bool_count);
    }

    /// <summary>
    /// Out of range, both number conversions return NaN after recording the cached error when none
    /// is set.
    /// </summary>
    public override double ToNumberChecked(ref CalcError err, bool text_to_value_as_edit)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        return double.NaN;
      }
      return cons.ToNumberChecked(ref err, text_to_value_as_edit);
    }

    public override double ToNumberUnchecked(ref CalcError err, bool text_to_value_as_edit)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        return double.NaN;
      }
      return cons.ToNumberUnchecked(ref err, text_to_value_as_edit);
    }

    public override int CountNonEmpty(CriteriaTypes mode = CriteriaTypes.All)
    {
      if (is_out_range)
        return default(int);
      return cons.CountNonEmpty(mode);
    }

    public override int CountNonEmpty(ref CalcError err, CompareOperator mode, object need_result)
    {
      if (is_out_range)
      {
        if (err == CalcError.None)
          err = exref_cached_value.Error;
        return default(int);
      }
      return cons.CountNonEmpty(ref err, mode, need_result);
    }

    public override object ToObject()
    {
      if (is_out_range)
        return exref_cached_value.Error;
      return cons.ToObject();
    }

    public override object ToNativeValue()
    {
      if (is_out_range)
        return exref_cached_value.Error;
      return cons.ToNativeValue();
    }

    public override CalcOperand Coerce(CalcOperand p, bool mer, CompareOperator mode, object need_result)
    {
      if (is_out_range)
        return new CalcOperand();
      return cons.Coerce(p, mer, mode, need_result);
    }

    /// <summary>
    /// Returns the row span as iux (lower) and iuy (upper), starting from 0 to int.MaxValue, and
    /// updates is_out_range and the cached error as side effects.
    /// </summary>
    public override IndexSpan ToRange(bool rrd)
    {
      // A zero or negative id never rebinds.
      if (rrd && this.erid > 0)// exref
      {
        Rebind();
      }
      IndexSpan d = new IndexSpan { iux = 0, iuy = int.MaxValue };
      // An invalid reference is marked out of range with a Ref error, and the unbounded span is
      // still returned.
      if (cons.Reference.IsInvalid) {
        this.is_out_range = true;
        this.exref_cached_value = new CalcValue { Error = CalcError.Ref };
        return d;
      }
      // Absolute rows take cons's own span and leave is_out_range as it was.
      if (!cons.Reference.IsRowRelative)
      {
        d = cons.ToRange(rrd);
      }
      else
      {
        // The flag is set first and cleared only in the middle case. With sr 10 and er 20, a sum
        // of 5 gives the span 0 to 10 and a sum of 25 gives 20 to int.MaxValue, and both stay out
        // of range. A sum of 15 clamps cons's span, say 3 to 50, to 10 to 20 and clears the flag.
        int over = fml.MaxRows + fml.MaxColumns;
        is_out_range = true;
        exref_cached_value = new CalcValue { Error = CalcError.Value };
        if (over < sr )
          d.iuy = sr;
        else if (over >= er)
          d.iux = er;
        else
        {
          d = cons.ToRange(rrd);
          if (d.iux < sr)
            d.iux = sr;
          if (d.iuy > er)
            d.iuy = er;
          is_out_range = false;
        }
      }
      return d;
    }

    /// <summary>
    /// Builds from the current reference and window, so a copy made after Rebind keeps the rebound
    /// values. The cursor is cloned twice, so the copy's fml and its cons.IsBlank are separate
    /// instances.
    /// </summary>
    public override RangeReference Copy()
    {
      ExternalReference ret = new ExternalReference(erid, erif, er_sheet, er_sr, er_er, cons.Reference, sr, er);
      if (this.fml != null)
      {
        ret.fml = (RangeCursor)this.fml.Clone();
        ret.cons.IsBlank = (RangeCursor)this.fml.Clone();
      }
      ret.exref_cached_value = this.exref_cached_value;
      ret.is_out_range = this.is_out_range;
      return ret;
    }
    #region External Reference
    /// <summary>
    /// Replaces cons with the reference ek returns for the stored arguments and takes sr and er
    /// from its out values. It attaches fml as the new range's Owner, so fml must be non-null.
    /// </summary>
    public void Rebind()
    {
      // Get Refference
      int sr;
      int v;
      CellReference r = fml.Workbook.ek(this.erid, erif, er_sheet, er_sr, er_er, out sr, out v);
      this.cons = ReferenceRange.Create(r, false);
      this.sr = sr;// Top
      this.er = sr + v;// Bottom + 1
      this.cons.Owner = fml;
      this.is_out_range = this.cons.Reference.IsInvalid;
    }

    public override RangeReference[] GetPrecedents(AxisKind s, ICalcState p)
    {
      return this.cons.GetPrecedents(s, p);
    }
    #endregion
    internal override CalcOperand ToCellValue(object o)
    {
      return cons.ToCellValue(o);
    }

    internal override int? ToNullableIndex(object obj)
    {
      return cons.ToNullableIndex(obj);
    }
  }

}
