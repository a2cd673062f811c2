using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The variable declining balance (VDB) of the financial functions
    /// (VariableDecliningBalance).
    /// </summary>
    internal static partial class BondMath
    {
        /// <summary>
        /// The depreciation from period start to period end (fractions taking their share of a
        /// period) of an asset of cost over life periods down to salvage, each period taking factor /
        /// life of the book value (the declining balance, DDB); unless noSwitch, from the period on
        /// where straight-line depreciation of what is left over the remaining life is more, that is
        /// taken instead. A result that is no number is #NUM!.
        /// </summary>
        public static double VariableDecliningBalance(double cost, double salvage, double life, double start, double end, double factor, bool noSwitch, ICalcState state)
        {
            double wholeStart = Math.Floor(start);
            double wholeEnd = Math.Ceiling(end);
            double result = 0d;
            if (noSwitch)
            {
                for (double period = wholeStart + 1d; period <= wholeEnd; period++)
                {
                    double term = DecliningBalance(cost, salvage, life, period, factor);
                    if (period == wholeStart + 1d)
                    {
                        term *= Math.Min(end, wholeStart + 1d) - start;
                    }
                    else if (period == wholeEnd)
                    {
                        term *= end + 1d - wholeEnd;
                    }
                    result += term;
                }
            }
            else
            {
                // The shares of the first and last period that lie outside start..end come off the
                // whole periods' depreciation.
                double outside = 0d;
                if (start != wholeStart)
                {
                    double bookValue = cost - Switching(cost, salvage, life, life, wholeStart, factor);
                    outside += (start - wholeStart) * Switching(bookValue, salvage, life, life - wholeStart, 1d, factor);
                }
                if (end != wholeEnd)
                {
                    double lastStart = wholeEnd - 1d;
                    double bookValue = cost - Switching(cost, salvage, life, life, lastStart, factor);
                    outside += (wholeEnd - end) * Switching(bookValue, salvage, life, life - lastStart, 1d, factor);
                }
                double remaining = cost - Switching(cost, salvage, life, life, wholeStart, factor);
                result = Switching(remaining, salvage, life, life - wholeStart, wholeEnd - wholeStart, factor) - outside;
            }
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                state.Error = CalcError.Num;
                return 0d;
            }
            return result;
        }

        /// <summary>
        /// The depreciation of the first periods (a fraction of the last one counting its share) of
        /// an asset of cost with remainingLife periods left, switching from the declining balance to
        /// straight line once that is more.
        /// </summary>
        private static double Switching(double cost, double salvage, double life, double remainingLife, double periods, double factor)
        {
            double last = Math.Ceiling(periods);
            double leftToDepreciate = cost - salvage;
            double straightLine = 0d;
            bool straight = false;
            double total = 0d;
            for (double period = 1d; period <= last; period++)
            {
                double term;
                if (!straight)
                {
                    double declining = DecliningBalance(cost, salvage, life, period, factor);
                    straightLine = leftToDepreciate / (remainingLife - (period - 1d));
                    if (straightLine > declining)
                    {
                        term = straightLine;
                        straight = true;
                    }
                    else
                    {
                        term = declining;
                        leftToDepreciate -= declining;
                    }
                }
                else
                {
                    term = straightLine;
                }
                if (period == last)
                {
                    term *= periods + 1d - last;
                }
                total += term;
            }
            return total;
        }

        /// <summary>
        /// The declining-balance depreciation of one period (DDB): factor / life of the book value
        /// (all of it when that rate reaches 1), never below salvage and never negative.
        /// </summary>
        private static double DecliningBalance(double cost, double salvage, double life, double period, double factor)
        {
            double rate = factor / life;
            double before;
            if (rate >= 1d)
            {
                rate = 1d;
                before = period == 1d ? cost : 0d;
            }
            else
            {
                before = cost * Math.Pow(1d - rate, period - 1d);
            }
            double after = cost * Math.Pow(1d - rate, period);
            double amount = after < salvage ? before - salvage : before - after;
            return amount < 0d ? 0d : amount;
        }
    }
}
