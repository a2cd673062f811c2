/*
 * Pairs a CellRange3 with an integer position.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal class PositionedRange
  {
    public CellRange3 Range;
    public int Position;
    
    public PositionedRange()
    {
    }
  }
}
