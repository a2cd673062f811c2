/*
 * Turns UTF-8 JSON bytes into plain objects. Objects become IDataRecord, arrays become
 * List<object>, strings become string, numbers become double and true or false become bool. Null
 * and any other token become null. Parse reads the first token and hands the reader by ref to
 * ParseObject or ParseArray, which recurse into each other. Because the reader is shared by ref,
 * each nested call leaves it on its own closing token, and the caller carries on from there.
 */
namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;
    using System.Text.Json;

    internal static class JsonParser
    {
        public static object Parse(byte[] data)
        {
            var reader = new Utf8JsonReader(data);
            reader.Read();
            if (reader.TokenType == JsonTokenType.StartObject)
                return ParseObject(ref reader);
            if (reader.TokenType == JsonTokenType.StartArray)
                return ParseArray(ref reader);
            // A top-level value that is not an object or an array, such as a lone number or
            // string, yields null.
            return null;
        }

        private static IDataRecord ParseObject(ref Utf8JsonReader reader)
        {
            var record = new IDataRecord();
            // This is the depth of the StartObject token. The matching EndObject has the same
            // depth, and the property names inside sit one level deeper.
            var startDepth = reader.CurrentDepth;
            while (reader.Read())
            {
                // Reaching the start depth again means the matching EndObject has been consumed,
                // so the object is complete.
                if (reader.CurrentDepth <= startDepth)
                    break;
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propName = reader.GetString();
                    object propValue = null;
                    // Moves from the property name to its value. A nested object or array is read
                    // fully by the recursive call, which stops on its closing token.
                    reader.Read();
                    switch (reader.TokenType)
                    {
                        case JsonTokenType.StartObject:
                            propValue = ParseObject(ref reader);
                            break;
                        case JsonTokenType.StartArray:
                            propValue = ParseArray(ref reader);
                            break;
                        case JsonTokenType.String:
                            propValue = reader.GetString();
                            break;
                        case JsonTokenType.Number:
                            propValue = reader.GetDouble();
                            break;
                        case JsonTokenType.True:
                            propValue = true;
                            break;
                        case JsonTokenType.False:
                            propValue = false;
                            break;
                    }
                    record.Add(propName, propValue);
                }
            }
            return record;
        }

        private static List<object> ParseArray(ref Utf8JsonReader reader)
        {
            var objs = new List<object>();
            // This is the depth of StartArray. The elements sit one level deeper, and the matching
            // EndArray returns to this depth and ends the loop.
            var startDepth = reader.CurrentDepth;
            while (reader.Read())
            {
                if (reader.CurrentDepth <= startDepth)
                    break;
                object obj = null;
                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                        obj = ParseObject(ref reader);
                        break;
                    case JsonTokenType.StartArray:
                        obj = ParseArray(ref reader);
                        break;
                    case JsonTokenType.String:
                        obj = reader.GetString();
                        break;
                    case JsonTokenType.Number:
                        obj = reader.GetDouble();
                        break;
                    case JsonTokenType.True:
                        obj = true;
                        break;
                    case JsonTokenType.False:
                        obj = false;
                        break;
                }
                // An element is added even when its value is null, so JSON null items and
                // unhandled tokens keep their place in the list.
                objs.Add(obj);
            }
            return objs;
        }
    }
}
