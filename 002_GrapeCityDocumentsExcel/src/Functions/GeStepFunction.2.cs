/*
 * Implements GESTEP. It reads the step (the second argument) first and the number (the first
 * argument) second, converting each with ToNumber under the context culture. It returns 1 when
 * number >= step and 0 otherwise. Any read or conversion error is copied to state, and 0 is
 * returned.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class GeStepFunction : NumberFunction
    {
        public GeStepFunction()
          : base(new string[1]{"GESTEP"})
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
            // The step is read before the number, so a step error takes precedence when both
            // arguments are bad.
            CalcValue stepValue = context.GetCellInfo(state, 1);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcError stepError = CalcError.None;
            double step = ArgumentReader.ToNumber(stepValue, ref stepError, culture, state);
            if (stepError != CalcError.None)
            {
                state.Error = stepError;
                return 0.0;
            }
            // The number is read only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            CalcValue numberValue = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcError numberError = CalcError.None;
            double number = ArgumentReader.ToNumber(numberValue, ref numberError, culture, state);
            if (numberError != CalcError.None)
            {
                state.Error = numberError;
                return 0.0;
            }
            // The comparison is exact: 2 with step 2 gives 1, while 1.999 with step 2 gives 0.
            if (number >= step)
                return 1.0;
            return 0.0;
        }
    }
}
