/*
 * Turns each object of a definedNames JSON array into a DefinedNameKey and, on Apply, hands the
 * whole list to ExternalLinkLoader.ApplyDefinedNames for the builder's workbook. ReadArray only
 * appends, so Reset must run before another part is read or names from the earlier part stay in
 * the list.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the defined names of an external workbook part kept as JSON (definedNames under
    /// externalBook: each definedName's name, refersTo without its "=", and sheetId, -1 for a
    /// workbook name) and gives them to the external workbook as the XML loader does
    /// (ExternalLinkLoader.ApplyDefinedNames).
    /// </summary>
    internal class ExternalDefinedNamesReader : JsonConverterBase
    {
        private readonly WorkbookBuilder builder;

        private readonly List<DefinedNameKey> names = new List<DefinedNameKey>();

        public ExternalDefinedNamesReader(WorkbookBuilder builder)
        {
            this.builder = builder;
            b = "definedNames";
            c = 4;
        }

        public override void Reset()
        {
            names.Clear();
        }

        public override void ReadArray(JsonReader2 reader)
        {
            // The level aaa reports here marks the array itself: the outer loop stops at the
            // EndArray at this level and an object at the EndObject one deeper, so closing tokens
            // of anything nested inside a name are stepped over.
            int depth = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
                {
                    break;
                }
                if (reader.aaj() != JsonToken2.StartObject)
                {
                    continue;
                }
                DefinedNameKey name = new DefinedNameKey();
                while (reader.aab())
                {
                    if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
                    {
                        break;
                    }
                    if (reader.aaj() != JsonToken2.PropertyName)
                    {
                        continue;
                    }
                    switch (reader.aah() as string)
                    {
                        case "name":
                            name.Name = reader.aaf();
                            break;
                        case "refersTo":
                            string text = reader.aaf();
                            // "=Sheet1!$A$1" is stored as "Sheet1!$A$1"; null or text without a
                            // leading "=" is kept unchanged.
                            name.Scope = text != null && text.StartsWith("=") ? text.Substring(1) : text;
                            break;
                        case "sheetId":
                            name.Index = reader.aad();
                            break;
                    }
                }
                // Every StartObject adds one entry, even one with none of the three properties,
                // and duplicate names are all kept.
                names.Add(name);
            }
        }

        public override void Apply()
        {
            // A copy is passed, so a later Reset clears only this reader's list and not the one
            // handed over.
            ExternalLinkLoader.ApplyDefinedNames(builder, new List<DefinedNameKey>(names), null);
        }
    }
}
