/*
 * Implements AND as a logical function over repeated value arguments. It passes true and an &&
 * combiner to LogicalAggregation.AggregateLogical.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class AndFunction : LogicalFunction
{
	public AndFunction()
		: base(new string[1] { "AND" })
	{
		RepeatedArguments = new ParameterList(ExpectedValueTypes.Value);
	}

	public override bool EvaluateBool(ICalcState context, IEvaluationContext args)
	{
		return LogicalAggregation.AggregateLogical(context, args, true, (bool a, bool b) => a && b);
	}
}
