/*
 * Registers LAMBDA with one required and repeated value arguments and the
 * CalclateAsArrayInArrayFormula result mode. Its Evaluate2 returns null rather than a value.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class LambdaFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public LambdaFunction()
		: base(new string[1] { "LAMBDA" })
	{
		RepeatedArguments = new ParameterList(ExpectedValueTypes.Value);
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		ResultMode = LookupResultMode.CalclateAsArrayInArrayFormula;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		return null;
	}
}
