/*
 * Evaluates SYD: sum-of-years'-digits depreciation for period per, computed as (cost - salvage) *
 * (life - per + 1) * 2 / (life * (life + 1)).
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class SumOfYearsDepreciationFunction : NumberFunction
    {
        // Methods
        public SumOfYearsDepreciationFunction() : 
            base(new string[]{"SYD"})
        {
             RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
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
            double per = args.GetNumber(state, 3);
            // salvage may not be negative, life must be at least 1, and per must lie in (0, life];
            // fractional per values pass.
            if (salvage < 0 || life < 1 || per <= 0 || per > life)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // Example: cost 1000, salvage 100, life 3, per 1 gives 900 * 3 * 2 / 12 = 450; per 3
            // gives 150.
            return (cost - salvage) * (life - per + 1) * 2 / (life * (life + 1));
        }
    }
}
