/*
 * Computes MIN by folding each non-null argument into the smallest number seen so far. NaN marks
 * that no number has been seen yet. Any error raised during conversion is copied onto the
 * calculation state.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class MinFunction : NumberFunction
    {
        public MinFunction() : base(new[] { "MIN" })
        {
            this.RepeatedArguments = new ParameterList(
                new ExpectedValueTypes[] { ExpectedValueTypes.Value }
            );
        }

        protected override double EvaluateNumber2(ICalcState arguments, IEvaluationContext details)
        {
            CalcError innerError = CalcError.None;
            double result = ComputeMin(ref innerError, details.GetValues(arguments, 0));
            if (innerError != CalcError.None)
                arguments.Error = innerError;
            return result;
        }

        public static double ComputeMin(ref CalcError e, RangeReference[] values)
        {
            // If NaN survives the loop, as with no arguments or only NaN conversions, the function
            // returns 0 instead of NaN.
            double result = double.NaN;

            foreach (RangeReference iterator in values)
            {
                if (iterator != null)
                {
                    double current = iterator.ToNumberUnchecked(ref e, false);
                    if (double.IsNaN(current))
                        continue;

                    if (double.IsNaN(result) || result > current)
                    {
                        result = current;
                    }

                    // This check comes after the comparison, so a conversion that sets e ends the
                    // scan and returns 0. For 5, 3 and 8 with no error, the result is 3.
                    if (e != CalcError.None)
                        return 0;
                }
            }

            if (!double.IsNaN(result))
                return result;

            return 0d;
        }
    }
}
