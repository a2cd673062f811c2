/*
 * Implements BITXOR. BitOperands.TryReadBitPair checks both arguments and converts them to whole
 * numbers. They are combined with a bitwise exclusive OR, and a failed check returns 0 with the
 * error left in state.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class BitXorFunction : NumberFunction
    {
        public BitXorFunction()
          : base(new string[1]{"BITXOR"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Number),
        new ParameterDescriptor(ExpectedValueTypes.Number)
            });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            long first;
            long second;
            // Example: 6 ^ 3 gives 5.
            if (BitOperands.TryReadBitPair(state, context, out first, out second))
                return (double)(first ^ second);
            return 0.0;
        }
    }
}
