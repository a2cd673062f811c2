/*
 * Writes an ElementModelAlt the same way WriteElementModel writes an ElementModel, as one bare
 * JSON value: c when it has a value, otherwise d passed through GenericParser<string, string,
 * ColorConverter>.b.azq, otherwise null.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    private static void WriteElementModelAlt(JsonWriter jsonWriter, ElementModelAlt value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      if (value.c.HasValue)
      { jsonWriter.WriteValue(value.c); return; }
      if (value.d != null)
      { jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.d)); return; }
      jsonWriter.WriteNull();
    }
  }
}
