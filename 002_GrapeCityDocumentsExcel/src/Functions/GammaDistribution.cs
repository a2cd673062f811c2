/*
 * Evaluates the gamma distribution's density or cumulative probability for shape alpha and scale
 * beta. The static GammaCdf does the work and is also called by GammaInverse with beta = 1. It
 * reports problems through a ref error that it sets only when no error is already held, so an
 * earlier error wins. The density is computed directly. The cumulative value uses a normal
 * approximation for very large alpha, a power series for small x, and a continued fraction for the
 * upper tail otherwise.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class GammaDistribution : NumberFunction
    {
        public GammaDistribution() : base(new string[]{"GAMMADIST", "GAMMA.DIST"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Logical)});
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double x = args.GetNumber(context, 0);
            double alpha = args.GetNumber(context, 1);
            double beta = args.GetNumber(context, 2);
            bool cumulative = args.GetFlag(context, 3);
            CalcError calcError = context.Error;
            double result = GammaDistribution.GammaCdf(ref calcError, x, alpha, beta, cumulative);
            context.Error = calcError;
            return result;
        }
        
        public static double GammaCdf(ref CalcError error, double x, double alpha, double beta, bool cumulative)
        {
            // x must be non-negative and both alpha and beta positive, otherwise #NUM! and 0.
            if (x < 0.0 || alpha <= 0.0 || beta <= 0.0)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Num;
                }
                return 0.0;
            }
            CalcError innerError = CalcError.None;
            if (!cumulative)
            {
                // If beta^alpha overflows to infinity or is NaN, the result is #DIV/0! rather than
                // a density.
                double scale = System.Math.Pow(beta, alpha);
                if (double.IsNaN(scale) || double.IsInfinity(scale))
                {
                    if (error == CalcError.None)
                    {
                        error = CalcError.Div0;
                    }
                    return 0.0;
                }
                // The density is x^(alpha-1)·e^(-x/beta) / (beta^alpha·Γ(alpha)). For alpha = 1,
                // beta = 2 and x = 2 this is e^-1/2 ≈ 0.184.
                double factor = 1.0 / (scale * MathHelper.GammaValue(alpha));
                double power = System.Math.Pow(x, alpha - 1.0);
                double expTerm = System.Math.Exp(-(x / beta));
                double density = power * expTerm;
                return factor * density;
            }
            double oneThird = 0.3333333333333333;
            double largeX = 1E+08;
            double overflow = 1E+37;
            double largeAlpha = 1000.0;
            double underflow = -88.0;
            // The cumulative branch works on x/beta, which is the standard gamma variable with
            // unit scale.
            x /= beta;
            if (x < 0.0)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Num;
                }
                return 0.0;
            }
            // For alpha above 1000, a cube-root transform of x/alpha is treated as a standard
            // normal variate, and its normal CDF is returned.
            if (alpha > largeAlpha)
            {
                double z = System.Math.Sqrt(alpha) * 3.0 * (System.Math.Pow(x / alpha, oneThird) + 1.0 / (alpha * 9.0) - 1.0);
                double normal = NormalDistribution.NormDist(ref innerError, z, 0.0, 1.0, true);
                if (innerError != CalcError.None)
                {
                    error = innerError;
                    return 0.0;
                }
                return normal;
            }
            // For x/beta above 10^8 the probability is taken as exactly 1.
            if (x > largeX)
            {
                return 1.0;
            }
            double logValue;
            double term;
            double result;
            double shape;
            // This branch sums a lower-tail series, P = x^alpha·e^(-x)/Γ(alpha+1) · Σ
            // x^n/((alpha+1)…(alpha+n)), until a term drops to machine epsilon. Working in logs
            // keeps the prefactor from overflowing. With x = alpha = 1 the sum is e - 1, and the
            // result is e^-1·(e - 1) ≈ 0.632.
            if (x <= 1.0 || x < alpha)
            {
                double logGamma = LogGamma.LogGammaValue(ref innerError, alpha + 1.0);
                if (innerError != CalcError.None)
                {
                    error = innerError;
                    return 0.0;
                }
                logValue = alpha * System.Math.Log(x) - x - logGamma;
                term = 1.0;
                result = 1.0;
                shape = alpha;
                do
                {
                    shape++;
                    term = term * x / shape;
                    result += term;
                }
                while (term > 2.220446049250313E-16);
                logValue += System.Math.Log(result);
                result = 0.0;
                // A log value below -88 is treated as underflow and gives 0.
                if (logValue >= underflow)
                {
                    result = System.Math.Exp(logValue);
                }
            }
            else
            {
                // Otherwise the upper tail Q is computed by a continued fraction, and 1 - Q is
                // returned.
                double logGamma = LogGamma.LogGammaValue(ref innerError, alpha);
                if (innerError != CalcError.None)
                {
                    error = innerError;
                    return 0.0;
                }
                logValue = alpha * System.Math.Log(x) - x - logGamma;
                shape = 1.0 - alpha;
                double sum = shape + x + 1.0;
                term = 0.0;
                double previousNumerator = 1.0;
                double previousDenominator = x;
                double numerator = x + 1.0;
                double denominator = x * sum;
                result = numerator / denominator;
                // Each pass forms the next convergent's numerator and denominator from the
                // previous two. The loop ends when successive ratios differ by no more than the
                // smaller of machine epsilon and epsilon times the ratio.
                while (true)
                {
                    shape++;
                    sum += 2.0;
                    term++;
                    double product = shape * term;
                    double nextNumerator = sum * numerator - product * previousNumerator;
                    double nextDenominator = sum * denominator - product * previousDenominator;
                    if (System.Math.Abs(nextDenominator) > 0.0)
                    {
                        double ratio = nextNumerator / nextDenominator;
                        if (System.Math.Abs(result - ratio) <= System.Math.Min(2.220446049250313E-16, 2.220446049250313E-16 * ratio))
                        {
                            break;
                        }
                        result = ratio;
                    }
                    previousNumerator = numerator;
                    previousDenominator = denominator;
                    numerator = nextNumerator;
                    denominator = nextDenominator;
                    // Once the numerator reaches 10^37, all four terms are divided by 10^37. This
                    // leaves the ratios unchanged and keeps the values within double range.
                    if (System.Math.Abs(nextNumerator) >= overflow)
                    {
                        previousNumerator /= overflow;
                        previousDenominator /= overflow;
                        numerator /= overflow;
                        denominator /= overflow;
                    }
                }
                logValue += System.Math.Log(result);
                result = 1.0;
                // If the log of Q falls below -88, Q is treated as 0 and the result stays 1.
                if (logValue >= underflow)
                {
                    result = 1.0 - System.Math.Exp(logValue);
                }
            }
            return result;
        }
    }
}
