/*
 * Implements ERF.PRECISE. It converts the single argument with ArgumentReader.ToNumber and rejects
 * NaN with #VALUE!. It returns ArgumentReader.ErfPrecise of the value, passing the state error
 * through by reference.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ErfPreciseFunction : NumberFunction
    {
        public ErfPreciseFunction()
          : base(new string[1]{"ERF.PRECISE"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            CalcError argumentError = CalcError.None;
            double x = ArgumentReader.ToNumber(context.GetCellInfo(state, 0), ref argumentError, context.Culture, state);
            if (argumentError != CalcError.None)
            {
                state.Error = argumentError;
                return 0.0;
            }
            // A NaN produced by an otherwise successful conversion is still refused, so ErfPrecise
            // never receives one.
            if (double.IsNaN(x))
            {
                state.Error = CalcError.Value;
                return 0.0;
            }
            // Whatever error ErfPrecise leaves is stored back into state.
            CalcError error = state.Error;
            double result = ArgumentReader.ErfPrecise(ref error, x, null);
            state.Error = error;
            return result;
        }
    }
}
