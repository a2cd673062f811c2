namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Container for the "filters" array. Each entry is handled by PivotFilterReader.
	/// </summary>
	internal class PivotFiltersReader : PivotTableElementBase
	{
		public PivotFiltersReader()
		{
			this.a("filters", 2);
			this.f.Add(new PivotFilterReader());
		}
	}
}
