/*
 * Computes PERCENTRANK and PERCENTRANK.INC, the rank of x within the first argument as a fraction
 * from 0 to 1. It counts the values below, equal to and above x, with CountPosition tracking the
 * nearest value on each side. It then picks one of three formulas by how many values equal x, and
 * truncates the result to the significance in decimal places, at most 15.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class PercentRankFunction : NumberFunction
    {
        public PercentRankFunction() : base(new[] { "PERCENTRANK", "PERCENTRANK.INC" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 3d, false, false)
            });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Error
            if (FunctionArgumentChecks.AnyMissing(new[] {
                b.GetValue(a, 0),
                b.GetValue(a, 1)
            }))
            {
                a.Error = CalcError.NA;
                return 0d;
            }

            RangeReference r = b.GetValue(a, 0);
            double x = b.GetNumber(a, 1);
            double significance = b.GetNumber(a, 2);

            if (r is null)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            double target = double.NaN;
            // An empty or single-value argument must convert to a number, else #VALUE!. That
            // number is counted later when the argument is not a single cell.
            bool canConvert = FunctionArgumentChecks.IsEmptyOrSingle(r);
            if (canConvert)
            {
                CalcError innerError = CalcError.None;
                if (!MathHelpers.TryGetDoubleArgument(ref innerError, r, out target))
                {
                    a.Error = CalcError.Value;
                    return 0d;
                }
            }

            // An argument with no non-empty cells, or a significance below 1, sets #NUM!, but
            // evaluation continues.
            if (r.CountNonEmpty(CriteriaTypes.All) == 0 || significance < 1)
                a.Error = CalcError.Num;

            double result;
            double value = x;
            int numLess = 0;
            int numGreater = 0;
            int numEqual = 0;
            double prevValue = value;
            double nextValue = value;

            r.Prepare();
            if (r.IsSingleCell)
            {
                while (r.IsEmpty())
                {
                    CalcValue qwe = r.GetValue();
                    if (qwe.RawKind == CellValueType2.Number)
                    {
                        CountPosition(qwe.Number, value, ref numEqual, ref numLess, ref numGreater, ref prevValue, ref nextValue);
                    }
                    else if (qwe.RawKind == CellValueType2.Error)
                    {
                        a.Error = qwe.Error;
                        return 0d;
                    }
                }
            }
            else
            {
                if (canConvert)
                    CountPosition(target, value, ref numEqual, ref numLess, ref numGreater, ref prevValue, ref nextValue);
            }

            // No value at or below x, or none at or above it, sets #N/A. When every counted value
            // equals x, the rank is 1.
            if (numLess + numEqual == 0 || numGreater + numEqual == 0)
                a.Error = CalcError.NA;
            else if (numGreater == 0 && numLess == 0 && numEqual != 0)
                return 1;

            // For 1, 2, 3, 4, 5 and x = 3, one value is equal, giving 2 / (2 + 2) = 0.5. With no
            // equal value, x is placed between prevValue and nextValue: for 1, 2, 4, 5 and x = 3,
            // temp = 0.5 and the result is (2 + 0.5 - 1) / 3 = 0.5. With duplicates, for 1, 3, 3,
            // 5 and x = 3, the result is 1 / 3.
            if (numEqual == 1)
                result = (double)numLess / (double)(numLess + numGreater);
            else if (numEqual == 0)
            {
                double temp = (value - prevValue) / (nextValue - prevValue);
                result = (numLess + temp - 1) / (numGreater + numLess - 1);
            }
            else
                result = numLess / ((double)numLess + (double)numEqual + numGreater - 1d);

            // The significance becomes an integer capped at 15, and the result is truncated, not
            // rounded: 1 / 3 with significance 3 gives 0.333.
            int intvl = NumberConverter.ToIntOrSetError(significance, a, CalcError.Num) > 15 ? 15 : NumberConverter.ToIntOrSetError(significance, a, CalcError.Num);
            var tempVal = System.Math.Pow(10d, intvl);
            return System.Math.Truncate(result * tempVal) / tempVal;
        }

        /// <summary>
        /// Function that increments a counter.
        /// </summary>
        private static void CountPosition(double c, double x, ref int numEqual, ref int numLess, ref int numGreater, ref double prevValue, ref double nextValue)
        {
            // prevValue and nextValue start at x, which no value below or above x can equal, so
            // equality with x marks a side not yet set. After that they keep the largest value
            // below x and the smallest value above it.
            if (c < x)
            {
                numLess += 1;

                if (prevValue == x || prevValue < c)
                    prevValue = c;

            }
            else if (c > x)
            {
                numGreater += 1;

                if (nextValue == x || nextValue > c)
                {
                    nextValue = c;
                }
            }
            else
                numEqual += 1;
        }
    }
}
