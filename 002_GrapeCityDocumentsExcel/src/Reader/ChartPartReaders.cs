using System.IO;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// A chart part of the JSON package ("charts/chartN.json"), read into the graphic frame that
    /// refers to it (LoadOptions.ChartRelationships): the chart document in the JSON form of the
    /// chart model's reader (ChartModelReader.ReadChartDocument: "chart", "spPr", "txPr",
    /// "colors", "userShapes", ...), put on the frame's chart reference (GraphicData.f.e), where
    /// the drawing model and the chart shapes read it.
    /// </summary>
    internal class ChartReader : JsonConverterBase
    {
        private readonly GraphicData graphicData;

        public ChartReader(GraphicData graphicData, LoadOptions options)
        {
            this.graphicData = graphicData;
            this.Options = options;
        }

        public override void Read(Stream stream)
        {
            ChartDocument chart = null;
            using (JsonTokenReader reader = new JsonTokenReader(new StreamReader(stream)))
            {
                // Texts stay as written (a category or a format code that looks like a date).
                reader.DateParseHandling = DateParseHandling.None;
                if (reader.Read() && reader.TokenType == JsonToken.StartObject)
                {
                    chart = ChartModelReader.ReadChartDocument(reader);
                }
            }
            ChartPartTarget.Set(this.graphicData, chart);
        }
    }

    /// <summary>
    /// A chartex part of the JSON package ("charts/chartExN.json"), read into the graphic frame
    /// that refers to it (LoadOptions.ChartExRelationships): the chartex document in the chart
    /// model's generic JSON form, as the package writer's ChartExPart writes it (ChartModelJson),
    /// put on the frame's chart reference as a chart part's is.
    /// </summary>
    internal class ChartExReader : JsonConverterBase
    {
        private readonly GraphicData graphicData;

        public ChartExReader(GraphicData graphicData, LoadOptions options)
        {
            this.graphicData = graphicData;
            this.Options = options;
        }

        public override void Read(Stream stream)
        {
            ChartDocument chart;
            using (JsonTokenReader reader = new JsonTokenReader(new StreamReader(stream)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                chart = ChartModelJson.Read<ChartDocument>(reader);
            }
            ChartPartTarget.Set(this.graphicData, chart);
        }
    }

    /// <summary>
    /// Where a read chart goes: the chart reference of the frame's graphic data (made when the frame
    /// has none). A part that gives no chart (no c:chart: a form the reader does not read) leaves
    /// the frame's chart as the drawing part gave it.
    /// </summary>
    internal static class ChartPartTarget
    {
        public static void Set(GraphicData graphicData, ChartDocument chart)
        {
            if (graphicData == null || chart == null || chart.af == null)
            {
                return;
            }
            if (graphicData.f == null)
            {
                graphicData.f = new fst();
            }
            graphicData.f.e = chart;
        }
    }
}
