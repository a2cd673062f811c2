/*
 * Single-integer holder, the entry type listed by the rich value metadata part.
 */
namespace GrapeCity.Documents.Excel
{
	internal class IndexEntry
	{
		public int Value;
	}
}
