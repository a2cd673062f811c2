/*
 * Implements spreadsheet statistical functions (beta, binomial, chi-square, exponential and F
 * distributions and their inverses, correlation, covariance, confidence, the COUNT family and
 * DEVSQ) as NumberFunction subclasses. Each constructor registers one or more formula names and
 * declares the expected argument types, and EvaluateNumber2 reads those arguments from the
 * evaluation context and returns a double. Failures are reported by setting the calculation
 * state's Error and returning 0. Several helpers are shared: ChiTest reuses
 * ChiDistribution.RightTailProbability, DevelopmentSumSquares reuses
 * CountNumbers.CountNumericValues, and CountIfs hands two-argument calls to CountIf.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// BETA.DIST: evaluates the beta density or cumulative probability at x on the interval [A, B]
    /// by mapping x onto the standard [0, 1] interval.
    /// </summary>
    internal class BetaDistribution : NumberFunction
    {
        public BetaDistribution() : base(new string[] { "BETA.DIST" })
        {
            // The arguments are x, alpha, beta and the cumulative flag, followed by optional lower
            // and upper bounds A and B, which default to 0 and 1.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Logical),
                new ParameterDescriptor(ExpectedValueTypes.Number, (object)0d, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, (object)1d, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double o = b.GetNumber(a, 0); double n = b.GetNumber(a, 1); double m = b.GetNumber(a, 2);
            bool l = b.GetFlag(a, 3); double k = b.GetNumber(a, 4); double j = b.GetNumber(a, 5);

            // x must lie inside [A, B], both shape parameters must be positive and the interval
            // must have nonzero width. Otherwise the result is #NUM.
            if (n <= 0 || m <= 0 || o < k || j < o || k == j)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // Maps x onto [0, 1]. For example, x = 2 with A = 1 and B = 3 gives h = (2 - 1) / 2 =
            // 0.5.
            double h = (o - k) / (j - k);
            if (l)
            {
                // Error is a property on the state interface and cannot be passed by ref, so it is
                // copied to a local, updated by the helper and then written back.
                var g = a.Error;
                var i = MathHelper.StandardBetaCdf(ref g, h, n, m);
                a.Error = g;
                return i;
            }
            else
            {
                var f = a.Error;
                // The standard density is divided by (B - A) so that the density stays normalised
                // over the wider interval [A, B]. The cumulative branch needs no such factor.
                var e = MathHelper.BetaDensity(ref f, h, n, m) / (j - k);
                a.Error = f;
                return e;
            }
        }
    }

    /// <summary>
    /// BETAINV: returns the x at which the beta cumulative distribution on [A, B] reaches a given
    /// probability.
    /// </summary>
    internal class BetaInverse : NumberFunction
    {
        public BetaInverse() : base(new string[] { "BETAINV" })
        {
            // All arguments arrive as one repeated list of values, so the optional bounds are
            // detected by how many values were actually supplied.
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Copies the nested argument values into an array in their original order for Inverse.
            var c = b.Nest(0);
            RangeReference[] d = new RangeReference[c.Depth];
            for (int e = 0; e < c.Depth; e++)
            {
                d[e] = c.GetValue(a, e);
            }
            var n = a.Error;
            var f = Inverse(ref n, d);
            a.Error = n;
            return f;
        }

        /// <summary>
        /// Converts the arguments to numbers, builds a starting guess, refines it with damped
        /// Newton steps against the regularized incomplete beta function, and then rescales the
        /// result to [A, B]. Errors are reported through the ref parameter.
        /// </summary>
        public static double Inverse(ref CalcError a, [ArgumentIndex(3)] RangeReference[] b)
        {
            if (b == null) throw new ArgumentNullException("values");
            // Probability, alpha and beta are mandatory. A fourth value supplies A and a fifth
            // supplies B.
            if (b.Length < 3) throw new ArgumentException("Values array must contain at least 3 elements.", "values");

            double aX = 0.0;
            double alpha = 0.0;
            double beta = 0.0;
            double A = 0.0;
            double B = 1.0;
            double[] d;
            // When a value cannot be converted to a number, the conversion reports the error
            // through the ref parameter and the method returns 0.
            if (FunctionRegistry.EvaluateNumberArgs(ref a, b, out d) == false)
                return 0.0;
            aX = d[0];
            alpha = d[1];
            beta = d[2];
            if (3 < d.Length)
                A = d[3];
            // B is taken only when a fifth value is present and not blank, so an empty fifth
            // argument leaves the default of 1.
            if (4 < d.Length && (false == b[4].IsBlank))
                B = d[4];
            // The probability must lie strictly between 0 and 1, the shapes must be positive and A
            // must differ from B. An error that is already set is kept in place of #NUM.
            if ((0.0 >= aX) || (1.0 <= aX) || (0.0 >= alpha) || (0.0 >= beta) || (A == B))
            {
                if (a == CalcError.None)
                    a = CalcError.Num;
                return 0.0;
            }
            // The constants below feed the starting approximation, the clamping bounds and the
            // tolerance floor. eps is zero, so every comparison with eps is a comparison with 0.
            const double a0 = 2.30753;
            const double a1 = 0.27061;
            const double b1 = 0.99229;
            const double b2 = 0.04481;
            const double eps = 0.0;
            const double minLog = 3E-308;
            const double xLo = 1E-300;
            const double xHi = minLog;
            const double ph0 = 0.9999999999999998;
            const double a2 = 5.0;
            const double a3 = 6.0;
            const double a4 = 2.0;
            if ((alpha < eps) || (beta < eps) || (aX < eps) || (aX > 1.0))
                return double.NaN;
            if ((aX == eps) || (aX == 1))
                return aX;
            double xu;
            double P;
            double Q;
            int di;
            // z is the logarithm of the beta function B(alpha, beta). It converts between the
            // incomplete beta value and the density in each Newton step.
            double z = MathHelper.LogBeta(alpha, beta);
            // Probabilities above 0.5 are handled through the symmetry I_x(a, b) = 1 - I_{1-x}(b,
            // a). The method then works with 1 - p and swapped shapes, and di records the swap so
            // the result can be flipped back at the end.
            if (aX <= 0.5)
            {
                xu = aX;
                P = alpha;
                Q = beta;
                di = 0;
            }
            else
            {
                xu = 1.0 - aX;
                P = beta;
                Q = alpha;
                di = 1;
            }
            // t is computed from a rational expression in sqrt(-ln(xu^2)) and drives the starting
            // guess in both branches below.
            var xden = Math.Sqrt(-Math.Log(xu * xu));
            var t = xden - (a0 + a1 * xden) / (1.0 + (b1 + b2 * xden) * xden);
            double qq;
            double pp;
            // Uses one starting formula when both working shapes exceed 1 and a different one when
            // either shape is 1 or less.
            if ((P > 1d) && (Q > 1d))
            {
                xden = (t * t - 3) / a3;
                var w1 = 1.0 / (P + P - 1.0);
                var w2 = 1.0 / (Q + Q - 1.0);
                var xh = 2.0 / (w1 + w2);
                var ndpdu = t * Math.Sqrt(xh + xden) / xh - (w2 - w1) * (xden + a2 / a3 - a4 / (3.0 * xh));
                qq = P / (P + Q * Math.Exp(ndpdu + ndpdu));
            }
            else
            {
                xden = Q + Q;
                pp = 1.0 / (9.0 * Q);
                pp = xden * Math.Pow(1.0 - pp + t * Math.Sqrt(pp), 3);
                if (pp <= eps)
                {
                    qq = 1.0 - Math.Exp((Math.Log((1.0 - xu) * Q) + z) / Q);
                }
                else
                {
                    pp = (4.0 * P + xden - a4) / pp;
                    if (pp <= 1)
                    {
                        qq = Math.Exp((Math.Log(xu * P) + z) / P);
                    }
                    else
                    {
                        qq = 1.0 - a4 / (pp + 1.0);
                    }
                }
            }
            double lnpu = 1.0 - P;
            double lnqu = 1.0 - Q;
            double dec = eps;
            double yu = 1;
            // Keeps the starting guess strictly inside (0, 1), so the logarithms of qq and 1 - qq
            // in the loop stay finite.
            if (qq < xHi)
            {
                qq = xHi;
            }
            else if (qq > ph0)
            {
                qq = ph0;
            }
            // The tolerance tightens as P or xu shrinks, but never falls below 1E-300. For
            // example, P = 2 and xu = 0.1 give an exponent of -13 - 0.625 - 50, about 10^-63.6.
            var acu = Math.Max(xLo, Math.Pow(10, -13 - (2.5 / (P * P)) - (0.5 / (xu * xu))));
            double px = eps;
            double A4 = eps;
            // Outer Newton iteration, capped at 1000 passes.
            for (int dj = 0; dj < 1000; dj++)
            {
                pp = MathHelper.RegularizedBetaAt(qq, P, Q, ref a);
                // The difference between the incomplete beta value and the target is divided by
                // the beta density at qq: exp(z + (1-P)ln qq + (1-Q)ln(1-qq)) is the reciprocal of
                // that density. This gives the full Newton step.
                pp = (pp - xu) * Math.Exp(z + lnpu * Math.Log(qq) + lnqu * Math.Log(1.0 - qq));
                // On the first pass dec is 0, and later passes reach this line when the step
                // changes sign. In both cases the step bound A4 is reset from the last applied
                // step, and it is kept at least minLog.
                if (pp * dec <= eps)
                    A4 = Math.Max(Math.Abs(yu), minLog);
                double xk = 1;
                bool converged = false;
                // Shrinks the step by a factor of 3 each time until it is smaller than A4 and the
                // new point stays within [0, 1].
                for (int dk = 0; dk < 1000; dk++)
                {
                    yu = xk * pp;
                    if (Math.Abs(yu) < A4)
                    {
                        px = qq - yu;
                        if (px >= eps && px <= 1)
                        {
                            // Convergence is reached when either the step bound or the raw Newton
                            // step is within the accuracy acu.
                            if (A4 <= acu || Math.Abs(pp) <= acu)
                            {
                                converged = true;
                                break;
                            }
                            // A strictly interior point that has not yet converged ends the
                            // shrinking, and the outer loop continues from it.
                            if (px != eps && px != 1)
                                break;
                        }
                    }
                    xk /= 3.0;
                }
                if (converged)
                    break;
                // Stops when the accepted point equals the current one, because no further
                // progress can be made in floating point.
                if (px == qq)
                    break;
                qq = px;
                dec = pp;
            }
            // Undoes the symmetry swap made when the input probability exceeded 0.5.
            if (di != 0)
            {
                qq = 1.0 - qq;
            }
            // Rescales from [0, 1] to [A, B]. For example, qq = 0.25 with A = 2 and B = 6 gives 4
            // * 0.25 + 2 = 3.
            return (B - A) * qq + A;
        }
    }

    /// <summary>
    /// BINOMDIST and BINOM.DIST, with arguments successes, trials, probability and a flag that
    /// selects the helper.
    /// </summary>
    internal class BinomialDistribution : NumberFunction
    {
        public BinomialDistribution() : base(new string[] { "BINOMDIST", "BINOM.DIST" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Logical) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double d = b.GetNumber(a, 1);
            double f = b.GetNumber(a, 2);
            bool g = b.GetFlag(a, 3);
            // Successes and trials are converted to integers, and the conversion sets #NUM on the
            // state if it fails.
            int a2 = NumberConverter.ToIntOrSetError(c, a, CalcError.Num);
            int b2 = NumberConverter.ToIntOrSetError(d, a, CalcError.Num);
            double c2 = f;
            bool d2 = g;
            // Requires 0 <= successes <= trials and a probability in [0, 1].
            if ((a2 < 0) || (b2 < 0) || (b2 < a2) || (c2 < 0.0) || (1.0 < c2))
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
            // A true flag routes to BINOMPROB and a false flag routes to
            // CumulativeProbabilityTail. The counts are converted to integers again here, in the
            // same way as above.
            double result = d2
                ? BINOMPROB(NumberConverter.ToIntOrSetError(c, a, CalcError.Num), NumberConverter.ToIntOrSetError(d, a, CalcError.Num), f, a)
                : CumulativeProbabilityTail(NumberConverter.ToIntOrSetError(c, a, CalcError.Num), NumberConverter.ToIntOrSetError(d, a, CalcError.Num), f, a);
            // Results below the smallest positive normal double are flushed to 0. Infinite and NaN
            // results fail the <= MaxValue test, because comparisons with NaN are false, and
            // become #NUM.
            double absResult = Math.Abs(result);
            if (absResult <= double.MaxValue)
            {
                if (absResult < 2.2250738585072014e-308)
                {
                    return 0.0;
                }
                return result;
            }
            else
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
        }

        /// <summary>
        /// Returns the sum of binomial probabilities for indices 0 to a, where a is the successes,
        /// b the trials and c the success probability. Every term is scaled relative to the term at
        /// the mode, which avoids the underflow that direct powers would cause. num2 accumulates
        /// the total of all scaled terms and num3 the part with index at most a, and the result is
        /// their ratio.
        /// </summary>
        private static double BINOMPROB(int a, int b, double c, ICalcState d)
        {
            if (a >= 0 && c >= 0.0 && c <= 1.0)
            {
                if (a < b)
                {
                    // num is the mode estimate, trials times probability converted to an integer.
                    // Its scaled term is 1, which is why num2 starts at 1 and num3 starts at 1
                    // only when the mode lies within [0, a].
                    int num = NumberConverter.ToIntOrSetError(c * b, d, CalcError.Num);
                    double num2 = 1.0;
                    double num3 = (num <= a) ? 1.0 : 0.0;
                    double num4 = 1.0 - c;
                    double num5 = 1.0;
                    double num6 = 0.0;
                    int i = num + 1;
                    // Walks upward from the mode to a using the ratio P(i)/P(i-1) = (b-i+1)p/(iq).
                    // These terms belong to both sums and are collected in num6 first.
                    for (; i <= a; i++)
                    {
                        num5 *= (b - i + 1) * c / (i * num4);
                        double num7 = num6 + num5;
                        // Once adding a term no longer changes the sum, the remaining terms are
                        // below double precision. i is set to b so that the upper tail loop below
                        // does at most one more step.
                        if (num7 <= num6)
                        {
                            i = b;
                            break;
                        }
                        num6 = num7;
                    }
                    num2 += num6;
                    num3 += num6;
                    // Continues upward beyond a, adding the remaining terms to the total only,
                    // until they stop changing it.
                    for (; i <= b; i++)
                    {
                        num5 *= (b - i + 1) * c / (i * num4);
                        double num8 = num2 + num5;
                        if (num8 <= num2)
                        {
                            break;
                        }
                        num2 = num8;
                    }
                    // Restarts from the mode term 1 and walks downward using the ratio P(i)/P(i+1)
                    // = (i+1)q/((b-i)p).
                    num5 = 1.0;
                    i = num - 1;
                    while (i > a)
                    {
                        num5 *= (i + 1) * num4 / ((b - i) * c);
                        i--;
                        double num9 = num2 + num5;
                        // Terms between a and the mode that are too small to change the total are
                        // skipped. If one of them falls below the smallest normal double, the
                        // ratio computed so far is returned at once.
                        if (num9 <= num2)
                        {
                            for (; i > a; i--)
                            {
                                num5 *= (i + 1) * num4 / ((b - i) * c);
                                if (num5 < 2.2250738585072014e-308)
                                {
                                    return num3 / num2;
                                }
                            }
                            break;
                        }
                        num2 = num9;
                    }
                    // Indices at or below a contribute to both sums. This loop stops on underflow
                    // or when the terms no longer change the partial sum num3.
                    while (i >= 0)
                    {
                        num5 *= (i + 1) * num4 / ((b - i) * c);
                        if (num5 < 2.2250738585072014e-308)
                        {
                            break;
                        }
                        double num10 = num3 + num5;
                        if (num10 <= num3)
                        {
                            break;
                        }
                        num3 = num10;
                        num2 += num5;
                        i--;
                    }
                    return num3 / num2;
                }
                // When successes equal trials, every outcome has at most that many successes, so
                // the result is exactly 1.
                if (a == b)
                {
                    return 1.0;
                }
            }
            // Reached only when the successes exceed the trials or the inputs are out of range.
            // The caller turns NaN into #NUM.
            return double.NaN;
        }

        /// <summary>
        /// Returns C(n, k) * p^k * (1-p)^(n-k), the probability of exactly numFailures successes in
        /// numTrials trials. The value is computed directly when the trials are few, and otherwise
        /// as a ratio of terms scaled to the mode.
        /// </summary>
        public static double CumulativeProbabilityTail(int numFailures, int numTrials, double probSuccess, ICalcState context)
        {
            if (numFailures < 0 || numTrials < numFailures || probSuccess < 0.0 || probSuccess > 1.0)
            {
                return double.NaN;
            }
            double num = 1.0 - probSuccess;
            // For example, n = 4, k = 1 and p = 0.5 give 0.5^3 * 0.5 = 0.0625. Multiplied by C(4,
            // 1) = 4 below, this gives 0.25.
            double num2 = Math.Pow(num, numTrials - numFailures) * Math.Pow(probSuccess, numFailures);
            // When the powers underflow to 0, that 0 is returned unchanged.
            if (num2 <= 0.0)
            {
                return num2;
            }
            // Below 1030 trials the direct product of the powers and the binomial coefficient is
            // used.
            if (numTrials < 1030)
            {
                return num2 * Combination(numTrials, numFailures);
            }
            // For larger trial counts, num4 is the total of the terms scaled to the mode and num5
            // is the scaled term at k. num5 starts at 1 only if k is not above the mode, and is
            // replaced when the walk reaches k.
            int num3 = NumberConverter.ToIntOrSetError(probSuccess * numTrials, context, CalcError.Num);
            double num4 = 1.0;
            double num5 = (num3 <= numFailures) ? 1.0 : 0.0;
            num2 = 1.0;
            int num6 = num3;
            // Walks upward from the mode toward k. A term that drops below the smallest normal
            // double is returned as is, and the caller then flushes it to 0.
            while (++num6 < numFailures)
            {
                num2 *= (numTrials - num6 + 1) * probSuccess / (num6 * num);
                if (num2 < 2.2250738585072014e-308)
                {
                    return num2;
                }
                num4 += num2;
            }
            // Records the term at exactly k as the numerator and includes it in the total.
            if (num6 == numFailures)
            {
                num2 *= (numTrials - num6 + 1) * probSuccess / (num6 * num);
                num5 = num2;
                num4 += num2;
                num6++;
            }
            // Adds the upper tail beyond k until the terms no longer change the total.
            while (num6 <= numTrials)
            {
                num2 *= (numTrials - num6 + 1) * probSuccess / (num6 * num);
                num6++;
                double num8 = num4 + num2;
                if (num8 <= num4)
                {
                    break;
                }
                num4 = num8;
            }

            // Restarts from the mode term 1 and walks downward toward k with the reverse ratio.
            num2 = 1.0;
            int num7 = num3;
            // Once the terms stop changing the total, the walk only scales the term down to k. If
            // it underflows first, that tiny value is returned.
            while (--num7 > numFailures)
            {
                num2 *= (num7 + 1) * num / ((numTrials - num7) * probSuccess);
                double num10 = num4 + num2;
                if (num10 <= num4)
                {
                    for (; num7 > numFailures; num7--)
                    {
                        num2 *= (num7 + 1) * num / ((numTrials - num7) * probSuccess);
                        if (num2 < 2.2250738585072014e-308)
                        {
                            return num2;
                        }
                    }
                    break;
                }
                num4 = num10;
            }
            // When the downward walk reaches k, the term at k becomes the numerator.
            if (num7 == numFailures)
            {
                num2 *= (num7 + 1) * num / ((numTrials - num7) * probSuccess);
                num5 = num2;
                num4 += num2;
                num7--;
            }
            // Adds the lower tail down to index 0, again stopping once the terms no longer change
            // the total.
            while (num7 >= 0)
            {
                num2 *= (num7 + 1) * num / ((numTrials - num7) * probSuccess);
                num7--;
                double num11 = num4 + num2;
                if (num11 <= num4)
                {
                    break;
                }
                num4 = num11;
            }

            // The ratio of the term at k to the sum of all terms is the probability at k, because
            // the common mode factor cancels.
            return num5 / num4;
        }

        /// <summary>
        /// Returns the binomial coefficient C(n, k) as a double, or NaN for invalid or unsupported
        /// inputs.
        /// </summary>
        public static double Combination(int n, int k)
        {
            // Returns 1 when n equals k and k is not negative, and NaN when k exceeds n.
            if (n <= k)
            {
                if (n == k && k >= 0)
                {
                    return 1.0;
                }
                return double.NaN;
            }
            // Uses the symmetry C(n, k) = C(n, n-k) to keep k at most n/2. For example, C(10, 8)
            // is computed as C(10, 2).
            if (n < k * 2)
            {
                k = n - k;
            }
            // C(n, 0) = 1 and C(n, 1) = n. A negative k gives NaN.
            if (k < 2)
            {
                if (k >= 0)
                {
                    return (k == 0) ? 1.0 : n;
                }
                return double.NaN;
            }
            // For n below 171 the factorials stay within double range, since 171! overflows a
            // double. For example, C(10, 3) = 3628800 / (6 * 5040) = 120.
            if (n < 171)
            {
                return MathHelpers.Factorial((long)n) / (MathHelpers.Factorial((long)k) * MathHelpers.Factorial((long)(n - k)));
            }
            // Beyond this limit on k the method returns NaN.
            if (k > 514)
            {
                return double.NaN;
            }
            // For very large n the coefficient is built one factor at a time as
            // n(n-1).../(2*3*...*k).
            if (n > 8192)
            {
                double num = (double)n;
                for (int i = 2; i <= k; i++)
                {
                    n--;
                    num *= (double)n / (double)i;
                }
                return num;
            }
            // Otherwise the product n(n-1)...(n-k+1)/k! is formed four factors per pass, and the
            // switch finishes the last zero to three factors. For example, C(200, 5): num2 = 200,
            // and the first pass multiplies by 199*198*197*196/(2*3*4*5), which gives m = 6. Then
            // k - m = -1 and the result is 2535650040.
            double num2 = (double)n;
            n--;
            int m = 2;
            while (true)
            {
                switch (k - m)
                {
                    case -1:
                        return num2;
                    case 0:
                        return (double)n / (double)m * num2;
                    case 1:
                        return (double)n * (n - 1) / ((double)m * (m + 1)) * num2;
                    case 2:
                        return (double)n * (n - 1) * (n - 2) / ((double)m * (m + 1) * (m + 2)) * num2;
                }
                num2 = (double)n * (double)(n - 1) * (double)(n - 2) * (double)(n - 3) / ((double)m * (double)(m + 1) * (double)(m + 2) * (double)(m + 3)) * num2;
                m += 4;
                n -= 4;
            }
        }
    }

    /// <summary>
    /// CHIDIST and CHISQ.DIST.RT: the right-tail probability of the chi-square distribution.
    /// </summary>
    internal class ChiDistribution : NumberFunction
    {
        public ChiDistribution() : base(new string[] { "CHIDIST", "CHISQ.DIST.RT" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double d = b.GetNumber(a, 1);
            CalcError bn = a.Error;
            double result = RightTailProbability(ref bn, c, d);
            a.Error = bn;
            return result;
        }

        /// <summary>
        /// Computes P(X &gt; x) for a chi-square variable through the closed-form series for
        /// integer degrees of freedom. Errors are reported through err, and an error already set is
        /// kept.
        /// </summary>
        public static double RightTailProbability(ref CalcError err, double x, double degressOfFreedom)
        {
            if (x < 0.0)
            {
                if (err == CalcError.None)
                {
                    err = CalcError.Num;
                }
                return 0.0;
            }
            // The degrees of freedom must lie in [1, 10^10] and are converted to an integer before
            // use.
            if (degressOfFreedom < 1.0 || degressOfFreedom > Math.Pow(10.0, 10.0))
            {
                if (err == CalcError.None)
                {
                    err = CalcError.Num;
                }
                return 0.0;
            }
            degressOfFreedom = NumberConverter.ToIntOrRefError(degressOfFreedom, ref err);
            double sqrtPiLog = Math.Log(Math.Sqrt(3.1415926535897931));
            double oneSqrtPi = 1.0 / Math.Sqrt(3.1415926535897931);
            double result = 0.0;
            double num3 = x;
            double num4 = 0.5 * num3;
            // Even and odd degrees of freedom use different series. Even degrees start from
            // exp(-x/2), odd degrees from 2*Phi(-sqrt(x)).
            bool flag = degressOfFreedom % 2.0 == 0.0;
            // For one degree of freedom, result stays 0, so the series sum added later contributes
            // nothing.
            if (degressOfFreedom > 1.0)
            {
                result = Math.Exp(-num4);
            }
            double num5 = NormSDistFunction.NormalCdf(ref err, -Math.Sqrt(num3));
            // For example, df = 2 and x = 2 return exp(-1), about 0.3679. df = 1 and x = 1 return
            // 2*Phi(-1), about 0.3173.
            double num = flag ? result : (2.0 * num5);
            if (degressOfFreedom > 2.0)
            {
                // num3 is reused here as the upper limit (df-1)/2 of the series index.
                num3 = 0.5 * (degressOfFreedom - 1.0);
                double num2 = flag ? 1.0 : 0.5;
                // When x/2 exceeds 20, each term (x/2)^k/Gamma(k+1) * exp(-x/2) is formed in log
                // space. This avoids multiplying a vanishing exp(-x/2) by a large sum.
                if (num4 > 20.0)
                {
                    // For odd degrees of freedom the log-gamma accumulation starts from ln
                    // sqrt(pi), because the half-integer gamma values carry a factor sqrt(pi).
                    double lnGamNum3 = flag ? 0.0 : sqrtPiLog;
                    double logNum4 = Math.Log(num4);
                    for (; num2 <= num3; num2++)
                    {
                        lnGamNum3 = Math.Log(num2) + lnGamNum3;
                        num += Math.Exp(logNum4 * num2 - num4 - lnGamNum3);
                    }

                    return num;
                }
                // The term is built by recurrence with term *= (x/2)/k. For example, df = 4 and x
                // = 2 give one term equal to 1, so the result is e^-1 * 1 + e^-1, about 0.7358.
                double term = flag ? 1.0 : (oneSqrtPi / Math.Sqrt(num4));
                double sum = 0.0;
                for (; num2 <= num3; num2++)
                {
                    term *= num4 / num2;
                    sum += term;
                }

                return sum * result + num;
            }
            return num;
        }
    }

    /// <summary>
    /// CHIINV: the inverse of the chi-square right-tail probability.
    /// </summary>
    internal class ChiInverse : NumberFunction
    {
        public ChiInverse() : base(new string[] { "CHIINV" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double d = b.GetNumber(a, 1);

            // When an error is already set on entry, the method returns 0 and leaves that error in
            // place.
            if (a.Error == CalcError.None)
            {
                // The probability must lie in (0, 1] and the degrees of freedom in (0, 10^10].
                if (c > 0.0 && c <= 1.0 && d > 0.0 && d <= 1E+10)
                {
                    var f = a.Error;
                    // A chi-square distribution is a gamma distribution with shape df/2 and scale
                    // 2. 1 - p is passed because p is a right-tail probability.
                    var e = GammaInverse.GammaInverseValue(ref f, 1.0 - c, 0.5 * d, 2);
                    a.Error = f;
                    // Subnormal results become 0. Infinite or NaN results, like inputs out of
                    // range, end with #NUM.
                    double absResult = Math.Abs(e);
                    if (absResult <= double.MaxValue)
                    {
                        if (absResult < 2.2250738585072014e-308)
                        {
                            return 0.0;
                        }
                        return e;
                    }
                }
                a.Error = CalcError.Num;
            }
            return 0.0;
        }
    }

    /// <summary>
    /// CHITEST and CHISQ.TEST: computes Pearson's statistic from observed and expected ranges and
    /// returns its chi-square right-tail probability.
    /// </summary>
    internal class ChiTest : NumberFunction
    {
        public ChiTest() : base(new string[] { "CHITEST", "CHISQ.TEST" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
            this.AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            RangeReference c = b.GetValue(a, 0);
            RangeReference d = b.GetValue(a, 1);

            FunctionRegistry.CheckArgsNotNull(new RangeReference[]
            {
                c,
                d,
            });

            int num;
            int rows = c.RowCount;
            int columns = c.ColumnCount;
            // The observed and expected ranges must have identical shapes, or the result is #N/A.
            if (rows != d.RowCount || columns != d.ColumnCount)
            {
                a.Error = CalcError.NA;
                return 0.0;
            }
            // Degrees of freedom are (rows-1)(cols-1) for a table, for example 2 for a 2x3 range.
            // A single row or column gives count - 1, and a single cell gives #N/A.
            if (rows > 1 && columns > 1)
            {
                num = (rows - 1) * (columns - 1);
            }
            else if (rows > 1 && columns == 1)
            {
                num = rows - 1;
            }
            else if (rows == 1 && columns > 1)
            {
                num = columns - 1;
            }
            else
            {
                a.Error = CalcError.NA;
                return 0.0;
            }
            double num2 = 0.0;
            // Both ranges are prepared before the loop, which reads one value from each per pass
            // while both IsEmpty calls return true.
            c.Prepare();
            d.Prepare();

            while (c.IsEmpty() && d.IsEmpty())
            {
                var fir = c.GetValue();
                var sec = d.GetValue();

                // An error value in either range is returned immediately as the function's error.
                if (fir.RawKind == CellValueType2.Error)
                {
                    a.Error = fir.Error;
                    return 0.0;
                }
                if (sec.RawKind == CellValueType2.Error)
                {
                    a.Error = sec.Error;
                    return 0.0;
                }
                double item;
                double item2;

                var err = a.Error;
                // A cell that cannot be read as a number makes the whole test #NUM, whatever error
                // the conversion reported.
                if (!MathHelpers.TryGetDoubleArgument(ref err, c, out item) || !MathHelpers.TryGetDoubleArgument(ref err, d, out item2))
                {
                    a.Error = CalcError.Num;
                    return 0.0;
                }

                a.Error = err;
                // A zero expected value would divide by zero in the statistic, so it gives
                // #DIV/0!.
                if (item2 == 0.0)
                {
                    a.Error = CalcError.Div0;
                    return 0.0;
                }
                // Adds (observed - expected)^2 / expected. For example, observed 12 and expected
                // 10 add 0.4.
                num2 += (item - item2) * (item - item2) / item2;
            }
            var er = a.Error;
            var result = ChiDistribution.RightTailProbability(ref er, num2, num);
            a.Error = er;
            return result;
        }
    }

    /// <summary>
    /// CORREL: the Pearson correlation coefficient of two ranges, using only positions where both
    /// values are numbers.
    /// </summary>
    internal class Correlation : NumberFunction
    {
        public Correlation() : base(new string[] { "CORREL" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
            this.AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var c = b.GetValue(a, 0);
            var d = b.GetValue(a, 1);
            FunctionRegistry.CheckArgsNotNull(new RangeReference[]
            {
                c,
                d,
            });
            // Only the total cell counts must match, so a 2x3 range can be paired with a 3x2
            // range.
            if (c.RowCount * c.ColumnCount != d.RowCount * d.ColumnCount)
            {
                a.Error = CalcError.NA;
                return 0.0;
            }
            int num = 0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 0.0;
            double num5 = 0.0;
            double num6 = 0.0;

            // All values are buffered, so the data can be scanned twice, once for the means and
            // deviations and once for the cross products.
            List<CalcValue> lis1 = new List<CalcValue>();
            c.Prepare();
            while (c.IsEmpty())
            {
                lis1.Add(c.GetValue());
            }
            d.Prepare();
            List<CalcValue> lis2 = new List<CalcValue>();
            while (d.IsEmpty())
            {
                lis2.Add(d.GetValue());
            }

            double xvalue = 0;
            double yvalue = 0;
            for (int i = 0; i < lis1.Count; i++)
            {
                if (lis1[i].RawKind == CellValueType2.Number)
                {
                    if (lis2[i].RawKind == CellValueType2.Number)
                    {
                        xvalue = lis1[i].Number;
                        yvalue = lis2[i].Number;
                        num2 += xvalue;
                        num3 += yvalue;
                        num4 += xvalue * xvalue;
                        num5 += yvalue * yvalue;
                        num++;
                    }
                }
            }
            // Fewer than two numeric pairs cannot give a sample standard deviation, so the result
            // is #DIV/0!.
            if (num <= 1)
            {
                a.Error = CalcError.Div0;
                return 0.0;
            }
            double num7 = num2 / (double)num;
            double num8 = num3 / (double)num;
            // Sample standard deviation from the sums: sqrt((n*sum(x^2) - (sum x)^2) / (n(n-1))).
            double num9 = Math.Sqrt(((double)num * num4 - num2 * num2) / ((double)num * ((double)num - 1.0)));
            double num10 = Math.Sqrt(((double)num * num5 - num3 * num3) / ((double)num * ((double)num - 1.0)));
            // A constant series has zero spread, and the coefficient would divide by zero.
            if (num9 == 0.0 || num10 == 0.0)
            {
                a.Error = CalcError.Div0;
                return 0.0;
            }

            for (int i = 0; i < lis1.Count; i++)
            {
                if (lis1[i].RawKind == CellValueType2.Number)
                {
                    if (lis2[i].RawKind == CellValueType2.Number)
                    {
                        double item = lis1[i].Number;
                        double item2 = lis2[i].Number;
                        num6 += (item - num7) * (item2 - num8);
                    }
                }
            }

            // Dividing the sum of cross deviations by (n-1)*sx*sy gives r. For example, x = {1, 2,
            // 3} and y = {2, 4, 6} give 4 / (2*1*2) = 1.
            return num6 / ((double)(num - 1) * num9 * num10);
        }
    }

    /// <summary>
    /// CONFIDENCE and CONFIDENCE.NORM: the half-width of a normal confidence interval for a mean.
    /// </summary>
    internal class Confidence : NumberFunction
    {
        public Confidence() : base(new string[] { "CONFIDENCE", "CONFIDENCE.NORM" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double d = b.GetNumber(a, 1);
            int e = NumberConverter.ToIntOrSetError(b.GetNumber(a, 2), a, CalcError.Num);
            // Alpha must lie in (0, 1), the standard deviation must be positive and the sample
            // size, converted to an integer, must be at least 1.
            if (c <= 0.0 || c >= 1.0 || d <= 0.0 || e < 1)
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
            var f = a.Error;
            // The lower alpha/2 quantile of the standard normal is negative, so the result is
            // negated. For example, alpha = 0.05, sd = 2.5 and n = 50 give about 1.96 * 2.5 /
            // 7.07, or 0.693.
            double num2 = InverseNormal.NormInv(ref f, c / 2.0, 0.0, 1.0);
            a.Error = f;
            return -num2 * (d / Math.Sqrt((double)e));
        }
    }

    /// <summary>
    /// COUNTA: counts the non-empty values across all arguments.
    /// </summary>
    internal class CountNonEmpty : NumberFunction
    {
        public CountNonEmpty() : base(new string[] { "COUNTA" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            return CountNonEmptyValues(a, b.GetValues(a, 0));
        }

        public static double CountNonEmptyValues(ICalcState a, RangeReference[] b)
        {
            // When an error is already set on entry, Push is called on the state before counting.
            if (a.Error != CalcError.None)
            {
                a.Push();
            }

            if (b == null)
            {
                return 0.0;
            }

            int num = 0;
            const CriteriaTypes tokenTypes = CriteriaTypes.Number | CriteriaTypes.EmptyText | CriteriaTypes.NonEmptyText |
                CriteriaTypes.Logical | CriteriaTypes.Error | CriteriaTypes.UserDefined;
            foreach (RangeReference value in b)
            {
                // A null entry is counted as one value.
                if (value == null)
                {
                    num++;
                    continue;
                }
                // Constant operands are counted with every criteria type. References use a set
                // that covers numbers, texts, logicals, errors and user-defined values but not
                // empty cells.
                num += value.CountNonEmpty((value.Kind == OperandKind.Const) ? CriteriaTypes.All : tokenTypes);
            }

            return (double)num;
        }
    }

    /// <summary>
    /// COUNTBLANK: counts empty cells and cells holding empty text.
    /// </summary>
    internal class CountBlank : NumberFunction
    {
        public CountBlank() : base(new string[] { "COUNTBLANK" })
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Value, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            RangeReference value = b.GetValue(a, 0);
            int num = 0;
            // A value for which IsSingleCell is true is counted through CountNonEmpty with the
            // empty and empty-text criteria. Any other value adds 1 only if it is blank, empty or
            // an empty string.
            if (value.IsSingleCell)
            {
                num += value.CountNonEmpty(CriteriaTypes.Empty | CriteriaTypes.EmptyText);
            }
            else
            {
                if (value.IsBlank || value.ValueType == CellValueType2.Empty || (value.SubType == CellValueType2.Text && string.IsNullOrEmpty(value.TextValue)))
                {
                    num++;
                }
            }

            return (double)num;
        }
    }

    /// <summary>
    /// COUNT: counts the numeric values among the arguments.
    /// </summary>
    internal class CountNumbers : NumberFunction
    {
        public CountNumbers() : base(new string[] { "COUNT" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            return CountNumericValues(a, b.GetValues(a, 0));
        }

        /// <summary>
        /// Adds up the numeric values across all arguments. DevelopmentSumSquares also calls this
        /// method to check that it has any numbers to work on.
        /// </summary>
        public static double CountNumericValues(ICalcState a, RangeReference[] b)
        {
            // When an error is already set on entry, Push is called on the state before counting.
            if (a.Error != CalcError.None)
                a.Push();
            int i = 0;
            foreach (var val in b)
            {
                if (val == null)
                {
                    i++;
                    continue;
                }
                // References and values for which IsSingleCell is true are counted through
                // CountNonEmpty with the Number criterion only.
                if (val.Kind == OperandKind.Reference || val.IsSingleCell)
                {
                    i += val.CountNonEmpty(CriteriaTypes.Number);
                    continue;
                }
                var t = val.SubType;
                // A direct number or logical argument counts as one value.
                if (t == CellValueType2.Number || t == CellValueType2.Logical)
                {
                    i++;
                    continue;
                }
                if (t != CellValueType2.Text)
                    continue;
                // A direct text argument counts only when hp on the sheet returns a double for the
                // string obtained from rj.
                var str = val.rj(a);
                string s;
                if (a.Sheet.hp(str, out s) is double)
                {
                    i++;
                }
            }

            return i;
        }
    }

    /// <summary>
    /// COUNTIF: counts the cells in one reference that match one criterion.
    /// </summary>
    internal class CountIf : NumberFunction
    {
        public CountIf() : base(new string[] { "COUNTIF" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var av = b.GetValue(a, 0);
            if (a.Error != CalcError.None)
            {
                return 0.0;
            }
            // A reference with no areas gives #NULL!. Multiple areas or a value that is not a
            // reference give #VALUE!.
            if (av.AreaCount == 0)
            {
                a.Error = CalcError.Null;
                return 0.0;
            }
            if (av.AreaCount > 1 || av.Kind != OperandKind.Reference)
            {
                a.Error = CalcError.Value;
                return 0.0;
            }
            // Push is called on the state before the criterion is read.
            a.Push();
            CalcValue d = b.GetCellInfo(a, 1);
            // Outside an array context, an error in the criterion is stored on the criterion value
            // and then Push is called again. The error becomes part of the criterion instead of
            // failing the function.
            if (a.Error != CalcError.None)
            {
                if (a.IsArrayContext)
                {
                    return 0.0;
                }
                d.Error = a.Error;
                a.Push();
            }
            CompareOperator te;
            object crit;
            // Splits the criterion into a comparison operator and a comparison value, for example
            // ">5" into a greater-than test and 5.
            ValueConverter.ParseCriteria(av.SheetInfo, d, out te, out crit, av.CellInfo, false);
            CalcError ce = CalcError.None;
            int? num = null;
            // When the state is suspended, numeric equality criteria first try ToNullableIndex. If
            // that yields no value, the general counting below is used.
            if (AverageIfFunction.IsNumericCriterion(crit) && te == CompareOperator.EqualsTo && a.IsSuspended)
            {
                num = av.ToNullableIndex(crit);
            }

            if (num == null)
            {
                num = av.CountNonEmpty(ref ce, te, crit);
            }
            // An error raised while counting is copied to the state, but the count is still
            // returned.
            if (ce != CalcError.None)
            {
                a.Error = ce;
            }
            return num.Value;
        }
    }

    /// <summary>
    /// COUNTIFS: counts cells that satisfy every range and criterion pair.
    /// </summary>
    internal class CountIfs : NumberFunction
    {
        public CountIfs() : base(new string[] { "COUNTIFS" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value, ExpectedValueTypes.Element });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Arguments must come in range and criterion pairs. A single pair is delegated to
            // CountIf.
            if (b.Depth % 2 != 0)
            {
                a.Error = CalcError.Value;
                return 0.0;
            }
            if (b.Depth == 2)
            {
                var countIFFunctionDef = new CountIf();
                return countIFFunctionDef.EvaluateNumber(a, b);
            }
            int num = 0;

            List<RangeReference> crits = new List<RangeReference>();
            for (int i = 0; i < b.Depth; i++)
            {
                RangeReference crit = null;
                // Odd positions are criteria, and each is wrapped in a CellRange4 holding its
                // value so all pairs can go to CriteriaBuilder as references.
                if (i % 2 != 0)
                {
                    crit = new CellRange4(a.Options, true);
                    crit.OnSetValue(b.GetCellInfo(a, i));
                }
                else
                {
                    crit = b.GetValue(a, i);
                }

                if (a.Error != CalcError.None)
                {
                    // Outside an array context, an error in a criterion becomes an error-valued
                    // criterion. An error in a range ends evaluation with 0.
                    if (i % 2 != 0)
                    {
                        if (a.IsArrayContext)
                        {
                            return 0.0;
                        }

                        CellRange4 reference = new CellRange4(b.Settings, true);
                        reference.OnSetError(a.Error);
                        a.Push();
                        crit = reference;
                    }
                    else
                    {
                        return 0.0;
                    }
                }
                crits.Add(crit);
            }

            CriteriaBuilder.BuildCriteria(crits.ToArray(), a, out _, out var references2s, out var rangeU2s, out var objArray2s);

            int num7 = references2s[0].RowCount;
            int num8 = references2s[0].ColumnCount;
            // Every range with an AreaCount other than 1 must have the same shape as the first
            // range, or the result is #VALUE!.
            for (int j = 0; j < references2s.Length; j++)
            {
                if (references2s[j].AreaCount != 1 && (references2s[j].RowCount != num7 || references2s[j].ColumnCount != num8))
                {
                    a.Error = CalcError.Value;
                    return 0.0;
                }
            }
            CalcError ce = CalcError.None;
            // Starts from a rectangle the size of the first range, and each criterion in turn
            // narrows it through Coerce.
            CalcOperand listU = new CalcOperand();
            listU.o(new CellRange5(0, 0, num7, num8));
            for (int k = 0; k < references2s.Length; k++)
            {
                references2s[k].ShiftReferences(a.Sheet.Name, ref ce);
                listU = references2s[k].Coerce(listU, a.IsSuspended, rangeU2s[k], objArray2s[k]);
            }

            // The count is the sum over the runs left after all criteria: for each run, the c
            // values of its e entries are totalled and multiplied by its d.
            foreach (CellRun singleCellCalcRecord in listU)
            {
                int singleCellCalcRecordCount = 0;
                foreach (IndexSpan group in singleCellCalcRecord.e)
                {
                    singleCellCalcRecordCount += group.c;
                }
                num += singleCellCalcRecordCount * singleCellCalcRecord.d;
            }
            return (double)num;
        }
    }

    /// <summary>
    /// COVAR and COVARIANCE.P: the population covariance of paired numeric values, dividing by n.
    /// </summary>
    internal class Covariance : NumberFunction
    {
        public Covariance() : base(new string[] { "COVAR", "COVARIANCE.P" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
            this.AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            RangeReference reference = b.GetValue(a, 0);
            RangeReference reference2 = b.GetValue(a, 1);
            int num = 0;
            double num2;
            double num3;
            double num4 = 0.0;
            double num5 = 0.0;
            double num6 = 0.0;
            if (reference == null || reference2 == null)
            {
                a.Error = CalcError.Value;
                return 0.0;
            }
            // An error value carried by either argument becomes the function's error.
            if (reference.SubType == CellValueType2.Error)
            {
                a.Error = reference.ErrorValue;
                return 0.0;
            }
            if (reference2.SubType == CellValueType2.Error)
            {
                a.Error = reference2.ErrorValue;
                return 0.0;
            }
            // CovarianceSampleFunction.CheckPairArguments validates the pair. Any error it sets on
            // the state ends evaluation with 0.
            CovarianceSampleFunction.CheckPairArguments(reference, reference2, a);
            if (a.Error != CalcError.None)
            {
                return 0.0;
            }
            if (reference.IsSingleCell)
            {
                reference.Prepare();
                reference2.Prepare();
                // Only positions where both values are numbers contribute. An error value met
                // before such a pair ends evaluation.
                while (reference.IsEmpty() && reference2.IsEmpty())
                {
                    var fir = reference.GetValue();
                    var sec = reference2.GetValue();
                    if (fir.RawKind == CellValueType2.Number && sec.RawKind == CellValueType2.Number)
                    {
                        num4 += fir.Number;
                        num5 += sec.Number;
                        num++;
                        continue;
                    }
                    if (fir.RawKind == CellValueType2.Error)
                    {
                        a.Error = fir.Error;
                        return 0.0;
                    }
                    if (sec.RawKind == CellValueType2.Error)
                    {
                        a.Error = sec.Error;
                        return 0.0;
                    }
                }
            }
            else
            {
                // Otherwise each argument is converted to one number and contributes a single
                // pair.
                var err = a.Error;
                if (!MathHelpers.TryGetDoubleArgument(ref err, reference, out double item) || !MathHelpers.TryGetDoubleArgument(ref err, reference2, out double item2))
                {
                    a.Error = err;
                    return 0.0;
                }
                a.Error = err;

                num4 += item;
                num5 += item2;
                ++num;
            }

            // With no numeric pairs there is no mean to compute, so the result is #DIV/0!.
            if (num == 0)
            {
                a.Error = CalcError.Div0;
                return 0.0;
            }

            num2 = num4 / (double)num;
            num3 = num5 / (double)num;
            // The second pass sums the cross deviations. For example, x = {1, 2, 3} and y = {2, 4,
            // 6} give 4 / 3, about 1.333.
            if (reference.IsSingleCell)
            {
                reference.Prepare();
                reference2.Prepare();
                while (reference.IsEmpty() && reference2.IsEmpty())
                {
                    var fir = reference.GetValue();
                    var sec = reference2.GetValue();
                    if (fir.RawKind == CellValueType2.Number && sec.RawKind == CellValueType2.Number)
                    {
                        num6 += (fir.Number - num2) * (sec.Number - num3);
                    }
                }
            }
            else
            {
                var err = a.Error;
                if (!MathHelpers.TryGetDoubleArgument(ref err, reference, out double item) || !MathHelpers.TryGetDoubleArgument(ref err, reference2, out double item2))
                {
                    a.Error = err;
                    return 0.0;
                }
                a.Error = err;

                num6 += (item - num2) * (item2 - num3);
            }

            return num6 / (double)num;
        }
    }

    /// <summary>
    /// CRITBINOM: the smallest number of successes whose cumulative binomial probability reaches
    /// the criterion alpha.
    /// </summary>
    internal class CriticalBinomial : NumberFunction
    {
        public CriticalBinomial() : base(new string[] { "CRITBINOM" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double d = b.GetNumber(a, 1);
            double f = b.GetNumber(a, 2);
            // Trials must be non-negative, the probability must lie in [0, 1] and alpha must lie
            // strictly between 0 and 1. The trial count is used as given, without integer
            // conversion.
            if (c < 0.0 || d < 0.0 || d > 1.0 || f <= 0.0 || f >= 1.0)
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
            double num = 1.0 - d;
            double num2 = Math.Pow(num, c);
            // When (1-p)^n underflows to 0, the search runs downward from n successes, starting
            // from p^n. If both powers underflow, the result is #NUM.
            if (num2 == 0.0)
            {
                num2 = Math.Pow(d, c);
                if (num2 == 0.0)
                {
                    a.Error = CalcError.Num;
                    return 0.0;
                }
                else
                {
                    // num3 starts as the probability of fewer than n successes. Each step removes
                    // the next lower term until the remaining probability drops below alpha, and n
                    // - i is then returned.
                    double num3 = 1.0 - num2;
                    int i;
                    for (i = 0; i < c; i++)
                    {
                        if (num3 < f)
                        {
                            break;
                        }

                        num2 *= (double)(c - i) / (double)(i + 1) * num / d;
                        num3 -= num2;
                    }
                    double result = c - (double)i;
                    return result;
                }
            }
            else
            {
                double num3 = num2;
                int i = 0;
                // Forward search: starts from P(0) and adds terms until the cumulative probability
                // reaches alpha. For example, n = 6, p = 0.5 and alpha = 0.75 accumulate 0.016,
                // 0.109, 0.344, 0.656 and 0.891, which returns 4.
                while (i < c && num3 < f)
                {
                    num2 *= (double)(c - i) / (double)(i + 1) * d / num;
                    num3 += num2;
                    i++;
                }
                double result = (double)i;
                return result;
            }
        }
    }

    /// <summary>
    /// DEVSQ: the sum of squared deviations of the numeric arguments from their mean.
    /// </summary>
    internal class DevelopmentSumSquares : NumberFunction
    {
        public DevelopmentSumSquares() : base(new string[] { "DEVSQ" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            IEvaluationContext argumentList = b.Nest(0);
            // At least one argument is required, or an ArgumentException is thrown.
            if (argumentList == null || argumentList.Depth < 1)
            {
                throw new ArgumentException("trials");
            }

            RangeReference[] array = b.GetValues(a, 0);
            if (a.Error != CalcError.None)
            {
                return 0.0;
            }
            // With no numeric values at all the result is #NUM, which also rules out dividing by
            // zero when the mean is computed.
            if (CountNumbers.CountNumericValues(a, array) == 0)
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
            double num2;
            double num = 0.0;
            double num3 = 0.0;
            int num4 = 0;
            for (int j = 0; j < argumentList.Depth; j++)
            {
                RangeReference value = argumentList.GetValue(a, j);
                if (value != null)
                {
                    // Values for which IsSingleCell is true are read item by item, adding numbers
                    // and ending evaluation on an error value. A reference value is used only if
                    // it is a number, and any other value is converted to a number.
                    if (value.IsSingleCell)
                    {
                        value.Prepare();
                        while (value.IsEmpty())
                        {
                            if (value.SubType == CellValueType2.Number)
                            {
                                num += value.NumberValue;
                                num4++;
                            }
                            else if (value.SubType == CellValueType2.Error)
                            {
                                a.Error = value.ErrorValue;
                                return 0.0;
                            }
                        }
                    }
                    else if (value.Kind == OperandKind.Reference)
                    {
                        if (value.SubType == CellValueType2.Number)
                        {
                            num += value.NumberValue;
                            num4++;
                        }
                    }
                    else
                    {
                        var err = a.Error;
                        if (!MathHelpers.TryGetDoubleArgument(ref err, value, out num2))
                        {
                            a.Error = err;
                            return 0.0;
                        }
                        a.Error = err;
                        num += num2;
                        num4++;
                    }
                }
            }
            // The second pass reuses the same classification to add the squared deviations. For
            // example, 2, 4 and 6 have mean 4 and give 4 + 0 + 4 = 8.
            num2 = num / (double)num4;

            for (int k = 0; k < argumentList.Depth; k++)
            {
                RangeReference value2 = argumentList.GetValue(a, k);
                if (value2 != null)
                {
                    if (value2.IsSingleCell)
                    {
                        value2.Prepare();
                        while (value2.IsEmpty())
                        {
                            if (value2.SubType == CellValueType2.Number)
                            {
                                num3 += (value2.NumberValue - num2) * (value2.NumberValue - num2);
                            }
                        }
                    }
                    else if (value2.Kind == OperandKind.Reference)
                    {
                        if (value2.SubType == CellValueType2.Number)
                        {
                            num3 += (value2.NumberValue - num2) * (value2.NumberValue - num2);
                        }
                    }
                    else
                    {
                        var err = a.Error;
                        if (!MathHelpers.TryGetDoubleArgument(ref err, value2, out var value3))
                        {
                            a.Error = err;
                            return 0.0;
                        }
                        a.Error = err;

                        num3 += (value3 - num2) * (value3 - num2);
                    }
                }
            }
            return num3;
        }
    }

    /// <summary>
    /// EXPONDIST and EXPON.DIST: the exponential density or cumulative probability with rate
    /// lambda.
    /// </summary>
    internal class ExponentialDistribution : NumberFunction
    {
        public ExponentialDistribution() : base(new string[] { "EXPONDIST", "EXPON.DIST" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Logical) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double c = b.GetNumber(a, 0);
            double num = b.GetNumber(a, 1);
            bool flag = b.GetFlag(a, 2);
            // x must be non-negative and the rate positive.
            if (c < 0.0 || num <= 0.0)
            {
                a.Error = CalcError.Num;
                return 0.0;
            }
            // For example, lambda = 2 and x = 0.5 give exp(-1) = 0.368, so the density is 0.736
            // and the cumulative probability is 0.632.
            double num2 = Math.Exp(-num * c);
            if (!flag)
            {
                return num * num2;
            }
            return 1.0 - num2;
        }
    }

    /// <summary>
    /// FDIST and F.DIST.RT: the right-tail probability of the F distribution.
    /// </summary>
    internal class FDistribution : NumberFunction
    {
        public FDistribution() : base(new string[] { "FDIST", "F.DIST.RT" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState ec, IEvaluationContext al)
        {
            double x = al.GetNumber(ec, 0);
            double degreesFreedom1 = al.GetNumber(ec, 1);
            double degreesFreedom2 = al.GetNumber(ec, 2);
            var bn = ec.Error;
            var result = RightTailProbability(ref bn, x, degreesFreedom1, degreesFreedom2);
            ec.Error = bn;
            return result;
        }

        /// <summary>
        /// Maps x through d1*x/(d1*x + d2) and evaluates the regularized incomplete beta with
        /// shapes d1/2 and d2/2. The right tail is its complement, and an error already in err is
        /// kept.
        /// </summary>
        public static double RightTailProbability(ref CalcError err, double x, double degreesFreedom1, double degreesFreedom2)
        {
            // Both degrees of freedom must lie in [1, 10^10) and x must not be negative.
            if (x < 0.0 || degreesFreedom1 < 1.0 || degreesFreedom1 >= Math.Pow(10.0, 10.0) || degreesFreedom2 < 1.0 || degreesFreedom2 >= Math.Pow(10.0, 10.0))
            {
                if (err == CalcError.None)
                {
                    err = CalcError.Num;
                }
                return 0.0;
            }
            // The degrees of freedom are converted to integers through NumberConverter, which
            // reports failures through err.
            degreesFreedom1 = NumberConverter.ToIntOrRefError(degreesFreedom1, ref err);
            degreesFreedom2 = NumberConverter.ToIntOrRefError(degreesFreedom2, ref err);
            // For example, d1 = d2 = 2 and x = 1 give val = 0.5. The beta(1, 1) CDF there is 0.5,
            // so the right tail is 0.5.
            double val = degreesFreedom1 * x / (degreesFreedom1 * x + degreesFreedom2);
            double a = 0.5 * degreesFreedom1;
            double b = 0.5 * degreesFreedom2;
            double num = MathHelper.BetaCdf(ref err, val, a, b, 0.0, 1.0);
            return 1.0 - num;
        }
    }
}
