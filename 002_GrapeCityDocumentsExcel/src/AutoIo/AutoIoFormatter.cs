/*
 * Serializes a chart model to and from JSON as the part named ChartEx, keeping the loaded model in
 * ChartModel so that Save writes whichever model was last loaded or assigned.
 */
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.ChartEx;
using Newtonsoft.Json;
using System.IO;
namespace GrapeCity.Documents.Excel.AutoIo
{
    internal partial class AutoIoFormatter : SerializablePart
    {
        private ChartExModel chartModel;
        public ChartExModel ChartModel
        {
            get
            {
                return chartModel;
            }
            set
            {
                chartModel = value;
            }
        }
        public override string PartName => "ChartEx";
        protected override void AddFolderNames(ContentNameList names)
        {
            names.c.Add("Drawing");
            names.c.Add("Chart");
        }
        public override void Load(Stream stream)
        {
            using JsonTextReader jsonTextReader = new JsonTextReader(new StreamReader(stream));
            // Date parsing is off so that date-like strings in the chart JSON stay strings instead
            // of becoming DateTime values.
            jsonTextReader.DateParseHandling = DateParseHandling.None;
            ChartModel = JsonModelReader.a(jsonTextReader, new ChartReadContext());
        }
        public override void Save(Stream stream)
        {
            using JsonTextWriter jsonTextWriter = new JsonTextWriter(new StreamWriter(stream));
            // Disposing the writer when the method ends flushes the buffered JSON into the stream.
            JsonModelWriter.a(jsonTextWriter, ChartModel);
        }
        protected override void AddConverters(PartContext context)
        {
            // ChartRelation is added before the base class adds its own converters.
            context.b.Add(new ChartRelation());
            base.AddConverters(context);
        }
    }
}
