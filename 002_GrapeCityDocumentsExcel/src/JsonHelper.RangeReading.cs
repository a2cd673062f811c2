using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell range in the JSON form the sheet parts keep ({row, col, rowCount, colCount}, as
    /// JsonHelper.WriteRange writes it), read from the object the reader stands on: the JSON sheet
    /// reader's (SheetJsonReaders.cs) range reader, over the range a property dictionary gives.
    /// </summary>
    internal static class JsonRangeReading
    {
        extension(JsonHelper)
        {
            public static CellRange5? ReadRange(JsonReader2 reader)
            {
                Dictionary<string, object> properties = new Dictionary<string, object>();
                JsonHelper.ReadObject(properties, reader);
                return StyleConverter3.ReadRangeFromDictionary(properties);
            }
        }
    }
}
