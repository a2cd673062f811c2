/*
 * Per-parameter record that FunctionInfo.Create fills: value type, declared default and optional
 * flag.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal class ParameterDescriptor
{
	public ValueTypes ArgType;

	public object DefaultValue;

	public bool IsOptional;
}
