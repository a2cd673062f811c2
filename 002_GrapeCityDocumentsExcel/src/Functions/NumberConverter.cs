/*
 * Converts doubles to int with a range check, reporting failure either on the calculation context
 * or through a ref error. Both methods truncate toward zero through the cast.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal partial class NumberConverter
{
    public static int ToIntOrSetError(double value, ICalcState context, CalcError error = CalcError.Num)
    {
        // NaN fails every comparison, so the negated tests catch it as well as values outside the
        // int range. 3e9 gives the error and 0, 2.9 gives 2, and -2.5 gives -2.
        if (double.IsNaN(value) || !(value <= 2.147483647E+09) || !(value >= -2.147483648E+09))
        {
            context.Error = error;
            return 0;
        }
        return (int)value;
    }

    public static int ToIntOrRefError(double value, ref CalcError error)
    {
        // Same rule, but it always writes Num into error, replacing any error already there.
        if (double.IsNaN(value) || !(value <= 2.147483647E+09) || !(value >= -2.147483648E+09))
        {
            error = CalcError.Num;
            return 0;
        }
        return (int)value;
    }
}
