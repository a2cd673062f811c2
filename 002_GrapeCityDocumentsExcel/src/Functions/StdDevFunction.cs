/*
 * Computes STDEV and STDEV.S, the sample standard deviation, in a single pass. The pass keeps the
 * count, sum and sum of squares of every numeric value, then applies sqrt((n * sum of squares -
 * sum^2) / (n * (n - 1))). Errors found in the arguments stop the pass and reach the calculation
 * state through the ref error.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class StdDevFunction : NumberFunction
    {
        public StdDevFunction() : base(new[] { "STDEV", "STDEV.S" })
        {
            this.RepeatedArguments = new ParameterList(
                new ExpectedValueTypes[] { ExpectedValueTypes.Value }
            );
        }

        protected override double EvaluateNumber2(ICalcState arguments, IEvaluationContext details)
        {
            CalcError innerError = CalcError.None;
            double result = ComputeStdDev(ref innerError, details.GetValues(arguments, 0));
            if (innerError != CalcError.None)
                arguments.Error = innerError;
            return result;
        }

        public static double ComputeStdDev(ref CalcError e, RangeReference[] values)
        {
            // A null or empty argument list gives #DIV/0!.
            if (values is null || values.Length < 1)
            {
                e = CalcError.Div0;
                return 0d;
            }

            double sum = 0d;
            double totalSum = 0d;
            double num = 0d;
            for (int pos = 0; pos < values.Length; pos++)
            {
                RangeReference mvrValue = values[pos];

                if (mvrValue.IsSingleCell)
                {
                    mvrValue.Prepare();
                    // A single-cell argument is read while IsEmpty() returns true. Numbers are
                    // accumulated, an error value is kept only if no error was already set, and
                    // other kinds are skipped.
                    while (mvrValue.IsEmpty())
                    {
                        CalcValue oVar = mvrValue.GetValue();
                        if (oVar.RawKind == CellValueType2.Number)
                        {
                            double temp = oVar.Number;

                            sum += temp;
                            totalSum += (temp * temp);
                            num++;
                        }
                        else
                        {
                            if (oVar.RawKind == CellValueType2.Error)
                            {
                                if (e == CalcError.None)
                                    e = oVar.Error;
                                return 0d;
                            }
                        }
                    }
                }
                else
                {
                    if (mvrValue.SubType == CellValueType2.Error)
                    {
                        if (e == CalcError.None)
                            e = mvrValue.ErrorValue;
                        return 0d;
                    }

                    // Other arguments must convert to one number. A failed conversion on a
                    // multi-area argument gives #VALUE!; otherwise e is reset to None and the
                    // argument is skipped.
                    if (!MathHelpers.TryGetDoubleArgument(ref e, mvrValue, out double temp))
                    {
                        if (mvrValue.IsMultiArea)
                        {
                            e = CalcError.Value;
                            return 0d;
                        }
                        else
                        {
                            e = CalcError.None;
                            continue;
                        }
                    }
                    else
                    {
                        sum += temp;
                        totalSum += (temp * temp);
                        num++;
                    }
                }
            }
            // Fewer than two numbers leave n - 1 at zero or below, so the result is #DIV/0!.
            if (num <= 1.0)
            {
                if (e == CalcError.None)
                    e = CalcError.Div0;

                return 0d;
            }

            // Max(0, ...) keeps rounding from producing a slightly negative variance under the
            // root. For 2, 4, 4, 4, 5, 5, 7, 9: n = 8, sum is 40, squares total 232, (1856 - 1600)
            // / 56 ≈ 4.571, and the root is ≈ 2.138.
            return System.Math.Sqrt(System.Math.Max(0, ((num * totalSum) - (sum * sum)) / (num * (num - 1))));
        }
    }
}
