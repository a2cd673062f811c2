/*
 * Evaluates PRICEDISC: redemption less discount * redemption * days / yearDays, where days comes
 * from BondMath.YearFrac and yearDays from FinanceMath.DaysInYear, both taken on the rounded dates
 * under basis.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PriceDiscountFunction : NumberFunction
    {
        // Methods
        public PriceDiscountFunction() : 
            base(new string[]{"PRICEDISC"})
        {
           RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double discount = args.GetNumber(state, 2);
            double redemption = args.GetNumber(state, 3);
            double basis = args.GetNumber(state, 4);
            // settlement must be strictly before maturity (comparing serials); discount and
            // redemption must be positive, and basis must lie in 0 to 4.
            if (settlement - maturity >= 0 || discount <= 0 || redemption <= 0 || basis < 0 || 4 < basis)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double days, yearDays;
            // The YearFrac error passes through a local copy and is written back to state before
            // DaysInYear runs.
            CalcError error = state.Error;
            days = BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(settlement), 
                OleDateConverter.ToDateTimeRounded(maturity), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            state.Error = error;
            yearDays = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(settlement), 
                NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            // A non-positive days or yearDays gives Num.
            if (days <= 0 || yearDays <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // Example: discount 0.05, redemption 100 and days/yearDays of 0.5 give 100 - 2.5 =
            // 97.5.
            return redemption - discount * redemption * days / yearDays;
        }
    }
}
