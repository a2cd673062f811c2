/*
 * Computes POISSON and POISSON.DIST for an integer count x and mean l. It returns either the
 * probability of exactly x events or, when cumulative, the sum of those probabilities from 0 to x.
 * Each term is formed in log space as exp(-l + x ln l - ln x!), so neither l^x nor x! is built
 * directly.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class PoissonFunction : NumberFunction
    {
        public PoissonFunction() : base(new[] { "POISSON", "POISSON.DIST" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Logical)
            });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            double l = b.GetNumber(a, 1);
            bool cumulative = b.GetFlag(a, 2);
            double result = 0d;

            // x is made an integer through NumberConverter.ToIntOrSetError before the sign checks;
            // a negative x or l gives #NUM!.
            x = NumberConverter.ToIntOrSetError(x, a, CalcError.Num);
            if (x < 0 || l < 0)
            {
                a.Error = CalcError.Num;
                return 0d;
            }

            if (cumulative)
            {
                if (l == 0)
                {
                    // If l is 0, sum of all results equals to 1.
                    return 1d;
                }

                double lnl = System.Math.Log(l);
                double sum = 0d;
                // sum carries ln i! from one term to the next by adding ln i from i = 2 on, so
                // each term costs one logarithm.
                for (int i = 0; i <= x; i++)
                {
                    if (i >= 2)
                    {
                        sum += System.Math.Log(i);
                    }
                    var temporary = -l + (i * lnl) - sum;

                    result += System.Math.Exp(temporary);
                }
            }
            else
            {
                // With l = 0, only x = 0 has probability, giving 1; any other x gives 0, and
                // Log(0) is never reached.
                if (x == 0 && l == 0)
                    result = 1;
                else
                {
                    if (l == 0)
                        result = 0;
                    else
                    {
                        // For x = 2 and l = 1, this is exp(-1 + 0 - ln 2), about 0.1839.
                        var temporary = -l + (x * System.Math.Log(l)) - LogFactorial((int)x);
                        result = System.Math.Exp(temporary);
                    }
                }
            }

            return result;
        }

        private static double LogFactorial(int x)
        {
            if (x <= 1)
                return 0;

            double sum = 0d;

            for (int i = 2; i <= x; i++)
            {
                sum += System.Math.Log(i);
            }

            return sum;
        }
    }
}
