using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The Styles part: its style sheet model (a, StyleSheet), read from the part's JSON (Load,
    /// Create) and written to it (Save, azb). Unset members are left out of the JSON; the
    /// stream stays open for the package that owns it.
    /// </summary>
    internal partial class StyleSchema
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
        };

        /// <summary>The style sheet model of the part.</summary>
        public GrapeCity.Documents.Excel.AutoIo.Styles.StyleSheet a;

        public GrapeCity.Documents.Excel.AutoIo.Styles.StyleSheet StyleSheet
        {
            get => a;
            set => a = value;
        }

        public override string PartName => "Styles";

        public override void Load(Stream stream)
        {
            using (StreamReader text = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (JsonTextReader reader = new JsonTextReader(text))
            {
                reader.DateParseHandling = DateParseHandling.None;
                a = JsonSerializer.Create(Settings).Deserialize<GrapeCity.Documents.Excel.AutoIo.Styles.StyleSheet>(reader);
            }
        }

        public override void Save(Stream stream)
        {
            using (StreamWriter text = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                JsonSerializer.Create(Settings).Serialize(writer, a);
            }
        }

        /// <summary>Reads the part (Load).</summary>
        public void Create(Stream stream) => Load(stream);

        /// <summary>Writes the part (Save).</summary>
        public void azb(Stream stream) => Save(stream);
    }
}
