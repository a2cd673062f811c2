/*
 * Implements BITRSHIFT. BitOperands.TryReadBitShift checks the number and the signed shift, and
 * the number is then shifted right. CheckBitRange rejects any result outside 0 to 2^48-1 with
 * #NUM!.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class BitRShiftFunction : NumberFunction
    {
        public BitRShiftFunction()
          : base(new string[1]{"BITRSHIFT"})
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
                // A positive shift moves bits right. A negative shift moves left by its size: 5
                // with -2 gives 5 << 2 = 20, which CheckBitRange then bounds.
                long result = shift > 0 ? number >> shift : number << -shift;
                if (BitOperands.CheckBitRange(state, result))
                    return (double)result;
            }
            return 0.0;
        }
    }
}
