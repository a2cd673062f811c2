using System;
using System.Collections.Generic;

// The statistical functions the registry lists that no class held: MAX, MAXA, MINA, MEDIAN, SMALL,
// SKEW, STDEVA, STANDARDIZE, RANK/RANK.EQ, QUARTILE/QUARTILE.INC, SLOPE, RSQ, NORMDIST/NORM.DIST,
// NORMINV/NORM.INV, NORMSINV/NORM.S.INV, LOGINV/LOGNORM.INV and LOGNORMDIST.
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The numbers of a statistical function's arguments, read as STDEV reads them: inside a
    /// reference only numbers count (with includeTextAndLogical, text counts as 0 and TRUE as 1,
    /// as the A functions read them) and the first error cell stops with that error; a direct
    /// argument is converted, one that cannot be is skipped, and in a multi-area one it is #VALUE!.
    /// </summary>
    internal static class StatisticsSamples
    {
        public static List<double> Collect(ref CalcError e, RangeReference[] values, bool includeTextAndLogical)
        {
            List<double> numbers = new List<double>();
            if (values == null)
            {
                return numbers;
            }
            foreach (RangeReference value in values)
            {
                if (value == null)
                {
                    continue;
                }
                if (value.IsSingleCell)
                {
                    value.Prepare();
                    while (value.IsEmpty())
                    {
                        CalcValue cell = value.GetValue();
                        switch (cell.RawKind)
                        {
                            case CellValueType2.Number:
                                numbers.Add(cell.Number);
                                break;
                            case CellValueType2.Error:
                                if (e == CalcError.None)
                                {
                                    e = cell.Error;
                                }
                                return numbers;
                            case CellValueType2.Logical:
                                if (includeTextAndLogical)
                                {
                                    numbers.Add(cell.Logical ? 1d : 0d);
                                }
                                break;
                            case CellValueType2.Text:
                                if (includeTextAndLogical)
                                {
                                    numbers.Add(0d);
                                }
                                break;
                        }
                    }
                }
                else
                {
                    if (value.SubType == CellValueType2.Error)
                    {
                        if (e == CalcError.None)
                        {
                            e = value.ErrorValue;
                        }
                        return numbers;
                    }
                    double number;
                    if (!MathHelpers.TryGetDoubleArgument(ref e, value, out number))
                    {
                        if (value.IsMultiArea)
                        {
                            e = CalcError.Value;
                            return numbers;
                        }
                        e = CalcError.None;
                        continue;
                    }
                    numbers.Add(number);
                }
            }
            return numbers;
        }

        /// <summary>
        /// The numeric pairs of two ranges of the same size, cell by cell; pairs with a non-number
        /// are skipped, an error cell gives its error and ranges of other sizes give #N/A.
        /// </summary>
        public static bool CollectPairs(ref CalcError e, RangeReference ys, RangeReference xs, List<double> yValues, List<double> xValues)
        {
            if (ys == null || xs == null)
            {
                e = CalcError.Value;
                return false;
            }
            if (ys.RowCount * ys.ColumnCount != xs.RowCount * xs.ColumnCount)
            {
                e = CalcError.NA;
                return false;
            }
            int count = ys.RowCount * ys.ColumnCount;
            for (int i = 0; i < count; i++)
            {
                CalcValue y = ys.GetCell(i / ys.ColumnCount, i % ys.ColumnCount);
                CalcValue x = xs.GetCell(i / xs.ColumnCount, i % xs.ColumnCount);
                if (y.Kind == CellValueType2.Error || x.Kind == CellValueType2.Error)
                {
                    e = y.Kind == CellValueType2.Error ? y.Error : x.Error;
                    return false;
                }
                if (y.Kind == CellValueType2.Number && x.Kind == CellValueType2.Number)
                {
                    yValues.Add(y.Number);
                    xValues.Add(x.Number);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// MAX: the largest number; 0 when there is none.
    /// </summary>
    internal class MaxFunction : NumberFunction
    {
        private readonly bool includeTextAndLogical;

        public MaxFunction() : this(new[] { "MAX" }, false)
        {
        }

        protected MaxFunction(string[] names, bool includeTextAndLogical) : base(names)
        {
            this.includeTextAndLogical = includeTextAndLogical;
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            CalcError error = CalcError.None;
            List<double> numbers = StatisticsSamples.Collect(ref error, args.GetValues(context, 0), includeTextAndLogical);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return numbers.Count == 0 ? 0d : Pick(numbers);
        }

        protected virtual double Pick(List<double> numbers)
        {
            double result = numbers[0];
            foreach (double number in numbers)
            {
                result = Math.Max(result, number);
            }
            return result;
        }

        /// <summary>MAX over the arguments as SUBTOTAL and AGGREGATE hand them on: the largest number, 0 when there is none, 0 and the error at an error.</summary>
        public static double ComputeMax(ref CalcError error, RangeReference[] values)
        {
            List<double> numbers = StatisticsSamples.Collect(ref error, values, false);
            if (error != CalcError.None || numbers.Count == 0)
            {
                return 0d;
            }
            double result = numbers[0];
            foreach (double number in numbers)
            {
                result = Math.Max(result, number);
            }
            return result;
        }
    }

    /// <summary>
    /// MAXA: MAX with text in references as 0 and logical values as 1 or 0.
    /// </summary>
    internal class MaxAFunction : MaxFunction
    {
        public MaxAFunction() : base(new[] { "MAXA" }, true)
        {
        }
    }

    /// <summary>
    /// MINA: the smallest value, with text in references as 0 and logical values as 1 or 0.
    /// </summary>
    internal class MinAFunction : MaxFunction
    {
        public MinAFunction() : base(new[] { "MINA" }, true)
        {
        }

        protected override double Pick(List<double> numbers)
        {
            double result = numbers[0];
            foreach (double number in numbers)
            {
                result = Math.Min(result, number);
            }
            return result;
        }
    }

    /// <summary>
    /// MEDIAN: the middle number, or the mean of the two middle ones; #NUM! when there is none.
    /// </summary>
    internal class MedianFunction : NumberFunction
    {
        public MedianFunction() : base(new[] { "MEDIAN" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            CalcError error = CalcError.None;
            double result = ComputeMedian(ref error, args.GetValues(context, 0));
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return result;
        }

        /// <summary>The median of the numbers of the values (AGGREGATE's 12 too); no numbers is #NUM!.</summary>
        public static double ComputeMedian(ref CalcError error, RangeReference[] values)
        {
            List<double> numbers = StatisticsSamples.Collect(ref error, values, false);
            if (error == CalcError.None && numbers.Count == 0)
            {
                error = CalcError.Num;
            }
            if (error != CalcError.None)
            {
                return 0d;
            }
            numbers.Sort();
            int middle = numbers.Count / 2;
            return numbers.Count % 2 == 1 ? numbers[middle] : (numbers[middle - 1] + numbers[middle]) / 2d;
        }
    }

    /// <summary>
    /// SMALL(array, k): the k-th smallest number; k below 1 or past the count is #NUM!.
    /// </summary>
    internal class SmallFunction : NumberFunction
    {
        public SmallFunction() : base(new[] { "SMALL" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            RangeReference array = args.GetValue(context, 0);
            double k = args.GetNumber(context, 1);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            CalcError error = CalcError.None;
            double result = ComputeSmall(context, ref error, new[] { array }, k, false);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return result;
        }

        /// <summary>
        /// The k-th smallest number of the values (AGGREGATE's 15 too, over all its ranges); k below 1
        /// or past the count is #NUM!.
        /// </summary>
        public static double ComputeSmall(ICalcState context, ref CalcError error, RangeReference[] values, double k, bool allRanges)
        {
            List<double> numbers = StatisticsSamples.Collect(ref error, values, false);
            if (error != CalcError.None)
            {
                return 0d;
            }
            int index = (int)Math.Ceiling(k);
            if (index < 1 || index > numbers.Count)
            {
                error = CalcError.Num;
                return 0d;
            }
            numbers.Sort();
            return numbers[index - 1];
        }
    }

    /// <summary>
    /// SKEW: the sample skewness n/((n-1)(n-2)) * sum(((x - mean)/s)^3); fewer than three numbers
    /// or no spread is #DIV/0!.
    /// </summary>
    internal class SkewFunction : NumberFunction
    {
        public SkewFunction() : base(new[] { "SKEW" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            CalcError error = CalcError.None;
            List<double> numbers = StatisticsSamples.Collect(ref error, args.GetValues(context, 0), false);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            int n = numbers.Count;
            double mean = 0d;
            foreach (double x in numbers)
            {
                mean += x;
            }
            mean = n == 0 ? 0d : mean / n;
            double squares = 0d;
            foreach (double x in numbers)
            {
                squares += (x - mean) * (x - mean);
            }
            double s = n > 1 ? Math.Sqrt(squares / (n - 1)) : 0d;
            if (n < 3 || s == 0d)
            {
                context.Error = CalcError.Div0;
                return 0d;
            }
            double cubes = 0d;
            foreach (double x in numbers)
            {
                double z = (x - mean) / s;
                cubes += z * z * z;
            }
            return n * cubes / ((n - 1d) * (n - 2d));
        }
    }

    /// <summary>
    /// STDEVA: the sample standard deviation with text in references as 0 and logical values as
    /// 1 or 0; fewer than two values is #DIV/0!.
    /// </summary>
    internal class StdevAFunction : NumberFunction
    {
        public StdevAFunction() : base(new[] { "STDEVA" })
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            CalcError error = CalcError.None;
            List<double> numbers = StatisticsSamples.Collect(ref error, args.GetValues(context, 0), true);
            if (error == CalcError.None && numbers.Count < 2)
            {
                error = CalcError.Div0;
            }
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            double mean = 0d;
            foreach (double x in numbers)
            {
                mean += x;
            }
            mean /= numbers.Count;
            double squares = 0d;
            foreach (double x in numbers)
            {
                squares += (x - mean) * (x - mean);
            }
            return Math.Sqrt(squares / (numbers.Count - 1));
        }
    }

    /// <summary>
    /// STANDARDIZE(x, mean, standard_dev): (x - mean) / standard_dev; a deviation of 0 or less is
    /// #NUM!.
    /// </summary>
    internal class StandardizeFunction : NumberFunction
    {
        public StandardizeFunction() : base(new[] { "STANDARDIZE" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 3);
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double x = args.GetNumber(context, 0);
            double mean = args.GetNumber(context, 1);
            double deviation = args.GetNumber(context, 2);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            if (deviation <= 0d)
            {
                context.Error = CalcError.Num;
                return 0d;
            }
            return (x - mean) / deviation;
        }
    }

    /// <summary>
    /// RANK and RANK.EQ(number, ref, [order]): the position of number among the numbers of ref,
    /// from the largest (order omitted or 0) or from the smallest; ties share the best position;
    /// a number not in ref is #N/A.
    /// </summary>
    internal class RankFunction : NumberFunction
    {
        public RankFunction() : base(new[] { "RANK", "RANK.EQ" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, true, false) });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double target = args.GetNumber(context, 0);
            RangeReference values = args.GetValue(context, 1);
            double order = args.IsMissing(2) || args.IsOmitted(2) ? 0d : args.GetNumber(context, 2);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            CalcError error = CalcError.None;
            List<double> numbers = StatisticsSamples.Collect(ref error, new[] { values }, false);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            int before = 0;
            bool found = false;
            foreach (double number in numbers)
            {
                if (number == target)
                {
                    found = true;
                }
                else if (order == 0d ? number > target : number < target)
                {
                    before++;
                }
            }
            if (!found)
            {
                context.Error = CalcError.NA;
                return 0d;
            }
            return before + 1;
        }
    }

    /// <summary>
    /// QUARTILE and QUARTILE.INC(array, quart): the 0th to 4th quartile (minimum, 25th, 50th,
    /// 75th percentile, maximum) through PERCENTILE; quart is truncated and must be 0 to 4.
    /// </summary>
    internal class QuartileFunction : NumberFunction
    {
        public QuartileFunction() : base(new[] { "QUARTILE", "QUARTILE.INC" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            RangeReference array = args.GetValue(context, 0);
            double quart = Math.Truncate(args.GetNumber(context, 1));
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            if (quart < 0d || quart > 4d)
            {
                context.Error = CalcError.Num;
                return 0d;
            }
            CalcError error = CalcError.None;
            double result = ComputeQuartile(ref error, new[] { array }, quart, false);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return result;
        }

        /// <summary>The quart-th quartile (0 to 4) of the values as PERCENTILE.INC gives it (AGGREGATE's 17 too); another quart is #NUM!.</summary>
        public static double ComputeQuartile(ref CalcError error, RangeReference[] values, double quart, bool allRanges)
        {
            quart = Math.Truncate(quart);
            if (quart < 0d || quart > 4d)
            {
                error = CalcError.Num;
                return 0d;
            }
            return PercentileFunction.ComputePercentile(ref error, values, quart / 4d);
        }
    }

    /// <summary>
    /// SLOPE(known_y's, known_x's) and RSQ(known_y's, known_x's): the least-squares line's slope and
    /// the square of the correlation, over the pairs where both are numbers; no spread in x (or,
    /// for RSQ, in y) or fewer than two pairs is #DIV/0!.
    /// </summary>
    internal class SlopeFunction : NumberFunction
    {
        private readonly bool squaredCorrelation;

        public SlopeFunction() : this(new[] { "SLOPE" }, false)
        {
        }

        protected SlopeFunction(string[] names, bool squaredCorrelation) : base(names)
        {
            this.squaredCorrelation = squaredCorrelation;
            RequiredArguments = new ParameterList(ExpectedValueTypes.Value, 2);
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            RangeReference ys = args.GetValue(context, 0);
            RangeReference xs = args.GetValue(context, 1);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            CalcError error = CalcError.None;
            List<double> yValues = new List<double>();
            List<double> xValues = new List<double>();
            if (!StatisticsSamples.CollectPairs(ref error, ys, xs, yValues, xValues))
            {
                context.Error = error;
                return 0d;
            }
            int n = xValues.Count;
            double meanX = 0d, meanY = 0d;
            for (int i = 0; i < n; i++)
            {
                meanX += xValues[i];
                meanY += yValues[i];
            }
            meanX = n == 0 ? 0d : meanX / n;
            meanY = n == 0 ? 0d : meanY / n;
            double sxy = 0d, sxx = 0d, syy = 0d;
            for (int i = 0; i < n; i++)
            {
                double dx = xValues[i] - meanX;
                double dy = yValues[i] - meanY;
                sxy += dx * dy;
                sxx += dx * dx;
                syy += dy * dy;
            }
            if (n < 2 || sxx == 0d || (squaredCorrelation && syy == 0d))
            {
                context.Error = CalcError.Div0;
                return 0d;
            }
            return squaredCorrelation ? sxy * sxy / (sxx * syy) : sxy / sxx;
        }
    }

    internal class RsqFunction : SlopeFunction
    {
        public RsqFunction() : base(new[] { "RSQ" }, true)
        {
        }
    }

    /// <summary>
    /// NORMDIST and NORM.DIST(x, mean, standard_dev, cumulative): the normal distribution's
    /// cumulative probability or density; a deviation of 0 or less is #NUM!.
    /// </summary>
    internal class NormalDistribution : NumberFunction
    {
        public NormalDistribution() : base(new[] { "NORMDIST", "NORM.DIST" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Logical) });
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double x = args.GetNumber(context, 0);
            double mean = args.GetNumber(context, 1);
            double deviation = args.GetNumber(context, 2);
            bool cumulative = args.GetFlag(context, 3);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            CalcError error = CalcError.None;
            double result = NormDist(ref error, x, mean, deviation, cumulative);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return result;
        }

        /// <summary>
        /// The normal density at x (or, cumulative, the probability up to x) for mean and deviation,
        /// as GAMMADIST's large-alpha approximation calls it; a deviation of 0 or less is #NUM!.
        /// </summary>
        public static double NormDist(ref CalcError error, double x, double mean, double deviation, bool cumulative)
        {
            if (deviation <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            double z = (x - mean) / deviation;
            if (!cumulative)
            {
                return Math.Exp(-z * z / 2d) / (deviation * Math.Sqrt(2d * Math.PI));
            }
            return NormSDistFunction.NormalCdf(ref error, z);
        }
    }

    /// <summary>
    /// NORMINV and NORM.INV(probability, mean, standard_dev): the value whose cumulative normal
    /// probability is probability; with Standard (NORMSINV, NORM.S.INV) mean 0 and deviation 1,
    /// with LogNormal (LOGINV, LOGNORM.INV) the exponent of it. A probability outside (0, 1) or a
    /// deviation of 0 or less is #NUM!.
    /// </summary>
    internal class InverseNormal : NumberFunction
    {
        private readonly bool standard;
        private readonly bool logNormal;

        public InverseNormal() : this(new[] { "NORMINV", "NORM.INV" }, false, false)
        {
        }

        protected InverseNormal(string[] names, bool standard, bool logNormal) : base(names)
        {
            this.standard = standard;
            this.logNormal = logNormal;
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, standard ? 1 : 3);
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double probability = args.GetNumber(context, 0);
            double mean = standard ? 0d : args.GetNumber(context, 1);
            double deviation = standard ? 1d : args.GetNumber(context, 2);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            CalcError error = CalcError.None;
            double value = NormInv(ref error, probability, mean, deviation);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return logNormal ? Math.Exp(value) : value;
        }

        /// <summary>
        /// The value whose cumulative normal probability (for mean and deviation) is probability, as
        /// GAMMAINV's starting value calls it; a probability outside (0, 1) or a deviation of 0 or
        /// less is #NUM!.
        /// </summary>
        public static double NormInv(ref CalcError error, double probability, double mean, double deviation)
        {
            if (probability <= 0d || probability >= 1d || deviation <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            return mean + deviation * Distributions.NormalQuantile(probability);
        }
    }

    internal class InverseStandardNormal : InverseNormal
    {
        public InverseStandardNormal() : base(new[] { "NORMSINV", "NORM.S.INV" }, true, false)
        {
        }
    }

    internal class InverseLogNormal : InverseNormal
    {
        public InverseLogNormal() : base(new[] { "LOGINV", "LOGNORM.INV" }, false, true)
        {
        }
    }

    /// <summary>
    /// LOGNORMDIST(x, mean, standard_dev): the cumulative lognormal probability, the normal
    /// probability of ln(x); x or a deviation of 0 or less is #NUM!.
    /// </summary>
    internal class LogNormalDistribution : NumberFunction
    {
        public LogNormalDistribution() : base(new[] { "LOGNORMDIST" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 3);
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double x = args.GetNumber(context, 0);
            double mean = args.GetNumber(context, 1);
            double deviation = args.GetNumber(context, 2);
            if (context.Error != CalcError.None)
            {
                return 0d;
            }
            if (x <= 0d || deviation <= 0d)
            {
                context.Error = CalcError.Num;
                return 0d;
            }
            CalcError error = CalcError.None;
            double result = NormSDistFunction.NormalCdf(ref error, (Math.Log(x) - mean) / deviation);
            if (error != CalcError.None)
            {
                context.Error = error;
                return 0d;
            }
            return result;
        }
    }
}
