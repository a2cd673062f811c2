/*
 * Implements BITAND. BitOperands.TryReadBitPair checks both numeric arguments and converts them to
 * whole numbers. They are then combined with a bitwise AND and returned as a double. If either
 * check fails, the result is 0 and the error stays in state.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class BitAndFunction : NumberFunction
    {
        public BitAndFunction()
          : base(new string[1]{"BITAND"})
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
            // A false return means TryReadBitPair has already set #NUM!.
            if (BitOperands.TryReadBitPair(state, context, out first, out second))
                return (double)(first & second);
            return 0.0;
        }
    }
}
