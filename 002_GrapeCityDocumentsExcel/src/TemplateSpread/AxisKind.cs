/*
 * Axis selector: Row (0) or Column (1).
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal enum AxisKind
    {
        Row,
        Column,
    }
}
