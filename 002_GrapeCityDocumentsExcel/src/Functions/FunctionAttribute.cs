/*
 * Method attribute carrying flags, name aliases, a ReferenceAxis category and a description for
 * FunctionInfo to read.
 */
namespace GrapeCity.Documents.Excel.Functions;

[System.AttributeUsage(System.AttributeTargets.Method)]
internal class FunctionAttribute : System.Attribute
{
	public bool IsSpecial;

	public string[] Aliases;

	public bool AcceptsArrays;

	public bool IsVolatile;

	public ReferenceAxis Category;

	public string Description;
}
