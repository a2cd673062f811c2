/*
 * Where a formula comes from: None, Field, Formula or ExcelFormula.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum FormulaSource
    {
        None,
        Field,        
        Formula,
        ExcelFormula
    }
}
