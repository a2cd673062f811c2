/*
 * Finds the x at which the cumulative gamma distribution with shape alpha and scale beta reaches a
 * given probability. GammaInverseValue works on the chi-square scale with 2·alpha degrees of
 * freedom. It picks a starting value by one of three rules, then refines it with up to 20
 * corrected Newton-type steps that call GammaDistribution.GammaCdf with unit scale, and returns
 * 0.5·beta·chi. Errors follow the same rule as in GammaCdf: an error is set only when none is
 * already held.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class GammaInverse : NumberFunction
    {
        public GammaInverse() : base(new string[]{"GAMMAINV", "GAMMA.INV"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number)});
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double p = args.GetNumber(context, 0);
            double alpha = args.GetNumber(context, 1);
            double beta = args.GetNumber(context, 2);
            CalcError calcError = context.Error;
            double result = GammaInverse.GammaInverseValue(ref calcError, p, alpha, beta);
            context.Error = calcError;
            return result;
        }
        
        public static double GammaInverseValue(ref CalcError error, double probability, double alpha, double beta)
        {
            double k4_67 = 4.67;
            double k6_66 = 6.66;
            double k6_73 = 6.73;
            double k13_32 = 13.32;
            double k60 = 60.0;
            double k70 = 70.0;
            double k84 = 84.0;
            double k105 = 105.0;
            double k120 = 120.0;
            double k127 = 127.0;
            double k140 = 140.0;
            double k1175 = 1175.0;
            double k210 = 210.0;
            double k252 = 252.0;
            double k2264 = 2264.0;
            double k294 = 294.0;
            double k346 = 346.0;
            double k420 = 420.0;
            double k462 = 462.0;
            double k606 = 606.0;
            double k672 = 672.0;
            double k707 = 707.0;
            double k735 = 735.0;
            double k889 = 889.0;
            double k932 = 932.0;
            double k966 = 966.0;
            double k1141 = 1141.0;
            double k1182 = 1182.0;
            double k1278 = 1278.0;
            double k1740 = 1740.0;
            double k2520 = 2520.0;
            double k5040 = 5040.0;
            double minChi = 5E-07;
            double initialTolerance = 0.01;
            double tolerance = 5E-07;
            double maxIterations = 20.0;
            double minProbability = 2E-06;
            double maxProbability = 0.999998;
            CalcError innerError = CalcError.None;
            // probability must be in [0, 1), and alpha and beta must be positive, otherwise #NUM!.
            if (probability < 0.0 || probability >= 1.0 || alpha <= 0.0 || beta <= 0.0)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Num;
                }
                return 0.0;
            }
            // Probabilities below 2e-6 give 0, and probabilities above 0.999998 give
            // double.MaxValue, both without iterating.
            if (probability < minProbability)
            {
                return 0.0;
            }
            if (probability > maxProbability)
            {
                return double.MaxValue;
            }
            double twoAlpha = 2.0 * alpha;
            double alphaMinusOne = alpha - 1.0;
            double value = LogGamma.LogGammaValue(ref innerError, alpha);
            if (innerError != CalcError.None)
            {
                error = innerError;
                return 0.0;
            }
            double logGamma = value;
            double chi;
            // Small-probability start: when 2·alpha < -1.24·ln p, chi =
            // (p·alpha·2^alpha·Γ(alpha))^(1/alpha), where 0.6931… is ln 2. A start below 5e-7
            // returns NaN.
            if (twoAlpha < -1.24 * System.Math.Log(probability))
            {
                chi = System.Math.Pow(probability * alpha * System.Math.Exp(value + alpha * 0.69314718055994529), 1.0 / alpha);
                if (chi < minChi)
                {
                    return double.NaN;
                }
            }
            else if (twoAlpha > 0.32)
            {
                // When 2·alpha is above 0.32, the start uses a cube-root normal approximation with
                // z = NormInv(p): chi = 2a·(z·√r + 1 - r)^3, where r = 0.222222/(2a).
                value = InverseNormal.NormInv(ref innerError, probability, 0.0, 1.0);
                if (innerError != CalcError.None)
                {
                    error = innerError;
                    return 0.0;
                }
                double ratio = 0.222222 / twoAlpha;
                chi = twoAlpha * System.Math.Pow(value * System.Math.Sqrt(ratio) + 1.0 - ratio, 3.0);
                // If that start lies beyond 2.2·2a + 6, it is replaced by an upper-tail estimate
                // built from ln(1 - p), ln(chi/2) and ln Γ(alpha).
                if (chi > 2.2 * twoAlpha + 6.0)
                {
                    chi = -2.0 * (System.Math.Log(1.0 - probability) - alphaMinusOne * System.Math.Log(0.5 * chi) + logGamma);
                }
            }
            else
            {
                // For small alpha, the start comes from a Newton iteration from 0.4 on a rational
                // approximation, stopped once the relative change is at most 1%.
                chi = 0.4;
                double logTerm = System.Math.Log(1.0 - probability) + logGamma + alphaMinusOne * 0.69314718055994529;
                double previousChi;
                do
                {
                    previousChi = chi;
                    double first = 1.0 + chi * (k4_67 + chi);
                    double second = chi * (k6_73 + chi * (k6_66 + chi));
                    double derivative = -0.5 + (k4_67 + 2.0 * chi) / first - (k6_73 + chi * (k13_32 + 3.0 * chi)) / second;
                    chi -= (1.0 - System.Math.Exp(logTerm + 0.5 * chi) * second / first) / derivative;
                }
                while (System.Math.Abs(previousChi / chi - 1.0) > initialTolerance);
            }
            // Each refinement step is (p - P(chi/2)) divided by the chi-square density at chi. The
            // exponent below is ln(2^alpha·Γ(alpha)) + chi/2 - (alpha-1)·ln chi, which is minus
            // the log of that density.
            for (int i = 1; i <= maxIterations; i++)
            {
                double lastChi = chi;
                double halfChi = 0.5 * chi;
                value = GammaDistribution.GammaCdf(ref innerError, halfChi, alpha, 1.0, true);
                if (innerError != CalcError.None)
                {
                    error = innerError;
                    return 0.0;
                }
                double difference = probability - value;
                double step = difference * System.Math.Exp(alpha * 0.69314718055994529 + logGamma + halfChi - alphaMinusOne * System.Math.Log(chi));
                double stepRatio = step / chi;
                double term = 0.5 * step - stepRatio * alphaMinusOne;
                // s1 to s6 are the polynomial coefficients of a higher-order correction in step
                // and step/chi, so each pass moves further than a plain Newton step would.
                double s1 = (k210 + term * (k140 + term * (k105 + term * (k84 + term * (k70 + k60 * term))))) / k420;
                double s2 = (k420 + term * (k735 + term * (k966 + term * (k1141 + k1278 * term)))) / k2520;
                double s3 = (k210 + term * (k462 + term * (k707 + k932 * term))) / k2520;
                double s4 = (k252 + term * (k672 + k1182 * term) + alphaMinusOne * (k294 + term * (k889 + k1740 * term))) / k5040;
                double s5 = (k84 + k2264 * term + alphaMinusOne * (k1175 + k606 * term)) / k2520;
                double s6 = (k120 + alphaMinusOne * (k346 + k127 * alphaMinusOne)) / k5040;
                chi += step * (1.0 + 0.5 * step * s1 - stepRatio * alphaMinusOne * (s1 - stepRatio * (s2 - stepRatio * (s3 - stepRatio * (s4 - stepRatio * (s5 - stepRatio * s6))))));
                // The loop stops once the relative change is at most 5e-7. After 20 passes the
                // latest chi is returned either way.
                if (System.Math.Abs(lastChi / chi - 1.0) <= tolerance)
                {
                    // chi/2 is the quantile of the standard gamma, and multiplying by beta
                    // restores the scale.
                    return 0.5 * beta * chi;
                }
            }
            return 0.5 * beta * chi;
        }
    }
}
