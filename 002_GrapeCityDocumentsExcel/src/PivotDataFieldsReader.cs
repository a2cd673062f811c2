namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Container for "dataFields". Each entry is read by the PivotDataFieldReader child.
	/// </summary>
	internal class PivotDataFieldsReader : PivotTableElementBase
	{
		public PivotDataFieldsReader(LoadOptions options)
		{
			this.b = "dataFields"; this.c = 2;
			this.f.Add(new PivotDataFieldReader(options));
		}
	}
}
