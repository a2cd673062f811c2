/*
 * Evaluates XIRR by solving for a rate from dated cash flows with the BondMath Xirr routines.
 * EvaluateNumber2 checks that both ranges hold equal numbers of non-empty cells, then reads them
 * in step to collect value/date pairs, tracking signs, their sum and whether all dates match. A
 * few special cases return fixed answers or errors. Otherwise a ChartAreaLayout serves as solver
 * state: XirrNewton runs first from guess, and if it fails, XirrProbe and XirrBisection run over
 * doubling bounds, with the answer read from InnerWidth.
 */
using System.Collections.Generic;
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class InternalRateOfReturnFunction : NumberFunction
    {
        
        /// <summary>
        /// Returned with no error when the collected values sum to exactly zero, or when the first
        /// value is zero and guess is nonzero.
        /// </summary>
        public const double SmallRateEpsilon = 2.98023223876953E-09;

        // Fields
        public const double FallbackRateEpsilon = 4.88281E-09;

        // Methods
        public InternalRateOfReturnFunction() 
            : 
            base(new string[]{"XIRR"})
        {
            // Values and dates are plain value arguments; the third descriptor makes guess a
            // number defaulting to 0.1.
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number, 0.1, false, false)});
        }
        
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            RangeReference valuesArg = args.GetValue(state, 0);
            RangeReference datesArg = args.GetValue(state, 1);
            double guess = args.GetNumber(state, 2);
            FunctionRegistry.CheckArgsNotNull(new RangeReference[]
            {
                valuesArg,
                datesArg
            });
            int valueCount = valuesArg.CountNonEmpty(CriteriaTypes.All);
            int dateCount = datesArg.CountNonEmpty(CriteriaTypes.All);
            // Counts are compared before any cell is read, so 3 values against 2 dates gives Num
            // even if every cell is valid.
            if (valueCount != dateCount)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // A single cash flow gives NA rather than Num.
            if (valueCount == 1)
            {
                state.Error = CalcError.NA;
                return 0;
            }
            System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> dates = new System.Collections.Generic.List<double>();
            valuesArg.Prepare();
            datesArg.Prepare();
            double value;
            double date;
            int count = 0;
            double sum = 0;
            bool sameDates = true;
            bool hasPositive = false;
            bool hasNegative = false;
            ChartAreaLayout parme;
            // Both ranges are read in step; the loop runs while both IsEmpty calls return true.
            while (valuesArg.IsEmpty() && datesArg.IsEmpty())
            {
                CalcError error = state.Error;
                // error starts from state.Error and is shared by both conversions; a failed
                // conversion stops evaluation only when it reports an error, otherwise the value
                // it set is used.
                if (!MathHelpers.TryGetDoubleArgument(ref error, valuesArg, out value) && error != CalcError.None)
                {
                    state.Error = error;
                    return 0;
                }
                if (!MathHelpers.TryGetDoubleArgument(ref error, 
                    datesArg, out date) && error != CalcError.None)
                {
                    state.Error = error;
                    return 0;
                }
                // With an empty date cell, a zero value is skipped without touching the flags,
                // lists or count, and a nonzero value is kept with date 0.
                if (datesArg.ValueType == CellValueType2.Empty)
                {
                    if (value == 0)
                    {
                        continue;
                    }
                    date = 0;
                }
                hasPositive = ((value > 0) | hasPositive);
                hasNegative = ((value < 0) | hasNegative);
                values.Add(value);
                dates.Add(date);
                // dates[count] is the entry just added, so the flag stays true only while each
                // date equals the previous one; dates 5, 5, 7 turn it false at the third pair. The
                // count == 0 test keeps dates[-1] from being read.
                sameDates = (count == 0 || (sameDates && dates[count] == dates[count - 1]));
                sum += value;
                count++;
            }
            // Checks run in this order: missing sign, zero sum, all dates equal, zero first value;
            // flows 100 and -100 pass the sign check and then return SmallRateEpsilon.
            if (!hasPositive || !hasNegative)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            if (sum == 0)
            {
                return InternalRateOfReturnFunction.SmallRateEpsilon;
            }
            if (sameDates)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            if (values[0] == 0)
            {
                if (guess != 0)
                {
                    return InternalRateOfReturnFunction.SmallRateEpsilon;
                }
                return InternalRateOfReturnFunction.FallbackRateEpsilon;
            }
            else
            {
                // Every field is assigned so the local struct is definitely assigned before it is
                // passed by ref to InitSolver.
                parme.X = 0;
                parme.Y = 0;
                parme.LayoutWidth = 0;
                parme.WidthAuto = false;
                parme.LayoutHeight = 0;
                parme.LayoutTop = 0;
                parme.HeightAuto = false;
                parme.InnerX = 0;
                parme.InnerY = 0;
                parme.InnerWidth = 0;
                FinanceMath.InitSolver(ref parme);
                // Set after InitSolver, so X becomes -1 whatever InitSolver chose, and Y keeps its
                // value only if below 1000.
                parme.X = -1;
                parme.Y = System.Math.Min(1000, parme.Y);
                double[] valueArray = values.ToArray();
                double[] dateArray = dates.ToArray();

                if (BondMath.XirrNewton(ref parme, dateArray, valueArray, guess))
                {
                    return parme.InnerWidth;
                }
                else
                {
                    // i += i gives 1, 2, 4, ..., 1024, eleven rounds; each probes at 9/(i+9) (0.9
                    // for i = 1, 9/1033 for i = 1024) and at i, then tries bisection, returning at
                    // the first success.
                    for (int i = 1; i <= 1024; i += i)
                    {
                        double step = System.Convert.ToDouble(i);
                        double bound = 9 / (step + 9);
                        BondMath.XirrProbe(ref parme, guess, ref bound, dateArray, valueArray);
                        bound = step;
                        BondMath.XirrProbe(ref parme, guess, ref bound, dateArray, valueArray);
                        if (BondMath.XirrBisection(ref parme, dateArray, valueArray))
                        {
                            return parme.InnerWidth;
                        }
                    }
                    state.Error = CalcError.Num;
                    return 0;
                }
            }

        }
    }
}
