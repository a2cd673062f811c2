using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Axis2 = GrapeCity.Documents.Excel.Drawing.OOModels.Axis2;
using SchemeColor = GrapeCity.Documents.Excel.Drawing.OOModels.SchemeColor;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The chart model parts of the workbook JSON the chart writer writes with no form of their
    /// own (ChartModelJson's: one property per field), and the plot area, legend, pivot formats and
    /// blanks setting in the form ChartModelReader reads them; also the drawing parts of a shape's
    /// anchor ShapeSerializer writes.
    /// </summary>
    internal partial class ChartXmlWriter
    {
        /// <summary>The chart style part's namespace (cs), written in a chart style's header.</summary>
        public const string ChartStyleNamespace = "http://schemas.microsoft.com/office/drawing/2012/chartStyle";

        /// <summary>The DrawingML namespace (a), written in a chart style's header.</summary>
        public const string DrawingMlNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";

        public static void WriteSchemeColor(JsonWriter2 writer, SchemeColor value) => ChartModelJson.Write(writer, value, typeof(SchemeColor));

        public static void WriteNumberSource(JsonWriter2 writer, NumberSource value) => ChartModelJson.Write(writer, value, typeof(NumberSource));

        public static void WriteSeriesDataSource(JsonWriter2 writer, SeriesDataSource value) => ChartModelJson.Write(writer, value, typeof(SeriesDataSource));

        public static void WriteSeriesText(JsonWriter2 writer, SeriesText2 value) => ChartModelJson.Write(writer, value, typeof(SeriesText2));

        /// <summary>A layout (read by ChartModelReader.ReadLayout).</summary>
        public static void WriteLayout(JsonWriter2 writer, fha value) => ChartModelJson.Write(writer, value, typeof(fha));

        /// <summary>A title (read by ChartModelReader.ReadTitle).</summary>
        public static void WriteTitle(JsonWriter2 writer, fhb value) => ChartModelJson.Write(writer, value, typeof(fhb));

        /// <summary>The 3-D view (read by ChartModelReader.ReadView3D).</summary>
        public static void WriteView3D(JsonWriter2 writer, fhh value) => ChartModelJson.Write(writer, value, typeof(fhh));

        /// <summary>A floor or wall (read by ChartModelReader.ReadWall).</summary>
        public static void WriteWall(JsonWriter2 writer, WallModel value) => ChartModelJson.Write(writer, value, typeof(WallModel));

        public static void WriteDataLabels(JsonWriter2 writer, DataLabels value) => ChartModelJson.Write(writer, value, typeof(DataLabels));

        /// <summary>A marker (read by ChartModelReader.ReadMarker).</summary>
        public static void WriteMarker(JsonWriter2 writer, MarkerElement value) => ChartModelJson.Write(writer, value, typeof(MarkerElement));

        public static void WriteDataPoint(JsonWriter2 writer, Drawing.OOModels.DataPoint value) => ChartModelJson.Write(writer, value, typeof(Drawing.OOModels.DataPoint));

        public static void WriteTrendline(JsonWriter2 writer, TrendlineElement value) => ChartModelJson.Write(writer, value, typeof(TrendlineElement));

        public static void WriteErrorBars(JsonWriter2 writer, ErrorBarsElement value) => ChartModelJson.Write(writer, value, typeof(ErrorBarsElement));

        /// <summary>Chart lines (read by ChartModelReader.ReadChartLines).</summary>
        public static void WriteChartLines(JsonWriter2 writer, fji value) => ChartModelJson.Write(writer, value, typeof(fji));

        /// <summary>A colour modifier (read by ChartModelReader.ReadColorModifier).</summary>
        public static void WriteColorModifierModel(JsonWriter2 writer, ColorModifierModel value) => ChartModelJson.Write(writer, value, typeof(ColorModifierModel));

        /// <summary>A data label field table (read by ChartModelReader.ReadDataLabelFieldTable).</summary>
        public static void WriteDataLabelFieldTable(JsonWriter2 writer, DataLabelFieldTable value) => ChartModelJson.Write(writer, value, typeof(DataLabelFieldTable));

        public static void WriteExtent(JsonWriter2 writer, SizeExtent value) => ChartModelJson.Write(writer, value, typeof(SizeExtent));

        /// <summary>Shape properties (read by ChartModelReader.ReadShapeProperties).</summary>
        public static void WriteShapeProperties(JsonWriter2 writer, AxisStyle value) => ChartModelJson.Write(writer, value, typeof(AxisStyle));

        /// <summary>A chart style entry's shape properties.</summary>
        public static void WriteShapeProperties(JsonWriter2 writer, ShapePropertiesModel value) => ChartModelJson.Write(writer, value, typeof(ShapePropertiesModel));

        /// <summary>A font reference (read by ChartModelReader.ReadFontReference).</summary>
        public static void WriteFontReference(JsonWriter2 writer, FontReference value) => ChartModelJson.Write(writer, value, typeof(FontReference));

        public static void WriteClientData(JsonWriter2 writer, ClientData value) => ChartModelJson.Write(writer, value, typeof(ClientData));

        /// <summary>A shape of an anchor (read by ChartModelReader.ReadAnchorShape).</summary>
        public static void WriteAnchorShape(JsonWriter2 writer, GroupNode value) => ChartModelJson.Write(writer, value, typeof(GroupNode));

        public static void WriteConnector(JsonWriter2 writer, ConnectorData value) => ChartModelJson.Write(writer, value, typeof(ConnectorData));

        /// <summary>A picture of an anchor (read by ChartModelReader.ReadPicture).</summary>
        public static void WritePicture(JsonWriter2 writer, Picture2 value) => ChartModelJson.Write(writer, value, typeof(Picture2));

        public static void WriteGraphicFrame(JsonWriter2 writer, GraphicFrame value) => ChartModelJson.Write(writer, value, typeof(GraphicFrame));

        /// <summary>A group shape of an anchor.</summary>
        public static void WriteAnchorGroupShape(JsonWriter2 writer, GroupNode value) => ChartModelJson.Write(writer, value, typeof(GroupNode));

        /// <summary>Body properties (read by ChartModelReader.ReadBodyProperties).</summary>
        public static void WriteBodyProperties(JsonWriter2 writer, BodyProperties value) => ChartModelJson.Write(writer, value, typeof(BodyProperties));

        /// <summary>Text properties (read by ChartModelReader.ReadTextProperties).</summary>
        public static void WriteTextProperties(JsonWriter2 writer, TextPropertiesModel value) => ChartModelJson.Write(writer, value, typeof(TextPropertiesModel));

        /// <summary>Run properties (read by ChartModelReader.ReadRunProperties).</summary>
        public static void WriteRunProperties(JsonWriter2 writer, RunPropertiesModel value) => ChartModelJson.Write(writer, value, typeof(RunPropertiesModel));

        /// <summary>An HSL colour (read by ChartModelReader.ReadHslColor).</summary>
        public static void WriteHslColor(JsonWriter2 writer, HslColor value) => ChartModelJson.Write(writer, value, typeof(HslColor));

        /// <summary>How blanks are plotted, as ChartModelReader.ReadDisplayBlanksAs reads it: the number.</summary>
        public static void WriteDisplayBlanksAs(JsonWriter2 writer, DisplayBlanksAs2 value)
        {
            writer.WriteValue((int)value.b);
        }

        /// <summary>
        /// A pivot format, as ChartModelReader.ReadPivotFormat reads it: idx, spPr, txPr, marker,
        /// dLbl, extLst.
        /// </summary>
        public static void WritePivotFormat(JsonWriter2 writer, PivotFormat value)
        {
            writer.WriteStartObject();
            if (value.g != null)
            {
                writer.WritePropertyName("idx");
                WriteUnsignedIntValue(writer, value.g);
            }
            WritePart(writer, "spPr", value.h, typeof(AxisStyle));
            WritePart(writer, "txPr", value.i, typeof(TextPropertiesModel));
            WritePart(writer, "marker", value.j, typeof(MarkerElement));
            WritePart(writer, "dLbl", value.k, typeof(fic));
            if (value.l != null)
            {
                writer.WritePropertyName("extLst");
                WriteExtensionListWithFlag(writer, value.l);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// A legend, as ChartModelReader.ReadLegend reads it: legendPos (the position's number),
        /// legendEntry (idx, delete, txPr, extLst of each), layout, overlay, spPr, txPr, extLst.
        /// </summary>
        public static void WriteLegend(JsonWriter2 writer, Legend value)
        {
            writer.WriteStartObject();
            if (value.j != null)
            {
                writer.WritePropertyName("legendPos");
                writer.WriteValue(LegendPositionCode(value.j.b));
            }
            if (value.k != null && value.k.Count > 0)
            {
                writer.WritePropertyName("legendEntry");
                writer.WriteStartArray();
                foreach (LegendEntry entry in value.k)
                {
                    writer.WriteStartObject();
                    if (entry.e != null)
                    {
                        writer.WritePropertyName("idx");
                        WriteUnsignedIntValue(writer, entry.e);
                    }
                    if (entry.f != null)
                    {
                        writer.WritePropertyName("delete");
                        WriteBooleanValue(writer, entry.f);
                    }
                    WritePart(writer, "txPr", entry.g, typeof(TextPropertiesModel));
                    if (entry.h != null)
                    {
                        writer.WritePropertyName("extLst");
                        WriteExtensionListWithFlag(writer, entry.h);
                        writer.WriteEmptyProperty();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
            WritePart(writer, "layout", value.l, typeof(fha));
            if (value.m != null)
            {
                writer.WritePropertyName("overlay");
                WriteBooleanValue(writer, value.m);
            }
            WritePart(writer, "spPr", value.n, typeof(AxisStyle));
            WritePart(writer, "txPr", value.o, typeof(TextPropertiesModel));
            if (value.p != null)
            {
                writer.WritePropertyName("extLst");
                WriteExtensionListWithFlag(writer, value.p);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// A plot area, as ChartModelReader.ReadPlotArea reads it: layout, chartGroups (each group
        /// with its kind), axes (each with its kind), dTable, spPr, extLst. An extended chart's
        /// region keeps its own writer.
        /// </summary>
        public static void WritePlotArea(JsonWriter2 writer, PlotArea value)
        {
            writer.WriteStartObject();
            WritePart(writer, "layout", value.h, typeof(fha));
            if (value.i != null && value.i.Count > 0)
            {
                writer.WritePropertyName("chartGroups");
                writer.WriteStartArray();
                foreach (ChartGroup group in value.i)
                {
                    ChartModelJson.Write(writer, group, typeof(ChartGroup));
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
            if (value.aa != null && value.aa.Count > 0)
            {
                writer.WritePropertyName("axes");
                writer.WriteStartArray();
                foreach (Axis2 axis in value.aa)
                {
                    ChartModelJson.Write(writer, axis, typeof(Axis2));
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
            WritePart(writer, "dTable", value.af, typeof(DataTableModel));
            WritePart(writer, "spPr", value.ag, typeof(AxisStyle));
            if (value.ah != null)
            {
                writer.WritePropertyName("extLst");
                WriteExtensionListWithFlag(writer, value.ah);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        private static void WritePart(JsonWriter2 a, string name, object part, System.Type declaredType)
        {
            if (part == null)
            {
                return;
            }
            a.WritePropertyName(name);
            ChartModelJson.Write(a, part, declaredType);
            a.WriteEmptyProperty();
        }

        /// <summary>The number ChartModelReader.ToAxisPosition reads a legend position from.</summary>
        private static int LegendPositionCode(AxisPosition2 position)
        {
            switch (position)
            {
                case AxisPosition2.t:
                    return 1;
                case AxisPosition2.r:
                    return 2;
                case AxisPosition2.b:
                    return 4;
                case AxisPosition2.tr:
                    return 5;
                default:
                    return 3;
            }
        }
    }

    /// <summary>
    /// The chart model parts of the workbook JSON that ChartModelReader reads in ChartModelJson's
    /// form (as the chart writer writes them), and the anchor parts ShapeSerializer reads.
    /// </summary>
    internal partial class ChartModelReader
    {
        static SchemeColor ReadSchemeColor(JsonTokenReader reader) => ChartModelJson.Read<SchemeColor>(reader);

        static MarkerElement ReadMarker(JsonTokenReader reader) => ChartModelJson.Read<MarkerElement>(reader);

        static fic cz(JsonTokenReader a) => ChartModelJson.Read<fic>(a);

        /// <summary>An extended series' text (tx), the chart text model.</summary>
        static SeriesText ReadSeriesText(JsonTokenReader reader) => ChartModelJson.Read<SeriesText>(reader);

        static fha ReadLayout(JsonTokenReader reader) => ChartModelJson.Read<fha>(reader);

        static fhb ReadTitle(JsonTokenReader reader) => ChartModelJson.Read<fhb>(reader);

        static fhh ReadView3D(JsonTokenReader reader) => ChartModelJson.Read<fhh>(reader);

        static WallModel ReadWall(JsonTokenReader reader) => ChartModelJson.Read<WallModel>(reader);

        static DataTableModel ReadDataTable(JsonTokenReader reader) => ChartModelJson.Read<DataTableModel>(reader);

        static fji ReadChartLines(JsonTokenReader reader) => ChartModelJson.Read<fji>(reader);

        static ChartGroup ReadChartGroup(JsonTokenReader reader) => ChartModelJson.Read<ChartGroup>(reader);

        /// <summary>A colour modifier; with inPercent it was written as a percentage's thousandths (both are read alike).</summary>
        static ColorModifierModel ReadColorModifier(JsonTokenReader reader, bool inPercent) => ChartModelJson.Read<ColorModifierModel>(reader);

        static Axis2 ReadAxis(JsonTokenReader reader) => ChartModelJson.Read<Axis2>(reader);

        static CategoryAxis ReadCategoryAxis(JsonTokenReader reader) => ChartModelJson.Read<CategoryAxis>(reader);

        static DateAxis ReadDateAxis(JsonTokenReader reader) => ChartModelJson.Read<DateAxis>(reader);

        static SeriesAxis ReadSeriesAxis(JsonTokenReader reader) => ChartModelJson.Read<SeriesAxis>(reader);

        static ValueAxis ReadValueAxis(JsonTokenReader reader) => ChartModelJson.Read<ValueAxis>(reader);

        static DataLabelFieldTable ReadDataLabelFieldTable(JsonTokenReader reader) => ChartModelJson.Read<DataLabelFieldTable>(reader);

        static UserShape ReadUserShape(JsonTokenReader reader) => ChartModelJson.Read<UserShape>(reader);

        static AxisStyle ReadShapeProperties(JsonTokenReader reader) => ChartModelJson.Read<AxisStyle>(reader);

        static FontReference ReadFontReference(JsonTokenReader reader) => ChartModelJson.Read<FontReference>(reader);

        /// <summary>A shape of an anchor (ShapeSerializer's "sp").</summary>
        public static ShapeBody ReadAnchorShape(JsonTokenReader reader) => ChartModelJson.Read<ShapeBody>(reader);

        /// <summary>A connector of an anchor (ShapeSerializer's "cxnSp").</summary>
        public static ConnectorData ReadConnector(JsonTokenReader reader) => ChartModelJson.Read<ConnectorData>(reader);

        /// <summary>A group shape of an anchor (ShapeSerializer's "grpSp").</summary>
        public static GroupContainer ReadGroupShape(JsonTokenReader reader) => ChartModelJson.Read<GroupContainer>(reader);

        /// <summary>The client data of an anchor (ShapeSerializer's "clientData").</summary>
        public static ClientData ReadClientData(JsonTokenReader reader) => ChartModelJson.Read<ClientData>(reader);

        /// <summary>The extent of an anchor (ShapeSerializer's "ext").</summary>
        public static SizeExtent ReadExtent(JsonTokenReader reader) => ChartModelJson.Read<SizeExtent>(reader);

        /// <summary>A graphic frame of an anchor (ShapeSerializer's "graphicFrame").</summary>
        public static GraphicFrame ReadGraphicFrame(JsonTokenReader reader) => ChartModelJson.Read<GraphicFrame>(reader);

        /// <summary>A picture of an anchor (ShapeSerializer's "pic").</summary>
        public static Picture2 ReadPicture(JsonTokenReader reader) => ChartModelJson.Read<Picture2>(reader);

        /// <summary>Body properties; with rich, those of a chart text's rich text (read alike).</summary>
        static BodyProperties ReadBodyProperties(JsonTokenReader reader, bool rich) => ChartModelJson.Read<BodyProperties>(reader);

        /// <summary>Text properties; with rich, a chart text's rich text rather than its txPr (read alike).</summary>
        static TextPropertiesModel ReadTextProperties(JsonTokenReader reader, bool rich) => ChartModelJson.Read<TextPropertiesModel>(reader);

        static RunPropertiesModel ReadRunProperties(JsonTokenReader reader) => ChartModelJson.Read<RunPropertiesModel>(reader);

        static HslColor ReadHslColor(JsonTokenReader reader) => ChartModelJson.Read<HslColor>(reader);

        static Drawing.ColorValueModel ReadColorValue(JsonTokenReader reader) => ChartModelJson.Read<Drawing.ColorValueModel>(reader);

        /// <summary>A chart style entry's shape properties (cs:spPr, kept in the style's own model).</summary>
        static ShapePropertiesModel ReadStyleShapeProperties(JsonTokenReader a) => ChartModelJson.Read<ShapePropertiesModel>(a);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A chart's user shape that holds a graphic frame (a chart in the chart), as the chart writer
    /// writes it beside its pictures (ChartXmlWriter.WriteUserShapes): its name, its bounds in the
    /// chart (as the pictures' are written) and the frame itself.
    /// </summary>
    internal static partial class yd
    {
        public static void c(Drawing.OOModels.DrawingAnchor anchor, JsonWriter2 writer, double offsetX, double offsetY)
        {
            writer.WriteStartObject();
            string name = anchor.c?.a?.c?.n;
            if (name != null)
            {
                writer.WriteProperty("name", name);
            }
            StyleConverter3.WriteShapeBounds(anchor, offsetX, offsetY, writer);
            writer.WritePropertyName("graphicFrame");
            ChartModelJson.Write(writer, anchor.c, typeof(GraphicFrame));
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart's data table (c:dTable): its horizontal and vertical borders, outline and legend
    /// keys, shape and text properties.
    /// </summary>
    internal class DataTableModel
    {
        /// <summary>showHorzBorder</summary>
        public BooleanValue b;
        /// <summary>showVertBorder</summary>
        public BooleanValue c;
        /// <summary>showOutline</summary>
        public BooleanValue d;
        /// <summary>showKeys</summary>
        public BooleanValue e;
        public AxisStyle f;
        public TextPropertiesModel g;
        public ExtensionListWithFlag h;
    }

    /// <summary>A data label field table (c15:dlblFieldTable): its entries.</summary>
    internal class DataLabelFieldTable
    {
        public List<DataLabelFieldEntry> c = new List<DataLabelFieldEntry>();
        /// <summary>dumy: the placeholder flag some files write among the entries</summary>
        public bool d;
    }

    /// <summary>One entry of a data label field table (c15:dlblFTEntry): the field's id, its formula and cached text.</summary>
    internal class DataLabelFieldEntry
    {
        /// <summary>txfldGUID</summary>
        public string b;
        /// <summary>f</summary>
        public string c;
        /// <summary>dlblFieldTableCache</summary>
        public StringCache d;
    }
}
