/*
 * Scope levels from Cell (0) to Workbook (4).
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ScopeLevel
    {
        Cell,
        PageDetail,
        PageDetailParent,
        Worksheet,
        Workbook
    }
}
