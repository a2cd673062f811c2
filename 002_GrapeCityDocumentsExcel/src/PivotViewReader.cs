using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot table's "views" of the sheet JSON (SheetSerializer.PivotReading.cs): kept as their JSON text in
    /// the table's caption, which the sheet writer writes back raw (SheetSerializer.cs) as the
    /// workbook part's pivot reader keeps it (PivotTableDefinitionReader).
    /// </summary>
    internal static class PivotViewReader
    {
        /// <summary>Reads the value of the "views" property the reader stands on.</summary>
        public static void n(PivotTableModel table, JsonTokenReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonReaderException("Error reading from JsonReader. File was truncated.");
            }
            table.caption = reader.TokenType == JsonToken.Null ? null : JToken.ReadFrom(reader).ToString(Formatting.None);
        }
    }
}
