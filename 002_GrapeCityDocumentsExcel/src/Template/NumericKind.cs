/*
 * Integer (0) or Other numeric kind, with the same ordinals as NumberKind.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum NumericKind
    {
        Integer,
        Other
    }
}
