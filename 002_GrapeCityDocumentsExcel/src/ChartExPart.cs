using System.IO;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A chartex part of the JSON package ("charts/chartExN.json"): the chartex document (its
    /// chart space, data, chart, colour style and extensions) in the chart model's generic JSON
    /// form, which the chart part (ChartStylePart through AutoIoSettings.Save) writes its model in
    /// too and ChartModelJson.Read gives back. A part of its own, written to its stream.
    /// </summary>
    internal class ChartExPart : ExportPart
    {
        private readonly ChartDocument chart;

        public ChartExPart(string name, ChartDocument chart, WorkbookExportContext context)
            : base(name, context)
        {
            this.chart = chart;
        }

        public override bool IsStreamBased => true;

        public override void WriteContent(Stream stream)
        {
            // Disposing the writer flushes the JSON into the stream, which stays open.
            using (JsonStreamWriter2 writer = new JsonStreamWriter2(stream))
            {
                ChartModelJson.Write(writer, this.chart, typeof(ChartDocument));
            }
        }
    }
}
