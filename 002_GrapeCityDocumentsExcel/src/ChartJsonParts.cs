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

        public static void WriteSchemeColor(JsonWriter2 a, SchemeColor b) => ChartModelJson.Write(a, b, typeof(SchemeColor));

        public static void WriteNumberSource(JsonWriter2 a, NumberSource b) => ChartModelJson.Write(a, b, typeof(NumberSource));

        public static void WriteSeriesDataSource(JsonWriter2 a, SeriesDataSource b) => ChartModelJson.Write(a, b, typeof(SeriesDataSource));

        public static void WriteSeriesText(JsonWriter2 a, SeriesText2 b) => ChartModelJson.Write(a, b, typeof(SeriesText2));

        /// <summary>A layout (read by ChartModelReader.ReadLayout).</summary>
        public static void WriteLayout(JsonWriter2 a, fha b) => ChartModelJson.Write(a, b, typeof(fha));

        /// <summary>A title (read by ChartModelReader.ReadTitle).</summary>
        public static void WriteTitle(JsonWriter2 a, fhb b) => ChartModelJson.Write(a, b, typeof(fhb));

        /// <summary>The 3-D view (read by ChartModelReader.ReadView3D).</summary>
        public static void WriteView3D(JsonWriter2 a, fhh b) => ChartModelJson.Write(a, b, typeof(fhh));

        /// <summary>A floor or wall (read by ChartModelReader.ReadWall).</summary>
        public static void WriteWall(JsonWriter2 a, WallModel b) => ChartModelJson.Write(a, b, typeof(WallModel));

        public static void WriteDataLabels(JsonWriter2 a, DataLabels b) => ChartModelJson.Write(a, b, typeof(DataLabels));

        /// <summary>A marker (read by ChartModelReader.ReadMarker).</summary>
        public static void WriteMarker(JsonWriter2 a, MarkerElement b) => ChartModelJson.Write(a, b, typeof(MarkerElement));

        public static void WriteDataPoint(JsonWriter2 a, Drawing.OOModels.DataPoint b) => ChartModelJson.Write(a, b, typeof(Drawing.OOModels.DataPoint));

        public static void WriteTrendline(JsonWriter2 a, TrendlineElement b) => ChartModelJson.Write(a, b, typeof(TrendlineElement));

        public static void WriteErrorBars(JsonWriter2 a, ErrorBarsElement b) => ChartModelJson.Write(a, b, typeof(ErrorBarsElement));

        /// <summary>Chart lines (read by ChartModelReader.ReadChartLines).</summary>
        public static void WriteChartLines(JsonWriter2 a, fji b) => ChartModelJson.Write(a, b, typeof(fji));

        /// <summary>A colour modifier (read by ChartModelReader.ReadColorModifier).</summary>
        public static void WriteColorModifierModel(JsonWriter2 a, ColorModifierModel b) => ChartModelJson.Write(a, b, typeof(ColorModifierModel));

        /// <summary>A data label field table (read by ChartModelReader.ReadDataLabelFieldTable).</summary>
        public static void WriteDataLabelFieldTable(JsonWriter2 a, DataLabelFieldTable b) => ChartModelJson.Write(a, b, typeof(DataLabelFieldTable));

        public static void WriteExtent(JsonWriter2 a, SizeExtent b) => ChartModelJson.Write(a, b, typeof(SizeExtent));

        /// <summary>Shape properties (read by ChartModelReader.ReadShapeProperties).</summary>
        public static void WriteShapeProperties(JsonWriter2 a, AxisStyle b) => ChartModelJson.Write(a, b, typeof(AxisStyle));

        /// <summary>A chart style entry's shape properties.</summary>
        public static void WriteShapeProperties(JsonWriter2 a, ShapePropertiesModel b) => ChartModelJson.Write(a, b, typeof(ShapePropertiesModel));

        /// <summary>A font reference (read by ChartModelReader.ReadFontReference).</summary>
        public static void WriteFontReference(JsonWriter2 a, FontReference b) => ChartModelJson.Write(a, b, typeof(FontReference));

        public static void WriteClientData(JsonWriter2 a, ClientData b) => ChartModelJson.Write(a, b, typeof(ClientData));

        /// <summary>A shape of an anchor (read by ChartModelReader.ReadAnchorShape).</summary>
        public static void WriteAnchorShape(JsonWriter2 a, GroupNode b) => ChartModelJson.Write(a, b, typeof(GroupNode));

        public static void WriteConnector(JsonWriter2 a, ConnectorData b) => ChartModelJson.Write(a, b, typeof(ConnectorData));

        /// <summary>A picture of an anchor (read by ChartModelReader.ReadPicture).</summary>
        public static void WritePicture(JsonWriter2 a, Picture2 b) => ChartModelJson.Write(a, b, typeof(Picture2));

        public static void WriteGraphicFrame(JsonWriter2 a, GraphicFrame b) => ChartModelJson.Write(a, b, typeof(GraphicFrame));

        /// <summary>A group shape of an anchor.</summary>
        public static void WriteAnchorGroupShape(JsonWriter2 a, GroupNode b) => ChartModelJson.Write(a, b, typeof(GroupNode));

        /// <summary>Body properties (read by ChartModelReader.ReadBodyProperties).</summary>
        public static void WriteBodyProperties(JsonWriter2 a, BodyProperties b) => ChartModelJson.Write(a, b, typeof(BodyProperties));

        /// <summary>Text properties (read by ChartModelReader.ReadTextProperties).</summary>
        public static void WriteTextProperties(JsonWriter2 a, TextPropertiesModel b) => ChartModelJson.Write(a, b, typeof(TextPropertiesModel));

        /// <summary>Run properties (read by ChartModelReader.ReadRunProperties).</summary>
        public static void WriteRunProperties(JsonWriter2 a, RunPropertiesModel b) => ChartModelJson.Write(a, b, typeof(RunPropertiesModel));

        /// <summary>An HSL colour (read by ChartModelReader.ReadHslColor).</summary>
        public static void WriteHslColor(JsonWriter2 a, HslColor b) => ChartModelJson.Write(a, b, typeof(HslColor));

        /// <summary>How blanks are plotted, as ChartModelReader.ReadDisplayBlanksAs reads it: the number.</summary>
        public static void WriteDisplayBlanksAs(JsonWriter2 a, DisplayBlanksAs2 b)
        {
            a.WriteValue((int)b.b);
        }

        /// <summary>
        /// A pivot format, as ChartModelReader.ReadPivotFormat reads it: idx, spPr, txPr, marker,
        /// dLbl, extLst.
        /// </summary>
        public static void WritePivotFormat(JsonWriter2 a, PivotFormat b)
        {
            a.WriteStartObject();
            if (b.g != null)
            {
                a.WritePropertyName("idx");
                WriteUnsignedIntValue(a, b.g);
            }
            WritePart(a, "spPr", b.h, typeof(AxisStyle));
            WritePart(a, "txPr", b.i, typeof(TextPropertiesModel));
            WritePart(a, "marker", b.j, typeof(MarkerElement));
            WritePart(a, "dLbl", b.k, typeof(fic));
            if (b.l != null)
            {
                a.WritePropertyName("extLst");
                WriteExtensionListWithFlag(a, b.l);
                a.WriteEmptyProperty();
            }
            a.WriteEndObject();
        }

        /// <summary>
        /// A legend, as ChartModelReader.ReadLegend reads it: legendPos (the position's number),
        /// legendEntry (idx, delete, txPr, extLst of each), layout, overlay, spPr, txPr, extLst.
        /// </summary>
        public static void WriteLegend(JsonWriter2 a, Legend b)
        {
            a.WriteStartObject();
            if (b.j != null)
            {
                a.WritePropertyName("legendPos");
                a.WriteValue(LegendPositionCode(b.j.b));
            }
            if (b.k != null && b.k.Count > 0)
            {
                a.WritePropertyName("legendEntry");
                a.WriteStartArray();
                foreach (LegendEntry entry in b.k)
                {
                    a.WriteStartObject();
                    if (entry.e != null)
                    {
                        a.WritePropertyName("idx");
                        WriteUnsignedIntValue(a, entry.e);
                    }
                    if (entry.f != null)
                    {
                        a.WritePropertyName("delete");
                        WriteBooleanValue(a, entry.f);
                    }
                    WritePart(a, "txPr", entry.g, typeof(TextPropertiesModel));
                    if (entry.h != null)
                    {
                        a.WritePropertyName("extLst");
                        WriteExtensionListWithFlag(a, entry.h);
                        a.WriteEmptyProperty();
                    }
                    a.WriteEndObject();
                }
                a.WriteEndArray();
                a.WriteEmptyProperty();
            }
            WritePart(a, "layout", b.l, typeof(fha));
            if (b.m != null)
            {
                a.WritePropertyName("overlay");
                WriteBooleanValue(a, b.m);
            }
            WritePart(a, "spPr", b.n, typeof(AxisStyle));
            WritePart(a, "txPr", b.o, typeof(TextPropertiesModel));
            if (b.p != null)
            {
                a.WritePropertyName("extLst");
                WriteExtensionListWithFlag(a, b.p);
                a.WriteEmptyProperty();
            }
            a.WriteEndObject();
        }

        /// <summary>
        /// A plot area, as ChartModelReader.ReadPlotArea reads it: layout, chartGroups (each group
        /// with its kind), axes (each with its kind), dTable, spPr, extLst. An extended chart's
        /// region keeps its own writer.
        /// </summary>
        public static void WritePlotArea(JsonWriter2 a, PlotArea b)
        {
            a.WriteStartObject();
            WritePart(a, "layout", b.h, typeof(fha));
            if (b.i != null && b.i.Count > 0)
            {
                a.WritePropertyName("chartGroups");
                a.WriteStartArray();
                foreach (ChartGroup group in b.i)
                {
                    ChartModelJson.Write(a, group, typeof(ChartGroup));
                }
                a.WriteEndArray();
                a.WriteEmptyProperty();
            }
            if (b.aa != null && b.aa.Count > 0)
            {
                a.WritePropertyName("axes");
                a.WriteStartArray();
                foreach (Axis2 axis in b.aa)
                {
                    ChartModelJson.Write(a, axis, typeof(Axis2));
                }
                a.WriteEndArray();
                a.WriteEmptyProperty();
            }
            WritePart(a, "dTable", b.af, typeof(DataTableModel));
            WritePart(a, "spPr", b.ag, typeof(AxisStyle));
            if (b.ah != null)
            {
                a.WritePropertyName("extLst");
                WriteExtensionListWithFlag(a, b.ah);
                a.WriteEmptyProperty();
            }
            a.WriteEndObject();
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
        static SchemeColor ReadSchemeColor(JsonTokenReader a) => ChartModelJson.Read<SchemeColor>(a);

        static MarkerElement ReadMarker(JsonTokenReader a) => ChartModelJson.Read<MarkerElement>(a);

        static fic cz(JsonTokenReader a) => ChartModelJson.Read<fic>(a);

        /// <summary>An extended series' text (tx), the chart text model.</summary>
        static SeriesText ReadSeriesText(JsonTokenReader a) => ChartModelJson.Read<SeriesText>(a);

        static fha ReadLayout(JsonTokenReader a) => ChartModelJson.Read<fha>(a);

        static fhb ReadTitle(JsonTokenReader a) => ChartModelJson.Read<fhb>(a);

        static fhh ReadView3D(JsonTokenReader a) => ChartModelJson.Read<fhh>(a);

        static WallModel ReadWall(JsonTokenReader a) => ChartModelJson.Read<WallModel>(a);

        static DataTableModel ReadDataTable(JsonTokenReader a) => ChartModelJson.Read<DataTableModel>(a);

        static fji ReadChartLines(JsonTokenReader a) => ChartModelJson.Read<fji>(a);

        static ChartGroup ReadChartGroup(JsonTokenReader a) => ChartModelJson.Read<ChartGroup>(a);

        /// <summary>A colour modifier; with inPercent it was written as a percentage's thousandths (both are read alike).</summary>
        static ColorModifierModel ReadColorModifier(JsonTokenReader a, bool inPercent) => ChartModelJson.Read<ColorModifierModel>(a);

        static Axis2 ReadAxis(JsonTokenReader a) => ChartModelJson.Read<Axis2>(a);

        static CategoryAxis ReadCategoryAxis(JsonTokenReader a) => ChartModelJson.Read<CategoryAxis>(a);

        static DateAxis ReadDateAxis(JsonTokenReader a) => ChartModelJson.Read<DateAxis>(a);

        static SeriesAxis ReadSeriesAxis(JsonTokenReader a) => ChartModelJson.Read<SeriesAxis>(a);

        static ValueAxis ReadValueAxis(JsonTokenReader a) => ChartModelJson.Read<ValueAxis>(a);

        static DataLabelFieldTable ReadDataLabelFieldTable(JsonTokenReader a) => ChartModelJson.Read<DataLabelFieldTable>(a);

        static UserShape ReadUserShape(JsonTokenReader a) => ChartModelJson.Read<UserShape>(a);

        static AxisStyle ReadShapeProperties(JsonTokenReader a) => ChartModelJson.Read<AxisStyle>(a);

        static FontReference ReadFontReference(JsonTokenReader a) => ChartModelJson.Read<FontReference>(a);

        /// <summary>A shape of an anchor (ShapeSerializer's "sp").</summary>
        public static ShapeBody ReadAnchorShape(JsonTokenReader a) => ChartModelJson.Read<ShapeBody>(a);

        /// <summary>A connector of an anchor (ShapeSerializer's "cxnSp").</summary>
        public static ConnectorData ReadConnector(JsonTokenReader a) => ChartModelJson.Read<ConnectorData>(a);

        /// <summary>A group shape of an anchor (ShapeSerializer's "grpSp").</summary>
        public static GroupContainer ReadGroupShape(JsonTokenReader a) => ChartModelJson.Read<GroupContainer>(a);

        /// <summary>The client data of an anchor (ShapeSerializer's "clientData").</summary>
        public static ClientData ReadClientData(JsonTokenReader a) => ChartModelJson.Read<ClientData>(a);

        /// <summary>The extent of an anchor (ShapeSerializer's "ext").</summary>
        public static SizeExtent ReadExtent(JsonTokenReader a) => ChartModelJson.Read<SizeExtent>(a);

        /// <summary>A graphic frame of an anchor (ShapeSerializer's "graphicFrame").</summary>
        public static GraphicFrame ReadGraphicFrame(JsonTokenReader a) => ChartModelJson.Read<GraphicFrame>(a);

        /// <summary>A picture of an anchor (ShapeSerializer's "pic").</summary>
        public static Picture2 ReadPicture(JsonTokenReader a) => ChartModelJson.Read<Picture2>(a);

        /// <summary>Body properties; with rich, those of a chart text's rich text (read alike).</summary>
        static BodyProperties ReadBodyProperties(JsonTokenReader a, bool rich) => ChartModelJson.Read<BodyProperties>(a);

        /// <summary>Text properties; with rich, a chart text's rich text rather than its txPr (read alike).</summary>
        static TextPropertiesModel ReadTextProperties(JsonTokenReader a, bool rich) => ChartModelJson.Read<TextPropertiesModel>(a);

        static RunPropertiesModel ReadRunProperties(JsonTokenReader a) => ChartModelJson.Read<RunPropertiesModel>(a);

        static HslColor ReadHslColor(JsonTokenReader a) => ChartModelJson.Read<HslColor>(a);

        static Drawing.ColorValueModel ReadColorValue(JsonTokenReader a) => ChartModelJson.Read<Drawing.ColorValueModel>(a);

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
