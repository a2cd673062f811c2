/*
 * Holds an unparsed JSON string as a RawJsonBase and hands it back unchanged from GetRawJson.
 */
using System;
using System.Collections.Concurrent;

namespace GrapeCity.Documents.Excel
{
    internal class RawJsonResult : RawJsonBase
    {
        private readonly string rawJson;

        public RawJsonResult(string rawJson)
        {
            // Null is rejected here, so GetRawJson never returns null.
            this.rawJson = rawJson ?? throw new ArgumentNullException("rawJson");
        }

        public string GetRawJson()
        {
            return rawJson;
        }
    }
}
