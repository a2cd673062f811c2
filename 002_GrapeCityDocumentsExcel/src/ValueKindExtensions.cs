/*
 * True only when the flags include at least one of Number, Text, Logical, Error or CellReference
 * and nothing else.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class ValueKindExtensions
    {
        public static bool IsSingleValue(this ValueTypes value)
        {
            ValueTypes tAvailable = ValueTypes.Number | ValueTypes.Text | ValueTypes.Logical | ValueTypes.Error | ValueTypes.CellReference;
            return (value & tAvailable) != 0 && ((int)value & ~(int)tAvailable) == 0;
        }
    }
}
