/*
 * Evaluates ODDLYIELD in the same shape as ODDLPRICE, but takes price instead of yld and passes it
 * to BondMath.OddLastYield, which returns the yield directly, with no solver state set up here.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class OddLastYieldFunction : NumberFunction
    {
        // Methods
        public OddLastYieldFunction() : 
            base(new string[]{"ODDLYIELD"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            RangeReference[] values = NumberFunction.EvaluateArguments(state, args, 8);
            // Stops on any error from evaluating the eight arguments, before any value is read.
            if (state.Error != GrapeCity.Documents.Excel.CalcError.None)
            {
                return 0;
            }
            double settlement = values[0].ri(state);
            double maturity = values[1].ri(state);
            double lastInterest = values[2].ri(state);
            double rate = values[3].ri(state);
            double price = values[4].ri(state);
            double redemption = values[5].ri(state);
            // The cast truncates, so frequency 2.9 becomes 2 and passes validation.
            int frequency = (int)values[6].ri(state);
            double basis = values[7].ri(state);
            // Checked again after all reads, so an error from any one read stops evaluation before
            // validation.
            if (state.Error != GrapeCity.Documents.Excel.CalcError.None)
            {
                return 0;
            }
            // price < 0 is rejected, so a price of exactly 0 passes on to OddLastYield, unlike
            // ODDFYIELD, which requires price > 0. Dates must satisfy lastInterest <= settlement
            // <= maturity.
            if (basis < 0 || basis > 4 || frequency != 1 && frequency != 2 && frequency != 4 || settlement - maturity > 0 || lastInterest - settlement > 0 || rate < 0 || price < 0 || redemption <= 0)
            {
                state.Error = GrapeCity.Documents.Excel.CalcError.Num;
                return 0;
            }
            return BondMath.OddLastYield(OleDateConverter.ToDateTimeRounded(settlement), OleDateConverter.ToDateTimeRounded(maturity), OleDateConverter.ToDateTimeRounded(lastInterest), rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, state, GrapeCity.Documents.Excel.CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, GrapeCity.Documents.Excel.CalcError.Num));
        }
    }
}
