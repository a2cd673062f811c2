/*
 * Finds the internal rate of return of a range of cash flows. Numbers are collected in reading
 * order, an error value in the range is returned as is, and leading and trailing zero flows are
 * trimmed. BondMath.IrrNewton then solves from the guess into a result object prepared by
 * FinanceMath.InitSolver. A range that fails IsSingleCell, has fewer than two values, lacks both
 * signs, or is not solved gives #NUM.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class InternalRateOfReturn : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public InternalRateOfReturn() : base("IRR")
        {
            // The guess parameter is declared with 0.1, the same value used below when a guess is
            // too large.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number, 0.1, false, false));
            this.AcceptsBlanks = true;
        }

        public override string Format(FormatContext a) => a.cp[9];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var scr = b.GetValue(a, 0);
            var irrGuess = b.GetNumber(a, 1);
            var result = new ChartAreaLayout();
            FinanceMath.InitSolver(ref result);
            // A guess outside [-1, 1] is replaced by 0.1.
            if (Math.Abs(irrGuess) > 1d)
                irrGuess = 0.1;
            var scrCount = scr.CountNonEmpty(CriteriaTypes.All);
            // The range must report IsSingleCell and hold at least two non-empty cells.
            if (!scr.IsSingleCell || scrCount < 2)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            var irrRes = new System.Collections.Generic.List<double>();
            var hasPositive = false;
            var hasNegative = false;
            var pvCount = 0;
            var cashFlow = 0d;
            var firstIndex = -1;
            var index = 0;
            scr.Prepare();

            while (scr.IsEmpty())
            {
                var f = scr.GetValue();
                // The first error value in the range becomes the function's error.
                if (f.RawKind == CellValueType2.Error)
                {
                    a.Error = f.Error;
                    return 0;
                }

                // Values that are neither numbers nor errors are skipped and do not advance
                // pvCount.
                if (f.RawKind == CellValueType2.Number)
                {
                    cashFlow = f.Number;
                    if (cashFlow != 0)
                    {
                        // firstIndex marks the first nonzero flow, and index is one past the last
                        // nonzero flow.
                        index = pvCount + 1;
                        if (firstIndex == -1)
                            firstIndex = pvCount;
                    }

                    irrRes.Add(cashFlow);
                    if (cashFlow > 0)
                        hasPositive = true;
                    if (cashFlow < 0)
                        hasNegative = true;
                    pvCount++;
                }
            }

            // For flows 0, -100, 0, 110, 0, firstIndex is 1 and index is 4, so the array is -100,
            // 0, 110. Zeros inside the range stay.
            var array = irrRes.Skip(firstIndex).Take(index - firstIndex).ToArray();
            if (!(hasPositive && hasNegative) || array.Length < 2)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // The solved rate is read from result.InnerWidth.
            if (BondMath.IrrNewton(ref result, array, irrGuess))
                return result.InnerWidth;
            a.Error = CalcError.Num;
            return 0;
        }
    }
}
