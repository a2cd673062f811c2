/*
 * Wraps each CellValueStore from the sheet's SpillManager in a ValueCursor, loading more only when
 * a requested range reaches past what is already held.
 */
using System;
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class SpillResultSet
  {
    private SpillManager spillManager;
    private List<ValueCursor> entries;
    private int columnCount;
    private ReferenceRange reference;

    private ReferenceRange Reference
    {
      get => this.reference;
      set => this.reference = value;
    }

    public SpillResultSet(ReferenceRange a)
    {
      this.entries = new List<ValueCursor>();
      this.Reference = a;
      this.spillManager = a.Sheet.SpillStore;
      // Requests start at the larger of the sheet's ColumnCount and the reference's start column,
      // plus one per entry already loaded.
      this.columnCount = Math.Max(this.spillManager.Sheet.ColumnCount, this.Reference.StartColumnIndex);
    }

    /// <summary>
    /// Returns the whole accumulated list, not only entries for a. Example: with columnCount 10 and
    /// 2 entries, more load only when a.EndColumn exceeds 12, and the request starts at 12.
    /// </summary>
    public IEnumerable<ValueCursor> GetEntries(CellRange5 a)
    {
      if (a.EndColumn > this.columnCount + this.entries.Count)
        this.LoadEntries(a);
      return this.entries;
    }

    private void LoadEntries(CellRange5 a)
    {
      IEnumerable<CellValueStore> stores = this.spillManager.EnumerateColumns(a, this.columnCount + this.entries.Count);
      if (stores == null)
        return;
      foreach (CellValueStore store in stores)
        this.entries.Add(new ValueCursor()
        {
          Context = this.Reference,
          Kind = ValueFlags.SpillValue,
          Data = store,
          SourceKey = store.StoreIndex
        });
    }
  }
}
