/*
 * The same values as FormulaContext but without the Flags attribute; Text is 3.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ScopeKind
    {
        General = 0x0,
        Function = 0x1,
        Sheet = 0x2,
        Text = 0x3
    }
}
