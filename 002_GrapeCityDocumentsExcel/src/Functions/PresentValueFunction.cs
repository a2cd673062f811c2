/*
 * Evaluates PV: the present value for rate, nper and pmt, with optional fv and type that default
 * to 0.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PresentValueFunction : NumberFunction
    {
        // Methods
        public PresentValueFunction() 
            : 
            base(new string[]{"PV"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false)});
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
            double pmt = args.GetNumber(state, 2);
            double fv = args.GetNumber(state, 3);
            double type = args.GetNumber(state, 4);
            // Any nonzero type counts as 1, which scales the payment part by 1 + rate.
            if (type != 0)
            {
                type = 1;
            }
            if (rate == 0)
            {
                // Zero rate needs no discounting: pmt -100, nper 12, fv 0 gives 1200.
                return -(pmt * nper + fv);
            }
            if (rate == -1)
            {
                // rate -1 would make 1 + rate, the base of the divisor below, zero, so it gives
                // Div0.
                state.Error = CalcError.Div0;
                return 0;
            }
            // Example: rate 0.1, nper 2, pmt -57.62, fv 0, type 0: (1.21 - 1)/0.1 = 2.1, so the
            // result is about -(-121.0)/1.21 = 100.
            return -(fv + pmt * (1 + rate * type) * (System.Math.Pow(1 + rate, nper) - 1) / rate) / System.Math.Pow(1 + rate, nper);
        }
    }
}
