/*
 * Percent operator: reads one numeric argument and divides it by 100, so 25 becomes 0.25 and -3
 * becomes -0.03.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PercentFunction : NumberFunction
	{
		public PercentFunction()
			: base(new string[] { "Per" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
			this.RequiresRange = true;
		}

		protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
		{
			return context.GetNumber(state, 0) / 100d;
		}
	}
}
