/*
 * Container for pivotFields; each entry is read by the PivotFieldReader child.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldsReader : PivotTableElementBase
	{
		public PivotFieldsReader(LoadOptions options)
		{
			this.b = "pivotFields"; this.c = 2;
			this.f.Add(new PivotFieldReader(options));
		}
	}
}
