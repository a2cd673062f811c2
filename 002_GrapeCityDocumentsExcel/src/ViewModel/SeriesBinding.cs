/*
 * Ties a series name to its data kind, its display options and its drawing item. The constructor
 * copies all four as given without checking them.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class SeriesBinding
	{
		public string Name;
		public SeriesOptions Options;
		public AxisSeriesKind Data;
		/// <summary>
		/// Like the other three fields, this stays public and can be reassigned after construction.
		/// </summary>
		public global::GrapeCity.Documents.Excel.Drawing.ChartGroupItem Drawing;
		public SeriesBinding(string name, AxisSeriesKind data, SeriesOptions options, global::GrapeCity.Documents.Excel.Drawing.ChartGroupItem drawing)
		{
			this.Name = name;
			this.Data = data;
			this.Options = options;
			this.Drawing = drawing;
		}
	}
}
