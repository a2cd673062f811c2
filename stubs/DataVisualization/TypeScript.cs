// Stand-in for the script-style helpers of the outside charting engine (GrapeCity.DataVisualization.TypeScript): only
// what 002's files call, string.trim() as a script engine has it.
namespace GrapeCity.DataVisualization.TypeScript
{
	public static class StringExtensions
	{
		/// <summary>The text without the white space at its start and end.</summary>
		public static string trim(this string text) => text.Trim();
	}
}
