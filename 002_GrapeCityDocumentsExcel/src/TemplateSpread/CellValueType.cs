/*
 * Cell value types, with Empty as the default 0, then Number through Object.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal enum CellValueType
    {
        Empty,
        Number,
        Text,
        Boolean,
        Error,
        Formula,
        Object,
    }
}
