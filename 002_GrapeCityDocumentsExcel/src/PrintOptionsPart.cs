/*
 * Writes a worksheet's print options in two ways: boolean flags become attributes set to "1" only
 * when true, and the row and column heading settings go into a nested lossless-format object.
 */
namespace GrapeCity.Documents.Excel;
internal class PrintOptionsPart : ExportPart
{
	private readonly GridPrintOptions _pageOptions;

	public PrintOptionsPart(GridPrintOptions pageOptions)
		: base("printOptions")
	{
		_pageOptions = pageOptions;
	}

	public override void WriteAttributes(JsonWriterBase writer)
	{
		if (_pageOptions == null)
		{
			return;
		}
		if (_pageOptions.HorizontalCentered)
		{
			writer.WriteStringProperty("horizontalCentered", "1");
		}
		if (_pageOptions.VerticalCentered)
		{
			writer.WriteStringProperty("verticalCentered", "1");
		}
		if (_pageOptions.PrintHeading)
		{
			writer.WriteStringProperty("headings", "1");
		}
		if (_pageOptions.PrintGridlines)
		{
			writer.WriteStringProperty("gridLines", "1");
		}
		// gridLinesSet is written as "0" only when the gridlines flag was never set; when it was
		// set, nothing is written.
		if (!_pageOptions.PrintGridlines_Set)
		{
			writer.WriteStringProperty("gridLinesSet", "0");
		}
	}

	public override void WriteElement(JsonWriterBase writer)
	{
		writer.WritePropertyName2(XmlNames.LosslessFormat);
		writer.BeginObject();
		// When there are no options, both heading values default to 1.
		writer.WriteIntProperty("showRowHeader", (_pageOptions != null) ? _pageOptions.PrintRowHeading : 1);
		writer.WriteIntProperty("showColumnHeader", (_pageOptions != null) ? _pageOptions.PrintColHeading : 1);
		writer.EndObject();
	}
}
