/*
 * Implements spreadsheet statistical functions: sample and population standard deviation,
 * variance, STEYX, TDIST, TINV, TREND, TRIMMEAN and TTEST. Each is a class whose evaluation method
 * reads its operands from a Dependency and returns a double, or a result cell in TREND's case.
 * Errors travel as a CalcError: the static helpers take it by ref, the evaluators copy it into
 * context.jz, and 0.0 is returned once one is set. The deviation and variance classes share one
 * pattern. They walk each operand with pz and qa, add numbers to a running sum, sum of squares and
 * count, stop at the first error value, and finish with n·Σx² − (Σx)² divided by n(n−1) or n². The
 * public static Compute methods take an operand array and a ref error, and they hold that
 * arithmetic apart from the fetching of arguments.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

/// <summary>
/// Sample standard deviation. Inside ranges and arrays only Number entries are summed, so text and
/// logical values there do not change n.
/// </summary>
internal class StdevFunction : FunctionBase2
{
    public StdevFunction() : base(new string[2]
    {
        "STDEV",
        "STDEV.S"
    })
    {
        n = new ArgSpecList(new ArgType[1]
        {
            ArgType.Value
        });
    }

    /// <summary>
    /// The local error starts at None and is written to context.jz only when ComputeSampleStdev
    /// leaves it nonzero, so a successful result never overwrites jz.
    /// </summary>
    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcError error = CalcError.None;
        CalcReferenceResult[] operands = ArgHelper.OperandsWithCase(context, args, 0);
        // OperandsWithCase can report a problem through context.jz; in that case the statistic is
        // not computed and 0.0 is returned.
        if (context.jz != 0)
        {
            return 0.0;
        }

        double result = StdevFunction.ComputeSampleStdev(ref error, operands);
        if (error != 0)
        {
            context.jz = error;
        }

        return result;
    }

    /// <summary>
    /// Computes sqrt((n·Σx² − (Σx)²) / (n(n−1))) in one pass. Example: 2,4,4,4,5,5,7,9 gives n = 8,
    /// Σx = 40 and Σx² = 232, so (1856 − 1600)/56 ≈ 4.571 and the result is ≈ 2.138. The first
    /// error met is kept in error, and later ones never replace it.
    /// </summary>
    public static double ComputeSampleStdev(ref CalcError error, CalcReferenceResult[] operands)
    {
        // An empty or null operand list sets Div0 unconditionally, replacing any error the caller
        // passed in.
        if (operands == null || operands.Length < 1)
        {
            error = CalcError.Div0;
            return 0.0;
        }

        double sum = 0.0;
        double sumOfSquares = 0.0;
        double count = 0.0;
        for (int i = 0; i < operands.Length; i++)
        {
            CalcReferenceResult operand = operands[i];
            // A Reference whose kh is zero fails this test and contributes nothing. Every other
            // operand is either walked value by value when iz is set, or read as a single scalar.
            if (operand.iz || operand.ix != ResultKind.Reference || operand.kh != 0)
            {
                if (operand.iz)
                {
                    operand.pz();
                    while (operand.qa())
                    {
                        CalcValue2 value = operand.qh();
                        // Only Number values count; other non-error types inside the walked
                        // operand are passed over without touching the sums or n.
                        if (value.i == CellValueType.Number)
                        {
                            double number = value.j;
                            sum += number;
                            sumOfSquares += number * number;
                            count += 1.0;
                        }
                        else if (value.i == CellValueType.Error)
                        {
                            // An error value inside a walked operand ends the whole computation at
                            // once, and it is recorded only if no error is held yet.
                            if (error == CalcError.None)
                            {
                                error = value.m;
                            }

                            return 0.0;
                        }
                    }
                }
                else
                {
                    // A scalar operand whose ki is Error propagates km the same way and stops.
                    if (operand.ki == CellValueType.Error)
                    {
                        if (error == CalcError.None)
                        {
                            error = operand.km;
                        }

                        return 0.0;
                    }

                    double result;
                    // When TryGetDoubleArgument fails and iy is set, the failure becomes Value.
                    // Otherwise the error it produced is cleared and the operand is simply
                    // skipped, so it adds nothing to n.
                    if (!MathHelpers.TryGetDoubleArgument(ref error, operand, out result))
                    {
                        if (operand.iy)
                        {
                            error = CalcError.Value;
                            return 0.0;
                        }

                        error = CalcError.None;
                    }
                    else
                    {
                        sum += result;
                        sumOfSquares += result * result;
                        count += 1.0;
                    }
                }
            }
        }

        // With zero or one counted value the n−1 denominator would be zero, so Div0 is reported
        // unless an earlier error is already held.
        if (count <= 1.0)
        {
            if (error == CalcError.None)
            {
                error = CalcError.Div0;
            }

            return 0.0;
        }

        // Math.Max clamps a slightly negative numerator from floating-point cancellation to zero;
        // without it Math.Sqrt would return NaN.
        return Math.Sqrt(Math.Max(0.0, (count * sumOfSquares - sum * sum) / (count * (count - 1.0))));
    }
}

/// <summary>
/// Population standard deviation in which, inside walked operands, logical values count as 1 or 0
/// and text counts as 0. It divides by n² instead of n(n−1).
/// </summary>
internal class PopulationStdevAFunction : FunctionBase2
{
    public PopulationStdevAFunction() : base(new string[1]
    {
        "STDEVPA"
    })
    {
        n = new ArgSpecList(new ArgType[1]
        {
            ArgType.Value
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        // Operands come from ArgHelper.Operands, and each one is resolved inside the loop with
        // values.ol(context, i). With no operands an ArgumentException is thrown rather than a
        // cell error being set.
        Dependency values = ArgHelper.Operands(args, 0);
        if (values == null || values.hn < 1)
        {
            throw new ArgumentException("values");
        }

        double sum = 0.0;
        double sumOfSquares = 0.0;
        double count = 0.0;
        double number = 0.0;
        for (int i = 0; i < values.hn; i++)
        {
            CalcReferenceResult operand = values.ol(context, i);
            // Same filter as the sample helper: a Reference whose kh is zero is skipped entirely.
            if (operand.iz || operand.ix != ResultKind.Reference || operand.kh != 0)
            {
                if (operand.iz)
                {
                    operand.pz();
                    while (operand.qa())
                    {
                        // Here the operand's own fields ki, kj, kl and km are read on each qa
                        // step, instead of a value fetched with qh.
                        if (operand.ki == CellValueType.Number)
                        {
                            sum += operand.kj;
                            sumOfSquares += operand.kj * operand.kj;
                            count += 1.0;
                        }
                        else if (operand.ki == CellValueType.Logical)
                        {
                            number = ((operand.kl ? 1 : 0));
                            sum += number;
                            sumOfSquares += number * number;
                            count += 1.0;
                        }
                        else if (operand.ki == CellValueType.Text)
                        {
                            // Text adds 0 to both sums but still increments n, so it pulls the
                            // mean toward zero. Example: 4 plus one text cell gives n = 2, Σx = 4
                            // and Σx² = 16, so (32 − 16)/4 = 4 and the result is 2.
                            number = 0.0;
                            sum += number;
                            sumOfSquares += number * number;
                            count += 1.0;
                        }
                        else if (operand.ki == CellValueType.Error)
                        {
                            // Errors are written straight into context.jz, overwriting what it
                            // held, unlike the ref-error helpers that keep the first error.
                            context.jz = operand.km;
                            return 0.0;
                        }
                    }
                }
                else
                {
                    if (operand.ki == CellValueType.Error)
                    {
                        context.jz = operand.km;
                        return 0.0;
                    }

                    double result;
                    // The current context error is passed in, and whatever TryGetDoubleArgument
                    // leaves is copied back on both failure and success.
                    CalcError error = context.jz;
                    if (!MathHelpers.TryGetDoubleArgument(ref error, operand, out result))
                    {
                        context.jz = error;
                        return 0.0;
                    }

                    context.jz = error;
                    sum += result;
                    sumOfSquares += result * result;
                    count += 1.0;
                }
            }
        }

        // Fewer than two counted values give Div0 here, even though the n² divisor would be
        // nonzero for a single value.
        if (count <= 1.0)
        {
            context.jz = CalcError.Div0;
            return 0.0;
        }

        // Population form: (n·Σx² − (Σx)²)/n². For 2,4,4,4,5,5,7,9 that is 256/64 = 4, so the
        // result is 2.
        return Math.Sqrt(Math.Max(0.0, (count * sumOfSquares - sum * sum) / (count * count)));
    }
}

/// <summary>
/// Population standard deviation of Number values only; the evaluator mirrors the sample wrapper
/// and delegates to ComputePopulationStdev.
/// </summary>
internal class PopulationStdevFunction : FunctionBase2
{
    public PopulationStdevFunction() : base(new string[2]
    {
        "STDEVP",
        "STDEV.P"
    })
    {
        n = new ArgSpecList(new ArgType[1]
        {
            ArgType.Value
        });
    }

    /// <summary>
    /// Same handling as the sample wrapper: it exits early on an existing context error and writes
    /// back only a nonzero error from the helper.
    /// </summary>
    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcError error = CalcError.None;
        CalcReferenceResult[] operands = ArgHelper.OperandsWithCase(context, args, 0);
        if (context.jz != 0)
        {
            return 0.0;
        }

        double result = PopulationStdevFunction.ComputePopulationStdev(ref error, operands);
        if (error != 0)
        {
            context.jz = error;
        }

        return result;
    }

    /// <summary>
    /// Same sums as ComputeSampleStdev, divided by n² instead of n(n−1). For walked operands it
    /// first asks d for the Number and Error entries as an ArrayBounds, and it falls back to the
    /// pz/qa/qh walk when d returns null.
    /// </summary>
    public static double ComputePopulationStdev(ref CalcError error, CalcReferenceResult[] operands)
    {
        if (operands == null || operands.Length < 1)
        {
            error = CalcError.Div0;
            return 0.0;
        }

        double sum = 0.0;
        double sumOfSquares = 0.0;
        double count = 0.0;
        for (int i = 0; i < operands.Length; i++)
        {
            CalcReferenceResult operand = operands[i];
            if (operand.iz || operand.ix != ResultKind.Reference || operand.kh != 0)
            {
                if (operand.iz)
                {
                    operand.pz();
                    double number = default(double);
                    // The type list passed to d names Number and Error; the loop below still
                    // checks each item's type, so any other entry is ignored.
                    ArrayBounds values = operand.d(new CellValueType[] { CellValueType.Number, CellValueType.Error });
                    if (values != null)
                    {
                        foreach (CalcValue2 item in values)
                        {
                            if (item.i == CellValueType.Number)
                            {
                                number = item.j;
                                sum += number;
                                sumOfSquares += number * number;
                                count += 1.0;
                            }
                            else if (item.i == CellValueType.Error)
                            {
                                if (error == CalcError.None)
                                {
                                    error = item.m;
                                }

                                return 0.0;
                            }
                        }
                    }
                    else
                    {
                        // Fallback path: it classifies values exactly as the sample helper does,
                        // and the first error value ends the computation.
                        operand.pz();
                        while (operand.qa())
                        {
                            CalcValue2 value = operand.qh();
                            if (value.i == CellValueType.Number)
                            {
                                number = value.j;
                                sum += number;
                                sumOfSquares += number * number;
                                count += 1.0;
                            }
                            else if (value.i == CellValueType.Error)
                            {
                                if (error == CalcError.None)
                                {
                                    error = value.m;
                                }

                                return 0.0;
                            }
                        }
                    }
                }
                else
                {
                    if (operand.ki == CellValueType.Error)
                    {
                        if (error == CalcError.None)
                        {
                            error = operand.km;
                        }

                        return 0.0;
                    }

                    double result;
                    // Unlike the sample helper, a scalar that fails conversion ends the
                    // computation with whatever error TryGetDoubleArgument left, instead of being
                    // skipped.
                    if (!MathHelpers.TryGetDoubleArgument(ref error, operand, out result))
                    {
                        return 0.0;
                    }

                    sum += result;
                    sumOfSquares += result * result;
                    count += 1.0;
                }
            }
        }

        // As in STDEVPA, a single counted value yields Div0 even though n² would be 1.
        if (count <= 1.0)
        {
            if (error == CalcError.None)
            {
                error = CalcError.Div0;
            }

            return 0.0;
        }

        return Math.Sqrt(Math.Max(0.0, (count * sumOfSquares - sum * sum) / (count * count)));
    }
}

/// <summary>
/// Standard error of the predicted y in a linear regression of known_y's on known_x's, built from
/// five running sums over the positions where both ranges hold numbers.
/// </summary>
internal class SteyxFunction : FunctionBase2
{
    public SteyxFunction() : base(new string[1]
    {
        "STEYX"
    })
    {
        m = new ArgSpecList(new ArgSpec[2]
        {
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Value)
        });
        this.gx = true;
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcReferenceResult knownYs = args.ol(context, 0);
        CalcReferenceResult knownXs = args.ol(context, 1);
        // If either range has no values, the result is Value before any counting happens.
        if (!ArgChecker.HasValues(new CalcReferenceResult[] { knownYs, knownXs }))
        {
            context.jz = CalcError.Value;
            return 0.0;
        }

        double xValue;
        double yValue;
        double sumY = 0.0;
        double sumYSquares = 0.0;
        double sumX = 0.0;
        double sumXSquares = 0.0;
        double sumXY = 0.0;
        int count = 0;
        // Both ranges must hold the same number of values as counted by qp(CriteriaTypes.All);
        // otherwise the result is #N/A.
        if (knownYs.qp(CriteriaTypes.All) != knownXs.qp(CriteriaTypes.All))
        {
            context.jz = CalcError.NA;
            return 0.0;
        }

        // Both ranges restart with pz and advance together, so position k of one range pairs with
        // position k of the other. The loop stops as soon as either qa returns false.
        knownYs.pz();
        knownXs.pz();
        while (knownYs.qa() && knownXs.qa())
        {
            if (knownYs.ki == CellValueType.Number && knownXs.ki == CellValueType.Number)
            {
                yValue = knownYs.kj;
                xValue = knownXs.kj;
                sumY += yValue;
                sumYSquares += yValue * yValue;
                sumX += xValue;
                sumXSquares += xValue * xValue;
                sumXY += xValue * yValue;
                count++;
            }
            else
            {
                if (knownYs.ki == CellValueType.Error)
                {
                    if (context.jz == 0)
                    {
                        context.jz = knownYs.km;
                    }

                    return 0.0;
                }

                // A pair with no error that is not two numbers is skipped and does not count
                // toward n. A y error is checked before an x error, and an already stored error in
                // context.jz is kept.
                if (knownXs.ki != CellValueType.Error)
                {
                    continue;
                }

                if (context.jz == 0)
                {
                    context.jz = knownXs.km;
                }

                return 0.0;
            }
        }

        // count·(count−2) is zero for 0 or 2 pairs. A single pair passes this test, but the next
        // check catches it because n·Σx² − (Σx)² is then 0.
        if (count * (count - 2) == 0)
        {
            context.jz = CalcError.Div0;
            return 0.0;
        }

        // Equal x values also make this zero: x = 3, 3, 3 gives 3·27 − 81 = 0, so Div0.
        if (count * sumXSquares - sumX * sumX == 0.0)
        {
            context.jz = CalcError.Div0;
            return 0.0;
        }

        // Formula: sqrt((nΣy² − (Σy)² − (nΣxy − ΣxΣy)²/(nΣx² − (Σx)²)) / (n(n−2))). Example x
        // 1,2,3 and y 2,4,5: 135 − 121 = 14, (75 − 66)² = 81 and 42 − 36 = 6, so (14 − 13.5)/3 ≈
        // 0.1667 and the result is ≈ 0.408.
        return Math.Sqrt((count * sumYSquares - sumY * sumY - (count * sumXY - sumX * sumY) * (count * sumXY - sumX * sumY) /
                          (count * sumXSquares - sumX * sumX)) / (count * (count - 2)));
    }
}

/// <summary>
/// Tail probability of Student's t distribution for non-negative x with one or two tails. The maths
/// sits in the public static ComputeTDist, which takes the error by ref.
/// </summary>
internal class TDistFunction : FunctionBase2
{
    public TDistFunction() : base(new string[1]
    {
        "TDIST"
    })
    {
        m = new ArgSpecList(new ArgSpec[3]
        {
            new ArgSpec(ArgType.Number),
            new ArgSpec(ArgType.Number),
            new ArgSpec(ArgType.Number)
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        double x = args.oo(context, 0);
        double degreesOfFreedom = args.oo(context, 1);
        double tails = args.oo(context, 2);
        // The current context error is passed in and is replaced by whatever ComputeTDist leaves,
        // including on success.
        CalcError error = context.jz;
        double result = TDistFunction.ComputeTDist(ref error, x, degreesOfFreedom, tails);
        context.jz = error;
        return result;
    }

    public static double ComputeTDist(ref CalcError error, double x, double degreesOfFreedom, double tails)
    {
        // degreesOfFreedom goes through ArgConverter.b with the same ref error; the range check
        // below sets Num only if no error is held yet.
        degreesOfFreedom = ArgConverter.b(degreesOfFreedom, ref error);
        // Only tails of exactly 1 or 2 pass; a negative x is rejected rather than mirrored.
        if (degreesOfFreedom < 1.0 || ((tails != 1.0) && (tails != 2.0)) || (x < 0.0))
        {
            if (error == CalcError.None)
            {
                error = CalcError.Num;
            }

            return 0.0;
        }

        // work first holds df for the two derived quantities, then is reset to 1.0 so it can hold
        // the previous series sum.
        double work = degreesOfFreedom;
        double scaled = x / Math.Sqrt(work);
        // ratio = df/(df + x²) is the factor every series term is multiplied by; scaled = x/√df.
        double ratio = work / (work + x * x);
        double limit = work - 2.0;
        // parity chooses the closing formula: parity 0 multiplies the series by √ratio, parity 1
        // adds an arctangent term.
        double parity = work % 2.0;
        double seriesSum = 1.0;
        double term = 1.0;
        work = 1.0;
        // Divisors start at 2 when parity is 0 and at 3 when it is 1, advancing by 2 up to df − 2.
        // For df from 1 to 3, limit is below 2 and seriesSum stays at 1.
        double start = 2.0 + parity;
        double divisor = start;
        if (limit >= 2.0)
        {
            // The loop counter starts from ArgConverter.b(start) while divisor carries the same
            // value as a double.
            for (int i = ArgConverter.b(start, ref error); i <= limit; i += 2)
            {
                // Each term is the previous one times ratio·(d−1)/d. Once adding a term leaves
                // seriesSum equal to work, the previous sum, further terms cannot change it and
                // the loop stops.
                term = term * ratio * (divisor - 1.0) / divisor;
                seriesSum += term;
                if (seriesSum == work)
                {
                    break;
                }

                work = seriesSum;
                divisor += 2.0;
            }
        }

        // Even case. Example x = 1, df = 2, tails = 1: scaled ≈ 0.7071, ratio = 2/3 and seriesSum
        // = 1, so the result is 1 − (0.5 + 0.5·0.7071·0.8165) ≈ 0.2113.
        if (parity != 1.0)
        {
            return tails * (1.0 - (0.5 + 0.5 * scaled * Math.Sqrt(ratio) * seriesSum));
        }

        // With df equal to 1 the series is dropped and only the arctangent remains. Example x = 1,
        // tails = 2: atan(1) ≈ 0.7854 times 0.3183098862 ≈ 0.25, so the result is 2·(1 − 0.75) =
        // 0.5.
        if (Math.Abs(degreesOfFreedom - 1.0) < double.Epsilon)
        {
            seriesSum = 0.0;
        }

        return tails * (1.0 - (0.5 + (scaled * ratio * seriesSum + Math.Atan(scaled)) * 0.3183098862));
    }
}

/// <summary>
/// Returns a t value for a two-tailed probability. It uses closed forms when df is 1 or 2, and a
/// coefficient-based approximation, sometimes refined with a standard normal quantile, otherwise. A
/// probability of exactly 1 makes the result negated.
/// </summary>
internal class TInvFunction : FunctionBase2
{
    public TInvFunction() : base(new string[2]
    {
        "TINV",
        "T.INV.2T"
    })
    {
        m = new ArgSpecList(new ArgSpec[2]
        {
            new ArgSpec(ArgType.Number),
            new ArgSpec(ArgType.Number)
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        double probability = args.oo(context, 0);
        double degreesOfFreedom = args.oo(context, 1);
        // df goes through ArgConverter.a, which also receives the context and Num.
        degreesOfFreedom = ArgConverter.a(degreesOfFreedom, context, CalcError.Num);
        double tolerance = 1E-12;
        // The probability must lie in (0, 1] and df in [1, 10^10]; anything else gives Num.
        if (probability <= 0.0 || 1.0 < probability || degreesOfFreedom < 1.0 || degreesOfFreedom > Math.Pow(10.0, 10.0))
        {
            context.jz = CalcError.Num;
            return 0.0;
        }

        // After the check halfProbability is at most 0.5.
        double halfProbability = probability / 2.0;
        int negate;
        double tailProbability;
        if (degreesOfFreedom > 1E+20)
        {
            CalcError error = context.jz;
            double normal = InverseNormal.NormInv(ref error, halfProbability, 0.0, 1.0);
            context.jz = error;
            return normal;
        }

        // For p below 1 this branch runs and tailProbability equals p again. Only p = 1 reaches
        // the else branch, with tailProbability 1 and negate set, which flips the sign of the
        // final result.
        if (halfProbability < 0.5)
        {
            negate = 0;
            tailProbability = 2.0 * halfProbability;
        }
        else
        {
            negate = 1;
            tailProbability = 2.0 * (1.0 - halfProbability);
        }

        double result;
        // df equal to 2 within tolerance gives sqrt(2/(p(2−p)) − 2). Example p = 0.5: 2/0.75 − 2 ≈
        // 0.6667, so the result is ≈ 0.8165. The largest finite double is used when
        // tailProbability is not positive.
        if (Math.Abs(degreesOfFreedom - 2.0) < tolerance)
        {
            result = ((tailProbability > 0.0) ? Math.Sqrt(2.0 / (tailProbability * (2.0 - tailProbability)) - 2.0) : 1.7976931348623157E+308);
        }
        else if (degreesOfFreedom < 1.0 + tolerance)
        {
            result = ((tailProbability > 0.0) ? (0.0 - Math.Tan((tailProbability + 1.0) * (Math.PI / 2.0))) : 1.7976931348623157E+308);
        }
        else
        {
            // General df: coefA through coefD depend only on df, and y starts as (coefD·p)^(2/df).
            double coefA = 1.0 / (degreesOfFreedom - 0.5);
            double coefB = 48.0 / (coefA * coefA);
            double coefC = ((20700.0 * coefA / coefB - 98.0) * coefA - 16.0) * coefA + 96.36;
            double coefD = ((94.5 / (coefB + coefC) - 3.0) / coefB + 1.0) * Math.Sqrt(coefA * (Math.PI / 2.0)) * degreesOfFreedom;
            double y = Math.Pow(coefD * tailProbability, 2.0 / degreesOfFreedom);
            // When y exceeds 0.05 + coefA, y is rebuilt from the standard normal quantile of p/2
            // from InverseNormal.NormInv. An error from that call ends the evaluation with 0.
            if (y > 0.05 + coefA)
            {
                CalcError error = context.jz;
                double normal = InverseNormal.NormInv(ref error, 0.5 * tailProbability, 0.0, 1.0);
                context.jz = error;
                if (context.jz != 0)
                {
                    return 0.0;
                }

                double quantile = normal;
                y = quantile * quantile;
                // For df below 5, coefC gets an extra term that depends on df and the quantile
                // before the main update.
                if (degreesOfFreedom < 5.0)
                {
                    coefC += 0.3 * (degreesOfFreedom - 4.5) * (quantile + 0.6);
                }

                coefC = (((0.05 * coefD * quantile - 5.0) * quantile - 7.0) * quantile - 2.0) * quantile + coefB + coefC;
                y = (((((0.4 * y + 6.3) * y + 36.0) * y + 94.5) / coefC - y - 3.0) / coefB + 1.0) *
                    quantile;
                y = coefA * y * y;
                // For small y, 0.5y² + y replaces e^y − 1, which avoids subtracting 1 from a value
                // close to 1.
                y = ((y > 0.002) ? (Math.Exp(y) - 1.0) : (0.5 * y * y + y));
            }
            else
            {
                // Otherwise y is corrected directly, without the normal quantile.
                y = (((1.0 / (((degreesOfFreedom + 6.0) / (degreesOfFreedom * y) - 0.089 * coefD - 0.822) * (degreesOfFreedom + 2.0) * 3.0) +
                       0.5 / (degreesOfFreedom + 4.0)) * y - 1.0) * (degreesOfFreedom + 1.0) /
                     (degreesOfFreedom + 2.0)) + 1.0 / y;
            }

            // Both branches leave y so that the t value is sqrt(df·y).
            result = Math.Sqrt(degreesOfFreedom * y);
        }

        if (negate != 0)
        {
            result = 0.0 - result;
        }

        return result;
    }
}

/// <summary>
/// Fits a least-squares line, or a multi-variable plane, to known y's against known x's (defaulting
/// to 1, 2, 3, …) and returns predictions at new x's as an array result cell. A const argument
/// given as an array makes every element its own single-value fit.
/// </summary>
internal class TrendFunction : ArrayFunctionBase
{
    public TrendFunction() : base(new string[1]
    {
        "TREND"
    })
    {
        m = new ArgSpecList(new ArgSpec[4]
        {
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Value)
        });
        this.gx = true;
    }

    public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
    {
        CalcReferenceResult knownYs = args.ol(context, 0);
        CalcReferenceResult knownXs = args.ol(context, 1);
        CalcReferenceResult newXs = args.ol(context, 2);
        CalcReferenceResult constArg = args.ol(context, 3);
        // rowCount and columnCount take const's jh and ji and default to 1 when it is omitted;
        // only the array-const path uses them, to size constValues and the output grid.
        int rowCount = ((constArg == null) ? 1 : constArg.jh);
        int columnCount = ((constArg == null) ? 1 : constArg.ji);
        // Only a non-reference const whose kh is Array is treated element by element. Any other
        // const goes through the scalar path and reads only qk(0, 0).
        bool constIsArray =
            constArg != null && constArg.ix != ResultKind.Reference && constArg.kh == CellValueType.Array;
        object[,] constValues = null;
        CalcError calcError = CalcError.None;
        bool useConstant = true;
        // Only known_y's must hold values; the other arguments may be null.
        if (!ArgChecker.HasValues(new CalcReferenceResult[] { knownYs }))
        {
            context.jz = CalcError.Value;
            return null;
        }

        double[,] y, x;
        CalcError error;
        double[,] inputXHat;
        if (constIsArray)
        {
            // Each element is converted with CalcHelper.u. A conversion error is stored as that
            // CalcError in the element's slot, and calcError is reset so the next element starts
            // clean.
            constValues = new object[rowCount, columnCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    CalcValue2 cell = constArg.qk(i, j);
                    constValues[i, j] =
                        GrapeCity.Documents.Excel.CalcHelper.u(cell, ref calcError, args.hp);
                    if (calcError != 0)
                    {
                        constValues[i, j] = calcError;
                        calcError = CalcError.None;
                    }
                }
            }
        }
        else if (constArg != null)
        {
            // A scalar const is converted the same way, but here a conversion error fails the
            // whole call.
            useConstant = GrapeCity.Documents.Excel.CalcHelper.u(constArg.qk(0, 0), ref calcError, args.hp);
            if (calcError != 0)
            {
                context.jz = calcError;
                return null;
            }
        }

        // Each array is sized from its operand's jh by ji before ReadNumbers fills it. A read
        // error is copied into context.jz and the call returns null.
        y = new double[knownYs.jh, knownYs.ji];
        x = (inputXHat = null);
        error = context.jz;
        Distributions.ReadNumbers(ref error, knownYs, ref y, false);
        context.jz = error;
        if (context.jz != 0)
        {
            return null;
        }

        // Without known_x's the x values are 1, 2, 3, … in row-major order over y's shape: a 2×3 y
        // gets x = [[1,2,3],[4,5,6]].
        if (knownXs == null)
        {
            int rows = knownYs.jh;
            int columns = knownYs.ji;
            x = new double[rows, columns];
            for (int k = 0; k < rows; k++)
            {
                for (int l = 0; l < columns; l++)
                {
                    x[k, l] = (double)(k * columns + l) + 1.0;
                }
            }
        }
        else
        {
            x = new double[knownXs.jh, knownXs.ji];
            CalcError error2 = context.jz;
            Distributions.ReadNumbers(ref error2, knownXs, ref x, false);
            context.jz = error2;
            if (context.jz != 0)
            {
                return null;
            }
        }

        // Without new_x's the predictions are made at the known x values, and the same array is
        // reused.
        if (newXs == null)
        {
            inputXHat = x;
        }
        else
        {
            inputXHat = new double[newXs.jh, newXs.ji];
            CalcError error3 = context.jz;
            Distributions.ReadNumbers(ref error3, newXs, ref inputXHat, false);
            context.jz = error3;
            if (context.jz != 0)
            {
                return null;
            }
        }

        // Array const: one output cell per const element, each from a full ComputeTrend call with
        // singleValue true. The cell holds the prediction at newX[0,0] only, or the intercept when
        // newX is empty.
        if (constIsArray)
        {
            int gridRows = rowCount;
            int gridColumns = columnCount;
            ValueGrid value = new ValueGrid(gridRows, gridColumns, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < columnCount; col++)
                {
                    // An element that failed conversion puts its error into the matching output
                    // cell instead of a number.
                    if (constValues[row, col] is CalcError)
                    {
                        ValueGrid grid = value;
                        int gridRow = row;
                        int gridColumn = col;
                        CalcValue2 cell = default(CalcValue2);
                        cell.m = (CalcError)constValues[row, col];
                        grid[gridRow, gridColumn] = cell;
                        continue;
                    }

                    double[,] array = TrendFunction.ComputeTrend(context, knownYs, y, x, inputXHat,
                        (bool)constValues[row, col], constIsArray);
                    // A null result with context.jz still zero means the shapes did not fit in
                    // single-value mode. That cell gets Ref and the remaining cells are still
                    // computed, while a set context.jz aborts the whole result.
                    if (array == null)
                    {
                        if (context.jz != 0)
                        {
                            return null;
                        }

                        ValueGrid grid2 = value;
                        int gridRow2 = row;
                        int gridColumn2 = col;
                        CalcValue2 cell = default(CalcValue2);
                        cell.m = CalcError.Ref;
                        grid2[gridRow2, gridColumn2] = cell;
                    }
                    else
                    {
                        ValueGrid grid3 = value;
                        int gridRow3 = row;
                        int gridColumn3 = col;
                        CalcValue2 cell = default(CalcValue2);
                        cell.j = array[0, 0];
                        grid3[gridRow3, gridColumn3] = cell;
                    }
                }
            }

            CalcResultCell resultCell = new CalcResultCell(knownYs.iw, true);
            resultCell.rb(value);
            return resultCell;
        }

        // Scalar or omitted const: a single ComputeTrend call yields the whole prediction array.
        double[,] array2 = TrendFunction.ComputeTrend(context, knownYs, y, x, inputXHat, useConstant, false);
        if (context.jz != 0)
        {
            return null;
        }

        CalcResultCell resultCell2 = new CalcResultCell(knownYs.iw, true);
        resultCell2.d(array2);
        return resultCell2;
    }

    /// <summary>
    /// Handles two layouts. In the first, y and x have the same shape and a simple regression runs
    /// over every cell. In the second, y is one column or row and x has one column or row per
    /// variable, solved through normal equations. Other shapes return null, with Ref set only when
    /// singleValue is false.
    /// </summary>
    private static double[,] ComputeTrend(CalcContext2 context, CalcReferenceResult knownYsOperand, double[,] knownY,
        double[,] knownX, double[,] newX, bool useConstant, bool singleValue)
    {
        double[,] result = null;
        if (knownY.GetLength(0) == knownX.GetLength(0) && knownY.GetLength(1) == knownX.GetLength(1))
        {
            // n comes from the y operand's dimensions; the shapes match here, so it equals the
            // number of cells summed below.
            double count = (double)((long)knownYsOperand.jh * (long)knownYsOperand.ji);
            double sumX = 0.0;
            double sumXSquares = 0.0;
            double sumY = 0.0;
            double sumXY = 0.0;
            for (int i = 0; i < knownYsOperand.jh; i++)
            {
                for (int j = 0; j < knownYsOperand.ji; j++)
                {
                    double xValue = knownX[i, j];
                    double yValue = knownY[i, j];
                    sumX += xValue;
                    sumXSquares += xValue * xValue;
                    sumY += yValue;
                    sumXY += xValue * yValue;
                }
            }

            double slope;
            double intercept;
            // Least-squares slope and intercept. Example x 1,2,3 and y 2,4,5: denominator 3·14 −
            // 36 = 6, slope (75 − 66)/6 = 1.5 and intercept (11·14 − 6·25)/6 ≈ 0.667, so a new x
            // of 4 predicts ≈ 6.667.
            if (useConstant)
            {
                double denominator = count * sumXSquares - sumX * sumX;
                // When every x is equal the slope cannot be solved, so a flat line at the mean of
                // y is used instead.
                if (denominator == 0.0)
                {
                    slope = 0.0;
                    intercept = sumY / count;
                }
                else
                {
                    slope = (count * sumXY - sumX * sumY) / denominator;
                    intercept = (sumY * sumXSquares - sumX * sumXY) / denominator;
                }
            }
            else
            {
                // Without the constant the line goes through the origin, with slope Σxy/Σx² and
                // intercept 0.
                slope = sumXY / sumXSquares;
                intercept = 0.0;
            }

            int newRows = newX.GetLength(0);
            int newColumns = newX.GetLength(1);
            // singleValue returns a 1×1 array from newX[0,0], or the intercept when newX is empty;
            // otherwise the output takes newX's shape cell for cell.
            if (singleValue)
            {
                result = new double[1, 1];
                if (newRows > 0 && newColumns > 0)
                {
                    result[0, 0] = slope * newX[0, 0] + intercept;
                }
                else
                {
                    result[0, 0] = intercept;
                }
            }
            else
            {
                result = new double[newRows, newColumns];
                for (int k = 0; k < newRows; k++)
                {
                    for (int l = 0; l < newColumns; l++)
                    {
                        result[k, l] = slope * newX[k, l] + intercept;
                    }
                }
            }

            return result;
        }

        // The second layout accepts two shapes. y can be one column with x having the same row
        // count, each x column being a variable. Or y can be one row with x having the same column
        // count, each x row being a variable.
        if (knownY.GetLength(1) == 1 && knownY.GetLength(0) == knownX.GetLength(0) ||
            (knownY.GetLength(0) == 1 && knownY.GetLength(1) == knownX.GetLength(1)))
        {
            int observations;
            int variables;
            double[] yValues;
            double[,] xValues;
            // Both branches copy into an observations × variables layout so the normal equations
            // are built from one shape; the row case transposes x.
            if (knownY.GetLength(1) == 1)
            {
                observations = knownX.GetLength(0);
                variables = knownX.GetLength(1);
                xValues = new double[observations, variables];
                yValues = new double[observations];
                for (int obs = 0; obs < observations; obs++)
                {
                    yValues[obs] = knownY[obs, 0];
                }

                for (int obs = 0; obs < observations; obs++)
                {
                    for (int col = 0; col < variables; col++)
                    {
                        xValues[obs, col] = knownX[obs, col];
                    }
                }
            }
            else
            {
                observations = knownX.GetLength(1);
                variables = knownX.GetLength(0);
                xValues = new double[observations, variables];
                yValues = new double[observations];
                for (int obs = 0; obs < observations; obs++)
                {
                    yValues[obs] = knownY[0, obs];
                }

                for (int obs = 0; obs < observations; obs++)
                {
                    for (int col = 0; col < variables; col++)
                    {
                        xValues[obs, col] = knownX[col, obs];
                    }
                }
            }

            // Augmented normal-equation matrix: index 0 stands for the constant term, 1..variables
            // for the x variables, and the last column holds the right-hand sides Σy and Σx_k·y.
            double[,] matrix = new double[variables + 1, variables + 2];
            for (int obs = 0; obs < observations; obs++)
            {
                // Each observation adds to Σx_k, Σx_k·y and Σx_j·x_k; mirrored entries are copied
                // so the matrix stays symmetric.
                matrix[0, variables + 1] = matrix[0, variables + 1] + yValues[obs];
                for (int col = 0; col < variables; col++)
                {
                    matrix[0, col + 1] = matrix[0, col + 1] + xValues[obs, col];
                    matrix[col + 1, 0] = matrix[0, col + 1];
                    matrix[col + 1, variables + 1] =
                        matrix[col + 1, variables + 1] + xValues[obs, col] * yValues[obs];
                    for (int other = col; other < variables; other++)
                    {
                        matrix[other + 1, col + 1] =
                            matrix[other + 1, col + 1] + xValues[obs, col] * xValues[obs, other];
                        matrix[col + 1, other + 1] = matrix[other + 1, col + 1];
                    }
                }
            }

            // matrix[0,0] is the observation count, the constant's coefficient in its own
            // equation.
            matrix[0, 0] = (double)observations;
            double factor;
            if (useConstant)
            {
                // Gauss–Jordan elimination scales each pivot row to 1 and clears the pivot column
                // in every other row, leaving the solution in the last column. A zero pivot is
                // swapped with a later row that has a nonzero entry in that column; if none exists
                // the result is NA.
                for (int pivot = 0; pivot < variables + 1; pivot++)
                {
                    if (matrix[pivot, pivot] == 0.0)
                    {
                        bool swapped = false;
                        for (int candidate = pivot + 1; !swapped && candidate < variables + 1; candidate++)
                        {
                            if (matrix[candidate, pivot] != 0.0)
                            {
                                for (int column = 0; column < variables + 2; column++)
                                {
                                    double temp = matrix[pivot, column];
                                    matrix[pivot, column] = matrix[candidate, column];
                                    matrix[candidate, column] = temp;
                                }

                                swapped = true;
                            }
                        }

                        if (!swapped)
                        {
                            context.jz = CalcError.NA;
                            return null;
                        }
                    }

                    factor = 1.0 / matrix[pivot, pivot];
                    for (int column = 0; column < variables + 2; column++)
                    {
                        matrix[pivot, column] = matrix[pivot, column] * factor;
                    }

                    for (int target = 0; target < variables + 1; target++)
                    {
                        if (target != pivot)
                        {
                            factor = 0.0 - matrix[target, pivot];
                            for (int column = 0; column < variables + 2; column++)
                            {
                                matrix[target, column] = matrix[target, column] + factor * matrix[pivot, column];
                            }
                        }
                    }
                }
            }
            else
            {
                // Without the constant, row and column 0 stay out of the elimination, so only the
                // variable coefficients are solved.
                for (int pivot = 1; pivot < variables + 1; pivot++)
                {
                    if (matrix[pivot, pivot] == 0.0)
                    {
                        bool swapped = false;
                        for (int candidate = pivot + 1; !swapped && candidate < variables + 1; candidate++)
                        {
                            if (matrix[candidate, pivot] != 0.0)
                            {
                                for (int column = 0; column < variables + 2; column++)
                                {
                                    double temp = matrix[pivot, column];
                                    matrix[pivot, column] = matrix[candidate, column];
                                    matrix[candidate, column] = temp;
                                }

                                swapped = true;
                            }
                        }

                        if (!swapped)
                        {
                            context.jz = CalcError.NA;
                            return null;
                        }
                    }

                    factor = 1.0 / matrix[pivot, pivot];
                    for (int column = 1; column < variables + 2; column++)
                    {
                        matrix[pivot, column] = matrix[pivot, column] * factor;
                    }

                    for (int target = 1; target < variables + 1; target++)
                    {
                        if (target != pivot)
                        {
                            factor = 0.0 - matrix[target, pivot];
                            for (int column = 1; column < variables + 2; column++)
                            {
                                matrix[target, column] = matrix[target, column] + factor * matrix[pivot, column];
                            }
                        }
                    }

                    // Zeroing matrix[0, variables+1] makes the intercept read below equal 0.
                    matrix[0, variables + 1] = 0.0;
                }
            }

            // After elimination matrix[0, variables+1] is the intercept and matrix[k+1,
            // variables+1] is the coefficient of variable k. For a column y, each newX row is one
            // point, with one column per variable.
            if (knownY.GetLength(1) == 1)
            {
                // Single-value mode uses only the first coefficient, applied to newX[0,0].
                if (singleValue)
                {
                    result = new double[1, 1];
                    if (newX.GetLength(0) > 0 && newX.GetLength(1) > 0)
                    {
                        result[0, 0] = matrix[0, variables + 1] + matrix[1, variables + 1] * newX[0, 0];
                    }
                    else
                    {
                        result[0, 0] = matrix[0, variables + 1];
                    }
                }
                else
                {
                    result = new double[newX.GetLength(0), 1];
                    for (int row = 0; row < newX.GetLength(0); row++)
                    {
                        double value = matrix[0, variables + 1];
                        for (int col = 0; col < variables; col++)
                        {
                            value += matrix[col + 1, variables + 1] * newX[row, col];
                        }

                        result[row, 0] = value;
                    }
                }

                return result;
            }

            if (singleValue)
            {
                result = new double[1, 1];
                if (newX.GetLength(0) > 0 && newX.GetLength(1) > 0)
                {
                    result[0, 0] = matrix[0, variables + 1] + matrix[1, variables + 1] * newX[0, 0];
                }
                else
                {
                    result[0, 0] = matrix[0, variables + 1];
                }
            }
            else
            {
                // For a row y, each newX column is one point whose rows supply the variables, so
                // the output is a single row.
                result = new double[1, newX.GetLength(1)];
                for (int column = 0; column < newX.GetLength(1); column++)
                {
                    double value = matrix[0, variables + 1];
                    for (int col = 0; col < variables; col++)
                    {
                        value += matrix[col + 1, variables + 1] * newX[col, column];
                    }

                    result[0, column] = value;
                }
            }
        }
        else if (!singleValue)
        {
            // Incompatible shapes set Ref only for a full result; in single-value mode null is
            // returned with no error, and TREND's array-const loop marks just that cell.
            context.jz = CalcError.Ref;
        }

        return result;
    }
}

/// <summary>
/// Mean after dropping a fraction of the sorted values, half of the dropped count from each end.
/// </summary>
internal class TrimMeanFunction : FunctionBase2
{
    public TrimMeanFunction() : base(new string[1]
    {
        "TRIMMEAN"
    })
    {
        m = new ArgSpecList(new ArgSpec[2]
        {
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Number)
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcReferenceResult values = args.ol(context, 0);
        double percent = args.oo(context, 1);
        // If the values argument holds nothing, 0 is returned without setting an error.
        if (!ArgChecker.HasValues(new CalcReferenceResult[] { values }))
        {
            return 0.0;
        }

        if (context.jz != 0)
        {
            return 0.0;
        }

        // percent must lie in [0, 1); anything else gives Num.
        if (percent is < 0.0 or >= 1.0)
        {
            context.jz = CalcError.Num;
            return 0.0;
        }

        // The result of values.qc(true) goes straight into context.jz, and any nonzero value stops
        // the evaluation.
        context.jz = values.qc(true);
        if (context.jz != 0)
        {
            return 0.0;
        }

        double sum;
        List<double> list = new List<double>();
        int trimCount;
        // An operand with iz set yields its values through qe; otherwise it is read as one number.
        if (values.iz)
        {
            values.pz();
            double item;
            while (values.qe(out item))
            {
                list.Add(item);
            }
        }
        else
        {
            double item;
            CalcError error = context.jz;
            if (!MathHelpers.TryGetDoubleArgument(ref error, values, out item))
            {
                context.jz = error;
                return 0.0;
            }

            context.jz = error;
            list.Add(item);
        }

        // Ascending order puts the values to drop at both ends of the list.
        list.Sort();
        sum = 0.0;
        // Integer division by two rounds odd counts down: a product of 2 (10 values at 0.2) drops
        // one value from each end, and a converted product of 3 also drops just one from each end.
        trimCount = ArgConverter.a((double)list.Count * percent, context, CalcError.Num) / 2;
        for (int i = trimCount; i < list.Count - trimCount; i++)
        {
            sum += list[i];
        }

        // Averages what remains. Example: sorted 1,2,3,4,100 with trimCount 1 averages 2, 3 and 4
        // to 3.
        return sum / (double)(list.Count - (trimCount + trimCount));
    }
}

/// <summary>
/// Returns the t-test probability for two samples. Type 1 uses paired differences, type 2 a pooled
/// variance, and type 3 separate variances with weighted degrees of freedom.
/// </summary>
internal class TTestFunction : FunctionBase2
{
    public TTestFunction() : base(new string[2]
    {
        "TTEST",
        "T.TEST"
    })
    {
        m = new ArgSpecList(new ArgSpec[4]
        {
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Value),
            new ArgSpec(ArgType.Number),
            new ArgSpec(ArgType.Number)
        });
        this.gx = true;
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcReferenceResult first = args.ol(context, 0);
        CalcReferenceResult second = args.ol(context, 1);
        double tails = args.oo(context, 2);
        double type = args.oo(context, 3);
        if (!ArgChecker.HasValues(new CalcReferenceResult[] { first, second }))
        {
            context.jz = CalcError.Value;
            return 0.0;
        }

        // tails and type pass through ArgConverter.a before the checks; only 1 or 2 tails and
        // types 1 to 3 are accepted.
        tails = ArgConverter.a(tails, context, CalcError.Num);
        type = ArgConverter.a(type, context, CalcError.Num);
        if (((tails != 1.0) && (tails != 2.0)) || (type < 1.0 || type > 3.0))
        {
            context.jz = CalcError.Num;
            return 0.0;
        }

        double mean1;
        double tStatistic;
        double degrees;
        if (type == 1.0)
        {
            CalcError error = context.jz;
            // The paired test works on per-position differences of the two ranges, taken from
            // Distributions.PairedDifferences.
            double[] differences = Distributions.PairedDifferences(ref error, first, second);
            context.jz = error;
            if (context.jz != 0)
            {
                return 0.0;
            }

            double sum = 0.0;
            double mean = 0.0;
            double squaredDeviations = 0.0;
            double count = 0.0;
            // Single-pass mean and squared deviations: delta is the gap to the current mean, the
            // mean moves by delta/(k+1), and squaredDeviations grows by k·delta·step, where k is
            // the count before this value. Example differences 1 and 3: after 1 the mean is 1 with
            // 0; after 3, delta 2 and step 1 give mean 2 and squaredDeviations 2.
            for (int i = 0; i < differences.Length; i++)
            {
                double delta = differences[i] - mean;
                double step = delta / (count + 1.0);
                mean += step;
                squaredDeviations += count * delta * step;
                count += 1.0;
                sum += differences[i];
            }

            // Fewer than two differences give Div0.
            if ((count - 1.0) == 0.0 || count == 0.0)
            {
                context.jz = CalcError.Div0;
                return 0.0;
            }

            // The sample standard deviation uses n − 1; a NaN or infinite value becomes Num.
            double stdDev = Math.Sqrt(squaredDeviations / (count - 1.0));
            if (double.IsNaN(stdDev) || double.IsInfinity(stdDev))
            {
                context.jz = CalcError.Num;
                return 0.0;
            }

            // t = mean/(sd/√n) with df = n − 1. Continuing the example: sd = √2, so t = 2/(√2/√2)
            // = 2 and df = 1.
            mean1 = sum / count;
            tStatistic = mean1 / (stdDev / Math.Sqrt(count));
            degrees = count - 1.0;
        }
        else
        {
            // Accumulate fills the metrics for one range. The code uses Count as n, Maximum
            // divided by n − 1 as the variance and Step divided by n as the mean.
            RangeMetrics metrics = new RangeMetrics
            {
                Count = 0,
                Minimum = 0.0,
                Maximum = 0.0,
                IsEnabled = false,
                Step = 0.0
            };
            Distributions.Accumulate(ref metrics, first);
            int count1 = metrics.Count;
            if (count1 <= 1)
            {
                context.jz = CalcError.Div0;
                return 0.0;
            }

            double variance1 = metrics.Maximum / (double)(count1 - 1);
            mean1 = metrics.Step / (double)count1;
            // The metrics are reset before the second range so no sums carry over.
            metrics = new RangeMetrics
            {
                Count = 0,
                Minimum = 0.0,
                Maximum = 0.0,
                IsEnabled = false,
                Step = 0.0
            };
            Distributions.Accumulate(ref metrics, second);
            int count2 = metrics.Count;
            if (count2 <= 1)
            {
                context.jz = CalcError.Div0;
                return 0.0;
            }

            double variance2 = metrics.Maximum / (double)(count2 - 1);
            double mean2 = metrics.Step / (double)count2;
            // Type 3: the weight w = (v1/n1)/(v1/n1 + v2/n2) gives df = 1/(w²/(n1−1) +
            // (1−w)²/(n2−1)), and t uses the unpooled standard error.
            if (type != 2.0)
            {
                double weight = variance1 / (double)count1 / (variance1 / (double)count1 + variance2 / (double)count2);
                degrees = 1.0 / (weight * weight / (double)(count1 - 1) + (1.0 - weight) * (1.0 - weight) /
                    (double)(count2 - 1));
                tStatistic = (mean1 - mean2) / Math.Sqrt(variance1 / (double)count1 + variance2 / (double)count2);
            }
            else
            {
                // Type 2: the variances are pooled, weighted by each sample's n − 1, with df = n1
                // + n2 − 2.
                degrees = (double)(count1 + count2 - 2);
                double pooledVariance = ((double)(count1 - 1) * variance1 + (double)(count2 - 1) * variance2) / degrees;
                tStatistic = (mean1 - mean2) / Math.Sqrt(pooledVariance * (1.0 / (double)count1 + 1.0 / (double)count2));
            }
        }

        // The sign of t is dropped, so swapping the two ranges gives the same probability.
        tStatistic = Math.Abs(tStatistic);
        CalcError betaError = context.jz;
        // The beta call takes a = df/2, b = 0.5 and x = df/(df + t²). In the paired example, df =
        // 1 and t = 2 give x = 0.2.
        double probability = Distributions.RegularizedBeta(ref betaError, 0.5 * degrees, 0.5, degrees / (degrees + tStatistic * tStatistic));
        context.jz = betaError;
        if (context.jz != 0)
        {
            return 0.0;
        }

        // The factor 0.5·tails makes the two-tailed result twice the one-tailed one.
        return 0.5 * tails * probability;
    }
}

/// <summary>
/// Sample variance in which logical values count as 1 or 0 and text as 0 inside walked operands.
/// </summary>
internal class VarianceAFunction : FunctionBase2
{
    public VarianceAFunction() : base(new string[1]
    {
        "VARA"
    })
    {
        n = new ArgSpecList(new ArgType[1]
        {
            ArgType.Value
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        Dependency values = ArgHelper.Operands(args, 0);
        if (values == null || values.hn < 1)
        {
            throw new ArgumentException("values");
        }

        double sum = 0.0;
        double sumOfSquares = 0.0;
        double count = 0.0;
        int valueCount = values.hn;
        for (int i = 0; i < valueCount; i++)
        {
            CalcReferenceResult operand = values.ol(context, i);
            // Unlike STDEVPA, every Reference is walked whatever kh holds; only non-reference
            // scalars without iz go through TryGetDoubleArgument.
            if (operand.iz || operand.ix == ResultKind.Reference)
            {
                operand.pz();
                while (operand.qa())
                {
                    if (operand.ki == CellValueType.Number)
                    {
                        sum += operand.kj;
                        sumOfSquares += operand.kj * operand.kj;
                        count += 1.0;
                    }
                    else if (operand.ki == CellValueType.Logical)
                    {
                        double number = ((!operand.kl) ? 0.0 : 1.0);
                        sum += number;
                        sumOfSquares += number * number;
                        count += 1.0;
                    }
                    else if (operand.ki == CellValueType.Text)
                    {
                        // Text only increments n, which has the same effect as a value of 0.
                        count += 1.0;
                    }
                    else if (operand.ki == CellValueType.Error)
                    {
                        context.jz = operand.km;
                        return 0.0;
                    }
                }

                continue;
            }

            double result;
            CalcError error = context.jz;
            if (!MathHelpers.TryGetDoubleArgument(ref error, operand, out result))
            {
                context.jz = error;
                return 0.0;
            }

            context.jz = error;
            sum += result;
            sumOfSquares += result * result;
            count += 1.0;
        }

        if (count <= 1.0)
        {
            context.jz = CalcError.Div0;
            return 0.0;
        }

        // Same expression as the sample standard deviation without the square root.
        return Math.Max(0.0, (count * sumOfSquares - sum * sum) / (count * (count - 1.0)));
    }
}

/// <summary>
/// VAR and VAR.S: sample variance of Number values only, with a wrapper that mirrors the sample
/// standard deviation's.
/// </summary>
internal class VarianceFunction : FunctionBase2
{
    public VarianceFunction() : base(new string[2]
    {
        "VAR",
        "VAR.S"
    })
    {
        n = new ArgSpecList(new ArgType[1]
        {
            ArgType.Value
        });
    }

    protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
    {
        CalcError error = CalcError.None;
        CalcReferenceResult[] operands = ArgHelper.OperandsWithCase(context, args, 0);
        if (context.jz != 0)
        {
            return 0.0;
        }

        double result = VarianceFunction.ComputeSampleVariance(ref error, operands);
        if (error != 0)
        {
            context.jz = error;
        }

        return result;
    }

    /// <summary>
    /// Same sums as ComputeSampleStdev but without the square root. Every Reference or iz operand
    /// is walked, and a scalar that TryGetDoubleArgument cannot convert ends the computation with
    /// its error. Example 2,4,4,4,5,5,7,9: 256/56 ≈ 4.571.
    /// </summary>
    public static double ComputeSampleVariance(ref CalcError error, CalcReferenceResult[] operands)
    {
        if (operands == null || operands.Length < 1)
        {
            error = CalcError.Div0;
            return 0.0;
        }

        double sum = 0.0;
        double sumOfSquares = 0.0;
        double count = 0.0;
        int operandCount = operands.Length;
        for (int i = 0; i < operandCount; i++)
        {
            CalcReferenceResult operand = operands[i];
            // No kh test here, so a Reference is walked even when it would be skipped by the
            // standard deviation helpers.
            if (operand.iz || operand.ix == ResultKind.Reference)
            {
                operand.pz();
                while (operand.qa())
                {
                    CalcValue2 value = operand.qh();
                    if (value.i == CellValueType.Number)
                    {
                        sum += value.j;
                        sumOfSquares += value.j * value.j;
                        count += 1.0;
                    }
                    else if (value.i == CellValueType.Error)
                    {
                        // The first error wins; later error values only stop the walk.
                        if (error == CalcError.None)
                        {
                            error = value.m;
                        }

                        return 0.0;
                    }
                }

                continue;
            }

            double result;
            if (!MathHelpers.TryGetDoubleArgument(ref error, operand, out result))
            {
                return 0.0;
            }

            sum += result;
            sumOfSquares += result * result;
            count += 1.0;
        }

        // Zero or one counted value gives Div0 unless an error is already held.
        if (count <= 1.0)
        {
            if (error == CalcError.None)
            {
                error = CalcError.Div0;
            }

            return 0.0;
        }

        return Math.Max(0.0, (count * sumOfSquares - sum * sum) / (count * (count - 1.0)));
    }
}
