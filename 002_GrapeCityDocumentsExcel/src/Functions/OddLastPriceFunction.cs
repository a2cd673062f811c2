/*
 * Evaluates ODDLPRICE: reads eight arguments through EvaluateArguments, stops on any error from
 * evaluating or reading them, checks their ranges, and passes them to BondMath.OddLastPrice with
 * the three dates converted by OleDateConverter.ToDateTimeRounded.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class OddLastPriceFunction : NumberFunction
    {
        // Methods
        public OddLastPriceFunction()
            : 
            base(new string[]{"ODDLPRICE"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }


        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            RangeReference[] values = NumberFunction.EvaluateArguments(state, args, 8);
            if (state.Error != CalcError.None)
            {
                return 0;
            }
            double settlement = values[0].ri(state);
            double maturity = values[1].ri(state);
            double lastInterest = values[2].ri(state);
            double rate = values[3].ri(state);
            double yld = values[4].ri(state);
            double redemption = values[5].ri(state);
            // The cast truncates toward zero, so frequency 1.7 becomes 1 and passes the check
            // below.
            int frequency = (int)values[6].ri(state);
            double basis = values[7].ri(state);

            if (state.Error != CalcError.None)
            {
                return 0;
            }

            // Dates must satisfy lastInterest <= settlement <= maturity, equal dates allowed; rate
            // and yld may be zero, redemption must be positive, frequency 1, 2 or 4, basis 0 to 4.
            if (basis < 0 || basis > 4 || frequency != 1 && frequency != 2 && frequency != 4 || settlement - maturity > 0 || lastInterest - settlement > 0 || rate < 0 || yld < 0 || redemption <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // basis is still a double here, so a value such as 2.5 passes validation and its
            // conversion is left to ToIntOrSetError.
            return BondMath.OddLastPrice(OleDateConverter.ToDateTimeRounded(settlement),
                OleDateConverter.ToDateTimeRounded(maturity), OleDateConverter.ToDateTimeRounded(lastInterest), 
                rate, yld, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
        }
    }
}
