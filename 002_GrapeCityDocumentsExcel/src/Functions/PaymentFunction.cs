/*
 * Evaluates PMT: the constant payment per period for rate, nper, pv, optional fv and optional
 * type, both of which default to 0.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PaymentFunction : NumberFunction
    {
        public PaymentFunction() 
            : 
            base(new string[]{"PMT"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]
            {
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)
            });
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
            double nper = args.GetNumber(state, 1);
            double pv = args.GetNumber(state, 2);
            double fv = args.GetNumber(state, 3);
            double type = args.GetNumber(state, 4);
            // rate -1 or nper 0 gives Num before any division.
            if (rate == -1 || nper == 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            if (rate == 0)
            {
                // With zero rate, pv + fv is spread evenly: pv 1200, fv 0, nper 12 gives -100.
                return -(pv + fv) / nper;
            }
            // Any nonzero type, such as 0.5 or -1, counts as 1.
            if (type != 0)
            {
                type = 1;
            }
            double growth = System.Math.Pow(1 + rate, nper);
            // Example: rate 0.1, nper 2, pv 100, fv 0, type 0 gives growth 1.21; (1 - 1/1.21)/0.1
            // is about 1.7355, so the result is about -57.62.
            return -(pv + fv / growth) / ((1 + rate * type) * (1 - 1 / 
                growth) / rate);
        }
    }
}
