// The token kinds the JSON readers compare against are Newtonsoft.Json's.
global using JsonTokenType2 = Newtonsoft.Json.JsonToken;

using System;
using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The JSON reader of the workbook's JSON formats: Newtonsoft.Json's text reader, with the
    /// short names most callers read it under (abq for Read, nw for TokenType, nx for Value, nz for
    /// Depth, ny for ValueType, and abs, abr, abu, abv for ReadAsString, ReadAsInt32, ReadAsDouble,
    /// ReadAsBoolean).
    /// </summary>
    internal class JsonTokenReader : JsonTextReader
    {
        public JsonTokenReader(TextReader reader)
            : base(reader)
        {
        }

        public bool abq() => Read();

        public JsonToken nw => TokenType;

        public object nx => Value;

        public int nz => Depth;

        public Type ny => ValueType;

        public string abs() => ReadAsString();

        public int? abr() => ReadAsInt32();

        public double? abu() => ReadAsDouble();

        public bool? abv() => ReadAsBoolean();
    }
}
