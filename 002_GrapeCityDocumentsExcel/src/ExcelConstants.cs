/*
 * Defines NotSupported as -2, the value ColorIndex getters return for other color kinds.
 */
namespace GrapeCity.Documents.Excel
{
	internal class ExcelConstants
	{
		internal const int NotSupported = -2;
	}
}
