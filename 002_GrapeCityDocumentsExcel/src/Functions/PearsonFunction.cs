/*
 * Computes PEARSON, the correlation of two ranges. Argument checks first choose between #VALUE!,
 * #DIV/0! and #N/A. Then both ranges are walked in step, accumulating the count, sums, sums of
 * squares and sum of products over positions where both values are numbers, and the single-pass
 * correlation formula is applied.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class PearsonFunction : NumberFunction
    {
        public PearsonFunction() : base(new[] { "PEARSON" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value)
            });
            AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            RangeReference mrVar = b.GetValue(a, 0);
            RangeReference mrVar2 = b.GetValue(a, 1);
            if (FunctionArgumentChecks.AnyMissing(new RangeReference[] { mrVar, mrVar2 }))
            {
                a.Error = CalcError.Value;
                return 0d;
            }
            int num = mrVar.CountNonEmpty(CriteriaTypes.All);
            int num2 = mrVar2.CountNonEmpty(CriteriaTypes.All);
            // Two empty or single-value arguments give no correlation: #VALUE! when either holds
            // no number, otherwise #DIV/0!.
            if ((FunctionArgumentChecks.IsEmptyOrSingle(mrVar) && FunctionArgumentChecks.IsEmptyOrSingle(mrVar2)))
            {
                int num3 = mrVar.CountNonEmpty(CriteriaTypes.Number);
                int num4 = mrVar2.CountNonEmpty(CriteriaTypes.Number);
                if (num3 == 0 || num4 == 0)
                    a.Error = CalcError.Value;
                else
                    a.Error = CalcError.Div0;
                return 0d;
            }
            // Either argument whose Cells sequence has more than one element gives #VALUE!.
            if (mrVar.Cells.Count() > 1 || mrVar2.Cells.Count() > 1)
            {
                a.Error = CalcError.Value;
                return 0d;
            }
            // Both ranges must have the same count of non-empty cells, otherwise #N/A.
            if (num != num2)
            {
                a.Error = CalcError.NA;
                return 0d;
            }
            double num5 = 0d;
            double num6 = 0d;
            double num7 = 0d;
            double num8 = 0d;
            double num9 = 0d;
            int num10 = 0;
            mrVar.Prepare();
            mrVar2.Prepare();
            // Both ranges advance together. A pair is used only when both sides are numbers, so a
            // blank or text on either side drops the whole pair.
            while (mrVar.IsEmpty() && mrVar2.IsEmpty())
            {
                if (mrVar.SubType == CellValueType2.Number && mrVar2.SubType == CellValueType2.Number)
                {
                    num5 += mrVar.NumberValue;
                    num6 += mrVar2.NumberValue;
                    num7 += mrVar.NumberValue * mrVar.NumberValue;
                    num8 += mrVar2.NumberValue * mrVar2.NumberValue;
                    num9 += mrVar.NumberValue * mrVar2.NumberValue;
                    num10++;
                }
            }
            // A zero spread on either side makes the denominator zero, hence #DIV/0!. For x = 1,
            // 2, 3 and y = 2, 4, 6: n = 3, sums are 6 and 12, squares 14 and 56, products 28,
            // giving 12 / sqrt(6 * 24) = 1.
            if (num10 * num7 - num5 * num5 == 0d || num10 * num8 - num6 * num6 == 0d)
            {
                a.Error = CalcError.Div0;
                return 0d;
            }
            return (num10 * num9 - num5 * num6) / System.Math.Sqrt((num10 * num7 - num5 * num5) * (num10 * num8 - num6 * num6));
        }
    }
}
