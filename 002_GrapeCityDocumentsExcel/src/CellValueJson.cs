// The sheet JSON writer's name of the sparkline formulas' picture value (SheetSerializer.ValuesAndObjects.cs reads
// its Kind through ShapeInfo): the same class.
global using ShapeValue = GrapeCity.Documents.Excel.ShapeInfo;

using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell's picture value as the sheet JSON writes it (SheetSerializer.ValuesAndObjects.cs): a rich data value
    /// of type Image holding the picture's JSON, the form RichImageSerializer reads back
    /// ("richDataType" and the picture under "value").
    /// </summary>
    internal class DataWrapper : RawJsonBase
    {
        private readonly ImageBase value;

        public DataWrapper(ImageBase value)
        {
            this.value = value;
        }

        public string GetRawJson()
        {
            JObject jObject = new JObject
            {
                ["richDataType"] = "Image",
                ["value"] = value?.ToJson()
            };
            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
