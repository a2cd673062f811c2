/*
 * Bundles a list of CellFormatInfo records with a RangeMap<int> of row indexes; it has no behavior
 * of its own.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System.Collections.Generic;

  internal class CellFormatTable
  {
    public List<CellFormatInfo> cells;
    public RangeMap<int> rowIndexes;
  }
}
