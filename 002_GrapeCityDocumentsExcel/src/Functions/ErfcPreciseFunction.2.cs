/*
 * Implements ERFC.PRECISE. It converts the argument with ToNumber and returns 1 minus
 * ArgumentReader.ErfPrecise of it. Unlike ErfcFunction, it passes negative values to the helper
 * unchanged.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ErfcPreciseFunction : NumberFunction
    {
        public ErfcPreciseFunction()
          : base(new string[1]{"ERFC.PRECISE"})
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
            // Errors from ErfPrecise are copied to state and yield 0 instead of 1 - erf.
            CalcError erfError = CalcError.None;
            double erf = ArgumentReader.ErfPrecise(ref erfError, x, null);
            if (erfError != CalcError.None)
            {
                state.Error = erfError;
                return 0.0;
            }
            return 1.0 - erf;
        }
    }
}
