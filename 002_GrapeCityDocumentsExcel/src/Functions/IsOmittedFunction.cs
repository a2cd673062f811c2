/*
 * Registers ISOMITTED as a logical function with one value argument; its EvaluateBool returns
 * false for any input.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class IsOmittedFunction : LogicalFunction
{
	public IsOmittedFunction()
		: base(new string[1] { "ISOMITTED" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
	}

	public override bool EvaluateBool(ICalcState context, IEvaluationContext args)
	{
		return false;
	}
}
