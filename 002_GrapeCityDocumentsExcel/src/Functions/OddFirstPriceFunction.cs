/*
 * Evaluates ODDFPRICE: reads nine arguments through EvaluateArguments, validates them, converts
 * the four date serials with OleDateConverter.ToDateTimeRounded and passes everything to
 * FinanceMath.OddFirstPrice. state.Error is checked once after the arguments are evaluated and
 * again after all values are read.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class OddFirstPriceFunction : NumberFunction
    {
        // Methods
        public OddFirstPriceFunction() : 
            base(new string[]{"ODDFPRICE"})
        {
            // Eight required numbers followed by basis, which defaults to 0.
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)
            });
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            RangeReference[] values = NumberFunction.EvaluateArguments(state, args, 9);
            if (state.Error != CalcError.None)
            {
                return 0;
            }
            double settlement = values[0].ri(state);
            double maturity = values[1].ri(state);
            double issue = values[2].ri(state);
            double firstCoupon = values[3].ri(state);
            double rate = values[4].ri(state);
            double yld = values[5].ri(state);
            double redemption = values[6].ri(state);
            // The cast truncates toward zero, so frequency 2.9 becomes 2 and passes the check
            // below, while basis stays a double and is checked unrounded.
            int frequency = (int)values[7].ri(state);
            double basis = values[8].ri(state);
            if (state.Error != CalcError.None)
            {
                return 0;
            }
            // Dates must run issue <= settlement <= firstCoupon <= maturity, with equal dates
            // allowed; rate and yld may be zero, redemption must be positive, and basis must lie
            // in 0 to 4.
            if (basis < 0 || basis > 4 || frequency != 1 && frequency != 2 && frequency != 4 || issue - settlement > 0 || settlement - firstCoupon > 0 || firstCoupon - maturity > 0 || rate < 0 || yld < 0 || redemption <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            return FinanceMath.OddFirstPrice(OleDateConverter.ToDateTimeRounded(settlement), OleDateConverter.ToDateTimeRounded(maturity), OleDateConverter.ToDateTimeRounded(issue), OleDateConverter.ToDateTimeRounded(firstCoupon), rate, yld, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
        }
    }
}
