/*
 * Writes a GradientStop2 list as a JSON array, one WriteGradientStop value per item in list order;
 * a null list becomes JSON null, not an empty array.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    private static void WriteGradientStopList(JsonWriter jsonWriter, IReadOnlyList<GradientStop2> value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartArray();
      foreach(var item in value)
      {
        // Null items stay in the array as null elements, since WriteGradientStop writes null for
        // them.
        WriteGradientStop(jsonWriter, item);
      }
      jsonWriter.WriteEndArray();
    }
  }
}
