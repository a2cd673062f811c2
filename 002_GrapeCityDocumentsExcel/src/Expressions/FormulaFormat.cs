/*
 * Two formula output forms: ToToken (0) or ToR1C1 (1).
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    internal enum FormulaFormat
    {
        ToToken,
        ToR1C1,
    }
}
