/*
 * Implements DELTA. It reads the second argument and then the first as cell values, converting
 * each with ArgumentReader.ToNumber under the context culture. It returns 1 when
 * MathHelpers.NearlyEquals judges the two equal, else 0. Any read or conversion error is copied
 * into state and 0 is returned.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class DeltaFunction : NumberFunction
    {
        public DeltaFunction()
          : base(new string[1]{"DELTA"})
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
            double number1 = 0.0;
            double number2 = 0.0;
            // The second argument is read and converted before the first, so its error is the one
            // reported when both are bad.
            CalcValue value2 = context.GetCellInfo(state, 1);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcError error2 = CalcError.None;
            number2 = ArgumentReader.ToNumber(value2, ref error2, culture, state);
            if (error2 != CalcError.None)
            {
                state.Error = error2;
                return 0.0;
            }
            // The first argument is read only when IsOmitted(0) returns true; otherwise the result
            // is #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            CalcValue value1 = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcError error1 = CalcError.None;
            number1 = ArgumentReader.ToNumber(value1, ref error1, culture, state);
            if (error1 != CalcError.None)
            {
                state.Error = error1;
                return 0.0;
            }
            // Equality is tested through NearlyEquals rather than ==, so that helper's tolerance
            // decides the result.
            return MathHelpers.NearlyEquals(number1, number2) ? 1.0 : 0.0;
        }
    }
}
