/*
 * Returns the two-tailed probability that two samples do not have significantly different
 * variances. Both arguments must be present, and a multi-cell CellRange4 is rejected. Item counts
 * are checked and each sample is scanned for error items. MathHelper.Accumulate then gathers each
 * sample's count and sum of squared deviations into one Moments value, which is reset between the
 * two samples. The ratio of the variances goes to the F right-tail probability, and that
 * probability is folded into a two-tailed result.
 */
using System;
using System.Linq;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class FTest : NumberFunction
    {
        public FTest() : base(new string[]{"FTEST", "F.TEST"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)});
            this.AcceptsBlanks = true;
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            RangeReference sample1 = args.GetValue(context, 0);
            RangeReference sample2 = args.GetValue(context, 1);
            FunctionRegistry.CheckArgsNotNull(new RangeReference[]{sample1, sample2});
            // A missing sample gives #VALUE!.
            if (sample1 == null || sample2 == null)
            {
                context.Error = CalcError.Value;
                return 0.0;
            }
            // count1 and count2 cover every non-empty item. textCount1 and textCount2 cover text,
            // empty text and logical items, and are only used when each sample holds exactly one
            // item.
            int count1 = sample1.CountNonEmpty(CriteriaTypes.All);
            int count2 = sample2.CountNonEmpty(CriteriaTypes.All);
            int textCount1 = sample1.CountNonEmpty(CriteriaTypes.EmptyText | CriteriaTypes.NonEmptyText | CriteriaTypes.Logical);
            int textCount2 = sample2.CountNonEmpty(CriteriaTypes.EmptyText | CriteriaTypes.NonEmptyText | CriteriaTypes.Logical);
            // A CellRange4 argument with more than one cell gives #VALUE!.
            if ((sample1 is CellRange4 && sample1.Cells.Count<CellReference>() > 1) || (sample2 is CellRange4 && sample2.Cells.Count<CellReference>() > 1))
            {
                context.Error = CalcError.Value;
                return 0.0;
            }
            if (count1 == 1 && count2 == 1)
            {
                if (textCount1 != 0 || textCount2 != 0)
                {
                    context.Error = CalcError.Div0;
                    return 0.0;
                }
            }
            // Each sample needs at least two non-empty items, otherwise #DIV/0!.
            if (count1 < 2 || count2 < 2)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            sample1.Prepare();
            sample2.Prepare();
            // The scan runs while IsEmpty() returns true. An item whose SubType is Error ends the
            // evaluation with that item's error.
            while (sample1.IsEmpty())
            {
                if (sample1.SubType == CellValueType2.Error)
                {
                    context.Error = sample1.ErrorValue;
                    return 0.0;
                }
            }
            while (sample2.IsEmpty())
            {
                if (sample2.SubType == CellValueType2.Error)
                {
                    context.Error = sample2.ErrorValue;
                    return 0.0;
                }
            }
            // Moments starts from zero for the first sample and is reset field by field before the
            // second Accumulate, so each sample's count and deviations are computed on their own.
            Moments moments = default;
            moments.Count = 0;
            moments.Mean = 0.0;
            moments.SquaredDeviations = 0.0;
            moments.IsEnabled = false;
            moments.Sum = 0.0;
            MathHelper.Accumulate(ref moments, sample1);
            int degrees1 = moments.Count - 1;
            if (moments.Count == 1)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            // Sample variance divides by n - 1. A zero variance in either sample makes the ratio 0
            // or undefined, so both cases give #DIV/0!.
            double variance1 = moments.SquaredDeviations / (moments.Count - 1.0);
            if (variance1 == 0.0)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            moments.Count = 0;
            moments.Mean = 0.0;
            moments.SquaredDeviations = 0.0;
            moments.IsEnabled = false;
            moments.Sum = 0.0;
            MathHelper.Accumulate(ref moments, sample2);
            int degrees2 = moments.Count - 1;
            double variance2 = moments.SquaredDeviations / (moments.Count - 1.0);
            if (variance2 == 0.0)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            CalcError calcError = context.Error;
            double probability = FDistribution.RightTailProbability(ref calcError, variance1 / variance2, degrees1, degrees2);
            context.Error = calcError;
            if (context.Error != CalcError.None)
            {
                return 0.0;
            }
            // Doubles the left tail and folds values above 1, which gives 2·min(p, 1 - p). A
            // right-tail p of 0.9 gives 0.2, and p = 0.1 gives 1.8, which folds to 0.2.
            double result = (1.0 - probability) * 2.0;
            if (result > 1.0)
            {
                result = 2.0 - result;
            }
            return result;
        }
    }
}
