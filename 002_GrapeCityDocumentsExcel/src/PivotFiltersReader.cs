/*
 * Container for filters; each entry is read by the PivotFilterReader child.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotFiltersReader : PivotTableElementBase
	{
		public PivotFiltersReader()
		{
			this.b = "filters"; this.c = 2;
			this.f.Add(new PivotFilterReader());
		}
	}
}
