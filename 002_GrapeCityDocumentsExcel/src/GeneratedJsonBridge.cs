using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The bridge between the part writers and readers and the AutoIo JSON serializers (the
    /// style, cell type and sheet style models): WriteModel writes a model through its serializer as one
    /// JSON value of a part writer; ReadModel reads one model value with its reader, under a fresh reader
    /// context that collects the unknown properties and reports the errors of that value.
    /// </summary>
    internal static class GeneratedJsonBridge
    {
        public static void WriteModel<T>(JsonWriterBase writer, T value, Action<JsonWriter, T> write)
        {
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (JsonTextWriter json = new JsonTextWriter(text))
                {
                    json.Formatting = Formatting.None;
                    write(json, value);
                    json.Flush();
                }
                writer.WriteRawValue2(text.ToString());
            }
        }

        public static T ReadModel<T>(JsonReader reader, Func<JsonReader, ChartReadContext, T> read)
        {
            return read(reader, new ChartReadContext());
        }
    }
}
