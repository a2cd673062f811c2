/*
 * Base for a formula operand that either refers to cells or holds one value, building evaluation,
 * conversion, array export and lookup on a few abstract accessors such as GetCell, GetValue,
 * RowCount and ColumnCount. Evaluate chooses between the cell aligned with the caller's current
 * position and the subclass's GetValueFor, and the Evaluate helpers convert that value and report
 * errors to the shared ICalcState. The search methods walk one row or column through GetCell and
 * return a zero-based index, or -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel;
#nullable disable
internal abstract partial class RangeReference
{
  /// <summary>
  /// When set, a single-area reference is evaluated by position in Evaluate instead of through
  /// GetValueFor.
  /// </summary>
  public bool Dirty { get; set; }

  public FormatContext CellInfo => this.Owner.Culture;

  public IIndexedValues SheetInfo => this.Owner.Scope;

  public virtual IWorksheet3 Workbook => null;

  public abstract IEvaluationOptions Owner { get; set; }

  public abstract OperandKind Kind { get; }

  public bool IsBlank
  {
    // Blank needs both the default operand kind and an Empty value; the && means GetValue is only
    // called when the kind is the default.
    get => this.Kind == default(OperandKind) && this.ValueType == CellValueType2.Empty;
  }

  public virtual bool IsMultiArea => false;

  public abstract bool IsSingleCell { get; }

  public abstract bool IsSingleRow { get; }

  public abstract bool IsSingleColumn { get; }

  public abstract IEnumerable<CellReference> Cells { get; set; }

  public abstract int AreaCount { get; }

  public abstract int AreaStart { get; }

  public abstract int LastArea { get; }

  public abstract int FirstRowIndex { get; }

  public abstract int RowCount { get; }

  public abstract int ColumnCount { get; }

  /// <summary>
  /// Returns a relocated copy of each cell, or an empty list plus an error for non-references and
  /// for references with no areas (Null). The error parameter is only written while it is still
  /// None, so an error the caller already holds is kept.
  /// </summary>
  public virtual IEnumerable<CellReference> ShiftReferences(string sheetName, ref CalcError error)
  {
    List<CellReference> list = new List<CellReference>();
    if (this.Kind != OperandKind.Reference)
    {
      CalcError calcError = CalcError.Value;
      // A multi-cell non-reference holding an error passes that error on; every other
      // non-reference reports Value.
      if (!this.IsSingleCell && this.ValueType == CellValueType2.Error)
        calcError = this.ErrorValue;
      if (error == CalcError.None)
        error = calcError;
    }
    else if (this.AreaCount == 0)
    {
      if (error == CalcError.None)
        error = CalcError.Null;
    }
    else
    {
      // Rows move by the owner's MaxRows plus MaxColumns and columns by its Limit. Each shifted
      // coordinate wraps once at its bound: a relative StartRow of 1048570 shifted by 10 becomes
      // 1048580, then 4.
      int rowOffset = this.Owner.MaxRows + this.Owner.MaxColumns;
      int columnOffset = this.Owner.Limit;
      foreach (CellReference cell in this.Cells)
      {
        CellReference reference = cell;
        if (reference.IsRowRelative)
        {
          reference.StartRow += rowOffset;
          if (reference.StartRow >= 1048576 /*0x100000*/)
            reference.StartRow -= 1048576 /*0x100000*/;
          // The mask leaves out RowIsRelative, so the shifted row becomes absolute and a second
          // call will not move it again; the three masks below clear ColumnIsRelative,
          // LastRowIsRelative and LastColumnIsRelative the same way.
          reference.Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
        }
        if (reference.IsColumnRelative)
        {
          reference.StartColumn += columnOffset;
          if (reference.StartColumn >= 16384 /*0x4000*/)
            reference.StartColumn -= 16384 /*0x4000*/;
          reference.Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
        }
        // End coordinates move only for ranges, with the same offsets and wrap bounds as the
        // start.
        if (reference.IsRange)
        {
          if (reference.IsLastRowRelative)
          {
            reference.EndRow += rowOffset;
            if (reference.EndRow >= 1048576 /*0x100000*/)
              reference.EndRow -= 1048576 /*0x100000*/;
            reference.Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
          }
          if (reference.IsLastColumnRelative)
          {
            reference.EndColumn += columnOffset;
            if (reference.EndColumn >= 16384 /*0x4000*/)
              reference.EndColumn -= 16384 /*0x4000*/;
            reference.Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
          }
        }
        // References without a sheet take the given sheet name; ones that already name a sheet
        // keep theirs.
        if (string.IsNullOrEmpty(reference.SheetName))
          reference.SheetName = sheetName;
        list.Add(reference);
      }
    }
    return list;
  }

  public abstract CalcError Calculate(bool force = false);

  public abstract void Prepare();

  public abstract bool IsEmpty();

  public abstract bool IsNumeric();

  public abstract bool TryGetNumber(out double value);

  public abstract bool TryGetNumberChecked(ref CalcError error, out double value);

  public abstract bool TryGetValue(out CalcValue value);

  public abstract bool TryGetCell(out CalcValue value);

  public abstract CalcValue GetValue();

  public virtual CellValueType2 ValueType => this.GetValue().Kind;

  public virtual CellValueType2 SubType => this.GetValue().RawKind;

  public virtual double NumberValue => this.GetValue().Number;

  public virtual string TextValue => this.GetValue().GetText(this.SheetInfo);

  public virtual bool LogicalValue => this.GetValue().Logical;

  public virtual CalcError ErrorValue => this.GetValue().Error;

  public CalcValue Evaluate(ICalcState state)
  {
    // Single-area references that are Dirty, or whose owner has a non-default Kind, read the cell
    // at the caller's position; multi-area references and all other cases go to GetValueFor.
    return !this.IsMultiArea && (this.Dirty || this.Owner.Kind != default(FormulaKind)) ? this.EvaluateByOffset(state) : this.GetValueFor(state);
  }

  public abstract CalcValue GetValueFor(ICalcState state);

  public abstract double[,] GetNumbers(ref CalcError error);

  public abstract object ToObject();

  public abstract object ToNativeValue();

  public abstract RangeReference GetItem(int index);

  /// <summary>
  /// Picks the cell aligned with the caller's position: a dimension of length 1 always uses index
  /// 0, a longer one uses the state's CurrentRow or CurrentColumn. For a 3-row by 1-column range,
  /// CurrentRow 1 reads cell (1, 0), while CurrentRow 3 falls outside and yields NA.
  /// </summary>
  protected CalcValue EvaluateByOffset(ICalcState state)
  {
    int row = 0;
    int rowCount = this.RowCount;
    if (rowCount > 1)
    {
      row = state.CurrentRow;
      if (row >= rowCount)
      {
        // Setting array context before returning NA lets an EvaluationContext record NA as its
        // error, since its setter writes NA to the field directly.
        state.IsArrayContext = true;
        return new CalcValue { Error = CalcError.NA };
      }
    }
    int column = 0;
    int columnCount = this.ColumnCount;
    if (columnCount > 1)
    {
      column = state.CurrentColumn;
      if (column >= columnCount)
      {
        state.IsArrayContext = true;
        return new CalcValue { Error = CalcError.NA };
      }
    }
    return this.GetCell(row, column);
  }

  public abstract CalcValue GetCell(int row, int column);

  public abstract CalcValue GetCell(int area, int row, int column);

  public abstract double ToDouble(ref CalcError error, CalcOperand operand, out int count);

  public abstract double ToDouble(ref CalcError error, CompareOperator op, object criteria, out int count);

  public abstract double ToDouble(ref CalcError error, out int count, bool ignoreErrors = true);

  public abstract double ToNumberChecked(ref CalcError error, bool flag);

  public abstract double ToNumberUnchecked(ref CalcError error, bool flag);

  public abstract int CountNonEmpty(CriteriaTypes types = CriteriaTypes.All);

  public abstract int CountNonEmpty(ref CalcError error, CompareOperator op, object criteria);

  public abstract CalcOperand Coerce(CalcOperand operand, bool flag, CompareOperator op, object criteria);

  public abstract IndexSpan ToRange(bool flag);

  public abstract RangeReference Copy();

  /// <summary>
  /// The converted number is returned even when conversion fails; the error goes to the state,
  /// where an EvaluationContext keeps it only if no earlier error is set. EvaluateText and
  /// EvaluateLogical follow the same pattern.
  /// </summary>
  public virtual double EvaluateNumber(ICalcState state)
  {
    CalcError error = CalcError.None;
    double num = ValueConverter.ToNumber(this.Evaluate(state), ref error, this.SheetInfo, this.CellInfo);
    if (error != CalcError.None)
      state.Error = error;
    return num;
  }

  public virtual string EvaluateText(ICalcState state)
  {
    CalcError error = CalcError.None;
    string str = ValueConverter.ToText(this.Evaluate(state), ref error, this.SheetInfo, this.CellInfo);
    if (error != CalcError.None)
      state.Error = error;
    return str;
  }

  public virtual bool EvaluateLogical(ICalcState state)
  {
    CalcError error = CalcError.None;
    bool flag = ValueConverter.ToBool(this.Evaluate(state), ref error, this.SheetInfo);
    if (error != CalcError.None)
      state.Error = error;
    return flag;
  }

  /// <summary>
  /// Valid area IDs run from 0 to AreaCount - 1; anything else throws ArgumentOutOfRangeException.
  /// </summary>
  protected void CheckArea(int area)
  {
    if (area < 0 || area >= this.AreaCount)
      throw new ArgumentOutOfRangeException("area", area, "Internal Error: The specified area ID is out of range. AreaCount = " + this.AreaCount.ToString());
  }

  public CellRange3 FindMatch(params CellValueType2[] types) => this.FindMatch(PoolMode.None, out CellGrid3 _, types);

  public virtual CellRange3 FindMatch(PoolMode mode, out CellGrid3 grid, params CellValueType2[] types) => this.FindMatch(mode, out grid, false, types);

  /// <summary>
  /// Returns the grid's populated cells when the grid's default value cannot match the wanted
  /// kinds, so only those cells need checking; null means the default can match or the reference is
  /// not a single cell in one area, in which case grid is null too.
  /// </summary>
  public virtual CellRange3 FindMatch(PoolMode mode, out CellGrid3 grid, bool zeroIsEmpty, params CellValueType2[] types)
  {
    if (!this.IsSingleCell || this.AreaCount != 1)
    {
      grid = null;
      return null;
    }
    grid = this.GetArea(0, mode);
    CellValueType2 kind = grid.DefaultValue.RawKind;
    // If the default value's raw kind is not among the wanted kinds, unpopulated cells cannot
    // match.
    if (!types.Contains(kind))
      return grid.PopulatedCells;
    // With zeroIsEmpty, a default of numeric zero counts as empty when Number is wanted but Empty
    // is not, so again only populated cells count.
    if (zeroIsEmpty && types.Contains(CellValueType2.Number) && !types.Contains(CellValueType2.Empty) && kind == CellValueType2.Number && grid.DefaultValue.Number == 0.0)
      return grid.PopulatedCells;
    return null;
  }

  public object ToObjectValue() => this.ToArray(false);

  /// <summary>
  /// A range larger than one cell becomes an object[rows, columns] filled through GetCell, so a 2
  /// by 3 range gives object[2,3], and boxed picks ToBoxedValue over ToObject per cell. A single
  /// cell becomes a double, string, bool or CalcError; a user-defined value is returned only when
  /// boxed, and other kinds give null.
  /// </summary>
  public object ToArray(bool boxed)
  {
    int rowCount = this.RowCount;
    int columnCount = this.ColumnCount;
    if (rowCount > 1 || columnCount > 1)
    {
      object[,] values = new object[rowCount, columnCount];
      for (int row = 0; row < this.RowCount; ++row)
      {
        for (int column = 0; column < columnCount; ++column)
        {
          CalcValue value = this.GetCell(row, column);
          values[row, column] = boxed ? value.ToBoxedValue(this.SheetInfo) : value.ToObject(this.SheetInfo);
        }
      }
      return values;
    }
    switch (this.ValueType)
    {
      case CellValueType2.Number:
        return this.NumberValue;
      case CellValueType2.Text:
        return this.TextValue;
      case CellValueType2.Logical:
        return this.LogicalValue;
      case CellValueType2.Error:
        return this.ErrorValue;
      case CellValueType2.UserDefined:
        return boxed ? this.GetValue().GetObject(this.SheetInfo) : null;
      default:
        return null;
    }
  }

  public abstract CellGrid3 GetArea(int area = 0, PoolMode mode = PoolMode.None);

  public virtual bool IsWhole => false;

  /// <summary>
  /// Scans one line from start to end inclusive in either direction and returns the first index
  /// whose kind equals kind, with that cell in cell, or -1 and a default cell. byRow makes index a
  /// row and line the column; start 5, end 2 visits 5, 4, 3, 2.
  /// </summary>
  public virtual int SearchLinear(CellValueType2 kind, bool byRow, int line, int start, int end, out CalcValue cell)
  {
    if (start <= end)
    {
      for (int index = start; index <= end; ++index)
      {
        cell = byRow ? this.GetCell(index, line) : this.GetCell(line, index);
        if (cell.Kind == kind)
          return index;
      }
    }
    else
    {
      for (int index = start; index >= end; --index)
      {
        cell = byRow ? this.GetCell(index, line) : this.GetCell(line, index);
        if (cell.Kind == kind)
          return index;
      }
    }
    cell = default(CalcValue);
    return -1;
  }

  /// <summary>
  /// Binary search over one row or column: order above 0 means ascending data, below 0 descending,
  /// and 0 hands off to a forward Lookup with matchType 2. It returns the exact match if any,
  /// otherwise the nearest qualifying candidate, otherwise -1.
  /// </summary>
  public int BinarySearch(CalcValue value, bool byRow = true, int line = 0, int order = 1, bool strict = false)
  {
    if (value.Kind == CellValueType2.Empty)
      value.Number = 0.0;
    CalcError error = CalcError.None;
    if (order != 0)
    {
      int found = -1;
      int candidate = -1;
      int low = 0;
      int high;
      CellRange3 range = null;
      if (byRow)
      {
        // At 1048576 rows or more, FindMatch may narrow low and high to the populated block; a
        // null result keeps the full 0 to RowCount - 1 range. The column branch does the same from
        // 16384 columns.
        if (this.RowCount >= 1048576)
          range = this.FindMatch(PoolMode.None, out CellGrid3 _, new CellValueType2[] { value.Kind });
        if (range != null)
        {
          low = range.StartRow;
          high = range.StartRow + range.RowCount - 1;
        }
        else
          high = this.RowCount - 1;
      }
      else
      {
        if (this.ColumnCount >= 16384)
          range = this.FindMatch(PoolMode.None, out CellGrid3 _, new CellValueType2[] { value.Kind });
        if (range != null)
        {
          low = range.StartColumn;
          high = range.StartColumn + range.ColumnCount - 1;
        }
        else
          high = this.ColumnCount - 1;
      }
      if (order > 0)
      {
        while (low <= high)
        {
          int mid = (low + high) / 2;
          CalcValue cell;
          // From mid, SearchLinear skips forward to the first cell of the value's kind. An equal
          // cell is extended forward to the last equal duplicate; a cell below the value becomes
          // the candidate and low moves past it. For 1, 3, 5, 7 seeking 4: mid 1 holds 3, so
          // candidate 1 and low 2; mid 2 holds 5, so high 1; the result is 1.
          int index = this.SearchLinear(value.Kind, byRow, line, mid, high, out cell);
          int greater = -1;
          if (index >= 0)
          {
            int result = Compare(ref error, this.SheetInfo, value, cell);
            if (result == 0)
            {
              found = index;
              for (int next = index + 1; next <= high; ++next)
              {
                cell = byRow ? this.GetCell(next, line) : this.GetCell(line, next);
                if (!IsEqual(ref error, this.SheetInfo, value, cell))
                  break;
                found = next;
              }
            }
            else if (result > 0)
              greater = index;
          }
          // With no smaller same-kind cell on this probe, the loop stops once an exact match is
          // known, and otherwise narrows to the lower half.
          if (greater >= 0)
          {
            candidate = index;
            low = index + 1;
          }
          else
          {
            if (found >= 0)
              break;
            high = mid - 1;
          }
        }
      }
      else
      {
        while (low <= high)
        {
          int mid = (low + high) / 2;
          CalcValue cell;
          // Descending data: SearchLinear scans backward from mid to low. An equal cell is
          // extended backward to the first equal duplicate; a cell above the value becomes the
          // candidate and low moves past mid.
          int index = this.SearchLinear(value.Kind, byRow, line, mid, low, out cell);
          int smaller = -1;
          if (index >= 0)
          {
            int result = Compare(ref error, this.SheetInfo, value, cell);
            if (result == 0)
            {
              found = index;
              for (int previous = index - 1; previous >= low; --previous)
              {
                cell = byRow ? this.GetCell(previous, line) : this.GetCell(line, previous);
                if (!IsEqual(ref error, this.SheetInfo, value, cell))
                  break;
                found = previous;
              }
            }
            else if (result < 0)
              smaller = index;
          }
          if (smaller >= 0)
          {
            candidate = smaller;
            low = mid + 1;
          }
          else
          {
            if (found >= 0)
              break;
            // No same-kind cell between low and mid pushes low past mid; otherwise high drops
            // below the cell just compared.
            if (index < 0)
              low = mid + 1;
            else
              high = index - 1;
          }
        }
      }
      // An exact match wins over the candidate; -1 means neither was found.
      return found >= 0 ? found : candidate;
    }
    return this.Lookup(value, byRow, line, 2, true, strict);
  }

  /// <summary>
  /// searchMode 2 and -2 select binary search over ascending or descending data; -1 selects a
  /// backward Lookup, and any other value a forward one.
  /// </summary>
  public int ApproxSearch(CalcValue value, bool byRow, int line, int matchType, int searchMode, bool strict)
  {
    if (searchMode == 2)
      return this.ApproxSearchAscending(value, byRow, line, matchType, true);
    if (searchMode == -2)
      return this.ApproxSearchAscending(value, byRow, line, matchType, false);
    return searchMode == -1 ? this.Lookup(value, byRow, line, matchType, false, strict) : this.Lookup(value, byRow, line, matchType, true, strict);
  }

  /// <summary>
  /// Binary search for both orders, chosen by ascending; an empty lookup value goes to
  /// ApproxSearchLinear instead. matchType 0 wants an exact match, 1 also accepts the next larger
  /// value and -1 the next smaller. On 10, 20, 30 seeking 25, matchType 1 returns index 2 and
  /// matchType -1 index 1.
  /// </summary>
  public int ApproxSearchAscending(CalcValue value, bool byRow, int line, int matchType, bool ascending)
  {
    if (value.Kind == CellValueType2.Empty)
      return this.ApproxSearchLinear(byRow, line, matchType, ascending);
    int found = -1;
    int candidate = -1;
    int low = 0;
    int high = !byRow ? this.ColumnCount - 1 : this.RowCount - 1;
    CalcError error = CalcError.None;
    while (low <= high)
    {
      int mid = (low + high) / 2;
      int end = ascending ? high : low;
      CalcValue cell;
      int index = this.SearchLinear(value.Kind, byRow, line, mid, end, out cell);
      if (index >= 0)
      {
        int result = Compare(ref error, this.SheetInfo, value, cell);
        if (result == 0)
        {
          found = index;
          // An equal cell is widened toward lower indices when ascending and higher ones when
          // descending, then returned at once.
          for (int next = ascending ? index - 1 : index + 1; ascending ? next >= low : next <= high; next = ascending ? next - 1 : next + 1)
          {
            cell = byRow ? this.GetCell(next, line) : this.GetCell(line, next);
            if (!IsEqual(ref error, this.SheetInfo, value, cell))
              break;
            found = next;
          }
          return found;
        }
        // A candidate is recorded only on the matching side: matchType 1 keeps cells above the
        // value, -1 cells below, and the last one recorded is returned when no exact match exists.
        if (result < 0)
        {
          if (matchType == 1)
            candidate = index;
          if (ascending)
            high = mid - 1;
          else
            low = mid + 1;
        }
        else
        {
          if (matchType == -1)
            candidate = index;
          if (ascending)
            low = index + 1;
          else
            high = index - 1;
        }
      }
      else if (ascending)
        high = mid - 1;
      else
        low = mid + 1;
    }
    // With matchType 0 no candidate is ever recorded, so the result is the exact match or -1.
    if (matchType == 0)
      return found;
    return found >= 0 ? found : candidate;
  }

  /// <summary>
  /// Binary probing used for an empty lookup value: error and empty cells push the search toward
  /// lower indices when ascending and higher when descending, other cells the opposite way. found
  /// ends as the last empty cell probed; with matchType -1 the last non-empty probe is the
  /// fallback.
  /// </summary>
  public int ApproxSearchLinear(bool byRow, int line, int matchType, bool ascending)
  {
    int candidate = -1;
    int found = -1;
    int low = 0;
    int high = byRow ? this.RowCount - 1 : this.ColumnCount - 1;
    while (low <= high)
    {
      int index = (low + high) / 2;
      CalcValue cell = byRow ? this.GetCell(index, line) : this.GetCell(line, index);
      if (cell.Kind == CellValueType2.Error)
      {
        if (ascending)
          high = index - 1;
        else
          low = index + 1;
      }
      else if (cell.Kind == CellValueType2.Empty)
      {
        found = index;
        if (ascending)
          high = index - 1;
        else
          low = index + 1;
      }
      else
      {
        if (ascending)
          low = index + 1;
        else
          high = index - 1;
        if (matchType == -1)
          candidate = index;
      }
    }
    if (matchType == 0)
      return found;
    return found >= 0 ? found : candidate;
  }

  /// <summary>
  /// Keeps the largest value seen across mixed kinds: any text outranks any number, any logical
  /// outranks both, TRUE outranks FALSE, and text compares case-insensitively. changed reports
  /// whether value replaced current; other kinds leave it unchanged. With current 5.0, text "a"
  /// replaces it and a later 9 does not.
  /// </summary>
  public static object SmallestOrBigger(CalcValue value, object current, out bool changed)
  {
    if (value.Kind == CellValueType2.Number)
    {
      if (current == null || current is double)
      {
        double number = value.Number;
        if (current == null || (double) current < number)
        {
          changed = true;
          return number;
        }
      }
    }
    else if (value.Kind == CellValueType2.Text)
    {
      if (current == null || current is double || current is string)
      {
        string text = value.Text;
        if (current == null || current is double || string.Compare(text, (string) current, StringComparison.OrdinalIgnoreCase) > 0)
        {
          changed = true;
          return text;
        }
      }
    }
    else if (value.Kind == CellValueType2.Logical)
    {
      bool logical = value.Logical;
      if (!(current is bool) || !(bool) current & logical)
      {
        changed = true;
        return logical;
      }
    }
    changed = false;
    return current;
  }

  /// <summary>
  /// Returns the first Text cell in scan order whose text equals text under case-sensitive ordinal
  /// comparison, or -1; forward false scans from the last index back.
  /// </summary>
  public int FindText(string text, bool byRow, int line, bool forward)
  {
    if (byRow)
    {
      for (int offset = 0; offset < this.RowCount; ++offset)
      {
        int index = forward ? offset : this.RowCount - 1 - offset;
        CalcValue cell = this.GetCell(index, line);
        if (cell.Kind == CellValueType2.Text)
        {
          string str = cell.GetText(this.SheetInfo);
          if (text.Equals(str))
            return index;
        }
      }
    }
    else
    {
      for (int offset = 0; offset < this.ColumnCount; ++offset)
      {
        int index = forward ? offset : this.ColumnCount - 1 - offset;
        CalcValue cell = this.GetCell(line, index);
        if (cell.Kind == CellValueType2.Text)
        {
          string str = cell.GetText(this.SheetInfo);
          if (text.Equals(str))
            return index;
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// Skips error cells and returns the first empty cell met in scan order at once. Otherwise only
  /// matchType -1 gives a result: the index of the largest value under the same ranking
  /// SmallestOrBigger uses, keeping the first of equal values; other match types return -1.
  /// </summary>
  public virtual int FindLastNumeric(bool byRow, int line, int matchType, bool forward)
  {
    int candidate = -1;
    object best = null;
    int count = byRow ? this.RowCount : this.ColumnCount;
    for (int offset = 0; offset < count; ++offset)
    {
      int index = forward ? offset : count - 1 - offset;
      CalcValue cell = byRow ? this.GetCell(index, line) : this.GetCell(line, index);
      if (cell.Kind != CellValueType2.Error)
      {
        if (cell.Kind == CellValueType2.Empty)
          return index;
        if (matchType == -1)
        {
          if (cell.Kind == CellValueType2.Number)
          {
            if (best == null || best is double)
            {
              double number = cell.Number;
              if (best == null || (double) best < number)
              {
                best = number;
                candidate = index;
              }
            }
          }
          else if (cell.Kind == CellValueType2.Text)
          {
            if (best == null || best is double || best is string)
            {
              string str = cell.GetText(this.SheetInfo);
              if (best == null || best is double || string.Compare(str, (string) best, StringComparison.OrdinalIgnoreCase) > 0)
              {
                best = str;
                candidate = index;
              }
            }
          }
          else if (cell.Kind == CellValueType2.Logical)
          {
            bool logical = cell.Logical;
            if (!(best is bool) || !(bool) best & logical)
            {
              best = logical;
              candidate = index;
            }
          }
        }
      }
    }
    return candidate;
  }

  /// <summary>
  /// Linear lookup along one line. Empty values go to FindLastNumeric, text with matchType 2 is
  /// tried as a wildcard pattern, and text with matchType 0 and no letters goes to FindText.
  /// Everything else is a general scan where the first equal cell wins and matchType 1 or -1 falls
  /// back to the closest larger or smaller cell of the same kind.
  /// </summary>
  public virtual int Lookup(CalcValue value, bool byRow, int line, int matchType, bool forward, bool strict)
  {
    if (value.Kind == CellValueType2.Empty)
      return this.FindLastNumeric(byRow, line, matchType, forward);
    if (value.Kind == CellValueType2.Text)
    {
      string text = value.GetText(this.SheetInfo);
      if (matchType == 2)
      {
        // Only when the pattern differs from the text is a case-insensitive, culture-invariant
        // regex run over Text cells, returning the first match in scan order or -1; otherwise
        // matchType becomes 0 and the general scan handles it without the FindText shortcut.
        string pattern = ValueConverter.WildcardToRegex(text);
        if (pattern != text)
        {
          Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
          if (byRow)
          {
            for (int offset = 0; offset < this.RowCount; ++offset)
            {
              int index = forward ? offset : this.RowCount - 1 - offset;
              CalcValue cell = this.GetCell(index, line);
              if (cell.Kind == CellValueType2.Text)
              {
                string input = cell.GetText(this.SheetInfo);
                if (regex.IsMatch(input))
                  return index;
              }
            }
          }
          else
          {
            for (int offset = 0; offset < this.ColumnCount; ++offset)
            {
              int index = forward ? offset : this.ColumnCount - 1 - offset;
              CalcValue cell = this.GetCell(line, index);
              if (cell.Kind == CellValueType2.Text)
              {
                string input = cell.GetText(this.SheetInfo);
                if (regex.IsMatch(input))
                  return index;
              }
            }
          }
          return -1;
        }
        matchType = 0;
      }
      else if (matchType == 0)
      {
        bool hasLetter = false;
        // Steps by code point, moving two chars over a surrogate pair so GetUnicodeCategory reads
        // the whole character.
        for (int startIndex = 0; startIndex < text.Length; startIndex += char.IsSurrogatePair(text, startIndex) ? 2 : 1)
        {
          System.Globalization.UnicodeCategory category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(text, startIndex);
          if (category == System.Globalization.UnicodeCategory.UppercaseLetter || category == System.Globalization.UnicodeCategory.LowercaseLetter || category == System.Globalization.UnicodeCategory.TitlecaseLetter)
          {
            hasLetter = true;
            break;
          }
        }
        // Text with no upper, lower or title-case letter goes to FindText, which compares exactly.
        if (!hasLetter)
          return this.FindText(text, byRow, line, forward);
      }
    }
    CalcError error = CalcError.None;
    int candidate = -1;
    object best = null;
    if (byRow)
    {
      for (int offset = 0; offset < this.RowCount; ++offset)
      {
        int index = forward ? offset : this.RowCount - 1 - offset;
        CalcValue cell = this.GetCell(index, line);
        if (cell.RawKind != CellValueType2.Error)
        {
          // Compare takes (cell, value) here, the reverse of the binary searches, so a positive
          // result marks a cell above the value.
          int result = Compare(ref error, this.SheetInfo, cell, value);
          if (result == 0)
            return index;
          // matchType 1 keeps the smallest cell above the value and -1 the largest below, only
          // when cell and value are both numbers or both text; text compares case-insensitively. A
          // logical pair ends the scan with the candidate so far. For cells 3, 8, 6 seeking 5 with
          // matchType 1, 8 is taken at index 1, then 6 at index 2.
          if (result > 0 && matchType == 1)
          {
            if (cell.Kind == CellValueType2.Number && value.Kind == CellValueType2.Number)
            {
              if (best == null || cell.Number < (double) best)
              {
                best = cell.Number;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Text && value.Kind == CellValueType2.Text)
            {
              string str = cell.GetText(this.SheetInfo);
              if (best == null || string.Compare(str, (string) best, StringComparison.OrdinalIgnoreCase) < 0)
              {
                best = str;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
              return candidate;
          }
          else if (result < 0 && matchType == -1)
          {
            if (cell.Kind == CellValueType2.Number && value.Kind == CellValueType2.Number)
            {
              if (best == null || cell.Number > (double) best)
              {
                best = cell.Number;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Text && value.Kind == CellValueType2.Text)
            {
              string str = cell.GetText(this.SheetInfo);
              if (best == null || string.Compare(str, (string) best, StringComparison.OrdinalIgnoreCase) > 0)
              {
                best = str;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
              return candidate;
          }
        }
      }
    }
    else
    {
      for (int offset = 0; offset < this.ColumnCount; ++offset)
      {
        int index = forward ? offset : this.ColumnCount - 1 - offset;
        CalcValue cell = this.GetCell(line, index);
        if (cell.Kind != CellValueType2.Error)
        {
          int result = Compare(ref error, this.SheetInfo, cell, value);
          if (result == 0)
            return index;
          if (result > 0 && matchType == 1)
          {
            if (cell.Kind == CellValueType2.Number && value.Kind == CellValueType2.Number)
            {
              if (best == null || cell.Number < (double) best)
              {
                best = cell.Number;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Text && value.Kind == CellValueType2.Text)
            {
              string str = cell.GetText(this.SheetInfo);
              if (best == null || string.Compare(str, (string) best, StringComparison.OrdinalIgnoreCase) < 0)
              {
                best = str;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
              return candidate;
          }
          else if (result < 0 && matchType == -1)
          {
            if (cell.Kind == CellValueType2.Number && value.Kind == CellValueType2.Number)
            {
              if (best == null || cell.Number > (double) best)
              {
                best = cell.Number;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Text && value.Kind == CellValueType2.Text)
            {
              string str = cell.GetText(this.SheetInfo);
              if (best == null || string.Compare(str, (string) best, StringComparison.OrdinalIgnoreCase) > 0)
              {
                best = str;
                candidate = index;
              }
            }
            else if (cell.Kind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
              return candidate;
          }
        }
      }
    }
    // -1 when no cell was equal and no candidate qualified, which is always the case without an
    // equal cell for matchType 0.
    return candidate;
  }

  /// <summary>
  /// Two user-defined values use ValuesEqual; any other pair is equal only when Compare returns 0,
  /// so two empty values never count as equal.
  /// </summary>
  protected static bool IsEqual(ref CalcError error, IIndexedValues values, CalcValue left, CalcValue right)
  {
    return left.RawKind == CellValueType2.UserDefined && right.RawKind == CellValueType2.UserDefined ? ValueComparer.ValuesEqual(ref error, values, left, right) : Compare(ref error, values, left, right) == 0;
  }

  /// <summary>
  /// An empty left side always sorts first, even against another empty, and an empty right side
  /// sorts last. Two user-defined values that both pass FontMetrics.IsReferenceValue are ordered by
  /// UserIndex; everything else goes to ValueComparer.CompareValues.
  /// </summary>
  protected static int Compare(ref CalcError error, IIndexedValues values, CalcValue left, CalcValue right)
  {
    if (left.RawKind == CellValueType2.Empty)
      return -1;
    if (right.RawKind == CellValueType2.Empty)
      return 1;
    return left.RawKind == CellValueType2.UserDefined && right.RawKind == CellValueType2.UserDefined && FontMetrics.IsReferenceValue(values.GetObject(left.UserIndex)) && FontMetrics.IsReferenceValue(values.GetObject(right.UserIndex)) ? left.UserIndex.CompareTo(right.UserIndex) : ValueComparer.CompareValues(ref error, values, left, right, false);
  }

  /// <summary>
  /// The On hooks from here down are empty in the base, so calling them has no effect unless a
  /// subclass overrides them.
  /// </summary>
  public virtual void OnClear()
  {
  }

  public virtual void OnSetNumber(double value)
  {
  }

  public virtual void OnSetText(string value)
  {
  }

  public virtual void OnSetLogical(bool value)
  {
  }

  public virtual void OnSetError(CalcError value)
  {
  }

  public virtual void OnSetValue(CalcValue value)
  {
  }

  public virtual void OnSetArea(CellGrid3 grid)
  {
  }

  public virtual void OnAssign(ICalcState state, RangeReference source)
  {
  }

  public virtual void OnReset()
  {
  }

  public virtual Operand Listener { get; set; }

  /// <summary>
  /// EvaluationContext.HasVariable reports this flag for the innermost scope entry with a given
  /// name.
  /// </summary>
  public bool IsFlagged { get; set; }

  /// <summary>
  /// Base defaults: no precedents, no cell value and an empty nullable index.
  /// </summary>
  public virtual RangeReference[] GetPrecedents(AxisKind axis, ICalcState state) => null;

  internal virtual CalcOperand ToCellValue(object value) => null;

  internal virtual int? ToNullableIndex(object value) => new int?();

  protected RangeReference()
  {
  }
}
