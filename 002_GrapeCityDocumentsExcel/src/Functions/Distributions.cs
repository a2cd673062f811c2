using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The probability distributions the statistical functions of Var.cs, NewerStatisticalFunctions.cs and
    /// Statistical.cs compute with: normal, gamma and beta functions, the regularized incomplete
    /// beta and gamma functions, and the t, chi-square, F, hypergeometric and negative binomial
    /// distributions built on them. Some results come as a one-entry dictionary from the error to
    /// the value, as their callers read them. The members that walk argument ranges are written
    /// with those files' range types.
    /// </summary>
    internal static partial class Distributions
    {
        private const double Epsilon = 1e-15;
        private const int MaxIterations = 300;

        private static readonly double[] LanczosCoefficients =
        {
            0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
            -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6,
            1.5056327351493116e-7
        };

        private static Dictionary<CalcError, double> Result(CalcError error, double value)
        {
            return new Dictionary<CalcError, double> { { error, error == CalcError.None ? value : 0d } };
        }

        /// <summary>
        /// The standard normal cumulative probability Φ(x) = (1 + erf(x/√2))/2, with erf(z) =
        /// P(1/2, z²); the tail is taken from the upper function so that Φ(-8) keeps its digits.
        /// </summary>
        public static double pnorm(double x)
        {
            double upper;
            RegularizedGamma(0.5, x * x / 2d, out upper);
            return x < 0d ? upper / 2d : 1d - upper / 2d;
        }

        public static double StandardNormalCdf(ref CalcError error, double z)
        {
            return pnorm(z);
        }

        public static double StandardNormalPdf(double z)
        {
            return Math.Exp(-z * z / 2d) / Math.Sqrt(2d * Math.PI);
        }

        /// <summary>
        /// The inverse of the standard normal distribution (Wichura's algorithm AS 241, good to
        /// about 1e-16); p must lie strictly between 0 and 1.
        /// </summary>
        public static double NormalQuantile(double p)
        {
            double q = p - 0.5;
            double r;
            if (Math.Abs(q) <= 0.425)
            {
                r = 0.180625 - q * q;
                return q * (((((((r * 2509.0809287301226727 + 33430.575583588128105) * r + 67265.770927008700853) * r
                        + 45921.953931549871457) * r + 13731.693765509461125) * r + 1971.5909503065514427) * r + 133.14166789178437745) * r
                        + 3.387132872796366608)
                    / (((((((r * 5226.495278852545925 + 28729.085735721942674) * r + 39307.89580009271061) * r
                        + 21213.794301586595867) * r + 5394.1960214247511077) * r + 687.1870074920579083) * r + 42.313330701600911252) * r + 1.0);
            }
            r = q < 0 ? p : 1.0 - p;
            r = Math.Sqrt(-Math.Log(r));
            double value;
            if (r <= 5.0)
            {
                r -= 1.6;
                value = (((((((r * 7.7454501427834140764e-4 + 0.0227238449892691845833) * r + 0.24178072517745061177) * r
                        + 1.27045825245236838258) * r + 3.64784832476320460504) * r + 5.7694972214606914055) * r + 4.6303378461565452959) * r
                        + 1.42343711074968357734)
                    / (((((((r * 1.05075007164441684324e-9 + 5.475938084995344946e-4) * r + 0.0151986665636164571966) * r
                        + 0.14810397642748007459) * r + 0.68976733498510000455) * r + 1.6763848301838038494) * r + 2.05319162663775882187) * r + 1.0);
            }
            else
            {
                r -= 5.0;
                value = (((((((r * 2.01033439929228813265e-7 + 2.71155556874348757815e-5) * r + 0.0012426609473880784386) * r
                        + 0.026532189526576123093) * r + 0.29656057182850489123) * r + 1.7848265399172913358) * r + 5.4637849111641143699) * r
                        + 6.6579046435011037772)
                    / (((((((r * 2.04426310338993978564e-15 + 1.4215117583164458887e-7) * r + 1.8463183175100546818e-5) * r
                        + 7.868691311456132591e-4) * r + 0.0148753612908506148525) * r + 0.13692988092273580531) * r + 0.59983220655588793769) * r + 1.0);
            }
            return q < 0 ? -value : value;
        }

        /// <summary>
        /// ln Γ(x) for x &gt; 0 (Lanczos approximation, g = 7), e.g. GammaLog(5) = ln 24.
        /// </summary>
        public static double GammaLog(double x)
        {
            if (x < 0.5)
            {
                // Reflection: Γ(x)Γ(1-x) = π / sin(πx).
                return Math.Log(Math.PI / Math.Abs(Math.Sin(Math.PI * x))) - GammaLog(1d - x);
            }
            x -= 1d;
            double sum = LanczosCoefficients[0];
            double t = x + 7.5;
            for (int i = 1; i < LanczosCoefficients.Length; i++)
            {
                sum += LanczosCoefficients[i] / (x + i);
            }
            return 0.5 * Math.Log(2d * Math.PI) + (x + 0.5) * Math.Log(t) - t + Math.Log(sum);
        }

        public static double LogBeta(double a, double b)
        {
            return GammaLog(a) + GammaLog(b) - GammaLog(a + b);
        }

        /// <summary>B(a, b); a or b of 0 or less is #NUM!.</summary>
        public static double BetaFunction(ref CalcError error, double a, double b)
        {
            if (a <= 0d || b <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            return Math.Exp(LogBeta(a, b));
        }

        /// <summary>
        /// The binomial coefficient C(n, k) of the truncated arguments; k below 0 or above n is
        /// #NUM!.
        /// </summary>
        public static double Combin(ref CalcError error, double n, double k)
        {
            n = Math.Truncate(n);
            k = Math.Truncate(k);
            if (n < 0d || k < 0d || k > n)
            {
                error = CalcError.Num;
                return 0d;
            }
            return Math.Round(Math.Exp(GammaLog(n + 1d) - GammaLog(k + 1d) - GammaLog(n - k + 1d)));
        }

        /// <summary>
        /// The regularized incomplete beta function I_x(a, b) (Lentz's continued fraction, using
        /// the symmetry I_x(a, b) = 1 - I_(1-x)(b, a) where that converges faster); x outside
        /// [0, 1] or a, b of 0 or less is #NUM!.
        /// </summary>
        public static double RegularizedBeta(ref CalcError error, double a, double b, double x)
        {
            if (x < 0d || x > 1d || a <= 0d || b <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            if (x == 0d || x == 1d)
            {
                return x;
            }
            double front = Math.Exp(a * Math.Log(x) + b * Math.Log(1d - x) - LogBeta(a, b));
            if (x < (a + 1d) / (a + b + 2d))
            {
                return front * BetaContinuedFraction(a, b, x) / a;
            }
            return 1d - front * BetaContinuedFraction(b, a, 1d - x) / b;
        }

        /// <summary>The regularized incomplete beta function I_x(a, b), as RegularizedBeta.</summary>
        public static double NonCaseBetaIncompleteFunction(double x, double a, double b, ref CalcError error)
        {
            return RegularizedBeta(ref error, a, b, x);
        }

        /// <summary>
        /// The negative binomial's cumulative form as its caller uses it: I_x(a, b).
        /// </summary>
        public static double NegBinomDistCdf(ref CalcError error, double x, double a, double b)
        {
            return RegularizedBeta(ref error, a, b, x);
        }

        /// <summary>
        /// The continued fraction of I_x(a, b) without its front factor x^a (1-x)^b / B(a, b).
        /// </summary>
        public static double BetaContinuedFraction(double a, double b, double x)
        {
            const double tiny = 1e-300;
            double qab = a + b;
            double qap = a + 1d;
            double qam = a - 1d;
            double c = 1d;
            double d = 1d - qab * x / qap;
            d = Math.Abs(d) < tiny ? tiny : d;
            d = 1d / d;
            double h = d;
            for (int m = 1; m <= MaxIterations; m++)
            {
                int m2 = 2 * m;
                double aa = m * (b - m) * x / ((qam + m2) * (a + m2));
                d = 1d + aa * d;
                d = Math.Abs(d) < tiny ? tiny : d;
                c = 1d + aa / c;
                c = Math.Abs(c) < tiny ? tiny : c;
                d = 1d / d;
                h *= d * c;
                aa = -(a + m) * (qab + m) * x / ((a + m2) * (qap + m2));
                d = 1d + aa * d;
                d = Math.Abs(d) < tiny ? tiny : d;
                c = 1d + aa / c;
                c = Math.Abs(c) < tiny ? tiny : c;
                d = 1d / d;
                double delta = d * c;
                h *= delta;
                if (Math.Abs(delta - 1d) < Epsilon)
                {
                    break;
                }
            }
            return h;
        }

        /// <summary>
        /// The regularized lower incomplete gamma function P(a, x), with upper = 1 - P(a, x) (series
        /// below a + 1, continued fraction above; each side computed directly).
        /// </summary>
        private static double RegularizedGamma(double a, double x, out double upper)
        {
            if (x <= 0d)
            {
                upper = 1d;
                return 0d;
            }
            double logFront = a * Math.Log(x) - x - GammaLog(a);
            if (x < a + 1d)
            {
                double term = 1d / a;
                double sum = term;
                for (int n = 1; n <= MaxIterations * 3; n++)
                {
                    term *= x / (a + n);
                    sum += term;
                    if (Math.Abs(term) < Math.Abs(sum) * Epsilon)
                    {
                        break;
                    }
                }
                double lower = sum * Math.Exp(logFront);
                upper = 1d - lower;
                return lower;
            }
            const double tiny = 1e-300;
            double b = x + 1d - a;
            double c = 1d / tiny;
            double d = 1d / b;
            double h = d;
            for (int i = 1; i <= MaxIterations * 3; i++)
            {
                double an = -i * (i - a);
                b += 2d;
                d = an * d + b;
                d = Math.Abs(d) < tiny ? tiny : d;
                c = b + an / c;
                c = Math.Abs(c) < tiny ? tiny : c;
                d = 1d / d;
                double delta = d * c;
                h *= delta;
                if (Math.Abs(delta - 1d) < Epsilon)
                {
                    break;
                }
            }
            upper = Math.Exp(logFront) * h;
            return 1d - upper;
        }

        /// <summary>
        /// The chi-square distribution's lower tail P(X &lt;= x) with df degrees of freedom; x below
        /// 0 or df below 1 is #NUM!.
        /// </summary>
        public static Dictionary<CalcError, double> ChiSquareDistributionLowerTail(double x, double df)
        {
            if (x < 0d || df < 1d)
            {
                return Result(CalcError.Num, 0d);
            }
            double upper;
            return Result(CalcError.None, RegularizedGamma(df / 2d, x / 2d, out upper));
        }

        public static double ChiSquareDistributionDensityFunction(double x, double df)
        {
            if (x < 0d)
            {
                return 0d;
            }
            if (x == 0d)
            {
                return df == 2d ? 0.5 : (df < 2d ? double.PositiveInfinity : 0d);
            }
            double k = df / 2d;
            return Math.Exp((k - 1d) * Math.Log(x) - x / 2d - k * Math.Log(2d) - GammaLog(k));
        }

        /// <summary>
        /// The root of a function that falls as x grows (a probability minus a lower tail): the
        /// bracket grows from start in steps of step until the sign changes, then is halved until
        /// it is narrower than 1e-12 relative. An error from the function is returned as it is.
        /// </summary>
        public static Dictionary<CalcError, double> FindValueOfInverseTransformation(Func<double, Dictionary<CalcError, double>> function, double start, double step)
        {
            Func<double, KeyValuePair<CalcError, double>> evaluate = x =>
            {
                foreach (KeyValuePair<CalcError, double> entry in function(x))
                {
                    return entry;
                }
                return new KeyValuePair<CalcError, double>(CalcError.Value, 0d);
            };
            double low = 0d;
            double high = Math.Max(start, Epsilon);
            step = Math.Max(step, 1d);
            KeyValuePair<CalcError, double> value = evaluate(high);
            int expansions = 0;
            while (value.Key == CalcError.None && value.Value > 0d)
            {
                low = high;
                high += step;
                step *= 2d;
                value = evaluate(high);
                if (++expansions > 200)
                {
                    return Result(CalcError.Num, 0d);
                }
            }
            if (value.Key != CalcError.None)
            {
                return Result(value.Key, 0d);
            }
            for (int i = 0; i < 400 && high - low > 1e-12 * Math.Max(1d, high); i++)
            {
                double middle = (low + high) / 2d;
                value = evaluate(middle);
                if (value.Key != CalcError.None)
                {
                    return Result(value.Key, 0d);
                }
                if (value.Value > 0d)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            return Result(CalcError.None, (low + high) / 2d);
        }

        /// <summary>
        /// Student's t distribution with df degrees of freedom: mode 1 the right tail P(T &gt; x),
        /// 2 both tails P(|T| &gt; |x|), 3 the density, 4 the left tail P(T &lt;= x); df below 1 is
        /// #NUM!.
        /// </summary>
        public static Dictionary<CalcError, double> TDisit(double x, double df, int mode)
        {
            if (df < 1d)
            {
                return Result(CalcError.Num, 0d);
            }
            if (mode == 3)
            {
                double logDensity = GammaLog((df + 1d) / 2d) - GammaLog(df / 2d) - 0.5 * Math.Log(df * Math.PI)
                    - (df + 1d) / 2d * Math.Log(1d + x * x / df);
                return Result(CalcError.None, Math.Exp(logDensity));
            }
            CalcError error = CalcError.None;
            double bothTails = RegularizedBeta(ref error, df / 2d, 0.5, df / (df + x * x));
            if (error != CalcError.None)
            {
                return Result(error, 0d);
            }
            switch (mode)
            {
                case 1:
                    return Result(CalcError.None, x >= 0d ? bothTails / 2d : 1d - bothTails / 2d);
                case 2:
                    return Result(CalcError.None, bothTails);
                case 4:
                    return Result(CalcError.None, x >= 0d ? 1d - bothTails / 2d : bothTails / 2d);
                default:
                    return Result(CalcError.Value, 0d);
            }
        }

        /// <summary>
        /// The inverse of TDisit's cumulative modes: the x whose right tail (mode 1), two-tailed
        /// probability (mode 2) or left tail (mode 4) is p. A probability outside (0, 1] (or
        /// (0, 1) for the tails) or df below 1 is #NUM!.
        /// </summary>
        public static double TInv(ref CalcError error, double p, double df, int mode)
        {
            if (df < 1d || p <= 0d || p > 1d || (mode != 2 && p >= 1d))
            {
                error = CalcError.Num;
                return 0d;
            }
            double bothTails;
            double sign;
            switch (mode)
            {
                case 1:
                    bothTails = p <= 0.5 ? 2d * p : 2d * (1d - p);
                    sign = p <= 0.5 ? 1d : -1d;
                    break;
                case 2:
                    bothTails = p;
                    sign = 1d;
                    break;
                case 4:
                    bothTails = p >= 0.5 ? 2d * (1d - p) : 2d * p;
                    sign = p >= 0.5 ? 1d : -1d;
                    break;
                default:
                    error = CalcError.Value;
                    return 0d;
            }
            if (bothTails >= 1d)
            {
                return 0d;
            }
            // The two-tailed probability is I_y(df/2, 1/2) with y = df/(df + t²), rising in y:
            // halving [0, 1] finds y, and t = sqrt(df (1 - y) / y).
            double low = 0d;
            double high = 1d;
            for (int i = 0; i < 200; i++)
            {
                double middle = (low + high) / 2d;
                CalcError inner = CalcError.None;
                if (RegularizedBeta(ref inner, df / 2d, 0.5, middle) < bothTails)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            double y = (low + high) / 2d;
            return sign * Math.Sqrt(df * (1d - y) / y);
        }

        /// <summary>
        /// The t value whose one-tailed (tails 1) or two-tailed (tails 2) probability is alpha,
        /// e.g. alpha 0.05, 9 degrees, two tails gives about 2.262.
        /// </summary>
        public static double GetTQuantile(ref CalcError error, double alpha, double df, int tails)
        {
            return TInv(ref error, alpha, df, tails == 2 ? 2 : 1);
        }

        /// <summary>
        /// The F distribution's lower tail P(X &lt;= x) with d1 and d2 degrees of freedom.
        /// </summary>
        public static double FDistributionLowerTail(ref CalcError error, double x, double d1, double d2)
        {
            if (x < 0d || d1 < 1d || d2 < 1d)
            {
                error = CalcError.Num;
                return 0d;
            }
            return RegularizedBeta(ref error, d1 / 2d, d2 / 2d, d1 * x / (d1 * x + d2));
        }

        /// <summary>
        /// The hypergeometric probability of x successes in a sample of sampleSize drawn without
        /// replacement from populationSize items of which successes are successes.
        /// </summary>
        public static double HypergeomPdf(ref CalcError error, double x, double sampleSize, double successes, double populationSize)
        {
            if (x < 0d || x > sampleSize || x > successes || sampleSize > populationSize || successes > populationSize
                || sampleSize - x > populationSize - successes)
            {
                error = CalcError.Num;
                return 0d;
            }
            return Math.Exp(LogCombin(successes, x) + LogCombin(populationSize - successes, sampleSize - x) - LogCombin(populationSize, sampleSize));
        }

        private static double LogCombin(double n, double k)
        {
            return GammaLog(n + 1d) - GammaLog(k + 1d) - GammaLog(n - k + 1d);
        }
    }
}
