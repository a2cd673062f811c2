/*
 * Writes a ThemeColorSet list as a JSON array, handing each item in order to WriteThemeColorSet; a
 * null list yields JSON null, while an empty list yields [].
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    private static void WriteThemeColorSetList(JsonWriter jsonWriter, IReadOnlyList<ThemeColorSet> value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartArray();
      foreach(var item in value)
      {
        WriteThemeColorSet(jsonWriter, item);
      }
      jsonWriter.WriteEndArray();
    }
  }
}
