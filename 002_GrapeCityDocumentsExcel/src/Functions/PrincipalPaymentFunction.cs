/*
 * Evaluates PPMT: the principal part of one payment, found as the full payment from
 * FinanceMath.Payment less the interest part from FinanceMath.InterestOfPeriod.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PrincipalPaymentFunction : NumberFunction
    {
        // Methods
        public PrincipalPaymentFunction() : 
            base(new string[]{"PPMT"})
        {

            // fv defaults to 0, and type is a logical that defaults to false.
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false)});
        }

        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        public override string Format(FormatContext context)
        {
            return context.cp[7];
        }
        
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double rate = args.GetNumber(state, 0);
            double per = args.GetNumber(state, 1);
            double nper = args.GetNumber(state, 2);
            double pv = args.GetNumber(state, 3);
            double fv = args.GetNumber(state, 4);
            bool type = args.GetFlag(state, 5);
            // per must lie in [1, nper + 1), so with nper 12 any per from 1 up to below 13 passes,
            // such as 12.5, while 0.5 fails.
            if (per < 1 || per >= nper + 1)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double payment = FinanceMath.Payment(rate, nper, pv, fv, type ? 1 : 0);
            // InterestOfPeriod receives per - 1, so the first period asks for index 0; the type
            // flag is passed to Payment as 1 or 0.
            double interestPart = FinanceMath.InterestOfPeriod(pv, payment, rate, per - 1);
            return payment - interestPart;
        }
    }
}
