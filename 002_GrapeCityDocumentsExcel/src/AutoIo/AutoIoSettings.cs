/*
 * Reads and writes a chart model as JSON for a package part named "Chart", adding a "Drawing"
 * folder name and a chart relation converter for it. Load replaces the held model with one parsed
 * from the stream, and Save writes the current model back out.
 */
using System.IO;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo.Chart;

namespace GrapeCity.Documents.Excel.AutoIo
{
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
            contentNames.FolderNames.Add("Drawing");
        }

        public override void Load(Stream stream)
        {
            using (JsonTokenReader jsonReader = new JsonTokenReader(new StreamReader(stream)))
            {
                // Keeps date-like JSON strings as plain strings rather than converting them to
                // dates, so the model sees the text exactly as stored.
                jsonReader.DateParseHandling = DateParseHandling.None;

                this.Chart = ChartModelJson.Read<ChartModel>(jsonReader);
            }
        }

        public override void Save(Stream stream)
        {
            // Disposing the writer flushes the buffered JSON into the stream (left open).
            using (JsonStreamWriter2 jsonWriter = new JsonStreamWriter2(stream))
            {
                ChartModelJson.Write(jsonWriter, this.Chart, typeof(ChartModel));
            }
        }

        protected override void AddConverters(PartContext content)
        {
            // Added before the base call, so ChartRelation sits ahead of any converters the base
            // class appends.
            content.Converters.Add(new ChartRelation());

            base.AddConverters(content);
        }

    }
}
