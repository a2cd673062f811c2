using System;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The converter a JSON part adds for the relationships its values point at (a chart's, a
    /// picture's): a relationship is written as its id text and read back from it; a null is
    /// written and read as null.
    /// </summary>
    internal sealed class ChartRelation : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Relationship);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException($"Unexpected token {reader.TokenType} when reading a relationship id.");
            }
            return new Relationship { Id = (string)reader.Value };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Relationship relationship = value as Relationship;
            if (relationship == null || relationship.Id == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(relationship.Id);
        }
    }
}
