namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// A column reference; IsAbsolute marks it as fixed rather than relative.
	/// </summary>
	internal class CellRef
	{
		public int Column;

		public bool IsAbsolute;
	}
}
