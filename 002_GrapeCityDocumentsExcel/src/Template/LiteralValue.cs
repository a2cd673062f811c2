/*
 * Wraps one number, text, logical or error constant as a one-element cell value list built once at
 * construction.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class LiteralValue : FormulaArgument
  {
    private IReadOnlyList<CellValue2> values;
    public LiteralValue(double value)
    {
      this.values = new CellValue2[] { new CellValue3(value) };
    }

    public LiteralValue(string value)
    {
      this.values = new CellValue2[] { new CellValue3(value) };
    }

    public LiteralValue(bool value)
    {
      this.values = new CellValue2[] { new CellValue3(value) };
    }

    public LiteralValue(CalcError value)
    {
      this.values = new CellValue2[] { new CellValue3(value) };
    }

    /// <summary>
    /// Ignores the context and returns the same list on every call, whatever row is being
    /// evaluated.
    /// </summary>
    public IReadOnlyList<CellValue2> Evaluate(FormulaContext context)
    {
      return this.values;
    }
  }
}
