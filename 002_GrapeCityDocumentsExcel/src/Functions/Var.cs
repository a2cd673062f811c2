/*
 * Implements worksheet statistical functions as subclasses of FunctionBase2, plus one
 * array-returning ArrayFunctionBase subclass: population variance, z-tests, Weibull, beta and
 * binomial inverses, chi-square, F, lognormal, hypergeometric, negative binomial and normal
 * distributions, sample covariance, multi-mode and exclusive percentile. Each constructor
 * registers one or more function names and declares its argument specs. Each evaluation override
 * reads its arguments from the ArgumentList through the EvalContext and checks their ranges; it
 * reports a failure by setting ec.Error and returning 0 or null. Many helper calls take a
 * CalcError by ref: the code copies ec.Error into a local, passes it, and writes it back, so the
 * context and the helper share one error slot. Ranges are walked with ResetLocation followed by
 * IterateNext or IterateNextNumber, and the reset must come first so each pass starts at the first
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable

namespace GrapeCity.Documents.Excel.Functions
{
    // The functions here name an evaluated argument Operand, its values CellValue and their kinds
    // CellValueType (another version's names): in this engine they are RangeReference, CalcValue
    // and CellValueType2.
    using Operand = GrapeCity.Documents.Excel.RangeReference;
    using CellValue = GrapeCity.Documents.Excel.CalcValue;
    using CellValueType = GrapeCity.Documents.Excel.CellValueType2;

    #region VarPA
    /// <summary>
    /// Computes a population variance over any number of arguments, in which logical values count
    /// as 1 or 0 and text counts as 0.
    /// </summary>
    internal class VarpaFunction : FunctionBase2
    {
        public VarpaFunction() : base(new[] { "VARPA" })
        {
            // Accepts any number of value arguments; each is evaluated separately through the list
            // ArgHelper.Operands returns.
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
        }
        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            ArgumentList opIndexer = ArgHelper.Operands(oc, 0);
            // With no arguments the function throws rather than setting a calc error.
            if (opIndexer == null || opIndexer.Count < 1)
            {
                throw new ArgumentException("values");
            }
            // Running totals for a one-pass variance: sum of values, sum of squares, and count of
            // contributing items.
            double sum = 0;
            double sqSum = 0;
            double count = 0;

            for (var i = 0; i < opIndexer.Count; i++)
            {
                Operand op = opIndexer.Operand(ec, i);
                // A constant argument contributes one number; if it can't be converted, evaluation
                // ends at once with 0.
                if (op.Kind == OperandKind.Const)
                {
                    double val;
                    // TryGetNumberChecked updates a local copy of the error, which is written back
                    // to the context only on success.
                    var error = ec.Error;
                    if (!op.TryGetNumberChecked(ref error, out val))
                    {
                        return 0;
                    }
                    ec.Error = error;
                    sum += val;
                    sqSum += val * val;
                    count++;
                }
                else
                {
                    // The reset before iterating makes the walk start at the first cell even if
                    // the operand was walked before.
                    op.ResetLocation();
                    while (op.IterateNext())
                    {
                        CellValue term = op.CurrentTerm();
                        if (term.Kind == CellValueType.Number)
                        {
                            sum += term.NumberValue;
                            sqSum += term.NumberValue * term.NumberValue;
                            count++;
                        }
                        else if (term.Kind == CellValueType.Logical)
                        {
                            // Logical true adds 1 and false adds 0 to both sums, and each counts
                            // as one item.
                            double logical = term.LogicalValue ? 1 : 0;
                            sum += logical;
                            sqSum += logical * logical;
                            count++;
                        }
                        else if (term.Kind == CellValueType.Text)
                        {
                            // Text adds nothing to the sums but increases count, so it acts as a
                            // zero; for example, values 2 and "a" give sum 2, sqSum 4 and count 2,
                            // so the variance is (2·4 − 2²)/2² = 1.
                            count++;

                        }
                        else if (term.Kind == CellValueType.Error)
                        {
                            // The first error cell stops the walk and becomes the result's error;
                            // kinds not handled here, such as empty cells, are skipped entirely.
                            ec.Error = term.ErrorValue;
                            return 0;
                        }
                    }
                }
            }
            // Reached only when nothing contributed, for example a range of empty cells.
            if (count <= 0)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            // Population variance as (n·Σx² − (Σx)²)/n²; for 1, 2, 3 this is (3·14 − 36)/9 ≈
            // 0.667. Math.Max clamps a slightly negative result from rounding to 0.
            return Math.Max(0, (((count * sqSum) - (sum * sum)) / (count * count)));
        }
    }
    #endregion

    #region VarP
    /// <summary>
    /// Population variance computed by MathHelper.ComputeVarP over all arguments.
    /// </summary>
    internal class VarpFunction : FunctionBase2
    {
        public VarpFunction() : base(new[] { "VARP" })
        {
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            // The error is captured before the operands are built and passed to ComputeVarP, whose
            // outcome is then written back to ec.Error.
            CalcError error = ec.Error;
            Operand[] operands = ArgHelper.OperandsWithCase(ec, oc, 0);
            // OperandsWithCase can set ec.Error itself; in that case no variance is computed.
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            double result = MathHelper.ComputeVarP(ref error, operands, true, true);
            ec.Error = error;
            return result;
        }
    }
    #endregion

    #region ZTest
    /// <summary>
    /// One-tailed z-test with the standard deviation estimated from the sample. It registers the
    /// same names as ZTestWithSigmaFunction and differs from it by taking two required arguments
    /// instead of three.
    /// </summary>
    internal class ZTestOneTailFunction : FunctionBase2
    {
        public ZTestOneTailFunction() : base(new[] { "ZTEST", "Z.TEST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            // The first argument is the data and the second is the hypothesised mean x.
            Operand array = oc.Operand(ec, 0);
            var x = oc.FloatValue(ec, 1);
            // Data with no values at all yields #DIV/0!.
            if (!ArgChecker.HasValues(new Operand[] { array }))
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            // An error anywhere in the data, as GetError reports it, becomes the result's error.
            ec.Error = array.GetError(true);
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            double sum = 0;
            double sqSum = 0;
            int count = 0;
            // Ranges and arrays contribute only the items IterateNextNumber yields; a single value
            // must convert to a number, or the result is #VALUE!.
            if (array.IsIterative)
            {
                array.ResetLocation();
                double value;
                while (array.IterateNextNumber(out value))
                {
                    sum += value;
                    sqSum += value * value;
                    count++;
                }
            }
            else
            {
                double val;
                var error = ec.Error;
                if (!array.TryGetNumberChecked(ref error, out val))
                {
                    ec.Error = CalcError.Value;
                    return 0;
                }
                ec.Error = error;
                sum += val;
                sqSum += val * val;
                count++;
            }
            // A single item leaves zero degrees of freedom for the sample deviation, hence
            // #DIV/0!.
            if (count == 0)
            {
                ec.Error = CalcError.NA;
                return 0;
            }
            if (count == 1)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            var mean = sum / count;
            // Sample standard deviation as sqrt((n·Σx² − (Σx)²)/(n(n−1))); for 1, 2, 3 this is
            // sqrt((42 − 36)/6) = 1.
            var standardDev = Math.Sqrt((count * sqSum - sum * sum) / (count * (count - 1d)));
            // Data whose values are all equal gives a zero deviation, which would divide by zero
            // in the z score.
            if (standardDev == 0)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            var cdfError = ec.Error;
            // z = (mean − x)/(s/√n); for data 1, 2, 3 with x = 0 that is 2/(1/√3) ≈ 3.46. The
            // result is 1 minus the normal CDF at z, the upper-tail probability.
            var cdf = NormSDistFunction.NormalCdf(ref cdfError, (mean - x) / (standardDev / Math.Sqrt(count)));
            ec.Error = cdfError;
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            return 1 - cdf;
        }
    }

    /// <summary>
    /// The same test with a known population sigma supplied as the third argument, so no sample
    /// deviation is computed.
    /// </summary>
    internal class ZTestWithSigmaFunction : FunctionBase2
    {
        public ZTestWithSigmaFunction() : base(new[] { "ZTEST", "Z.TEST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            Operand array = oc.Operand(ec, 0);
            var x = oc.FloatValue(ec, 1);
            var sigma = oc.FloatValue(ec, 2);
            if (!ArgChecker.HasValues(new Operand[] { array }))
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            ec.Error = array.GetError(true);
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            double sum = 0;
            int count = 0;
            if (array.IsIterative)
            {
                array.ResetLocation();
                double value;
                while (array.IterateNextNumber(out value))
                {
                    sum += value;
                    count++;
                }
            }
            else
            {
                // For a single value, the error from TryGetNumberChecked is kept as it is, whereas
                // the two-argument form sets #VALUE!.
                double val;
                var error = ec.Error;
                if (!array.TryGetNumberChecked(ref error, out val))
                {
                    ec.Error = error;
                    return 0;
                }
                ec.Error = error;
                sum += val;
                count++;
            }
            if (count == 0)
            {
                ec.Error = CalcError.NA;
                return 0;
            }
            // A single item gives #DIV/0! here as well, even though sigma is given.
            if (count == 1)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            var mean = sum / count;
            // A zero sigma sets #DIV/0! but does not return; the error is carried into cdfError,
            // and any error left after NormalCdf makes the function return 0.
            if (sigma == 0)
            {
                ec.Error = CalcError.Div0;
            }
            var cdfError = ec.Error;
            // z uses the given sigma: (mean − x)/(sigma/√n).
            var cdf = NormSDistFunction.NormalCdf(ref cdfError, (mean - x) / (sigma / Math.Sqrt(count)));
            ec.Error = cdfError;
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            return 1 - cdf;
        }
    }
    #endregion

    #region Weibull
    /// <summary>
    /// Weibull distribution with shape alpha and scale beta.
    /// </summary>
    internal class WeibullFunction : FunctionBase2
    {
        public WeibullFunction() : base(new[] { "WEIBULL", "WEIBULL.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var alpha = oc.FloatValue(ec, 1);
            var beta = oc.FloatValue(ec, 2);
            var calcPdf = oc.LogicalValue(ec, 3);
            // x must be non-negative and both parameters positive, otherwise the result is #NUM!.
            if (x < 0 || alpha <= 0 || beta <= 0)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // When the logical argument is true, the cumulative value 1 − exp(−(x/beta)^alpha) is
            // returned; at x = beta it is 1 − e⁻¹ ≈ 0.632 whatever alpha is.
            if (calcPdf)
            {
                return 1 - Math.Exp(-Math.Pow(x / beta, alpha));
            }
            else
            {
                // Otherwise the density (alpha/beta^alpha)·x^(alpha−1)·exp(−(x/beta)^alpha) is
                // returned.
                return alpha / Math.Pow(beta, alpha) * Math.Pow(x, alpha - 1) * Math.Exp(-Math.Pow(x / beta, alpha));
            }
        }
    }
    #endregion

    #region BetaInv
    /// <summary>
    /// Inverse of the cumulative beta distribution, with the result rescaled from the unit interval
    /// onto a lower and upper bound.
    /// </summary>
    internal class BetaInvFunction : FunctionBase2
    {
        public BetaInvFunction() : base(new[] { "BETA.INV" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number, 0d, false, false), new ArgSpec(ArgType.Number, 1d, false, false) });
        }
        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var probability = oc.FloatValue(ec, 0);
            var alpha = oc.FloatValue(ec, 1);
            var beta = oc.FloatValue(ec, 2);
            var lowerBound = oc.FloatValue(ec, 3);
            var upperBound = oc.FloatValue(ec, 4);
            // Probability must lie strictly between 0 and 1, and both shapes must be positive.
            if (0 >= probability || probability >= 1 || alpha <= 0 || beta <= 0)
            {
                ec.Error = CalcError.Num;
                return 0d;
            }
            // Local constants: the first four feed the rational starting approximation, EPS is the
            // zero used in comparisons, DBL_EPSILON and LN2 bound the starting guess, MIN_LOG
            // floors the tolerance, and P1, P2 and W1 enter the starting-value formulas.
            double EPSILON = 2.30753;
            double EPSILON_DASH = 0.27061;
            double SQRT2PI = 0.99229;
            double FPINV_LN2 = 0.04481;
            double EPS = 0;
            double CONST_1 = 3e-308;
            double MIN_LOG = 1.0E-300;
            double DBL_EPSILON = CONST_1;
            double LN2 = 0.9999999999999998;
            double P1 = 5;
            double P2 = 6;
            double W1 = 2;

            if (probability < EPS || beta < EPS || alpha < EPS || probability > 1.0f)
            {
                return Double.NaN;
            }
            else if (probability == EPS || probability == 1.0f)
            {
                return probability;
            }

            double flip;
            double a;
            double b;
            double qq;
            // Log of the complete beta function B(alpha, beta), used both in the starting guess
            // and to turn the CDF error into a Newton step.
            double logBeta = Distributions.LogBeta(alpha, beta);
            // For p above 0.5, the work is done on 1 − p with the shapes swapped, using the
            // symmetry that 1 − X follows Beta(beta, alpha) when X follows Beta(alpha, beta). flip
            // records this so the result is mirrored back before it is returned.
            if (probability <= 0.5)
            {
                a = probability;
                b = alpha;
                qq = beta;
                flip = 0;
            }
            else
            {
                a = (float)1.0 - probability;
                b = beta;
                qq = alpha;
                flip = 1;
            }

            // r = sqrt(−ln(a²)); the next line turns it, through a rational expression in r, into
            // an approximate normal deviate x for the tail probability a.
            double r = Math.Sqrt(-Math.Log(a * a));
            var x = r - ((EPSILON + EPSILON_DASH * r) / (1.0f + (SQRT2PI + FPINV_LN2 * r) * r));

            double y;
            // With both shapes above 1, the starting y comes from a formula in x, s, t and h;
            // otherwise it comes from a chi-square style approximation with further sub-cases.
            if (b > 1 && qq > 1)
            {
                r = (x * x - 3.0f) / 6.0f;
                var s = 1.0f / (b + b - 1.0f);
                var t = 1.0f / (qq + qq - 1.0f);
                var h = 2.0f / (s + t);
                var w = x * Math.Sqrt(h + r) / h - (t - s) * (r + P1 / P2 - W1 / (3.0f * h));
                y = b / (b + qq * Math.Exp(w + w));
            }
            else
            {
                r = qq + qq;
                var t = 1d / (9d * qq);
                t = r * Math.Pow(1.0f - t + x * Math.Sqrt(t), 3.0f);
                // A non-positive t falls back on a start computed from (1 − a)·qq and logBeta.
                if (t <= EPS)
                {
                    y = 1.0f - Math.Exp((Math.Log((1.0f - a) * qq) + logBeta) / qq);
                }
                else
                {
                    t = (4.0f * b + r - W1) / t;
                    // A small t uses the power-law start exp((ln(a·b) + logBeta)/b); a larger t
                    // uses 1 − W1/(t + 1).
                    if (t <= 1.0f)
                    {
                        y = Math.Exp((Math.Log(a * b) + logBeta) / b);
                    }
                    else
                    {
                        y = 1.0f - W1 / (t + 1.0f);
                    }
                }
            }


            // r and s1 hold 1 − b and 1 − qq, the negated exponents of the beta density, so
            // exp(logBeta + r·ln y + s1·ln(1 − y)) is 1/density at y.
            r = 1.0f - b;
            var s1 = 1.0f - qq;
            var t_pre = EPS;
            double u = 1.0;

            // The start is clamped between DBL_EPSILON and LN2, so the logarithms of y and 1 − y
            // below stay finite.
            if (y < DBL_EPSILON)
            {
                y = DBL_EPSILON;
            }
            else if (y > LN2)
            {
                y = LN2;
            }

            var yold = EPS;
            // The convergence tolerance pp shrinks as b or a gets small and is floored at MIN_LOG;
            // for example, b = 2 and a = 0.5 give 10^(−13 − 0.625 − 2) = 10^−15.625.
            var pp = Math.Max(MIN_LOG, Math.Pow(10d, -13d - 2.5d / (b * b) - 0.5 / (a * a)));
            var tx = EPS;

            // Newton iteration on the CDF, capped at 1000 outer steps; if the cap is reached, the
            // last y is still returned.
            for (int iter = 0; iter < 1000; iter++)
            {
                var err = new CalcError();
                // The incomplete beta value at y for shapes b and qq, compared with a below; any
                // error it reports is stored in ec.Error, but the iteration continues.
                x = Distributions.NonCaseBetaIncompleteFunction(y, b, qq, ref err);

                if (err != CalcError.None)
                    ec.Error = err;

                // x becomes the Newton correction (value at y − a)/density(y).
                x = (x - a) * Math.Exp(logBeta + r * Math.Log(y) + s1 * Math.Log(1.0f - y));
                // When the correction changes sign relative to the previous one, or either is
                // zero, the step limit tx is reset to the size of the last step, but no less than
                // DBL_EPSILON.
                if (x * yold <= EPS)
                {
                    tx = Math.Max(Math.Abs(u), DBL_EPSILON);
                }

                // The step is shrunk by dividing by 3 until it is smaller than tx and keeps the
                // new y inside [0, 1].
                var prev = 1.0;
                for (var j = 0; j < 1000; j++)
                {
                    u = prev * x;
                    if (Math.Abs(u) < tx)
                    {
                        t_pre = y - u;
                        // Once the step limit or the correction is below pp, the search ends with
                        // the current y, mirrored if flip is set and scaled to the bounds.
                        if (t_pre >= EPS && t_pre <= 1.0f)
                        {
                            if (tx <= pp)
                            {
                                if (flip != 0.0f)
                                    y = 1.0f - y;

                                return ((upperBound - lowerBound) * y) + lowerBound;
                            }
                            if (Math.Abs(x) <= pp)
                            {
                                if (flip != 0.0f)
                                    y = 1.0f - y;

                                return ((upperBound - lowerBound) * y) + lowerBound;
                            }
                            // Otherwise the step is accepted and the inner search stops.
                            if (t_pre != EPS && t_pre != 1.0f)
                                break;
                        }
                    }
                    prev = prev / 3.0;
                }

                // A step that leaves y unchanged means no further progress, so the current y is
                // returned.
                if (t_pre == y)
                {
                    if (flip != 0.0f)
                        y = 1.0f - y;

                    return ((upperBound - lowerBound) * y) + lowerBound;
                }

                // The new y is accepted, and this correction is kept for the sign test on the next
                // pass.
                y = t_pre;
                yold = x;
            }

            if (flip != 0.0f)
                y = 1.0f - y;

            // The result maps y from [0, 1] onto the bounds: for y = 0.25 with bounds 2 and 6 it
            // is 4·0.25 + 2 = 3.
            return ((upperBound - lowerBound) * y) + lowerBound;
        }
    }
    #endregion

    #region BinomInv
    /// <summary>
    /// Smallest number of successes whose cumulative binomial probability reaches alpha, for n
    /// trials with success probability p.
    /// </summary>
    internal class BinomInvFunction : FunctionBase2
    {
        public BinomInvFunction() : base(new[] { "BINOM.INV" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }
        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var n = oc.FloatValue(ec, 0);
            var p = oc.FloatValue(ec, 1);
            var alpha = oc.FloatValue(ec, 2);
            // n is converted with ToIntOrSetError, which is given CalcError.Num for its failure
            // case.
            var trails = ArgConverter.ToIntOrSetError(n, ec, CalcError.Num);
            // p and alpha must both lie strictly between 0 and 1.
            if (trails < 0 || p <= 0 || p >= 1 || alpha <= 0 || alpha >= 1)
            {
                ec.Error = CalcError.Num;
                return 0d;
            }
            var q = 1 - p;
            // q^n is the probability of zero successes and starts the upward walk.
            var qPowN = Math.Pow(q, trails);
            // When q^n underflows to 0, the walk starts from the top with p^n instead; if that
            // underflows too, there is no usable start and the result is #NUM!.
            if (qPowN == 0)
            {
                qPowN = Math.Pow(p, trails);
                if (qPowN == 0)
                {
                    ec.Error = CalcError.Num;
                    return 0d;
                }
                // probSum starts as 1 − p^n. Each step multiplies the current term by (n −
                // i)·p/((i + 1)·q) and subtracts it, stopping when probSum drops below alpha or i
                // reaches n; the result counts down from n.
                double probSum = (1 - qPowN);
                var i = 0;
                for (; i < trails && probSum >= alpha; i++)
                {
                    qPowN *= (trails - i) / (((i + 1) * q) / p);
                    probSum -= qPowN;
                }
                return (trails - i);
            }
            else
            {
                // Each step turns the k = i term into the k = i + 1 term by the ratio (n − i)/(i +
                // 1)·p/q and adds it, and the first i whose running sum reaches alpha is returned.
                // For n = 10, p = 0.5 and alpha = 0.5, the sums in 1024ths are 1, 11, 56, 176, 386
                // and 638, so the result is 5.
                var probSum = qPowN;
                var i = 0;
                for (; i < trails && probSum < alpha; i++)
                {
                    qPowN *= (trails - i) / (i + 1d) * p / q;
                    probSum += qPowN;
                }
                return i;
            }
        }
    }
    #endregion

    #region ChisqDistFn
    /// <summary>
    /// Chi-square distribution at x with integer degrees of freedom.
    /// </summary>
    internal class ChiSqDistFunction : FunctionBase2
    {
        public ChiSqDistFunction() : base(new[] { "CHISQ.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var df = oc.FloatValue(ec, 1);
            var calcPdf = oc.LogicalValue(ec, 2);
            if (x < 0)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // Degrees of freedom must lie in [1, 10^10] before conversion to an integer.
            if (df < 1 || df > System.Math.Pow(10, 10))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            df = ArgConverter.ToIntOrSetError(df, ec, CalcError.Num);
            // True selects the cumulative lower tail, which Distributions returns as a dictionary
            // keyed by its error; only the first entry is read.
            if (calcPdf)
            {
                var res = Distributions.ChiSquareDistributionLowerTail(x, df);
                var error = res.Keys.First();
                if (error != CalcError.None)
                {
                    ec.Error = error;
                    return 0;
                }
                return res.Values.First();
            }
            else
            {
                // False selects the density.
                return Distributions.ChiSquareDistributionDensityFunction(x, df);
            }
        }
    }
    #endregion

    #region ChisqInv
    /// <summary>
    /// Inverse of the chi-square lower tail, found numerically.
    /// </summary>
    internal class ChiSqInvFunction : FunctionBase2
    {
        public ChiSqInvFunction() : base(new string[] { "CHISQ.INV" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var probability = oc.FloatValue(ec, 0);
            var df = oc.FloatValue(ec, 1);
            df = ArgConverter.ToIntOrSetError(df, ec, CalcError.Num);
            // Probability must lie in [0, 1) and df in [1, 10^10]; this range test runs after the
            // integer conversion.
            if (probability < 0 || probability >= 1 || df < 1 || df > Math.Pow(10, 10))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // The searched function is probability − lowerTail(x), which is zero at the wanted x;
            // df·0.5 and df are passed as the further arguments. Errors from the lower tail are
            // passed through as the function's result dictionary.
            var res = Distributions.FindValueOfInverseTransformation(
                x =>
                {
                    var lowerTail = Distributions.ChiSquareDistributionLowerTail(x, df);
                    if (lowerTail.Keys.First() != CalcError.None)
                    {
                        return lowerTail;
                    }
                    return new Dictionary<CalcError, double> { { CalcError.None, probability - lowerTail.Values.First() } };
                }, df * 0.5, df);
            // The dictionary's first key is the error, and its first value is the root.
            var error = System.Linq.Enumerable.First(res.Keys);
            if (error != CalcError.None)
            {
                ec.Error = error;
                return 0d;
            }
            return res.Values.First();
        }
    }
    #endregion

    #region ChisqInvRT
    /// <summary>
    /// Inverse of the chi-square right tail.
    /// </summary>
    internal class ChiSqInvRightTailFunction : FunctionBase2
    {
        public ChiSqInvRightTailFunction() : base(new string[] { "CHISQ.INV.RT" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var probability = oc.FloatValue(ec, 0);
            var df = oc.FloatValue(ec, 1);
            df = ArgConverter.ToIntOrSetError(df, ec, CalcError.Num);
            // Here probability may be 1 but not 0, the reverse of the lower-tail inverse.
            if (probability <= 0 || probability > 1 || df < 1)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // A right-tail p equals a lower-tail 1 − p, and chi-square with df degrees of freedom
            // is the gamma distribution with shape df/2 and scale 2, so the gamma inverse gives
            // the answer. A p of 1 maps to a lower-tail probability of 0.
            var otherProb = 1 - probability;
            var error = ec.Error;
            var x = GammaInverse.GammaInverseValue(ref error, otherProb, 0.5 * df, 2);
            ec.Error = error;
            return x;
        }
    }
    #endregion

    #region ConfidenceT
    /// <summary>
    /// Half-width of a Student-t confidence interval.
    /// </summary>
    internal class ConfidenceTFunction : FunctionBase2
    {
        public ConfidenceTFunction() : base(new string[] { "CONFIDENCE.T" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var alpha = oc.FloatValue(ec, 0);
            var standardDev = oc.FloatValue(ec, 1);
            var size = oc.FloatValue(ec, 2);
            // Size is converted with ToIntOrSetError before the range test.
            size = ArgConverter.ToIntOrSetError(size, ec, CalcError.Num);
            if (alpha <= 0 || alpha >= 1 || standardDev <= 0 || size < 1)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // A sample of one leaves zero degrees of freedom for the t quantile.
            if (size == 1)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            var error = ec.Error;
            // The half-width is standardDev times the t quantile for alpha with size − 1 degrees
            // of freedom, divided by √size.
            var ret = standardDev * Distributions.GetTQuantile(ref error, alpha, size - 1, 2) / Math.Sqrt(size);
            ec.Error = error;
            return ret;
        }
    }
    #endregion

    #region CovarianceS
    /// <summary>
    /// Sample covariance of two argument sets of equal shape, computed in two passes.
    /// </summary>
    internal class CovarianceSampleFunction : FunctionBase2
    {
        public CovarianceSampleFunction() : base(new[] { "COVARIANCE.S" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value) });
            UsesExplicitDependencyList = true;
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var arg1 = oc.Operand(ec, 0);
            var arg2 = oc.Operand(ec, 1);
            // A missing first argument gives #VALUE!, and a missing second argument gives #DIV/0!.
            if (arg1 == null)
            {
                ec.Error = CalcError.Value;
                return 0;
            }
            if (arg2 == null)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }

            // Shape and content checks run first and report through ec.Error.
            CheckPairArguments(arg1, arg2, ec);
            if (ec.Error != CalcError.None)
            {
                return 0;
            }

            var sum1 = 0.0;
            var sum2 = 0.0;
            var sum = 0.0;
            var count = 0;

            arg1.ResetLocation();
            arg2.ResetLocation();
            // Both operands are walked in step, and the walk ends when either runs out; a pair
            // counts only if both items are numbers.
            while (arg1.IterateNext() && arg2.IterateNext())
            {
                CellValue term1 = arg1.CurrentTerm();
                CellValue term2 = arg2.CurrentTerm();

                if (term1.Kind == CellValueType.Number && term2.Kind == CellValueType.Number)
                {
                    sum1 += term1.NumberValue;
                    sum2 += term2.NumberValue;
                    count++;
                }
            }

            // Fewer than two numeric pairs leave no n − 1 divisor.
            if (count <= 1)
            {
                ec.Error = CalcError.Div0;
                return 0;
            }
            var mean1 = sum1 / count;
            var mean2 = sum2 / count;

            // The second pass over the same pairs sums the products of deviations from the means,
            // which is numerically steadier than a single-pass sum of products.
            arg1.ResetLocation();
            arg2.ResetLocation();
            while (arg1.IterateNext() && arg2.IterateNext())
            {
                CellValue term1 = arg1.CurrentTerm();
                CellValue term2 = arg2.CurrentTerm();

                if (term1.Kind == CellValueType.Number && term2.Kind == CellValueType.Number)
                {
                    sum += (term1.NumberValue - mean1) * (term2.NumberValue - mean2);
                }
            }
            // Divides by n − 1; for pairs (1,2), (2,4) and (3,6), the means are 2 and 4, the
            // products (−1)(−2), 0 and 1·2 sum to 4, and 4/2 = 2.
            return sum / (count - 1);
        }

        /// <summary>
        /// Validates a pair of operands for paired statistics and leaves the first problem found in
        /// ec.Error; nothing is returned, so callers must check ec.Error afterwards.
        /// </summary>
        public static void CheckPairArguments(Operand arg1, Operand arg2, EvalContext ec)
        {
            // Counts of all items, numeric items and empty items on each side drive the checks
            // below.
            int size1 = arg1.GetArrayItemCount(CriteriaTypes.All);
            int size2 = arg2.GetArrayItemCount(CriteriaTypes.All);
            int count1 = arg1.GetArrayItemCount(CriteriaTypes.Number);
            int count2 = arg2.GetArrayItemCount(CriteriaTypes.Number);
            int emptyCount1 = arg1.GetArrayItemCount(CriteriaTypes.Empty);
            int emptyCount2 = arg2.GetArrayItemCount(CriteriaTypes.Empty);
            // When both are references, sizes must match (#N/A), neither side may be entirely
            // empty (#DIV/0!), and each side needs at least one number (#VALUE!).
            if (arg1.Kind == OperandKind.Reference && arg2.Kind == OperandKind.Reference)
            {
                if (size2 != size1)
                {
                    ec.Error = CalcError.NA;
                    return;
                }
                if (size1 == emptyCount1 || size2 == emptyCount2)
                {
                    ec.Error = CalcError.Div0;
                    return;
                }
                if (count1 == 0 || count2 == 0)
                {
                    ec.Error = CalcError.Value;
                    return;
                }

            }
            // If either one is a reference, which is also the case after the both-reference checks
            // pass, mismatched sizes give #N/A and an all-empty side gives #VALUE!.
            if (arg1.Kind == OperandKind.Reference || arg2.Kind == OperandKind.Reference)
            {
                if (size2 != size1)
                {
                    ec.Error = CalcError.NA;
                    return;
                }
                if (size1 == emptyCount1 || size2 == emptyCount2)
                {
                    ec.Error = CalcError.Value;
                    return;
                }
            }
            // A constant array on either side must match the other side's size.
            if ((arg1.Kind == OperandKind.Const && arg1.IsIterative) ||
                (arg2.Kind == OperandKind.Const && arg2.IsIterative))
            {
                if (size2 != size1)
                {
                    ec.Error = CalcError.NA;
                    return;
                }
            }
            // A single constant on either side requires both operands' value kinds to be numbers;
            // #VALUE! is set only if no earlier error was recorded.
            if ((arg1.Kind == OperandKind.Const && !arg1.IsIterative) ||
                (arg2.Kind == OperandKind.Const && !arg2.IsIterative))
            {
                if (arg1.ValueKind != CellValueType.Number || arg2.ValueKind != CellValueType.Number)
                {
                    if (ec.Error == CalcError.None)
                    {
                        ec.Error = CalcError.Value;
                    }
                }
            }
        }

    }
    #endregion

    #region FDist
    /// <summary>
    /// F distribution at x with integer numerator and denominator degrees of freedom.
    /// </summary>
    internal class FDistFunction : FunctionBase2
    {
        public FDistFunction() : base(new[] { "F.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var deg_freedom1 = oc.FloatValue(ec, 1);
            var deg_freedom2 = oc.FloatValue(ec, 2);
            var cumulative = oc.LogicalValue(ec, 3);
            // Both degrees of freedom must be at least 1 and below 10^10.
            if (x < 0 || deg_freedom1 < 1 || deg_freedom1 >= Math.Pow(10, 10) || deg_freedom2 < 1 || deg_freedom2 >= Math.Pow(10, 10))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            deg_freedom1 = ArgConverter.ToIntOrSetError(deg_freedom1, ec, CalcError.Num);
            deg_freedom2 = ArgConverter.ToIntOrSetError(deg_freedom2, ec, CalcError.Num);
            if (cumulative)
            {
                var error = ec.Error;
                // True returns the lower tail from Distributions.
                var ret = Distributions.FDistributionLowerTail(ref error, x, deg_freedom1, deg_freedom2);
                ec.Error = error;
                return ret;
            }
            else
            {
                var error = ec.Error;
                // False returns the density (d1/d2)^(d1/2)·x^(d1/2 − 1)/((1 +
                // x·d1/d2)^((d1+d2)/2)·B(d1/2, d2/2)).
                var ret = Math.Pow(deg_freedom1 / deg_freedom2, deg_freedom1 / 2) * Math.Pow(x, deg_freedom1 / 2 - 1) /
                    (Math.Pow(1 + x * deg_freedom1 / deg_freedom2, (deg_freedom1 + deg_freedom2) / 2) *
                    Distributions.BetaFunction(ref error, deg_freedom1 / 2, deg_freedom2 / 2));
                ec.Error = error;
                return ret;
            }
        }
    }
    #endregion

    #region ChisqDistCompat
    /// <summary>
    /// Also registered as CHISQ.DIST; it differs from ChiSqDistFunction only in passing df on
    /// without integer conversion.
    /// </summary>
    internal class ChiSqDistCompatFunction : FunctionBase2
    {
        public ChiSqDistCompatFunction() : base(new[] { "CHISQ.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var df = oc.FloatValue(ec, 1);
            var cumulative = oc.LogicalValue(ec, 2);
            if (x < 0 || df < 1 || df > Math.Pow(10, 10))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            if (cumulative)
            {
                var res = Distributions.ChiSquareDistributionLowerTail(x, df);
                var error = res.Keys.First();
                if (error != CalcError.None)
                {
                    ec.Error = error;
                    return 0;
                }
                // Reads the value through the None key, which was just confirmed to be the first
                // key.
                return res[error];
            }
            return Distributions.ChiSquareDistributionDensityFunction(x, df);
        }
    }
    #endregion

    #region FInv
    /// <summary>
    /// Inverse of the F lower tail, obtained from the inverse beta distribution.
    /// </summary>
    internal class FInvFunction : FunctionBase2
    {
        public FInvFunction() : base(new[] { "F.INV" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var probability = oc.FloatValue(ec, 0);
            var deg_freedom1 = oc.FloatValue(ec, 1);
            var deg_freedom2 = oc.FloatValue(ec, 2);
            if (probability < 0 || probability >= 1 || deg_freedom1 < 1 || deg_freedom1 >= Math.Pow(10, 10) || deg_freedom2 < 1 || deg_freedom2 >= Math.Pow(10, 10))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            deg_freedom1 = ArgConverter.ToIntOrSetError(deg_freedom1, ec, CalcError.Num);
            deg_freedom2 = ArgConverter.ToIntOrSetError(deg_freedom2, ec, CalcError.Num);
            var otherProb = 1 - probability;
            // BetaInverse takes operands, so 1 − p, d2/2 and d1/2 are wrapped as single-value
            // result cells.
            var beta1 = new CalcResultCell(null, true);
            beta1.SetSingleValue(otherProb);
            var beta2 = new CalcResultCell(null, true);
            beta2.SetSingleValue(deg_freedom2 / 2);
            var beta3 = new CalcResultCell(null, true);
            beta3.SetSingleValue(deg_freedom1 / 2);
            var error = ec.Error;
            var res = BetaInverse.Inverse(ref error, new Operand[] { beta1, beta2, beta3 });
            ec.Error = error;
            if (ec.Error != CalcError.None)
            {
                return 0;
            }
            // With res the beta quantile of 1 − p for shapes d2/2 and d1/2, the result is (1/res −
            // 1)·d2/d1; for example, res = 0.5 with d1 = d2 gives 1.
            return (1 / res - 1) * (deg_freedom2 / deg_freedom1);
        }
    }
    #endregion

    #region LogNormDist
    /// <summary>
    /// Lognormal distribution at x, given the mean and standard deviation of ln x.
    /// </summary>
    internal class LogNormDistFunction : FunctionBase2
    {
        public LogNormDistFunction() : base(new[] { "LOGNORM.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var mean = oc.FloatValue(ec, 1);
            var standardDev = oc.FloatValue(ec, 2);
            var calcPdf = oc.LogicalValue(ec, 3);
            if (x <= 0 || standardDev <= 0)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // True gives the normal CDF of z = (ln x − mean)/sd.
            if (calcPdf)
            {
                var error = ec.Error;
                var ret = NormSDistFunction.NormalCdf(ref error, (Math.Log(x) - mean) / standardDev);
                ec.Error = error;
                return ret;
            }
            else
            {
                // False gives the standard normal density at the same z, divided by sd and by x;
                // dividing by x is the change-of-variable factor from ln x to x.
                return Distributions.StandardNormalPdf((Math.Log(x) - mean) / standardDev) / standardDev / x;
            }
        }
    }
    #endregion

    #region HypGeomDist
    /// <summary>
    /// Hypergeometric distribution: the probability of x successes in a sample drawn from a
    /// population containing a given number of successes.
    /// </summary>
    internal class HypGeomDistributionFunction : FunctionBase2
    {
        public HypGeomDistributionFunction() : base(new[] { "HYPGEOM.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }
        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var x = oc.FloatValue(ec, 0);
            var sample_s = oc.FloatValue(ec, 1);
            var pop_s = oc.FloatValue(ec, 2);
            var number_pop = oc.FloatValue(ec, 3);
            var calcPdf = oc.LogicalValue(ec, 4);
            // All four counts go through ToIntOrSetError, with #NUM! as the error.
            var x_i = ArgConverter.ToIntOrSetError(x, ec, CalcError.Num);
            var sample_si = ArgConverter.ToIntOrSetError(sample_s, ec, CalcError.Num);
            var pop_si = ArgConverter.ToIntOrSetError(pop_s, ec, CalcError.Num);
            var pop_si_num = ArgConverter.ToIntOrSetError(number_pop, ec, CalcError.Num);
            // x may not exceed either the sample size or the number of successes in the
            // population.
            if (x_i < 0 || x_i > Math.Min(sample_si, pop_si))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // x also has a lower bound of sample − (population − successes), since once the
            // failures run out the remaining draws must be successes; for example, sample 8,
            // population 10 and successes 5 give a minimum of 3.
            if (x_i < Math.Max(0, sample_si - pop_si_num + pop_si))
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            if (sample_si < 0 || sample_si > pop_si_num)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            if (pop_si < 0 || pop_si > pop_si_num)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            if (pop_si_num < 0)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // True sums the probability mass from 0 up to x, and each call passes the shared error
            // through.
            if (calcPdf)
            {
                var probSum = 0d;
                for (var i = 0; i <= x_i; i++)
                {
                    var error = ec.Error;
                    probSum += Distributions.HypergeomPdf(ref error, i, sample_si, pop_si, pop_si_num);
                    ec.Error = error;
                }
                return probSum;
            }
            else
            {
                var error = ec.Error;
                // False returns the single mass at x.
                var ret = Distributions.HypergeomPdf(ref error, x_i, sample_si, pop_si, pop_si_num);
                ec.Error = error;
                return ret;
            }
        }
    }
    #endregion

    #region ModeMulti
    /// <summary>
    /// Returns every most frequent numeric value as a one-row array.
    /// </summary>
    internal class ModeMultFunction : ArrayFunctionBase
    {
        public ModeMultFunction() : base(new[] { "MODE.MULT" })
        {
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
            UsesExplicitDependencyList = true;
        }
        public override Operand Evaluate2(EvalContext ec, ArgumentList oc)
        {
            // A call with no array argument gives #VALUE!.
            if (ArgHelper.HasNoArrayArgument(oc))
            {
                ec.Error = CalcError.Value;
                return null;
            }
            var convert = oc.OperandsAsList(0);
            if (convert == null || convert.Count == 0)
            {
                // An empty argument list throws rather than setting a calc error.
                throw new ArgumentException("vlst");
            }
            int tmp = 0;
            List<double> tmpLst = new List<double>();
            List<double> operandValues = new List<double>();
            for (var i = 0; i < convert.Count; i++)
            {
                Operand op = convert.Operand(ec, i);
                // An error value in any argument stops evaluation with that error.
                if (op.TopTermKind == CellValueType.Error)
                {
                    ec.Error = op.ErrorValue;
                    return null;
                }
                else if (op.IsIterative && op.Kind == OperandKind.Reference)
                {
                    // References keep only their numeric cells; cells of other kinds are skipped
                    // without an error.
                    op.ResetLocation();
                    while (op.IterateNext())
                    {
                        CellValue opTerm = op.CurrentTerm();
                        if (opTerm.Kind == CellValueType.Number)
                        {
                            operandValues.Add(opTerm.NumberValue);
                        }
                    }
                }
                else if (op.IsIterative && op.Kind == OperandKind.Const)
                {
                    // Constant arrays must be all numeric; any other item gives #N/A.
                    op.ResetLocation();
                    while (op.IterateNext())
                    {
                        CellValue opTerm = op.CurrentTerm();
                        if (opTerm.Kind == CellValueType.Number)
                        {
                            operandValues.Add(opTerm.NumberValue);
                        }
                        else
                        {
                            ec.Error = CalcError.NA;
                            return null;
                        }
                    }
                }
                else
                {
                    // A single value must be a number, otherwise the result is #VALUE!.
                    double val;
                    if (op.TopTermKind == CellValueType.Number)
                    {
                        val = op.NumberValue;
                    }
                    else
                    {
                        ec.Error = CalcError.Value;
                        return null;
                    }
                    operandValues.Add(val);
                }
            }
            // For each position, counts the equal values after it. The first occurrence of a value
            // gets its highest count, so keeping the maximum picks each mode once, in order of
            // first appearance. For 2, 3, 2, 3, 5 the counts are 1, 1, 0, 0, 0, and the result is
            // 2 and 3.
            for (int i = 0; i < operandValues.Count; i++)
            {
                int count = 0;
                for (int j = 1 + i; j < operandValues.Count; j++)
                {
                    if (operandValues[i] == operandValues[j])
                    {
                        count++;
                    }
                }
                // A higher count replaces the candidates and an equal count adds one. While tmp is
                // still 0, this gathers non-repeated values, which a later repeat clears.
                if (count > tmp)
                {
                    tmp = count;
                    tmpLst.Clear();
                    tmpLst.Add(operandValues[i]);
                }
                else if (count == tmp)
                {
                    tmpLst.Add(operandValues[i]);
                }
            }
            // tmp stays 0 when no value repeats, giving #N/A.
            if (tmp == 0)
            {
                ec.Error = CalcError.NA;
                return null;
            }
            var operands = new CalcResultCell(oc.Worksheet, true);
            // One row with a column per mode, so i / columnCount is always 0 and i % columnCount
            // is i.
            var array = new double[1, tmpLst.Count];
            int columnCount = array.GetLength(1);
            for (int i = 0; i < tmpLst.Count; i++)
            {
                array[i / columnCount, i % columnCount] = tmpLst[i];
            }
            operands.SetArrayValues(array);
            return operands;
        }
    }
    #endregion

    #region NegBinomDist
    /// <summary>
    /// Negative binomial distribution: x failures before the r-th success, with success probability
    /// p.
    /// </summary>
    internal class NegBinomDistributionFunction : FunctionBase2
    {
        public NegBinomDistributionFunction() : base(new[] { "NEGBINOM.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var number_f1 = oc.FloatValue(ec, 0);
            var number_s2 = oc.FloatValue(ec, 1);
            var probability = oc.FloatValue(ec, 2);
            var calcPdf = oc.LogicalValue(ec, 3);
            // Both counts are truncated by Math.Floor, so 2.7 acts as 2.
            var x = Math.Floor(number_f1);
            var r = Math.Floor(number_s2);
            if (x < 0 || r < 1 || probability <= 0 || probability >= 1)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            // With x ≥ 0 and r ≥ 1 already checked, this rejects only x = 0 with r = 1.
            if (x + r - 1 <= 0)
            {
                ec.Error = CalcError.Num;
                return 0;
            }
            if (calcPdf)
            {
                var error = ec.Error;
                // True returns 1 minus NegBinomDistCdf called with 1 − p, x + 1 and r.
                var ret = 1d - Distributions.NegBinomDistCdf(ref error, 1 - probability, x + 1, r);
                ec.Error = error;
                return ret;
            }
            else
            {
                // False builds C(x + r − 1, x)·p^r·(1 − p)^x as a running product; for x = 2, r =
                // 1 and p = 0.5 it is 0.5·0.5·0.5 = 0.125.
                var probSum = Math.Pow(probability, r);
                for (int i = 0; i < x; i++)
                {
                    probSum *= (i + r) / (i + 1d) * (1 - probability);
                }
                return probSum;
            }
        }
    }
    #endregion

    #region NormSDist
    /// <summary>
    /// Standard normal distribution at z.
    /// </summary>
    internal class NormSDistFunction2 : FunctionBase2
    {
        public NormSDistFunction2() : base(new[] { "NORM.S.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            var z = oc.FloatValue(ec, 0);
            var calcPdf = oc.LogicalValue(ec, 1);
            // A NaN z gives #VALUE!.
            if (double.IsNaN(z))
            {
                ec.Error = CalcError.Value;
                return 0;
            }
            if (calcPdf)
            {
                var error = ec.Error;
                var ret = Distributions.StandardNormalCdf(ref error, z);
                ec.Error = error;
                return ret;
            }
            else
            {
                // The density exp(−z²/2)/√(2π), about 0.3989 at z = 0.
                return Math.Exp(-Math.Pow(z, 2) / 2) / Math.Sqrt(2 * Math.PI);
            }
        }
    }
    #endregion

    #region PercentileExc
    /// <summary>
    /// Exclusive percentile of a data set, interpolating between sorted values.
    /// </summary>
    internal class PercentileExcFunction : FunctionBase2
    {
        public PercentileExcFunction() : base(new[] { "PERCENTILE.EXC" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(EvalContext ec, ArgumentList oc)
        {
            // Only the first argument is wrapped; ComputePercentile reads just ops[0] unless
            // isMultiArea is set.
            var ops = new[] { oc.Operand(ec, 0) };
            var arg2 = oc.FloatValue(ec, 1);

            var error = ec.Error;
            var result = ComputePercentile(ref error, ops, arg2);
            ec.Error = error;
            return result;
        }

        /// <summary>
        /// Shared percentile routine; it reports through the ref error and returns 0 on any
        /// failure.
        /// </summary>
        public static double ComputePercentile(ref CalcError error, Operand[] ops, double arg2, bool isMultiArea = false)
        {
            // Operands that are entirely empty give #NUM!.
            if (ArgHelper.AllOperandsEmpty(ops))
            {
                error = CalcError.Num;
                return 0;
            }
            var allValues = new List<double>();
            // Without isMultiArea, only the first operand is read, even if more are passed.
            int numOps = isMultiArea ? ops.Length : 1;

            for (int i = 0; i < numOps; i++)
            {
                var op = ops[i];
                var total = op.GetArrayItemCount(CriteriaTypes.All);
                // A value that needs conversion must convert to a number, otherwise the result is
                // #VALUE!.
                if (ArgHelper.ConversionNeeded(op) && !op.TryGetNumberChecked(ref error, out var converted))
                {
                    error = CalcError.Value;
                    return 0;
                }
                // An empty operand or a k outside [0, 1] gives #NUM!, unless an error is already
                // set, in which case that error is kept.
                if (total == 0 || arg2 < 0 || arg2 > 1)
                {
                    if (error == CalcError.None)
                    {
                        error = CalcError.Num;
                    }
                    return 0;
                }
                op.ResetLocation();
                while (op.IterateNext())
                {
                    // The first error item ends the computation with that error.
                    if (op.TopTermKind == CellValueType.Error)
                    {
                        error = op.ErrorValue;
                        return 0;
                    }
                    // Arrays and ranges contribute only numeric items; a lone value is added only
                    // if it needs conversion and the conversion succeeds.
                    if (op.IsIterative)
                    {
                        if (op.TopTermKind == CellValueType.Number)
                        {
                            allValues.Add(op.NumberValue);
                        }
                    }
                    else
                    {
                        if (ArgHelper.ConversionNeeded(op))
                        {
                            if (op.TryGetNumberChecked(ref error, out var value))
                            {
                                allValues.Add(value);
                            }
                        }
                    }
                }
            }
            // Ascending sort; Math.Sign turns each difference into the comparer's −1, 0 or 1.
            allValues.Sort((a, b) => Math.Sign(a - b));
            // Zero-based rank k·(n + 1) − 1; for the values 1, 2, 3, 4 with k = 0.5 the rank is
            // 1.5.
            double iMinusOne = (arg2 * (allValues.Count + 1)) - 1;
            double iDouble = iMinusOne % 1;
            // Ranks outside the data give #NUM!; k = 0 and k = 1 always fall outside, and with
            // four values k = 0.1 gives −0.5.
            if (iMinusOne < 0 || iMinusOne > allValues.Count - 1)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Num;
                }
                return 0;
            }
            // index is the whole part of the rank and iDouble its fraction, so rank 1.5 uses items
            // 1 and 2: 2 + 0.5·(3 − 2) = 2.5.
            int index = (int)Math.Floor((decimal)iMinusOne);
            if (iDouble == 0)
            {
                // An exact rank returns that item without interpolation, so index + 1 is never
                // read past the end of the list.
                return allValues[index];
            }
            else
            {
                return allValues[index] + (iDouble * (allValues[index + 1] - allValues[index]));
            }
        }

    }
    #endregion

}
