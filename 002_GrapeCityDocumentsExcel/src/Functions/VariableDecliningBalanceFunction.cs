/*
 * Evaluates VDB: validates cost, salvage, life, the start and end periods, factor (default 2) and
 * noSwitch (default false), handles one special case itself, and passes the rest, along with
 * state, to BondMath.VariableDecliningBalance.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class VariableDecliningBalanceFunction : NumberFunction
    {
     
        // Methods
        public VariableDecliningBalanceFunction() : 
            base(new string[]{"VDB"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{ new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 2.0, false, false), 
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
            double cost = args.GetNumber(state, 0);
            double salvage = args.GetNumber(state, 1);
            double life = args.GetNumber(state, 2);
            double startPeriod = args.GetNumber(state, 3);
            double endPeriod = args.GetNumber(state, 4);
            double factor = args.GetNumber(state, 5);
            bool noSwitch = args.GetFlag(state, 6);
            // Any negative argument gives Num before the other checks.
            if (cost < 0 || salvage < 0 || life < 0 || startPeriod < 0 || endPeriod < 0 || factor < 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // When both life and endPeriod are tiny by IsTinyValue, the result is Div0; this runs
            // before the period range check, so life 0 with endPeriod 0 gives Div0 rather than
            // Num.
            if (MathHelpers.IsTinyValue(life) && MathHelpers.IsTinyValue(endPeriod))
            {
                state.Error = CalcError.Div0;
                return 0;
            }
            // The periods must satisfy startPeriod <= endPeriod <= life.
            if (endPeriod < startPeriod || endPeriod > life)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // When cost is below salvage, the first whole period returns the negative difference:
            // cost 100, salvage 150 gives -50.
            if (cost < salvage && startPeriod == 0 && endPeriod == 1)
            {
                return cost - salvage;
            }
            return BondMath.VariableDecliningBalance(cost, salvage, life, startPeriod, endPeriod, factor, noSwitch, state);
        }
    }
}
