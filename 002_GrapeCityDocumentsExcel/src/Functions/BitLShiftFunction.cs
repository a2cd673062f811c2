/*
 * Implements BITLSHIFT. BitOperands.TryReadBitShift checks the number and the signed shift, and
 * the number is then shifted. CheckBitRange rejects any result outside 0 to 2^48-1 with #NUM!.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class BitLShiftFunction : NumberFunction
    {
        public BitLShiftFunction()
          : base(new string[1]{"BITLSHIFT"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Number),
        new ParameterDescriptor(ExpectedValueTypes.Number)
            });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            long number;
            int shift;
            if (BitOperands.TryReadBitShift(state, context, out number, out shift))
            {
                // A positive shift moves bits left. Zero or a negative shift moves right by its
                // size: 6 with -1 gives 6 >> 1 = 3.
                long result = shift > 0 ? number << shift : number >> -shift;
                if (BitOperands.CheckBitRange(state, result))
                    return (double)result;
            }
            return 0.0;
        }
    }
}
