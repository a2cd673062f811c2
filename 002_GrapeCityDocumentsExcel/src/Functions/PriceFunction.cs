/*
 * Evaluates PRICE by validating seven arguments and passing them to FinanceMath.BondPrice, with
 * the dates rounded and with frequency and basis converted by ToIntOrSetError.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PriceFunction : NumberFunction
    {
        // Methods
        public PriceFunction() : 
            base(new string[]{"PRICE"})
        {
            // basis is the only optional argument, defaulting to 0.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double rate = args.GetNumber(state, 2);
            double yld = args.GetNumber(state, 3);
            double redemption = args.GetNumber(state, 4);
            double frequency = args.GetNumber(state, 5);
            double basis = args.GetNumber(state, 6);
            // redemption only has to be nonzero, so a negative one passes; settlement may equal
            // maturity; yld and rate may be zero. frequency is compared as a double, so 2.5 fails
            // here, unlike the odd-coupon functions, which truncate it first.
            if (yld < 0 || rate < 0 || redemption == 0 || basis < 0 || basis > 4 ||
                (frequency != 1 && frequency != 2 && frequency != 4 || settlement - maturity > 0))
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // ToIntOrSetError runs after validation, so frequency and basis reach it already in
            // range.
            return FinanceMath.BondPrice(OleDateConverter.ToDateTimeRounded(settlement), 
                OleDateConverter.ToDateTimeRounded(maturity), rate, yld, redemption, 
                NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
        }
    }
}
