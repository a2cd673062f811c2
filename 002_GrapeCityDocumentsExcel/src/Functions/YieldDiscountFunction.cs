/*
 * Evaluates YIELDDISC as (redemption / price - 1) divided by the year fraction from settlement to
 * maturity, which DiscountMath.YearFrac computes from the serials under basis.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class YieldDiscountFunction : NumberFunction
    {
        // Methods
        public YieldDiscountFunction() : 
            base(new string[]{"YIELDDISC"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)});
        }


        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double price = args.GetNumber(state, 2);
            double redemption = args.GetNumber(state, 3);
            double basis = args.GetNumber(state, 4);
            // settlement must be strictly before maturity, price and redemption must be positive,
            // and basis must lie in 0 to 4.
            if (basis < 0 || 4 < basis || redemption <= 0 || price <= 0 || settlement - maturity >= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double gain = redemption / price - 1;
            CalcError error = state.Error;
            // Unlike the BondMath.YearFrac calls elsewhere, this one takes the serials and the
            // double basis directly; its error is copied back to state.
            double yearFraction = DiscountMath.YearFrac(ref error, settlement, maturity, basis);
            state.Error = error;
            // Example: redemption 100, price 98 and a year fraction of 0.5 give 0.020408 / 0.5,
            // about 0.0408.
            return gain / yearFraction;
        }
    }
}
