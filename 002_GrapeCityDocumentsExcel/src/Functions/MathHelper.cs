using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The special functions the statistical worksheet functions of the NumberFunction engine call
    /// (GAMMALN, GAUSS, GAMMADIST, BETADIST (StandardBetaCdf, BetaDensity), BETAINV, FDIST, FINV); they
    /// compute through Distributions. The members that read argument ranges are written with
    /// the range types.
    /// </summary>
    internal static partial class MathHelper
    {
        /// <summary>ln Γ(x).</summary>
        public static double GammaLn(double x)
        {
            return Distributions.GammaLog(x);
        }

        /// <summary>Γ(x).</summary>
        public static double GammaValue(double x)
        {
            return Math.Exp(Distributions.GammaLog(x));
        }

        /// <summary>ln B(a, b).</summary>
        public static double LogBeta(double a, double b)
        {
            return Distributions.LogBeta(a, b);
        }

        /// <summary>The standard normal cumulative probability Φ(z).</summary>
        public static double StandardNormalCdf(double z)
        {
            return Distributions.pnorm(z);
        }

        /// <summary>
        /// The continued fraction of the incomplete beta function, without its front factor
        /// x^a (1-x)^b / B(a, b): I_x(a, b) = front * BetaContinuedFraction(a, b, x) / a.
        /// </summary>
        public static double BetaContinuedFraction(double a, double b, double x)
        {
            return Distributions.BetaContinuedFraction(a, b, x);
        }

        /// <summary>The standard beta distribution's cumulative probability at x in [0, 1] (BETADIST): I_x(a, b).</summary>
        public static double StandardBetaCdf(ref CalcError error, double x, double a, double b)
        {
            return Distributions.RegularizedBeta(ref error, a, b, x);
        }

        /// <summary>
        /// The standard beta distribution's density at x in [0, 1] (BETA.DIST not cumulative):
        /// x^(a-1) (1-x)^(b-1) / B(a, b); a or b of 0 or less is #NUM!.
        /// </summary>
        public static double BetaDensity(ref CalcError error, double x, double a, double b)
        {
            if (a <= 0d || b <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            if (x <= 0d || x >= 1d)
            {
                if ((x == 0d && a < 1d) || (x == 1d && b < 1d))
                {
                    error = CalcError.Num;
                    return 0d;
                }
                if ((x == 0d && a == 1d) || (x == 1d && b == 1d))
                {
                    return Math.Exp(-Distributions.LogBeta(a, b));
                }
                return 0d;
            }
            return Math.Exp((a - 1d) * Math.Log(x) + (b - 1d) * Math.Log(1d - x) - Distributions.LogBeta(a, b));
        }

        /// <summary>I_x(a, b) in the argument order BETAINV's Newton steps call it.</summary>
        public static double RegularizedBetaAt(double x, double a, double b, ref CalcError error)
        {
            return Distributions.RegularizedBeta(ref error, a, b, x);
        }

        /// <summary>
        /// The beta distribution's cumulative probability at x on [lower, upper]: I_t(a, b) with t =
        /// (x - lower) / (upper - lower); x outside the interval, a or b of 0 or less, or an empty
        /// interval is #NUM!.
        /// </summary>
        public static double BetaCdf(ref CalcError error, double x, double a, double b, double lower, double upper)
        {
            if (a <= 0d || b <= 0d || lower >= upper || x < lower || x > upper)
            {
                error = CalcError.Num;
                return 0d;
            }
            return Distributions.RegularizedBeta(ref error, a, b, (x - lower) / (upper - lower));
        }

        /// <summary>
        /// The inverse of BetaCdf: the x on [lower, upper] whose cumulative beta probability is p, found
        /// by halving, as a boxed number; p outside (0, 1], a or b of 0 or less, or an empty
        /// interval is #NUM!.
        /// </summary>
        public static object InverseBetaCdf(ref CalcError error, double p, double a, double b, double lower, double upper)
        {
            if (p <= 0d || p > 1d || a <= 0d || b <= 0d || lower >= upper)
            {
                error = CalcError.Num;
                return 0d;
            }
            double low = 0d;
            double high = 1d;
            for (int i = 0; i < 200; i++)
            {
                double middle = (low + high) / 2d;
                CalcError inner = CalcError.None;
                if (Distributions.RegularizedBeta(ref inner, a, b, middle) < p)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            return lower + (low + high) / 2d * (upper - lower);
        }
    }
}
