/*
 * Picks double or decimal for floating-point values; Double is 0, the default.
 */
namespace GrapeCity.Documents.Excel
{
    internal enum FloatingPointKind
    {
        Double,
        Decimal,
    }
}
