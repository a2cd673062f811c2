using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nodes = System.Text.Json.Nodes;

namespace GrapeCity.Documents.Jpeg2000
{
    /// <summary>
    /// Reads the JSON of a license record into JsonObject and JsonArray.
    /// </summary>
    internal static class JsonParser
    {
        /// <summary>
        /// Parses text; an object root gives a JsonObject, an array root a JsonArray, anything else
        /// (a scalar or text that is no JSON) null.
        /// </summary>
        internal static object l(string text)
        {
            Nodes.JsonNode node;
            try
            {
                node = Nodes.JsonNode.Parse(text);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
            return Wrap(node);
        }

        internal static object Wrap(Nodes.JsonNode node)
        {
            if (node is Nodes.JsonObject o)
                return new JsonObject(o);
            if (node is Nodes.JsonArray a)
                return new JsonArray(a);
            return node;
        }
    }

    /// <summary>
    /// A JSON object of a license record.
    /// </summary>
    internal class JsonObject
    {
        private readonly Nodes.JsonNode node;

        internal JsonObject(Nodes.JsonNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// The member named key (of any kind), or null when it is missing or null; a member that is
        /// no object has no members of its own.
        /// </summary>
        internal JsonObject d(string key)
        {
            return node is Nodes.JsonObject o && o.TryGetPropertyValue(key, out var v) && v != null ? new JsonObject(v) : null;
        }

        /// <summary>
        /// The member named key as T; a missing or null member, or one of another kind, gives
        /// default(T).
        /// </summary>
        internal T eg<T>(string key)
        {
            if (!(node is Nodes.JsonObject o) || !o.TryGetPropertyValue(key, out var v) || v == null)
                return default(T);
            object r = JsonParser.Wrap(v);
            if (r is T t)
                return t;
            if (r is Nodes.JsonValue jv)
            {
                if (typeof(T) == typeof(object))
                    return (T)(object)jv;
                if (jv.TryGetValue<T>(out var value))
                    return value;
                if (typeof(T) == typeof(string))
                    return (T)(object)jv.ToJsonString();
                if (jv.TryGetValue<double>(out var dbl) && (typeof(T) == typeof(int) || typeof(T) == typeof(long)))
                    return (T)Convert.ChangeType(dbl, typeof(T), CultureInfo.InvariantCulture);
            }
            return default(T);
        }

        public override string ToString()
        {
            return node.ToJsonString();
        }
    }

    /// <summary>
    /// A JSON array of a license record.
    /// </summary>
    internal class JsonArray
    {
        private readonly Nodes.JsonArray node;

        internal JsonArray(Nodes.JsonArray node)
        {
            this.node = node;
        }

        /// <summary>
        /// The object items of the array, in order; items of other kinds are skipped.
        /// </summary>
        internal JsonObject[] ToArray()
        {
            return node.OfType<Nodes.JsonObject>().Select(o => new JsonObject(o)).ToArray();
        }

        public override string ToString()
        {
            return node.ToJsonString();
        }
    }
}
