/*
 * Maps operator types to fixed English names through a chain of equality checks, one check per
 * operator.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System;
  using System.Linq;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class OperatorNames
  {
    /// <summary>
    /// Each of the sixteen tested operators returns a name equal to its enum member name, e.g.
    /// OperatorType.LessThanOrEqualTo gives "LessThanOrEqualTo".
    /// </summary>
    public static string GetOperatorName(OperatorType op)
    {
      if (op == OperatorType.Add)
      {
        return "Add";
      }
      if (op == OperatorType.Sub)
      {
        return "Sub";
      }
      if (op == OperatorType.Mul)
      {
        return "Mul";
      }
      if (op == OperatorType.Div)
      {
        return "Div";
      }
      if (op == OperatorType.Exp)
      {
        return "Exp";
      }
      if (op == OperatorType.Per)
      {
        return "Per";
      }
      if (op == OperatorType.Concat)
      {
        return "Concat";
      }
      if (op == OperatorType.Range)
      {
        return "Range";
      }
      if (op == OperatorType.Union)
      {
        return "Union";
      }
      if (op == OperatorType.Intersect)
      {
        return "Intersect";
      }
      if (op == OperatorType.EqualTo)
      {
        return "EqualTo";
      }
      if (op == OperatorType.NotEqualTo)
      {
        return "NotEqualTo";
      }
      if (op == OperatorType.LessThan)
      {
        return "LessThan";
      }
      if (op == OperatorType.LessThanOrEqualTo)
      {
        return "LessThanOrEqualTo";
      }
      if (op == OperatorType.GreaterThan)
      {
        return "GreaterThan";
      }
      if (op == OperatorType.GreaterThanOrEqualTo)
      {
        return "GreaterThanOrEqualTo";
      }
      // Any value not tested above, including an undefined cast integer, yields null, so callers
      // get no name for it.
      return null;
    }
  }
}
