namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The data chart a graphic frame shows, kept as its part's markup (a dataCharts/ part of the
    /// JSON package): Reader.JsonStreamReader fills it as the package is read (LoadOptions.
    /// DataChartRelationships) and the package writer writes it back unchanged (VmlDrawingPart,
    /// fsv); null when the frame shows none.
    /// </summary>
    internal partial class GraphicData
    {
        public VmlDrawingModel DataChart { get; set; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet serializer's tag writer (WriteTag over the JSON sheet writer) for the writers of a
    /// JSON package's sheet part, which write over the part writer (JsonWriterBase): a sheet's and a
    /// column's tag as the sheet data reader reads it back ("tag", JsonHelper.d).
    /// </summary>
    internal partial class SheetSerializer
    {
        internal static void WriteTag(JsonWriterBase writer, object value)
        {
            WriteTag(new JsonWriterBridge(writer), value);
        }
    }
}
