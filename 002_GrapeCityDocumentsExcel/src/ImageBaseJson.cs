using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell value's picture as the sparkline value JSON (SparklineExValueItem) writes it: a
    /// sparkline image by its own writer, any other picture value by its public properties.
    /// </summary>
    internal static class ImageBaseJson
    {
        extension(ImageBase image)
        {
            public JObject ToJson()
            {
                SparklineImage sparklineImage = image as SparklineImage;
                if (sparklineImage != null)
                {
                    return sparklineImage.ToJson();
                }
                return JObject.FromObject(image, JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }
        }
    }
}
