/*
 * Reads rich-data JSON whose richDataType is Image in any letter case into a SparklineImage
 * holding only ImageId and AltText. Anything else yields null, and serializing throws
 * NotSupportedException.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Rich data type.
    /// </summary>
    internal class RichImageSerializer : IJsonSerializer
    {
        public object Deserialize(string json)
        {
            JObject root = JObject.Parse(json);
            JProperty typeProperty = root.Property("richDataType", StringComparison.OrdinalIgnoreCase);
            if (typeProperty == null || !string.Equals("Image", typeProperty.Value.ToObject<string>(), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The as cast makes a missing or non-object value give null instead of throwing.
            JObject value = root.Property("value", StringComparison.OrdinalIgnoreCase)?.Value as JObject;

            if (value == null)
            {
                return null;
            }

            JProperty imageIdProperty = value.Property("imageId", StringComparison.OrdinalIgnoreCase);

            // A JSON null imageId counts as missing, so the result always carries an imageId taken
            // from a non-null token.
            if (imageIdProperty == null || imageIdProperty.Value.Type == JTokenType.Null)
            {
                return null;
            }

            // altText is optional and stays null when absent.
            string altText = value.Property("altText", StringComparison.OrdinalIgnoreCase)?.Value.ToObject<string>();

            return new SparklineImage
            {
                ImageId = imageIdProperty.Value.ToObject<string>(),
                AltText = altText,
            };
        }

        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
