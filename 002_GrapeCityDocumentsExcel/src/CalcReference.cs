/*
 * Wraps a RangeReference handed to a custom function, so the function can read its areas as IRange
 * objects or as values; CustomFunction unwraps it again when it is returned as a result.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;

#nullable enable
namespace GrapeCity.Documents.Excel
{
  public class CalcReference
  {
    private readonly RangeReference reference;

    public int RangeCount => this.reference.AreaCount;

    /// <summary>
    /// Only the first area is checked; a sheet index above zero counts as external.
    /// </summary>
    public bool IsExternalReference => (this.reference.GetItem(0) as ReferenceRange)!.Reference.SheetIndex > 0;

    public bool Is3DReference => this.reference is MultiAreaReference;

    /// <summary>
    /// This is an iterator, so the InvalidOperationException for an area with sheet index above
    /// zero is raised during enumeration, after earlier areas have already been yielded.
    /// </summary>
    public IEnumerable<IRange> GetRanges()
    {
      for (int index = 0; index < this.reference.AreaCount; ++index)
      {
        ReferenceRange range = (ReferenceRange) this.reference.GetItem(index);
        if (range.Reference.SheetIndex > 0)
          throw new InvalidOperationException(LocalizedMessages.ExceptionFormulaCanNotGetRange);
        WorksheetImpl worksheet = (WorksheetImpl) ((Worksheet2) range.Sheet.Views).Tag2;
        yield return worksheet.Range[range.StartRow, range.StartColumnIndex, range.RowCount, range.ColumnCount];
      }
    }

    public object? GetValues() => this.reference.ToObject();

    internal CalcReference(RangeReference reference) => this.reference = reference;

    internal RangeReference Reference => this.reference;
  }
}
