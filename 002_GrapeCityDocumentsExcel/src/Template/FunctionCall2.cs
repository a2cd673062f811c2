/*
 * Pairs a resolved template function with its resolved argument list and turns the function's raw
 * result into a list of cell values.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class FunctionCall2 : FormulaArgument
  {
    private TemplateFunction function;
    private IList<FormulaArgument> arguments;
    public FunctionCall2(TemplateFunction function, IList<FormulaArgument> arguments)
    {
      this.function = function;
      this.arguments = arguments;
    }

    /// <summary>
    /// A list result passes through as it is, a single CellValue2 or any other non-null object
    /// becomes a one-element array, and null stays null.
    /// </summary>
    public IReadOnlyList<CellValue2> Evaluate(FormulaContext context)
    {
      object result = this.function.Evaluate(context, this.arguments);
      IReadOnlyList<CellValue2> list = result as IReadOnlyList<CellValue2>;
      if (list != null)
      {
        return list;
      }
      CellValue2 cellValue = result as CellValue2;
      if (cellValue != null)
      {
        return new CellValue2[] { cellValue };
      }
      if (result != null)
      {
        return new CellValue2[] { new CellValue3(result) };
      }
      return null;
    }
  }
}
