/*
 * Two public boolean flags with no behaviour; both default to false.
 */
namespace GrapeCity.Documents.Excel
{
	internal class FlagPair2
	{
		public bool First;

		public bool Second;
	}
}
