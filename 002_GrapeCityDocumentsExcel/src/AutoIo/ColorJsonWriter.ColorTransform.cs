/*
 * Writes a ColorTransform as one bare JSON value rather than an object; a null transform, or one
 * with nothing set, becomes JSON null.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    private static void WriteColorTransform(JsonWriter jsonWriter, ColorTransform value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      // The order of checks sets precedence: with Amount and Offset both set, only Amount is
      // written.
      if (value.Amount != null)
      { jsonWriter.WriteValue(value.Amount); return; }
      if (value.Method != null)
      { jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Method)); return; }
      if (value.Offset != null)
      { jsonWriter.WriteValue(value.Offset); return; }
      jsonWriter.WriteNull();
    }
  }
}
