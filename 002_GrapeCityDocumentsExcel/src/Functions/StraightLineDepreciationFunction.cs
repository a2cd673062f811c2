/*
 * Evaluates SLN: the depreciation per period, (cost - salvage) / life, with Div0 only when life is
 * exactly zero.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class StraightLineDepreciationFunction : NumberFunction
    {
        // Methods
        public StraightLineDepreciationFunction() : 
            base(new string[]{"SLN"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number)});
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
            // No other checks are made: a negative life or a salvage above cost gives a negative
            // result.
            if (life == 0)
            {
                state.Error = CalcError.Div0;
                return 0;
            }
            // Example: cost 1000, salvage 100, life 9 gives 100.
            return (cost - salvage) / life;
        }
    }
}
