/*
 * Writes a cell's cell type under a "cellType" property and parses a JSON string back into a cell
 * type. Both directions go through JsonHelper2, with StyleJsonSerializer and CellTypeReader doing
 * the actual conversion.
 */
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel
{
    internal class CellTypeJson
    {
        #region CellType
        private const string BoxSizeProperty = "boxSize";
        private const string AutoProperty = "auto";

        #endregion CellType
        internal static void WriteCellType(SpreadsheetDocument book, AutoIo.Styles.CellStyle cellType, JsonWriter2 writer)
        {
            if (cellType == null)
                return;
            writer.WritePropertyName("cellType");
            cellType.Prepare();
            JsonHelper2.WriteJson<AutoIo.Styles.CellStyle>(writer, cellType, StyleJsonSerializer.WriteCellTypeOptions);
            writer.WriteEmptyProperty();
        }

        internal AutoIo.Styles.CellStyle ParseCellType(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }
            AutoIo.Styles.CellStyle cellType = null;
            JsonTokenReader jsonReader = new JsonTokenReader(new System.IO.StringReader(jsonString));
            jsonReader.Read();
            // Only a JSON object yields a cell type. An array, a scalar or an empty string returns
            // null, and so does any parse failure that JsonHelper2.ReadJson catches.
            if (jsonReader.TokenType == JsonTokenType2.StartObject)
            {
                cellType = JsonHelper2.ReadJson<AutoIo.Styles.CellStyle>(jsonReader, CellTypeReader.ReadCellType);
            }

            return cellType;
        }
    }
}
