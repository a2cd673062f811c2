/*
 * Evaluates YIELDMAT by checking basis and rate here and passing the serials, rate, price and
 * converted basis to BondMath.YieldAtMaturity, which reports any further error through a ref
 * local.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class YieldMaturityFunction : NumberFunction
    {
        // Methods
        public YieldMaturityFunction() : 
            base(new string[]{"YIELDMAT"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double issue = args.GetNumber(state, 2);
            double rate = args.GetNumber(state, 3);
            double price = args.GetNumber(state, 4);
            double basis = args.GetNumber(state, 5);
            // Only basis in 0 to 4 and a non-negative rate are checked here; date order and price
            // are left to YieldAtMaturity.
            if (basis < 0 || 4 < basis || rate < 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double result;
            CalcError error = state.Error;
            result = BondMath.YieldAtMaturity(ref error, settlement, maturity, issue, 
                rate, price, NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            // The error is copied back to state, and result is returned as computed even when an
            // error was set.
            state.Error = error;
            return result;
        }
    }
}
