/*
 * Implements DEC2OCT. It may read a places value, then reads a decimal number and converts it to
 * octal text with ArgumentReader.ToBase. It reports #NUM! when a non-negative result is longer
 * than places allows.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Dec2OctFunction : TextFunction
    {
        public Dec2OctFunction()
          : base(new string[1]{ "DEC2OCT" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Number),
        new ParameterDescriptor(ExpectedValueTypes.Number)
            });
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            // places defaults to 1. It is read as a whole number in 1..10 only when IsOmitted(1)
            // returns true, and a read error ends evaluation with empty text.
            double places = 1.0;
            if (context.IsOmitted(1))
            {
                places = ArgumentReader.GetIntegerInRange(state, context, 1, 1.0, 10.0);
                if (state.Error != CalcError.None)
                    return string.Empty;
            }
            // Evaluation continues only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return string.Empty;
            }
            // The number is read through GetIntegerInRange with bounds -536870912 and 536870911,
            // and any error from that read ends evaluation.
            double number = ArgumentReader.GetIntegerInRange(state, context, 0, -5.36870912E+08, 5.36870911E+08);
            if (state.Error != CalcError.None)
                return string.Empty;
            string result = ArgumentReader.ToBase((long)number, 8L, (long)places);
            // The length check applies only when places was read and the number is non-negative.
            // For example, ToBase text of length 3 with places 2 gives #NUM!.
            if (context.IsOmitted(1) && number >= 0.0 && places < (double)result.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            return result;
        }
    }
}
