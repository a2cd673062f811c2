/*
 * Writes an ElementModel as one bare JSON value: the nullable c if it has a value, else the string
 * d after GenericParser<string, string, ColorConverter>.b.azq, else null.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    private static void WriteElementModel(JsonWriter jsonWriter, ElementModel value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      // c wins over d when both are set, so d is then dropped.
      if (value.c.HasValue)
      { jsonWriter.WriteValue(value.c); return; }
      if (value.d != null)
      { jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.d)); return; }
      jsonWriter.WriteNull();
    }
  }
}
