/*
 * The same two values as FormulaFormat: ToToken (0) and ToR1C1 (1).
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ParseFormat
    {
        ToToken,
        ToR1C1,
    }
}
