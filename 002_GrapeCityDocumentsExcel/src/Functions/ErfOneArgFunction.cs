/*
 * Implements the one-argument ERF. After the IsOmitted gate, the value is read and converted with
 * ArgumentReader.ToNumber. The result is ArgumentReader.Erf with 0 as the second limit.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ErfOneArgFunction : NumberFunction
    {
        public ErfOneArgFunction()
          : base(new string[1]{"ERF"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[1]
            {
        new ParameterDescriptor(ExpectedValueTypes.Element)
            });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            // Evaluation continues only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            CalcError argumentError = CalcError.None;
            double x = ArgumentReader.ToNumber(context.GetCellInfo(state, 0), ref argumentError, context.Culture, state);
            if (argumentError != CalcError.None)
            {
                state.Error = argumentError;
                return 0.0;
            }
            // The state's current error is passed into Erf by reference and written back. Erf can
            // therefore set or keep an error while still returning its value.
            CalcError error = state.Error;
            double result = ArgumentReader.Erf(ref error, x, 0.0);
            state.Error = error;
            return result;
        }
    }
}
