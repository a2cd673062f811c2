/*
 * Numeric less-than operator: reads both arguments as numbers and returns true when
 * ValueComparer2.f of the pair is below zero.
 */
namespace GrapeCity.Documents.Excel
{
	internal class LessThanFunction : LogicalFunction
	{
		public LessThanFunction()
			: base(new string[] { "LessThan" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
			this.RequiresRange = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			return ValueComparer2.f(context.GetNumber(state, 0), context.GetNumber(state, 1)) < 0;
		}
	}
}
