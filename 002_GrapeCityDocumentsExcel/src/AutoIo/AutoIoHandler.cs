/*
 * Loads and saves the part named "Drawing" as JSON: Load parses the stream into Model, and Save
 * writes Model out, so Model carries the state between the two.
 */
using System.IO;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo.Drawing;

namespace GrapeCity.Documents.Excel.AutoIo
{
    internal partial class AutoIoHandler : SerializablePart
    {
        private DrawingModel model;

        public DrawingModel Model
        {
            get { return model; }
            set { model = value; }
        }

        public override string PartName => "Drawing";

        protected override void AddFolderNames(ContentNameList a)
        {
            a.c.Add("Chart");
        }

        public override void Load(Stream a)
        {
            using (var r = new JsonTextReader(new StreamReader(a)))
            {
                // Keeps date-like strings as plain strings instead of letting Json.NET turn them
                // into DateTime values.
                r.DateParseHandling = DateParseHandling.None;
                this.Model = DrawingDeserializer.a(r, new ChartReadContext());
            }
        }

        public override void Save(Stream a)
        {
            // Disposing the writer flushes it and also closes the stream a, because Json.NET
            // closes its output by default.
            using (var writer = new JsonTextWriter(new StreamWriter(a)))
            {
                DrawingSerializer.a(writer, this.Model);
            }
        }

        protected override void AddConverters(PartContext a)
        {
            a.b.Add(new ChartRelation());
            base.AddConverters(a);
        }
    }
}
