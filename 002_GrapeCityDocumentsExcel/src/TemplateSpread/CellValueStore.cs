/*
 * Stores cell values keyed by row in a run list, plus a dictionary that buffers writes landing
 * before the current end of the runs. On write, text becomes a string-table id; on read, the id is
 * turned back into text. Other numbers are widened to double, so an int in the runs always means a
 * string id. Every reader and range operation calls Flush first, so buffered writes are merged
 * into the runs before anything looks at them. Style indexes and formatted numbers are kept as
 * CellValue3 entries in the same runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class CellValueStore
  {
    private CellGrid _owner;
    private Dictionary<int, object> _pending = new Dictionary<int, object>();
    private RowRunList _runs = new RowRunList();

    public CellValueStore(CellGrid owner)
    {
      Owner = owner;
    }

    private CellGrid Owner
    {
      get { return _owner; }
      set { _owner = value; }
    }

    private StringTable Strings
    {
      get { return Owner.Document.Context.SheetSettings; }
    }

    public bool IsEmpty
    {
      // Both parts are checked because buffered writes are not yet in the runs.
      get { return _runs.IsEmpty && _pending.Count == 0; }
    }

    public List<global::CellRun> Entries
    {
      get
      {
        Flush();
        return _runs.Runs;
      }
    }

    public int ValueCount
    {
      get
      {
        Flush();
        return _runs.FirstRow;
      }
    }

    public int Length
    {
      get
      {
        Flush();
        // EndRow of the flushed runs; a write at or past it with nothing buffered goes straight
        // into the runs.
        return _runs.EndRow;
      }
    }

    public object GetValue(int row)
    {
      Flush();
      object value = _runs.GetValue(row);
      // An int here is a string-table id written by SetValue, since Normalize never lets a plain
      // int through, so it is mapped back to its text.
      if (value is int)
      {
        int stringId = (int)value;
        return Strings.GetString(stringId);
      }
      return value;
    }

    public void SetValue(int row, object value)
    {
      value = Normalize(value);
      string text = value as string;
      if (text != null)
      {
        // What is stored is the id returned by GetOrAdd, not the text itself.
        value = Strings.GetOrAdd(text, false, false);
      }
      SetRawValue(row, value);
    }

    private object Normalize(object value)
    {
      if (value is double || value is string || value is bool)
        return value;

      // All other numeric primitives are widened to double, so int 5 is stored as 5.0 and cannot
      // be mistaken for a string id.
      if (value is int || value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal)
        return Convert.ToDouble(value);

      if (value is char)
      {
        char ch = (char)value;
        // A char becomes a one-character string, stored through the string table like other text.
        return ch.ToString();
      }
      return value;
    }

    public object GetRawValue(int row)
    {
      Flush();
      return _runs.GetValue(row);
    }

    public void SetRawValue(int row, object value)
    {
      // A write before EndRow, or any write while others are buffered, goes to the dictionary so
      // ApplyPending can apply everything in row order. A second write to the same row replaces
      // the buffered one.
      if (_pending.Count > 0 || row < _runs.EndRow)
      {
        _pending[row] = value;
        return;
      }
      _runs.SetValue(row, value);
    }

    public int GetStyleIndex(int row)
    {
      Flush();
      object value = _runs.GetValue(row);
      // Only CellValue3 entries carry a style index; plain values and empty rows give -1.
      if (value is CellValue3)
        return ((CellValue3)value).ReferenceId;
      return -1;
    }

    public void SetStyleIndex(int row, int styleIndex)
    {
      // The fresh CellValue3 replaces whatever the row held and keeps only the style index.
      CellValue3 cell = default(CellValue3);
      cell.ReferenceId = styleIndex;
      if (_pending.Count > 0 || row < _runs.EndRow)
      {
        _pending[row] = cell;
        return;
      }
      _runs.SetValue(row, cell);
    }

    private void Flush()
    {
      if (_pending.Count == 0)
        return;
      ApplyPending();
    }

    private void ApplyPending()
    {
      // Buffered writes are sorted by row and built into a separate run list, with KeepEmpty set,
      // then merged into the main runs in one step before the buffer is cleared.
      RowRunList runs = new RowRunList();
      runs.KeepEmpty = true;
      List<KeyValuePair<int, object>> items = _pending.ToList();
      items.Sort((x, y) => x.Key.CompareTo(y.Key));
      foreach (KeyValuePair<int, object> item in items)
      {
        runs.SetValue(item.Key, item.Value);
      }
      _runs.Merge(runs);
      _pending.Clear();
    }

    public void SetValueDirect(int row, object value)
    {
      Flush();
      _runs.SetValue(row, value);
    }

    public void SetValueWithFormat(int row, int styleIndex, double number, CellValueType2 valueType, bool? dirty)
    {
      CellValue3 cell = default(CellValue3);
      cell.ReferenceId = styleIndex;
      // A non-default value type keeps the number and marks it Valid, while the default type
      // stores 0 as a Dirty number. A dirty argument of true forces Dirty in either case; null or
      // false leaves the earlier choice.
      if (valueType != default(CellValueType2))
      {
        cell.numberValue = number;
        cell.ValueKind = valueType;
        cell.State = CalcState.Valid;
      }
      else
      {
        cell.numberValue = 0d;
        cell.ValueKind = CellValueType2.Number;
        cell.State = CalcState.Dirty;
      }
      if (dirty.GetValueOrDefault())
      {
        cell.State = CalcState.Dirty;
      }
      SetValueDirect(row, cell);
    }

    public CellValueStore Clone()
    {
      Flush();
      // The clone shares Owner and gets its runs from RowRunList.Clone. Flushing first makes
      // buffered writes part of what is copied.
      return new CellValueStore(Owner) { _runs = _runs.Clone() };
    }

    public void CopyFrom(CellValueStore source)
    {
      // A null or empty source does nothing; otherwise both sides are flushed so their buffered
      // writes take part in the merge.
      if (source == null || source.IsEmpty)
        return;

      Flush();
      source.Flush();
      _runs.Merge(source._runs);
    }

    public CellValueStore ExtractRange(int row, int count)
    {
      Flush();
      RowRunList runs = _runs.ExtractRange(row, count);
      // A null from the run list is passed on as null rather than as an empty store.
      if (runs == null)
        return null;

      return new CellValueStore(Owner) { _runs = runs };
    }

    public void CopyRangesFrom(CellRefSet ranges, CellValueStore source)
    {
      foreach (IndexSpan span in ranges)
      {
        // Each span is copied to the same rows it occupies in the source, with equal target and
        // source counts.
        CopyRange(span.Start, span.Count, source, span.Start, span.Count);
      }
    }

    public void CopyRange(int row, int count, CellValueStore source, int sourceRow, int sourceCount)
    {
      Flush();
      source.Flush();
      _runs.CopyRange(row, count, source._runs, sourceRow, sourceCount);
    }

    public void ClearRange(int row, int count)
    {
      Flush();
      _runs.ClearRange(row, count);
    }

    public void InsertSpace(int row, int count)
    {
      Flush();
      _runs.ShiftRows(row, count);
    }

    public void RemoveSpace(int row, int count)
    {
      Flush();
      _runs.DeleteRows(row, count);
    }

    public void TruncateFrom(int row)
    {
      Flush();
      _runs.ShiftAndTruncate(row);
    }
  }
}
