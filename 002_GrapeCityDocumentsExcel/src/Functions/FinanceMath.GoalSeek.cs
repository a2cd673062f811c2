using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The root finder of the financial functions that are solved for a rate (YIELD, IRR, XIRR,
    /// RATE). Its state is the struct the files pass by ref
    /// (the first commit's ChartAreaLayout, which has the same fields): X..Y the interval the root
    /// is looked for in, LayoutWidth the relative precision, WidthAuto/LayoutHeight/LayoutTop a
    /// point where the function is positive (whether one is known, x, f(x)), HeightAuto/InnerX/
    /// InnerY one where it is negative, InnerWidth the root once found. InitSolver sets it up; a Newton
    /// run from a guess, points probed one by one and a bisection between a positive and a
    /// negative point each try to fill in the root, as the functions call them in turn.
    /// </summary>
    internal static partial class FinanceMath
    {
        private const int MaxIterations = 200;

        /// <summary>Sets the solver up: any value from -1E10 to 1E10, relative precision 1E-10, no point known yet.</summary>
        public static void InitSolver(ref ChartAreaLayout state)
        {
            state.X = -1e10;
            state.Y = 1e10;
            state.LayoutWidth = 1e-10;
            state.WidthAuto = false;
            state.LayoutHeight = double.NaN;
            state.LayoutTop = double.NaN;
            state.HeightAuto = false;
            state.InnerX = double.NaN;
            state.InnerY = double.NaN;
            state.InnerWidth = double.NaN;
        }

        /// <summary>RATE solved by Newton's method from guess; the loan's terms are in terms (Left nper, Top pmt, Width pv, Height fv, ZOrder type).</summary>
        public static bool RateNewton(ref ChartAreaLayout state, ref ShapeBounds terms, double guess)
        {
            ShapeBounds loan = terms;
            return Newton(ref state, rate => RateBalance(loan, rate), guess);
        }

        /// <summary>RATE's balance at one rate, kept as a point on the positive or negative side.</summary>
        public static bool RateProbe(ref ChartAreaLayout state, ref ShapeBounds terms, double rate)
        {
            ShapeBounds loan = terms;
            return Probe(ref state, r => RateBalance(loan, r), rate);
        }

        /// <summary>RATE solved by bisection between the points probed.</summary>
        public static bool RateBisection(ref ChartAreaLayout state, ref ShapeBounds terms)
        {
            ShapeBounds loan = terms;
            return Bisection(ref state, rate => RateBalance(loan, rate));
        }

        /// <summary>
        /// What is left of the loan after its nper payments at rate: pv grown over the periods, plus
        /// the payments grown from when they are made, plus fv; zero at the loan's rate.
        /// </summary>
        private static double RateBalance(ShapeBounds loan, double rate)
        {
            double nper = loan.Left;
            double payment = loan.Top;
            double pv = loan.Width;
            double fv = loan.Height;
            if (rate == 0d)
            {
                return pv + payment * nper + fv;
            }
            double growth = Math.Pow(1d + rate, nper);
            return pv * growth + payment * (1d + rate * loan.ZOrder) * (growth - 1d) / rate + fv;
        }

        /// <summary>
        /// Newton's method from guess, with the slope taken over a small step: the root when two
        /// steps agree to the precision within the interval; false when a step leaves the
        /// interval, the slope vanishes or the value is no number. Every value met is kept as a
        /// point for a later bisection.
        /// </summary>
        internal static bool Newton(ref ChartAreaLayout state, Func<double, double> f, double guess)
        {
            double x = guess;
            for (int i = 0; i < MaxIterations; i++)
            {
                if (x < state.X || x > state.Y)
                {
                    return false;
                }
                double y = f(x);
                if (Keep(ref state, x, y))
                {
                    return true;
                }
                if (double.IsNaN(y) || double.IsInfinity(y))
                {
                    return false;
                }
                double step = Math.Abs(x) > 1e-6 ? x * 1e-6 : 1e-8;
                double slope = (f(x + step) - y) / step;
                if (slope == 0d || double.IsNaN(slope) || double.IsInfinity(slope))
                {
                    return false;
                }
                double next = x - y / slope;
                if (Math.Abs(next - x) <= state.LayoutWidth * Math.Max(Math.Abs(next), 1e-10) || Math.Abs(next - x) < 1e-15)
                {
                    if (next < state.X || next > state.Y)
                    {
                        return false;
                    }
                    state.InnerWidth = next;
                    return true;
                }
                x = next;
            }
            return false;
        }

        /// <summary>The value at x kept as a positive or negative point (the root when it is zero); false unless it is the root.</summary>
        internal static bool Probe(ref ChartAreaLayout state, Func<double, double> f, double x)
        {
            if (x < state.X || x > state.Y)
            {
                return false;
            }
            return Keep(ref state, x, f(x));
        }

        /// <summary>
        /// Bisection between the positive and the negative point: halves the span until it is within
        /// the precision; false without both points.
        /// </summary>
        internal static bool Bisection(ref ChartAreaLayout state, Func<double, double> f)
        {
            if (!state.WidthAuto || !state.HeightAuto)
            {
                return false;
            }
            for (int i = 0; i < MaxIterations; i++)
            {
                double middle = (state.LayoutHeight + state.InnerX) / 2d;
                if (Math.Abs(state.LayoutHeight - state.InnerX) <= state.LayoutWidth * Math.Max(Math.Abs(middle), 1e-10))
                {
                    state.InnerWidth = middle;
                    return true;
                }
                double y = f(middle);
                if (double.IsNaN(y) || double.IsInfinity(y))
                {
                    return false;
                }
                if (y == 0d)
                {
                    state.InnerWidth = middle;
                    return true;
                }
                if (y > 0d)
                {
                    state.LayoutHeight = middle;
                    state.LayoutTop = y;
                }
                else
                {
                    state.InnerX = middle;
                    state.InnerY = y;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps (x, y) as the positive or negative point when it is the first on its side or nearer
        /// the other side's point (or, with no point on the other side, nearer zero); a zero value is
        /// the root.
        /// </summary>
        private static bool Keep(ref ChartAreaLayout state, double x, double y)
        {
            if (double.IsNaN(y) || double.IsInfinity(y))
            {
                return false;
            }
            if (y == 0d)
            {
                state.InnerWidth = x;
                return true;
            }
            if (y > 0d)
            {
                if (!state.WidthAuto || (state.HeightAuto ? Math.Abs(x - state.InnerX) < Math.Abs(state.LayoutHeight - state.InnerX) : y < state.LayoutTop))
                {
                    state.WidthAuto = true;
                    state.LayoutHeight = x;
                    state.LayoutTop = y;
                }
            }
            else
            {
                if (!state.HeightAuto || (state.WidthAuto ? Math.Abs(x - state.LayoutHeight) < Math.Abs(state.InnerX - state.LayoutHeight) : y > state.InnerY))
                {
                    state.HeightAuto = true;
                    state.InnerX = x;
                    state.InnerY = y;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The rate solvers of YIELD (Newton, a probe, bisection over the price at a yield less the price
    /// paid), ODDFYIELD (the same over ODDFPRICE), IRR (Newton over the net present value of evenly
    /// spaced cash flows) and XIRR (Newton, a probe, bisection over the net present value of dated
    /// cash flows).
    /// </summary>
    internal static partial class BondMath
    {
        public static bool YieldNewton(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, double rate, double price, double redemption, int frequency, int basis, double guess)
        {
            return FinanceMath.Newton(ref state, y => FinanceMath.BondPrice(settlement, maturity, rate, y, redemption, frequency, basis) - price, guess);
        }

        public static void YieldProbe(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, double rate, double price, double redemption, int frequency, int basis, double yield)
        {
            FinanceMath.Probe(ref state, y => FinanceMath.BondPrice(settlement, maturity, rate, y, redemption, frequency, basis) - price, yield);
        }

        public static bool YieldBisection(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, double rate, double price, double redemption, int frequency, int basis)
        {
            return FinanceMath.Bisection(ref state, y => FinanceMath.BondPrice(settlement, maturity, rate, y, redemption, frequency, basis) - price);
        }

        public static bool OddFirstYieldNewton(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, DateTime issue, DateTime firstCoupon, double rate, double price, double redemption, int frequency, int basis, double guess)
        {
            return FinanceMath.Newton(ref state, y => FinanceMath.OddFirstPrice(settlement, maturity, issue, firstCoupon, rate, y, redemption, frequency, basis) - price, guess);
        }

        public static void OddFirstYieldProbe(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, DateTime issue, DateTime firstCoupon, double rate, double price, double redemption, int frequency, int basis, double yield)
        {
            FinanceMath.Probe(ref state, y => FinanceMath.OddFirstPrice(settlement, maturity, issue, firstCoupon, rate, y, redemption, frequency, basis) - price, yield);
        }

        public static bool OddFirstYieldBisection(ref ChartAreaLayout state, DateTime settlement, DateTime maturity, DateTime issue, DateTime firstCoupon, double rate, double price, double redemption, int frequency, int basis)
        {
            return FinanceMath.Bisection(ref state, y => FinanceMath.OddFirstPrice(settlement, maturity, issue, firstCoupon, rate, y, redemption, frequency, basis) - price);
        }

        public static bool IrrNewton(ref ChartAreaLayout state, double[] values, double guess)
        {
            return FinanceMath.Newton(ref state, r => PresentValue(values, r), guess);
        }

        public static bool XirrNewton(ref ChartAreaLayout state, double[] dates, double[] values, double guess)
        {
            return FinanceMath.Newton(ref state, r => DatedPresentValue(dates, values, r), guess);
        }

        /// <summary>XIRR's net present value at rate kept as a point (guess is the run's starting guess, not used by the probe).</summary>
        public static void XirrProbe(ref ChartAreaLayout state, double guess, ref double rate, double[] dates, double[] values)
        {
            FinanceMath.Probe(ref state, r => DatedPresentValue(dates, values, r), rate);
        }

        public static bool XirrBisection(ref ChartAreaLayout state, double[] dates, double[] values)
        {
            return FinanceMath.Bisection(ref state, r => DatedPresentValue(dates, values, r));
        }

        /// <summary>The cash flows discounted at rate, one period apart, the first undiscounted.</summary>
        private static double PresentValue(double[] values, double rate)
        {
            double sum = 0d;
            for (int i = 0; i < values.Length; i++)
            {
                sum += values[i] / Math.Pow(1d + rate, i);
            }
            return sum;
        }

        /// <summary>The cash flows discounted at rate over the years (of 365 days) from the first date.</summary>
        private static double DatedPresentValue(double[] dates, double[] values, double rate)
        {
            double sum = 0d;
            for (int i = 0; i < values.Length; i++)
            {
                sum += values[i] / Math.Pow(1d + rate, (dates[i] - dates[0]) / 365d);
            }
            return sum;
        }
    }
}
