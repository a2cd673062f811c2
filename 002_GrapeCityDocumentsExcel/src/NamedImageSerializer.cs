/*
 * Turns a JSON image value into a SparklineImage, returning null whenever the object does not
 * describe an image; serializing is not supported and throws.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Image value deserializer.
    /// </summary>
    internal class NamedImageSerializer : IJsonSerializer
    {
        public NamedImageSerializer()
        {
        }

        /// <summary>
        /// Example: {"name":"image","value":{"src":"a.png"}} passes every check and yields Url
        /// "a.png", DrawType 0 and the other fields null.
        /// </summary>
        public object Deserialize(string json)
        {
            JObject root = JObject.Parse(json);
            JProperty nameProperty = root.Property("name", StringComparison.OrdinalIgnoreCase);
            // The name must be IMAGE in any letter case; the property names looked up with
            // Property here are matched case-insensitively.
            if (nameProperty == null || !string.Equals(nameProperty.Value.ToObject<string>(), "IMAGE", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            JProperty valueProperty = root.Property("value", StringComparison.OrdinalIgnoreCase);
            if (valueProperty == null)
            {
                return null;
            }

            JObject value = valueProperty.Value.ToObject<JObject>();

            JProperty urlProperty = value.Property("url", StringComparison.OrdinalIgnoreCase);
            JProperty srcProperty = value.Property("src", StringComparison.OrdinalIgnoreCase);
            JProperty base64Property = value.Property("imageBase64Data", StringComparison.OrdinalIgnoreCase);
            JProperty imageIdProperty = value.Property("imageId", StringComparison.OrdinalIgnoreCase);
            // At least one of the four image sources must be present, even if its value is null.
            if (base64Property == null && urlProperty == null && srcProperty == null && imageIdProperty == null)
            {
                return null;
            }

            // url wins over src when both are given.
            string url = urlProperty?.Value.ToObject<string>();
            if (url == null)
            {
                url = srcProperty?.Value.ToObject<string>();
            }

            // drawType, altText, height and width are read with Value<T> by exact key, unlike the
            // case-insensitive lookups above; a missing drawType becomes 0.
            return new SparklineImage
            {
                Url = url,
                ImageBase64Data = base64Property?.Value.ToObject<string>(),
                DrawType = value.Value<int?>("drawType") ?? 0,
                AltText = value.Value<string>("altText"),
                Height = value.Value<double?>("height"),
                Width = value.Value<double?>("width"),
                ImageId = imageIdProperty?.Value.ToObject<string>()
            };
        }

        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
