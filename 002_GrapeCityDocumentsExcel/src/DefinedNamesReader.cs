/*
 * Reads the workbook's defined-names JSON array and files each entry by sheet index in the shared
 * context. ReadJson walks the array and hands every object to ReadDefinedName. ReadDefinedName
 * fills a CellFormat5 from the properties it knows and appends it to Context.DefinedNames under
 * its localSheetId.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel;

internal class DefinedNamesReader : JsonConverterBase
{
    public DefinedNamesReader()
    {
        ElementName = "definedNames";
    }

    public override void ReadJson(JsonReader2 reader)
    {
        reader.PreserveRaw = true;
        // The depth at the start of the array is kept so that the loop stops only at an EndArray
        // reported at that same depth.
        int num = reader.GetDepth();
        while (reader.Read())
        {
            JsonToken2 token = reader.GetTokenType();
            if (token == JsonToken2.EndArray && num == reader.GetDepth())
            {
                return;
            }
            if (reader.GetTokenType() == JsonToken2.StartObject)
            {
                ReadDefinedName(reader);
            }
        }
    }

    private void ReadDefinedName(JsonReader2 reader)
    {
        int num = reader.GetDepth();
        // Entries with no localSheetId property keep -1, so they all share the -1 list in
        // Context.DefinedNames.
        int index = -1;
        CellFormat5 definedName = new CellFormat5();
        while (reader.Read())
        {
            JsonToken2 token = reader.GetTokenType();
            if (token == JsonToken2.EndObject && num == reader.GetDepth())
            {
                break;
            }
            if (reader.GetTokenType() != JsonToken2.PropertyName)
            {
                continue;
            }
            switch (reader.GetValue() as string)
            {
                case "name":
                    definedName.FontName = reader.ReadAsString();
                    break;
                case "localSheetId":
                    index = reader.ReadAsInt();
                    break;
                case "hidden":
                    definedName.IsBold = reader.ReadAsBool();
                    break;
                case "comment":
                    definedName.Color = reader.ReadAsString();
                    break;
                case "isReadOnly":
                    definedName.IsLocked = reader.ReadAsBool();
                    break;
                case "c_":
                    definedName.Text = JsonHelper.ReadFormula(reader);
                    break;
            }
        }

        // The first name seen for an index creates that index's list. Later names with the same
        // index are appended in file order, so duplicates are kept.
        if (!base.Context.DefinedNames.TryGetValue(index, out var value))
        {
            value = new List<CellFormat5>();
            base.Context.DefinedNames.Add(index, value);
        }
        value.Add(definedName);
    }
}
