/*
 * Reads the sheet's floating-objects JSON array, turning each object into a PictureModel through
 * PictureSerializer and adding it to the shared context when styles are included.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel;

internal class FloatingObjectsReader : JsonConverterBase
{
    private readonly Worksheet2 worksheet;

    public FloatingObjectsReader(Worksheet2 sheet)
    {
        ElementName = "floatingObjects";
        worksheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
        reader.PreserveRaw = KeepRawValues;
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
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
                // One dictionary is reused for every object, so it is cleared first to keep the
                // previous object's keys out of this one.
                dictionary.Clear();
                JsonHelper.ReadObject(dictionary, reader);
                PictureModel picture = PictureSerializer.ReadPicture(worksheet, dictionary);
                // For any TypeName other than "1", the whole property dictionary is also kept as
                // JSON text in Notes.
                if (picture.TypeName != "1")
                {
                    picture.Notes = JsonConvert.SerializeObject(dictionary);
                }
                // ReadPicture runs even when IncludeStyles is off; the result is then dropped.
                if (base.Context.Options.IncludeStyles)
                {
                    base.Context.FloatingObjects.Add(picture);
                }
            }
        }
    }
}
