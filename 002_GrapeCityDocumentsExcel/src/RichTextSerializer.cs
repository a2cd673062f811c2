/*
 * Parses rich-text JSON with Json.NET's JsonTextReader and AutoIo.JsonRichTextValue.Read and
 * returns the runs of the result; writing is unsupported.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal class RichTextSerializer : IJsonSerializer
    {
        public object Deserialize(string json)
        {
            using (StringReader reader = new StringReader(json))
            {
                using (JsonTextReader jsonTextReader = new JsonTextReader(reader))
                {
                    AutoIo.JsonRichTextValue doc = AutoIo.JsonRichTextValue.Read(jsonTextReader, new AutoIo.ReaderContext());
                    // When Read yields null, the result is null rather than an exception. The
                    // using blocks dispose both readers on every path.
                    return doc?.GetRuns();
                }
            }
        }

        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
