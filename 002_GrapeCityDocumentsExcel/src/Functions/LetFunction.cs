/*
 * Registers LET with one required value argument followed by repeated pairs of value arguments.
 * Its Evaluate2 returns null rather than a value.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class LetFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public LetFunction()
		: base(new string[1] { "LET" })
	{
		RepeatedArguments = new ParameterList(ExpectedValueTypes.Value, ExpectedValueTypes.Value);
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		return null;
	}
}
