/*
 * Computes PERCENTILE and PERCENTILE.INC. Values are gathered into a list and sorted, and the k-th
 * fraction is found by linear interpolation between neighbouring entries. EvaluateNumber2 passes
 * only the first argument, and ComputePercentile reads just values[0] unless includesAllRefs is
 * true.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class PercentileFunction : NumberFunction
    {
        public PercentileFunction() : base(new[] { "PERCENTILE", "PERCENTILE.INC" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Number)
            });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var array = new[] { b.GetValue(a, 0) };
            // A missing first argument returns 0 without setting an error here.
            if (FunctionArgumentChecks.AnyMissing(array))
                return 0d;

            double percent = b.GetNumber(a, 1);

            CalcError innerError = a.Error;
            double result = ComputePercentile(ref innerError, array, percent);
            a.Error = innerError;
            return result;
        }

        public static double ComputePercentile(ref CalcError e, RangeReference[] values, double k, bool includesAllRefs = false)
        {
            var arrayList = new List<double>();
            int num = (includesAllRefs ? values.Length : 1);
            for (int i = 0; i < num; i++)
            {
                RangeReference mrVar = values[i];
                FunctionRegistry.CheckArgsNotNull(new RangeReference[] { mrVar });
                // Calculate runs only while no error is pending, and any error then ends the scan
                // with 0.
                if (e == CalcError.None)
                    e = mrVar.Calculate(true);
                if (e != CalcError.None)
                    return 0d;

                if (mrVar.IsSingleCell)
                {
                    mrVar.Prepare();
                    while (mrVar.TryGetNumber(out var value))
                    {
                        if (e != CalcError.None)
                            return 0;
                        arrayList.Add(value);
                    }
                }
                else
                {
                    // An argument that is not a single cell must convert to one number. A failed
                    // conversion gives #VALUE! unless an error is already set.
                    if (MathHelpers.TryGetDoubleArgument(ref e, mrVar, out var value2))
                    {
                        arrayList.Add(value2);
                        continue;
                    }

                    if (e == CalcError.None)
                        e = CalcError.Value;
                    return 0d;
                }
            }
            arrayList.Sort();
            // An empty list, or k outside 0 to 1, gives #NUM!, keeping any earlier error.
            if (arrayList.Count == 0 || k < 0 || 1 < k)
            {
                if (e == CalcError.None)
                    e = CalcError.Num;
                return 0;
            }
            // d = k * (n - 1) is a position in the sorted list. For 1, 2, 3, 4 and k = 0.5, d =
            // 1.5, so the result is 2 + 0.5 * (3 - 2) = 2.5. A whole d, such as 3 for k = 1,
            // indexes directly and so never reads past the end.
            double d = k * ((double)arrayList.Count - 1d);
            double num2 = d % 1;
            if (num2 == 0)
                return arrayList[NumberConverter.ToIntOrRefError(d, ref e)];

            return arrayList[NumberConverter.ToIntOrRefError(d, ref e)] + num2 * (arrayList[NumberConverter.ToIntOrRefError(d, ref e) + 1] - arrayList[NumberConverter.ToIntOrRefError(d, ref e)]);
        }
    }
}
