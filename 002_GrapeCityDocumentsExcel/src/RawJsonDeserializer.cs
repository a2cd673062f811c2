/*
 * Keeps JSON unparsed: Deserialize wraps the whole input text in a RawJsonResult, and Serialize is
 * unsupported.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class RawJsonDeserializer : IJsonSerializer
    {
        public object Deserialize(string json)
        {
            return new RawJsonResult(json);
        }

        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
