using System.IO;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo.Chart;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// Holds one chart, stored as JSON in the package.
    /// </summary>
    internal partial class AutoIoSettings : SerializablePart
    {
        private ChartModel chartModel;

        public ChartModel Chart
        {
            get
            {
                return this.chartModel;
            }
            set
            {
                this.chartModel = value;
            }
        }

        public override string PartName
        {
            get
            {
                return "Chart";
            }
        }

        protected override void AddFolderNames(ContentNameList contentNames)
        {
            contentNames.c.Add("Drawing");
        }

        public override void Load(Stream stream)
        {
            // Disposing the reader also closes the stream, so callers can't use it after loading.
            using (JsonTextReader jsonReader = new JsonTextReader(new StreamReader(stream)))
            {
                // Dates stay as raw strings so the chart model gets the exact text written; with
                // parsing on, date-like values would become DateTime and could lose their original
                // format.
                jsonReader.DateParseHandling = DateParseHandling.None;

                this.Chart = ChartJsonReader.a(jsonReader, new ChartReadContext());
            }
        }

        public override void Save(Stream stream)
        {
            // Disposing the writer flushes buffered JSON and closes the stream.
            using (JsonTextWriter jsonWriter = new JsonTextWriter(new StreamWriter(stream)))
            {
                ChartJsonWriter.a(jsonWriter, this.Chart);
            }
        }

        protected override void AddConverters(PartContext content)
        {
            content.b.Add(new ChartRelation());

            base.AddConverters(content);
        }

    }
}
