/*
 * Implements ERFC. It converts the argument to a number and evaluates ArgumentReader.Erf on its
 * absolute value. It returns 1 - erf for non-negative input and 1 + erf for negative input.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ErfcFunction : NumberFunction
    {
        public ErfcFunction()
          : base(new string[1]{"ERFC"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            CalcError error = CalcError.None;
            double x = ArgumentReader.ToNumber(context.GetCellInfo(state, 0), ref error, context.Culture, state);
            if (error != CalcError.None)
            {
                state.Error = error;
                return 0.0;
            }
            // Folding to the absolute value relies on erf being odd. For x = -1, erf(1) ≈ 0.8427,
            // so the result is 1.8427.
            bool isNegative = x < 0.0;
            if (isNegative)
                x = -x;
            // A fresh error variable keeps Erf's outcome separate from any earlier state error.
            CalcError erfError = CalcError.None;
            double erf = ArgumentReader.Erf(ref erfError, x, 0.0);
            if (erfError != CalcError.None)
            {
                state.Error = erfError;
                return 0.0;
            }
            if (isNegative)
                return 1.0 + erf;
            return 1.0 - erf;
        }
    }
}
