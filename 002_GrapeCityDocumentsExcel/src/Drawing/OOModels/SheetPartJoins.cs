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

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet4
    {
        /// <summary>
        /// The columns that hold cells (a column store with values), as the JSON package's sheet
        /// part lays out what it writes (WorksheetPart.BuildLayout).
        /// </summary>
        public CellRefSet GetStoredColumns()
        {
            CellRefSet columns = new CellRefSet();
            foreach (CellValueStore store in ValueStores)
            {
                if (!store.IsEmpty)
                {
                    columns.p(store.StoreIndex, 1);
                }
            }
            return columns;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The legacy (VML) drawing of a sheet as the package writer writes it: b gives the sheet's
    /// VML layers (its comments' shapes and its controls' shapes, Extents.bz, which the VML
    /// drawing reader fills and the comment sheet shares) when any layer holds a shape, null when
    /// the sheet needs no legacy drawing part.
    /// </summary>
    internal static partial class VmlShapeBuilder
    {
        public static Drawing.DrawingData b(Worksheet2 sheet, Drawing.DrawingPart2 drawings)
        {
            Drawing.DrawingData data = sheet.Extents.bz;
            if (data == null)
            {
                return null;
            }
            foreach (Drawing.DrawingLayer layer in data.e)
            {
                if (layer != null && layer.i.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }
    }
}
