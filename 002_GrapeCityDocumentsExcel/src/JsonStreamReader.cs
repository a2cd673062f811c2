using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The JSON text reader the comment and style command readers use, Newtonsoft.Json's, under
    /// their version's names: abx for Read, oi for TokenType, oj for Value, ol for Depth, and aby,
    /// abz, acc for ReadAsInt32, ReadAsString and ReadAsBoolean.
    /// </summary>
    internal class JsonStreamReader : JsonTextReader
    {
        public JsonStreamReader(TextReader reader)
            : base(reader)
        {
        }

        public bool abx() => Read();

        public JsonToken oi => TokenType;

        public object oj => Value;

        public int ol => Depth;

        public int? aby() => ReadAsInt32();

        public string abz() => ReadAsString();

        public bool? acc() => ReadAsBoolean();
    }
}
