namespace GrapeCity.Documents.Excel.Functions;

/// <summary>
/// BYROW with only one argument always evaluates to #N/A.
/// </summary>
internal class ByRowPlaceholder : GrapeCity.Documents.Excel.ValueFunction
{
	public ByRowPlaceholder()
		: base(new string[1] { "BYROW" })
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
