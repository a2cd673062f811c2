/*
 * Normalizes a calculated result grid in place and returns the same grid, or null for null input.
 * Each empty cell is given the number 0. When lambdaAsError is set, lambda cells become a Calc
 * error. Any user-defined object with a negative UserIndex is registered in the workbook's value
 * store.
 */
#nullable disable

namespace GrapeCity.Documents.Excel
{
  internal static class ArrayResultFixer
  {
    internal static CellGrid3 ResolveUserDefinedFunctions(CellGrid3 grid, IWorksheet3 worksheet, bool lambdaAsError)
    {
      if (grid == null)
        return (CellGrid3) null;
      for (int index1 = 0; index1 < grid.GetLength(0); ++index1)
      {
        for (int index2 = 0; index2 < grid.GetLength(1); ++index2)
        {
          CalcValue value = grid[index1, index2];
          if (value.Kind == CellValueType2.Empty)
          {
            value.Number = 0.0;
            grid[index1, index2] = value;
          }
          if (lambdaAsError && grid[index1, index2].Kind == CellValueType2.Lambda)
          {
            value.Error = CalcError.Calc;
            grid[index1, index2] = value;
          }
          else if (value.RawKind == CellValueType2.UserDefined && value.UserIndex < 0)
          {
            // The id returned by AddValue becomes the cell's UserIndex, so the cell no longer
            // matches the negative-index test.
            int id = worksheet.Workbook.da.AddValue(value.ObjectValue, 1);
            value.UserIndex = id;
            grid[index1, index2] = value;
          }
        }
      }
      return grid;
    }
  }
}
