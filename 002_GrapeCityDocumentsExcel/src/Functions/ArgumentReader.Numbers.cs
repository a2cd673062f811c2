namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The argument readers of the engineering, complex-number and finance functions: ToBase with a
    /// long radix, ThrowIfError, ToNumber (and GetNumber) read a value as a number, GetNumberInRange
    /// and GetIntegerInRange read number arguments within a range; and the error functions.
    /// </summary>
    internal static partial class ArgumentReader
    {
        public static string ToBase(long number, long radix, long places) => ToBase(number, (int)radix, places);

        /// <summary>
        /// The text is a logical's (TRUE or FALSE in any case, as a logical argument reads as text):
        /// the base converters (HEX2BIN, HEX2DEC, HEX2OCT) give #VALUE! for it.
        /// </summary>
        public static bool IsLogicalText(string text)
        {
            return string.Equals(text, "TRUE", System.StringComparison.OrdinalIgnoreCase) || string.Equals(text, "FALSE", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>An argument that holds an error value passes that error to the calculation state.</summary>
        public static void ThrowIfError(RangeReference argument, ICalcState state)
        {
            if (argument != null && argument.ValueType == CellValueType2.Error)
            {
                state.Error = argument.ErrorValue;
            }
        }

        /// <summary>The value as a number (text read in the culture, logical values as 1 and 0), or the conversion's error.</summary>
        public static double ToNumber(CalcValue value, ref CalcError error, FormatContext culture, ICalcState state)
        {
            return ValueConverter.ToNumber(value, ref error, state.Options.Scope, culture);
        }
        /// <summary>The value as a number under the names COMPLEX's power and MULTINOMIAL call (ToNumber).</summary>
        public static double GetNumber(CalcValue value, ref CalcError error, FormatContext culture, ICalcState state) => ToNumber(value, ref error, culture, state);

        /// <summary>
        /// The number argument at index (NEGBINOMDIST's counts and probability): a number as it is,
        /// text read as a number in the culture, an error passed on; an empty argument is #NUM!
        /// and any other value #VALUE!.
        /// </summary>
        public static double GetNumberArgument(ICalcState state, IEvaluationContext context, int index)
        {
            CalcValue value = context.GetCellInfo(state, index);
            if (state.Error != CalcError.None)
            {
                return 0d;
            }
            switch (value.Kind)
            {
                case CellValueType2.Number:
                    return value.Number;
                case CellValueType2.Text:
                    CalcError error = CalcError.None;
                    double number = ValueConverter.ParseNumberOrZero(value.GetText(state.Options.Scope), ref error, state.Options.Culture);
                    if (error != CalcError.None)
                    {
                        state.Error = error;
                    }
                    return number;
                case CellValueType2.Error:
                    state.Error = value.Error;
                    return 0d;
                case CellValueType2.Empty:
                    state.Error = CalcError.Num;
                    return 0d;
                default:
                    state.Error = CalcError.Value;
                    return 0d;
            }
        }

        /// <summary>
        /// The error function from 0 to x (ERF.PRECISE, ERFC.PRECISE), or between x and upper when
        /// upper is given.
        /// </summary>
        public static double ErfPrecise(ref CalcError error, double x, double? upper)
        {
            return upper.HasValue ? NormSDistFunction.Erf(upper.Value) - NormSDistFunction.Erf(x) : NormSDistFunction.Erf(x);
        }

        /// <summary>
        /// The error function of ERF: from 0 to lower when upper is 0 (the one-argument form, which
        /// ERF, ERFC pass as 0), else from lower to upper.
        /// </summary>
        public static double Erf(ref CalcError error, double lower, double upper)
        {
            return upper == 0d ? NormSDistFunction.Erf(lower) : NormSDistFunction.Erf(upper) - NormSDistFunction.Erf(lower);
        }

        /// <summary>
        /// The number argument at index, truncated to a whole number when truncate is set, or
        /// #NUM! (and 0) when it lies outside min..max; an argument error is left in the state.
        /// </summary>
        public static double GetNumberInRange(ICalcState state, IEvaluationContext context, int index, double min, double max, bool truncate)
        {
            double value = context.GetNumber(state, index);
            if (state.Error != CalcError.None)
            {
                return 0.0;
            }
            if (truncate)
            {
                value = System.Math.Truncate(value);
            }
            if (value < min || value > max)
            {
                state.Error = CalcError.Num;
                return 0.0;
            }
            return value;
        }

        /// <summary>The number argument at index truncated to a whole number, within min..max.</summary>
        public static double GetIntegerInRange(ICalcState state, IEvaluationContext context, int index, double min, double max)
        {
            return GetNumberInRange(state, context, index, min, max, true);
        }
    }
}
