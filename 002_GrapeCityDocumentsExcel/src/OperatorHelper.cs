/*
 * Static lookups on OperatorCode: a display name, whether a code counts as a unary or as a range
 * operator, and its precedence number. The four switches are independent, so a code missing from
 * one gets that switch's default.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal static class OperatorHelper
  {
    /// <summary>
    /// Single, DynamicRange and any other unlisted code give null.
    /// </summary>
    public static string GetName(OperatorCode code)
    {
      switch (code)
      {
        case OperatorCode.Add:
          return "Add";
        case OperatorCode.Sub:
          return "Sub";
        case OperatorCode.Mul:
          return "Mul";
        case OperatorCode.Div:
          return "Div";
        case OperatorCode.Exp:
          return "Exp";
        case OperatorCode.Per:
          return "Per";
        case OperatorCode.Concat:
          return "Concat";
        case OperatorCode.Range:
          return "Range";
        case OperatorCode.Union:
          return "Union";
        case OperatorCode.Intersect:
          return "Intersect";
        case OperatorCode.EqualTo:
          return "EqualTo";
        case OperatorCode.NotEqualTo:
          return "NotEqualTo";
        case OperatorCode.LessThan:
          return "LessThan";
        case OperatorCode.LessThanOrEqualTo:
          return "LessThanOrEqualTo";
        case OperatorCode.GreaterThan:
          return "GreaterThan";
        case OperatorCode.GreaterThanOrEqualTo:
          return "GreaterThanOrEqualTo";
        default:
          return (string) null;
      }
    }

    public static bool IsUnaryOperator(OperatorCode code)
    {
      switch (code)
      {
        // Add and Sub count as unary here as well as having binary names and precedence, while
        // Single appears only here and in GetPrecedence.
        case OperatorCode.Add:
        case OperatorCode.Sub:
        case OperatorCode.Single:
          return true;
        default:
          return false;
      }
    }

    public static bool IsRangeOperator(OperatorCode code)
    {
      switch (code)
      {
        // Per and DynamicRange give true; Range itself gives false.
        case OperatorCode.Per:
        case OperatorCode.DynamicRange:
          return true;
        default:
          return false;
      }
    }

    public static int GetPrecedence(OperatorCode code)
    {
      // From highest to lowest: DynamicRange 11, Range 10, Intersect 9, Single 8, Union 7, Per 5,
      // Exp 4, Mul and Div 3, Add and Sub 2, Concat 1, and the six comparisons 0. Unknown codes
      // also get 0, ranking with the comparisons, and no code gets 6.
      switch (code)
      {
        case OperatorCode.Add:
        case OperatorCode.Sub:
          return 2;
        case OperatorCode.Mul:
        case OperatorCode.Div:
          return 3;
        case OperatorCode.Exp:
          return 4;
        case OperatorCode.Per:
          return 5;
        case OperatorCode.Concat:
          return 1;
        case OperatorCode.Range:
          return 10;
        case OperatorCode.Union:
          return 7;
        case OperatorCode.Intersect:
          return 9;
        case OperatorCode.EqualTo:
        case OperatorCode.NotEqualTo:
        case OperatorCode.LessThan:
        case OperatorCode.LessThanOrEqualTo:
        case OperatorCode.GreaterThan:
        case OperatorCode.GreaterThanOrEqualTo:
          return 0;
        case OperatorCode.Single:
          return 8;
        case OperatorCode.DynamicRange:
          return 11;
        default:
          return 0;
      }
    }
  }
}
