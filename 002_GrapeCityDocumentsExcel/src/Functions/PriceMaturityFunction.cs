/*
 * Evaluates PRICEMAT from three year fractions given by BondMath.YearFrac (settlement to maturity,
 * issue to maturity, issue to settlement) and from FinanceMath.DaysInYear for settlement,
 * combining them with rate and yld around a base of 100.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PriceMaturityFunction : NumberFunction
    {
        // Methods
        public PriceMaturityFunction() : 
            base(new string[]{"PRICEMAT"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double issue = args.GetNumber(state, 2);
            double rate = args.GetNumber(state, 3);
            double yld = args.GetNumber(state, 4);
            double basis = args.GetNumber(state, 5);
            // Only the rates, basis and settlement < maturity are checked here; issue is checked
            // through the year fractions below.
            if (rate < 0 || yld < 0 || basis < 0 || 4 < basis || settlement - maturity >= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double accruedDays, yearDays, daysToMaturity, daysFromIssue, divisor;
            // All three YearFrac calls share one error local, which is written back to state once
            // after the last call.
            CalcError error = state.Error;
            daysToMaturity = BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(settlement),
                OleDateConverter.ToDateTimeRounded(maturity), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            daysFromIssue = BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(issue),
                OleDateConverter.ToDateTimeRounded(maturity), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            accruedDays = BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(issue), 
                OleDateConverter.ToDateTimeRounded(settlement), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            state.Error = error;
            yearDays = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(settlement), 
                NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            // Any non-positive fraction or year length gives Num.
            if (accruedDays <= 0 || yearDays <= 0 || daysToMaturity <= 0 || daysFromIssue <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // divisor is 1 plus the discounting at yld for the time left to maturity.
            divisor = 1 + daysToMaturity / yearDays * yld;
            if (divisor == 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // Example with daysFromIssue/yearDays 1, daysToMaturity/yearDays 0.5,
            // accruedDays/yearDays 0.5, rate 0.06 and yld 0.05: divisor 1.025, 106/1.025 is about
            // 103.41, and minus 3 gives about 100.41.
            return (100 + daysFromIssue / yearDays * rate * 100) / divisor - accruedDays / yearDays * rate * 100;
        }
    }
}
