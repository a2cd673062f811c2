namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// The workbook's properties (SpreadsheetDocument.Hyperlinks) as the JSON package reader
	/// (SjsWorkbookWriter.Reset) sets them at the start of each load.
	/// </summary>
	internal partial class ViewOptions3
	{
		/// <summary>The next hyperlink id; each load starts it again at 0.</summary>
		public int NextId { get; set; }
	}
}
