/*
 * Writes the workbook parts that describe people and rich values: a person list, value metadata,
 * rich value structures, the rich values themselves, relationships to stored images and web image
 * entries. Every part except the person list reads the same ImageNameCache taken from the export
 * context's Defaults, and in this code only MetadataPart.Initialize builds that cache and resolves
 * its image names, so the other parts rely on that having run first. The rich-value parts share
 * one indexing scheme: valueMetadata entry i points at value i, each value's "s" selects a
 * structure, and field i of a value is typed by key i of that structure.
 */
using System;
using System.Globalization;
using System.IO;

namespace GrapeCity.Documents.Excel.Writer
{
    class PersonListPart : ExportPart
    {
        private readonly SpreadsheetDocument workbook;

        public PersonListPart(SpreadsheetDocument workbook)
            : base("personList")
        {
            this.workbook = workbook;
        }

        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            // The writer is disposed when the using block ends, after the whole person object has
            // been written.
            using (var xmlWriter = XmlWriterFactory.CreateWriter(stream))
            {
                WritePersons(xmlWriter);
            }
        }

        void WritePersons(JsonWriterBase writer)
        {
            writer.BeginObject();

            writer.WritePropertyName2("r_");
            writer.BeginArray();
            writer.WriteInt(71);
            writer.WriteInt(43);
            writer.EndArray();

            writer.WritePropertyName2("person");
            writer.BeginArray();
            // Each defined name with a non-empty Id becomes a person; Name supplies the display
            // name and Formula supplies the email.
            foreach (DefinedName2 person in workbook.ObjectModel.Names.Items)
            {
                if (person == null || string.IsNullOrEmpty(person.Id))
                    continue;

                writer.BeginObject();
                
                string displayName = person.Name;
                if (!string.IsNullOrEmpty(displayName))
                {
                    writer.WriteStringProperty("displayName", displayName);
                }
                else
                {
                    // displayName is always present on a person, falling back to an empty string
                    // when the name is missing.
                    writer.WriteStringProperty("displayName", "");
                }

                writer.WriteStringProperty("id", person.Id);

                string email = person.Formula;
                // The lossless object with the email is written only when Formula is non-empty, so
                // persons without one carry just displayName and id.
                if (!string.IsNullOrEmpty(email))
                {
                    writer.WritePropertyName2("lossless");
                    writer.BeginObject();
                    writer.WriteStringProperty("email", email);
                    writer.EndObject();
                }

                writer.EndObject();
            }
            writer.EndArray();

            writer.EndObject();
        }
    }

    internal class MetadataPart : ExportPart
    {
        private readonly ImageNameCache imageCache;

        public MetadataPart(WorkbookExportContext context)
            : base("metadata", context)
        {
            this.imageCache = context.Defaults;
        }

        /// <summary>
        /// Build must run before ResolveAllNames, and both must finish before any part that shares
        /// this cache asks it for tables, pictures or image names.
        /// </summary>
        public override void Initialize()
        {
            this.imageCache.Build();

            this.imageCache.ResolveAllNames();
        }


        public override void WriteElement(JsonWriterBase writer)
        {
            ValueTable table = this.imageCache.GetDrawingSettings();
            // A missing table or record list counts as zero, which leaves valueMetadata as an
            // empty array.
            int count = table == null || table.RowRecords == null ? 0 : table.RowRecords.Count;

            // Declares one rich-value metadata type with a fixed set of attribute flags; it does
            // not depend on the data.
            writer.WritePropertyName2("metadataTypes");
            writer.BeginArray();
            writer.BeginObject();
            writer.WriteStringProperty("name", "XLRICHVALUE");
            writer.WritePropertyName2("attributes");
            writer.BeginObject();
            writer.WriteIntProperty("minSupportedVersion", 120000);
            writer.WriteIntProperty("copy", 1);
            writer.WriteIntProperty("pasteAll", 1);
            writer.WriteIntProperty("pasteValues", 1);
            writer.WriteIntProperty("merge", 1);
            writer.WriteIntProperty("splitFirst", 1);
            writer.WriteIntProperty("rowColShift", 1);
            writer.WriteIntProperty("clearFormats", 1);
            writer.WriteIntProperty("clearComments", 1);
            writer.WriteIntProperty("assign", 1);
            writer.WriteIntProperty("coerce", 1);
            writer.EndObject();
            writer.EndObject();
            writer.EndArray();

            writer.WritePropertyName2("valueMetadata");
            writer.BeginArray();
            // One entry per rich value record in record order, so three records give entries with
            // values 0, 1 and 2, matching the count written by RichValuePart.
            for (int i = 0; i < count; i++)
            {
                writer.BeginObject();
                writer.WriteIntProperty("type", 1);
                writer.WriteIntProperty("value", i);
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    internal class RichValueStructurePart : ExportPart
    {
        private readonly ImageNameCache imageCache;

        public RichValueStructurePart(WorkbookExportContext context)
            : base("rdrichvaluestructure", context)
        {
            this.imageCache = context.Defaults;
        }
        public override void WriteElement(JsonWriterBase writer)
        {
            ValueTable table = this.imageCache.GetDrawingSettings();

            writer.WritePropertyName2("structures");
            writer.BeginArray();

            // Without a table or unique items the structures array is written empty.
            if (table != null && table.UniqueItems != null)
            {
                foreach (RichValueStructure structure in table.UniqueItems)
                {
                    writer.BeginObject();
                    writer.WriteStringProperty("type", structure.TypeName);

                    writer.WritePropertyName2("keys");
                    writer.BeginArray();

                    foreach (RichValueKey2 key in structure.Keys)
                    {
                        writer.BeginObject();
                        writer.WriteStringProperty("name", key.Name);
                        // A key with a null or empty Type still gets a type property, written as
                        // an explicit JSON null.
                        if (!string.IsNullOrEmpty(key.Type))
                        {
                            writer.WriteStringProperty("type", key.Type);
                        }
                        else
                        {
                            writer.WritePropertyName2("type");
                            writer.WriteNull2();
                        }
                        writer.EndObject();
                    }
                    writer.EndArray();

                    writer.EndObject();
                }
            }

            writer.EndArray();
        }
    }

    internal class RichValuePart : ExportPart
    {
        private readonly ImageNameCache imageCache;

        public RichValuePart(WorkbookExportContext context)
            : base("rdrichvalue", context)
        {
            this.imageCache = context.Defaults;
        }
        public override void WriteElement(JsonWriterBase writer)
        {
            ValueTable table = this.imageCache.GetDrawingSettings();
            int count = table == null || table.RowRecords == null ? 0 : table.RowRecords.Count;

            // The count is taken from the same record list that is written below, so it matches
            // the number of values, or is zero when there is none.
            writer.WriteIntProperty("count", count);

            writer.WritePropertyName2("values");
            writer.BeginArray();

            if (table != null && table.RowRecords != null)
            {
                foreach (RowRecord record in table.RowRecords)
                {
                    writer.BeginObject();
                    writer.WriteIntProperty("s", record.Row);

                    writer.WritePropertyName2("v");
                    writer.BeginArray();

                    // record.Row selects the structure for this value; when it is out of range or
                    // there are no unique items, the structure is null and every field goes
                    // through the untyped path in WriteValue.
                    RichValueStructure structure = table.UniqueItems != null && record.Row >= 0 && record.Row < table.UniqueItems.Count ? table.UniqueItems[record.Row] : null;

                    for (int fieldIndex = 0; fieldIndex < record.Values.Count; fieldIndex++)
                    {
                        WriteValue(writer, record.Values[fieldIndex], structure, fieldIndex);
                    }

                    writer.EndArray();

                    writer.EndObject();
                }
            }

            writer.EndArray();
        }

        /// <summary>
        /// Chooses the JSON type of one field from the structure key at the same index: "i" tries
        /// int, then double, then string; "b" writes a bool; no known type tries numbers before
        /// falling back to a string; any other type is written as a string.
        /// </summary>
        static void WriteValue(JsonWriterBase writer, string value, RichValueStructure structure, int index)
        {
            string structureType = null;
            if (structure != null && index >= 0 && index < structure.Keys.Count)
            {
                structureType = structure.Keys[index].Type;
            }

            // For an "i" type, a value that is neither an int nor a double is written as a string,
            // so the "v" array keeps that slot.
            if (string.Equals("i", structureType, StringComparison.Ordinal))
            {
                int integer;
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                { 
                    writer.WriteInt(integer);
                    return;
                }
                double number;
                // Integer style rejects separators, so 1,000 fails the int parse here but
                // AllowThousands lets the double parse read it as 1000, which is then written as a
                // double.
                if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
                {
                    writer.WriteDouble(number);
                    return;
                }
                writer.WriteString(value);
                return;
            }

            if (string.Equals("b", structureType, StringComparison.Ordinal))
            {
                // Only "1" or a value that bool.TryParse reads as true (case-insensitive) gives
                // true; null, "0", "yes" and anything else give false.
                bool v = string.Equals("1", value, StringComparison.Ordinal) || (bool.TryParse(value, out bool t) && t);

                writer.WriteBool(v);
                return;
            }

            // The type is null when there is no structure, the index is past its keys, or the
            // key's Type is null; an empty-string type is not null and skips straight to the
            // string write.
            if (structureType == null)
            {
                int integer;
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                {
                    writer.WriteInt(integer);
                    return;
                }
                double number;
                if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
                {
                    writer.WriteDouble(number);
                    return;
                }
            }

            writer.WriteString(value); // string value
        }
    }

    internal class RichValueRelPart : ExportPart
    {
        private readonly ImageNameCache imageCache;

        public RichValueRelPart(WorkbookExportContext context)
            : base("richValueRel", context)
        {
            this.imageCache = context.Defaults;
        }

        public override void WriteElement(JsonWriterBase writer)
        {
            writer.WritePropertyName2("rels");
            writer.BeginArray();

            // Ids count only the entries actually written, so if the second of three pictures has
            // no file name the others get rId1 and rId2.
            int relationId = 1;
            foreach (var idx in imageCache.GetPictureIds())
            {
                var info = imageCache.GetPicture(idx);
                string fileName = imageCache.GetImageName(idx);

                if (info == null || fileName == null)
                    continue;

                writer.BeginObject();
                writer.WriteStringProperty("id", $"rId{relationId++}");
                writer.WriteStringProperty("target", "../media/" + fileName);
                writer.EndObject();
            }

            writer.EndArray();
        }
    }

    internal class RichValueWebImagePart : ExportPart
    {
        private readonly ImageNameCache imageCache;

        public RichValueWebImagePart(WorkbookExportContext context)
            : base("rdRichValueWebImage", context)
        {
            this.imageCache = context.Defaults;
        }

        public override void WriteElement(JsonWriterBase writer)
        {
            writer.WritePropertyName2("webImages");
            writer.BeginArray();

            foreach (var idx in imageCache.GetWebPictureIds())
            {
                var info = imageCache.GetWebPicture(idx);
                string fileName = imageCache.GetWebImageName(idx);

                // A missing file name does not skip the entry; it only drops blip, and with no
                // address either the entry is an empty object.
                if (info == null)
                    continue;

                writer.BeginObject();

                if (!string.IsNullOrEmpty(info.Key))
                {
                    writer.WriteStringProperty("address", info.Key);
                }

                if (!string.IsNullOrEmpty(fileName))
                {
                    writer.WriteStringProperty("blip", $"../media/{fileName}");
                }

                writer.EndObject();
            }

            writer.EndArray();
        }
    }
}
