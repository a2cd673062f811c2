/*
 * Numeric equality operator: reads both arguments as numbers and returns true when
 * ValueComparer2.f of the pair equals zero.
 */
namespace GrapeCity.Documents.Excel
{
	internal class EqualToFunction : LogicalFunction
	{
		public EqualToFunction()
			: base(new string[] { "EqualTo" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
			this.RequiresRange = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			return ValueComparer2.f(context.GetNumber(state, 0), context.GetNumber(state, 1)) == 0;
		}
	}
}
