/*
 * Whether a number is an Integer (0) or of some Other kind.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    internal enum NumberKind
    {
        Integer,
        Other
    }
}
