namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The argument readers of the engineering, complex-number and finance functions under the
    /// names their files call them by: u and v are ParseBase and ToBase, h is ThrowIfError, g reads
    /// a value as a number.
    /// </summary>
    internal static partial class ArgumentReader
    {
        public static long u(string text, int radix, out int read) => ParseBase(text, radix, out read);

        public static string v(long number, long radix, long places) => ToBase(number, (int)radix, places);

        /// <summary>An argument that holds an error value passes that error to the calculation state.</summary>
        public static void ThrowIfError(RangeReference argument, ICalcState state)
        {
            if (argument != null && argument.ValueType == CellValueType2.Error)
            {
                state.Error = argument.ErrorValue;
            }
        }

        public static void h(RangeReference argument, ICalcState state) => ThrowIfError(argument, state);

        /// <summary>The value as a number (text read in the culture, logical values as 1 and 0), or the conversion's error.</summary>
        public static double g(CalcValue value, ref CalcError error, FormatContext culture, ICalcState state)
        {
            return ValueConverter.ToNumber(value, ref error, state.Options.Scope, culture);
        }
    }
}
