/*
 * Bridges JsonWriter2 and JsonTokenReader to Newtonsoft.Json callbacks. WriteJson renders a value
 * into a string with a JsonTextWriter and writes that text raw into the target writer. ReadJson
 * captures the current JSON value as text through SheetSerializer.ReadJsonText, then re-parses it
 * with a JsonTextReader.
 */
using System;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal class JsonHelper2
    {
        public static void WriteJson<T>(JsonWriter2 writer, T value, Action<JsonWriter, T> writeValue)
        {
            using (var textWriter = new StringWriter())
            {
                using (var jsonWriter = new JsonTextWriter(textWriter))
                {
                    writeValue(jsonWriter, value);
                }
                writer.WriteRaw(textWriter.ToString());
            }
        }

        public static T ReadJson<T>(JsonTokenReader reader, Func<JsonReader, ChartReadContext, T> readValue) where T : class
        {
            string json = SheetSerializer.ReadJsonText(reader);
            if (string.IsNullOrEmpty(json))
                return default(T);

            using (var textReader = new StringReader(json))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                try
                {
                    return readValue(jsonReader, new ChartReadContext());
                }
                catch (Exception)
                {
                    // Any exception from the callback becomes null, because T is a reference type,
                    // so callers see a failed parse the same way as a missing value.
                    return default(T);
                }
            }
        }
    }
}
