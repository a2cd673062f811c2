/*
 * Registers a one-argument BYCOL form whose Evaluate2 sets CalcError.NA on the context and returns
 * the matching error range.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class ByColPlaceholder : GrapeCity.Documents.Excel.ValueFunction
{
	public ByColPlaceholder()
		: base(new string[1] { "BYCOL" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		context.Error = CalcError.NA;
		return ArrayHelpers.ErrorResult(context);
	}
}
