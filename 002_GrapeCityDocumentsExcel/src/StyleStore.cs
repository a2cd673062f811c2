/*
 * Holds the style data GetStyleRanges reads: cell sets keyed by int, plus row and column operands.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class StyleStore
  {
    public Dictionary<int, CellRefSet> CellStyles = new Dictionary<int, CellRefSet>();
    public CalcOperand RowStyles = new CalcOperand();
    public CalcOperand ColumnStyles = new CalcOperand();
  }
}
