/*
 * Implements the two-argument ERF, with the same function name as ErfOneArgFunction but two
 * parameters. It processes the lower limit and then the upper limit. Each is gated by IsOmitted
 * and converted with ToNumber under the context culture. The result is ArgumentReader.Erf of the
 * two limits, with the state error passed through by reference.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ErfTwoArgFunction : NumberFunction
    {
        public ErfTwoArgFunction()
          : base(new string[1]{"ERF"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Element),
        new ParameterDescriptor(ExpectedValueTypes.Element)
            });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            FormatContext culture = context.Culture;
            // The lower limit is handled completely before the upper limit is touched. A bad first
            // argument is therefore reported even when the second is also bad.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            CalcError lowerError = CalcError.None;
            double lowerLimit = ArgumentReader.ToNumber(context.GetCellInfo(state, 0), ref lowerError, culture, state);
            if (lowerError != CalcError.None)
            {
                state.Error = lowerError;
                return 0.0;
            }
            // The same gate applies to the upper limit: IsOmitted(1) must return true, or the
            // result is #N/A.
            if (!context.IsOmitted(1))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            CalcError upperError = CalcError.None;
            double upperLimit = ArgumentReader.ToNumber(context.GetCellInfo(state, 1), ref upperError, culture, state);
            if (upperError != CalcError.None)
            {
                state.Error = upperError;
                return 0.0;
            }
            // The state's current error goes into Erf by reference, and whatever Erf leaves is
            // stored back.
            CalcError error = state.Error;
            double result = ArgumentReader.Erf(ref error, lowerLimit, upperLimit);
            state.Error = error;
            return result;
        }
    }
}
