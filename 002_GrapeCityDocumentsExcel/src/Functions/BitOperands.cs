/*
 * Shared argument checks for the BIT functions. TryToBitValue accepts only non-NaN, non-negative
 * whole numbers up to 2^48-1. TryReadBitPair and TryReadBitShift read the first two numeric
 * arguments through it and set #NUM! in the calc state when it fails. CheckBitRange applies the
 * same upper bound to computed results. Callers return 0 whenever one of these methods returns
 * false.
 */
using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static class BitOperands
    {
        /// <summary>
        /// Same bound as MaxBitValueAsDouble, kept as a long for checking shifted results.
        /// </summary>
        private const long MaxBitValue = 281474976710655L;
        private static readonly double MaxBitValueAsDouble = Math.Pow(2.0, 48.0) - 1.0;

        private static bool TryToBitValue(double value, out long result)
        {
            // NaN, negatives, values above the bound and values with a fraction are refused. For
            // example, 5.5 fails, while a value within 1E-15 of a whole number passes and is
            // truncated by the cast.
            if (double.IsNaN(value) || value < 0.0 || value > MaxBitValueAsDouble || Math.Abs(value - Math.Truncate(value)) >= 1E-15)
            {
                result = 0L;
                return false;
            }
            result = (long)value;
            return true;
        }

        public static bool TryReadBitPair(ICalcState state, IEvaluationContext context, out long first, out long second)
        {
            double firstNumber = context.GetNumber(state, 0);
            double secondNumber = context.GetNumber(state, 1);
            // When the first value fails, the second is never converted because of
            // short-circuiting. So second is set explicitly below to satisfy the out contract.
            if (!BitOperands.TryToBitValue(firstNumber, out first) || !BitOperands.TryToBitValue(secondNumber, out second))
            {
                state.Error = CalcError.Num;
                second = 0L;
                return false;
            }
            return true;
        }

        public static bool TryReadBitShift(ICalcState state, IEvaluationContext context, out long number, out int shift)
        {
            double numberValue = context.GetNumber(state, 0);
            double shiftValue = context.GetNumber(state, 1);
            // The shift's magnitude, converted through ToIntOrSetError, must not exceed 53. For
            // example, 54 or -54 gives #NUM!.
            if (!BitOperands.TryToBitValue(numberValue, out number) || double.IsNaN(shiftValue) || NumberConverter.ToIntOrSetError(Math.Abs(shiftValue), state, CalcError.Num) > 53)
            {
                state.Error = CalcError.Num;
                shift = 0;
                return false;
            }
            // The sign of the shift is kept, and callers choose the shift direction from it.
            shift = NumberConverter.ToIntOrSetError(shiftValue, state, CalcError.Num);
            return true;
        }

        public static bool CheckBitRange(ICalcState state, long value)
        {
            // Negative results are refused as well, not only results above the bound.
            if (value > MaxBitValue || value < 0L)
            {
                state.Error = CalcError.Num;
                return false;
            }
            return true;
        }
    }
}
