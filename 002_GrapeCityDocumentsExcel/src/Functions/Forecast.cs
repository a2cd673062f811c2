/*
 * Predicts y at a given x from the least-squares line through paired known y and known x values.
 * After the argument checks, both ranges are prepared and walked together. The loop sums x, y, x²
 * and xy over pairs where both items are numbers, and the slope and intercept come from those
 * sums.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class Forecast : NumberFunction
    {
        public Forecast() : base(new string[]{"FORECAST", "FORECAST.LINEAR"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)});
            this.AcceptsBlanks = true;
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double x = args.GetNumber(context, 0);
            RangeReference knownY = args.GetValue(context, 1);
            RangeReference knownX = args.GetValue(context, 2);
            if (FunctionArgumentChecks.AnyMissing(new RangeReference[]{knownX, knownY}))
            {
                context.Error = CalcError.Value;
                return 0.0;
            }
            // Both ranges must pass AllMatchCriteria for numbers, and the first argument must
            // convert to a number. Otherwise the result is #VALUE!.
            if (!FunctionArgumentChecks.AllMatchCriteria(0, CriteriaTypes.Number, CompareOperator.GreaterThan, new RangeReference[]{knownX, knownY}))
            {
                context.Error = CalcError.Value;
                return 0.0;
            }
            if (!FunctionArgumentChecks.CanConvertToNumber(args.GetValue(context, 0)))
            {
                context.Error = CalcError.Value;
                return 0.0;
            }
            // When AllEmpty returns false for the two ranges, the result is #DIV/0!.
            if (!FunctionArgumentChecks.AllEmpty(new RangeReference[]{knownX, knownY}))
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            double yValue;
            double xValue;
            double sumY = 0.0;
            double sumX = 0.0;
            double sumXX = 0.0;
            double sumXY = 0.0;
            // The ranges must hold the same number of non-empty items, otherwise #N/A.
            if (knownY.CountNonEmpty(CriteriaTypes.All) != knownX.CountNonEmpty(CriteriaTypes.All))
            {
                context.Error = CalcError.NA;
                return 0.0;
            }
            knownY.CountNonEmpty(CriteriaTypes.All);
            int count = 0;
            knownY.Prepare();
            knownX.Prepare();
            double slope;
            // The loop runs while both IsEmpty() calls return true and treats the current items as
            // a pair. A pair with a non-number on either side is skipped, unless one side is an
            // error, which ends the evaluation with that error.
            while (knownY.IsEmpty() && knownX.IsEmpty())
            {
                if (knownY.SubType == CellValueType2.Number && knownX.SubType == CellValueType2.Number)
                {
                    yValue = knownY.NumberValue;
                    xValue = knownX.NumberValue;
                    sumY += yValue;
                    sumX += xValue;
                    sumXX += xValue * xValue;
                    sumXY += xValue * yValue;
                    count++;
                    continue;
                }
                if (knownY.SubType == CellValueType2.Error)
                {
                    context.Error = knownY.ErrorValue;
                    return 0.0;
                }
                if (knownX.SubType == CellValueType2.Error)
                {
                    context.Error = knownX.ErrorValue;
                    return 0.0;
                }
            }
            if (count == 0)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            // A zero denominator means every x is equal, so the slope is undefined.
            if (count * sumXX - sumX * sumX == 0.0)
            {
                context.Error = CalcError.Div0;
                return 0.0;
            }
            // The slope is (nΣxy - ΣxΣy)/(nΣx² - (Σx)²), and the line passes through the means.
            // For (1,2), (2,4), (3,6) the sums 6, 12, 14 and 28 give slope 12/6 = 2 and intercept
            // 4 - 2·2 = 0, so x = 4 returns 8.
            slope = (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
            return sumY / count - slope * (sumX / count) + slope * x;
        }
    }
}
