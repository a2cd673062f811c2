/*
 * Computes PROB: given a range of values and a matching range of probabilities, it sums the
 * probabilities whose values fall between the lower and upper limits. Both ranges are walked in
 * step. Every probability must be in (0, 1] and together they must total 1, otherwise #NUM!.
 * Errors in either range pass through, mismatched counts give #N/A, and a missing range gives
 * #VALUE!.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ProbFunction : NumberFunction
    {
        public ProbFunction() : base(new[] { "PROB" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Number, double.NaN, false, false)
            });
            AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            RangeReference mvrRangeX = b.GetValue(a, 0);
            RangeReference mvrProbRange = b.GetValue(a, 1);
            if (FunctionArgumentChecks.AnyMissing(new[] {
                    mvrRangeX,
                    mvrProbRange
            }))
            {
                a.Error = CalcError.Value;
                return 0d;
            }

            if (mvrRangeX.ValueType == CellValueType2.Error)
            {
                a.Error = mvrRangeX.ErrorValue;
                return 0d;
            }

            double lowerLimit = b.GetNumber(a, 2);
            double upperLimit = b.GetNumber(a, 3);

            FunctionRegistry.CheckArgsNotNull(new[] {
                    mvrRangeX,
                    mvrProbRange
            });

            // When the upper limit is NaN, it is replaced by the lower limit, so only values equal
            // to that limit are summed.
            if (double.IsNaN(upperLimit))
                upperLimit = lowerLimit;

            double result = 0d;
            double probSum = 0d;

            // Both ranges must hold the same count of non-empty cells, otherwise #N/A.
            if (mvrRangeX.CountNonEmpty(CriteriaTypes.All) != mvrProbRange.CountNonEmpty(CriteriaTypes.All))
            {
                a.Error = CalcError.NA;
                return 0d;
            }

            // When both arguments are empty or single values, each must be a number, else #VALUE!.
            if ((FunctionArgumentChecks.IsEmptyOrSingle(mvrRangeX)) && (FunctionArgumentChecks.IsEmptyOrSingle(mvrProbRange)))
            {
                if ((mvrRangeX.ValueType != CellValueType2.Number) || (mvrProbRange.ValueType != CellValueType2.Number))
                {
                    a.Error = CalcError.Value;
                    return 0d;
                }
            }

            List<double> xRangeList = new List<double>();

            mvrRangeX.Prepare();
            mvrProbRange.Prepare();
            while ((mvrRangeX.IsEmpty()) && (mvrProbRange.IsEmpty()))
            {
                //エラー検知
                if (mvrRangeX.SubType == CellValueType2.Error)
                {
                    a.Error = mvrRangeX.ErrorValue;
                    return 0d;
                }
                else if (mvrProbRange.SubType == CellValueType2.Error)
                {
                    a.Error = mvrProbRange.ErrorValue;
                    return 0d;
                }

                double currentRangeX;
                double probability;
                CalcError error = a.Error;
                // Both values of a pair must convert to numbers. On failure, the conversion error
                // is stored and 0 is returned. Converted x values are kept for the limit check
                // after the loop.
                if (!MathHelpers.TryGetDoubleArgument(ref error, mvrRangeX, out currentRangeX)
                        || !MathHelpers.TryGetDoubleArgument(ref error, mvrProbRange, out probability)
                )
                {
                    a.Error = error;
                    return 0d;
                }
                else
                {
                    xRangeList.Add(currentRangeX);
                }
                a.Error = error;

                // A probability of 0 or less, or above 1, gives #NUM!.
                if ((probability <= 0d) || (1.0 < probability))
                {
                    a.Error = CalcError.Num;
                    return 0d;
                }

                // For x = 0, 1, 2, 3 with probabilities 0.2, 0.3, 0.1, 0.4 and limits 1 to 2, the
                // result is 0.3 + 0.1 = 0.4 and probSum is 1.
                if (lowerLimit <= currentRangeX && currentRangeX <= upperLimit)
                {
                    result += probability;
                }
                probSum += probability;
            }
            // The probabilities must sum to 1, within a small tolerance for rounding in the sum.
            if (Math.Abs(probSum - 1) > 1e-10)
            {
                a.Error = CalcError.Num;
                return 0d;
            }

            // Sorting puts the smallest x first and the largest last, for the bounds test below.
            xRangeList.Sort();

            //リファレンス検知
            if (FunctionArgumentChecks.IsEmptyRange(mvrRangeX))
            {
                // For a range argument with more than one value, the result is #DIV/0! rather than
                // 0 when every x lies above the upper limit or every x lies below the lower limit.
                if (xRangeList.Count > 1)
                {
                    if ((xRangeList.First() > upperLimit) || (xRangeList.Last() < lowerLimit))
                    {
                        a.Error = CalcError.Div0;
                        return 0d;
                    }
                }
            }
            return result;
        }
    }
}
