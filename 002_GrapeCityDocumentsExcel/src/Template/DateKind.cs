/*
 * Date value kinds: DateTime (0), DateOnly or TimeOnly.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum DateKind
    {
        DateTime,
        DateOnly,
        TimeOnly,
    }
}
