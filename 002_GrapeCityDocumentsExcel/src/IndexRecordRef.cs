namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// A column reference of a metadata index record; IsAbsolute marks it as fixed rather than
	/// relative. (Another class than CellRef, the cell position of CellRef.cs.)
	/// </summary>
	internal class IndexRecordRef
	{
		public int Column;

		public bool IsAbsolute;
	}
}
