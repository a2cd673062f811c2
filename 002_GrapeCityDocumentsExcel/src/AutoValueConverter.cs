/*
 * Maps integer settings to JSON, where -1 means automatic. CanConvert accepts short, int and long.
 * WriteJson writes -1 as the string "auto" and every other value as a number. ReadJson turns any
 * string token back into -1 and any integer token into an int, so -1 goes to "auto" and back to
 * -1, while 7 stays 7.
 */
using System;
using GrapeCity.Documents.Excel;
using Newtonsoft.Json;

#nullable enable
namespace GrapeCity.Documents.Excel
{
    internal class AutoValueConverter : JsonConverter
    {
        public override bool CanConvert(Type? objectType)
        {
            if (objectType == null)
            {
                return false;
            }

            return objectType == typeof(short) || objectType == typeof(int) || objectType == typeof(long);
        }

        public override object ReadJson(JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null is rejected rather than mapped to a default value.
                throw new ConversionException($"Cannot convert null value to {objectType}.");
            }

            try
            {
                if (reader.TokenType == JsonToken.String)
                {
                    // Any string, not only "auto", yields -1, because the text itself is never
                    // inspected.
                    return -1;
                }
                else if (reader.TokenType == JsonToken.Integer)
                {
                    // A value outside int range, such as 3000000000, makes Convert.ToInt32 throw,
                    // and the catch below rewraps that as a ConversionException.
                    return Convert.ToInt32(reader.Value);
                }
            }
            catch (Exception)
            {
                throw new ConversionException($"Error converting value {reader.Value} to type '{objectType}'.");
            }

            // Reached for tokens that are neither null, string nor integer, such as floats or
            // booleans.
            throw new ConversionException($"Unexpected token {reader.TokenType} when parsing enum.");
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return ;
            }

            // Widen short, int and long values alike so each can be written.
            var intValue = Convert.ToInt64(value);

            // Only -1 is written as text; other negatives, such as -2, are written as numbers.
            if (intValue == -1)
            {
                writer.WriteValue("auto");
                return ;
            }

            writer.WriteValue(intValue);
        }
    }
}
