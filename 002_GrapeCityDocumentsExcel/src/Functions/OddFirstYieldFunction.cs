/*
 * Evaluates ODDFYIELD by solving for a yield with BondMath's OddFirstYield routines. After it
 * reads and validates nine arguments as ODDFPRICE does, it fills a ChartAreaLayout as solver
 * state, limits X and Y, and tries OddFirstYieldNewton from 0.1. If that fails, it probes a
 * doubling series of guesses and then calls OddFirstYieldBisection. If both fail the result is
 * Num; otherwise the yield is read from InnerWidth.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class OddFirstYieldFunction : NumberFunction
    {

        public OddFirstYieldFunction()
            : base(new string[] { "ODDFYIELD" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            RangeReference[] values = NumberFunction.EvaluateArguments(state, args, 9);
            if (state.Error != CalcError.None)
            {
                return 0;
            }
            double settlementSerial = values[0].ri(state);
            double maturitySerial = values[1].ri(state);
            double issueSerial = values[2].ri(state);
            double firstCouponSerial = values[3].ri(state);
            double rate = values[4].ri(state);
            double price = values[5].ri(state);
            double redemption = values[6].ri(state);
            // The cast truncates, so frequency 4.5 becomes 4 and passes validation.
            int frequency = (int)values[7].ri(state);
            double basis = values[8].ri(state);

            if (state.Error != CalcError.None)
            {
                return 0;
            }
            // The Newton start is fixed at 0.1; this function takes no guess argument.
            double guess = 0.1;
            // Same rules as ODDFPRICE, except price replaces yld and must be strictly positive.
            if (basis < 0 || basis > 4 || frequency != 1 && frequency != 2 && frequency != 4 || issueSerial - settlementSerial > 0 || settlementSerial - firstCouponSerial > 0 || firstCouponSerial - maturitySerial > 0 || rate < 0 || price <= 0 || redemption <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            ChartAreaLayout parme;
            // Every field is assigned so the struct is definitely assigned before it is passed by
            // ref to InitSolver.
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
            // Whatever InitSolver set, X is raised to at least 0 and Y lowered to at most 1000.
            parme.X = System.Math.Max(parme.X, 0);
            parme.Y = System.Math.Min(parme.Y, 1000);
            DateTime settlement = OleDateConverter.ToDateTimeRounded(settlementSerial);
            DateTime maturity = OleDateConverter.ToDateTimeRounded(maturitySerial);
            DateTime issue = OleDateConverter.ToDateTimeRounded(issueSerial);
            DateTime firstCoupon = OleDateConverter.ToDateTimeRounded(firstCouponSerial);
            // Frequency and basis are converted again for each solver call, and each conversion
            // can set Num on state.
            bool flag = BondMath.OddFirstYieldNewton(ref parme, settlement, maturity, issue, firstCoupon, rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num), guess);
            if (!flag)
            {
                // If the first attempt fails, the code probes guesses 1E-10, 2E-10, 4E-10 and
                // so on, doubling until it reaches the upper bound, and then tries once more to
                // settle on a root.
                for (guess = 1E-10; guess < parme.Y; guess *= 2)
                {
                    BondMath.OddFirstYieldProbe(ref parme, settlement, maturity, issue, firstCoupon, rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num), guess);
                }
                // With Y at 1000 the loop makes 44 probes, from 1E-10 up to 1E-10 * 2^43 (about
                // 880); the probe results are not checked, and bisection alone decides the
                // outcome.
                flag = BondMath.OddFirstYieldBisection(ref parme, settlement, maturity, issue, firstCoupon,
                    rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num),
                    NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            }

            if (!flag)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // On success the value is taken from InnerWidth, as in the other solver-based
            // functions here.
            return parme.InnerWidth;
        }
    }
}
