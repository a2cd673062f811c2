/*
 * Numeric less-or-equal operator: reads both arguments as numbers and returns true when
 * ValueComparer2.f of the pair is zero or below.
 */
namespace GrapeCity.Documents.Excel
{
	internal class LessThanOrEqualToFunction : LogicalFunction
	{
		public LessThanOrEqualToFunction()
			: base(new string[] { "LessThanOrEqualTo" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
			this.RequiresRange = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			return ValueComparer2.f(context.GetNumber(state, 0), context.GetNumber(state, 1)) <= 0;
		}
	}
}
