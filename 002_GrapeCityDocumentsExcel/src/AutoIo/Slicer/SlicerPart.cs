/*
 * Reads and writes the JSON forms of a sheet's slicers part and of a slicer cache part. SlicerPart
 * writes its model by hand with a JsonWriter, leaving out unset members and writing null for a
 * missing root or slicer. It reads the model back through a JObject tree, so a section of the
 * wrong kind comes back as null. SlicerCacheSerializer instead lets a Newtonsoft serializer map
 * its element tree, with camel-case names and null members omitted. Both keep the caller's stream
 * open and turn date parsing off, so date-like text stays text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.AutoIo.Slicer
{
    /// <summary>The slicers part's root (x14:slicers): its slicer list.</summary>
    internal class SlicersRoot
    {
        public SlicerList Slicers { get; set; }
    }

    /// <summary>The slicers of a sheet, in their order (a null item stands for a missing slicer).</summary>
    internal class SlicerList
    {
        /// <summary>
        /// A null list is written without the "slicer" key, while an empty list writes an empty
        /// array, so the two stay distinct after a round trip.
        /// </summary>
        public List<SlicerItem> Items { get; set; }
    }

    /// <summary>
    /// A slicer (x14:slicer) as the JSON part holds it: its name, cache name, caption, level,
    /// visibility ("1"/"0"), style name, selection ("1"/"0"), id and options.
    /// </summary>
    internal class SlicerItem
    {
        public string Name { get; set; }

        public string Cache { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// Level and Id may hold either a number or text; WriteValue and ReadValue choose between
        /// them.
        /// </summary>
        public ElementModel Level { get; set; }

        /// <summary>
        /// Visible and Selected stay strings and are copied without any conversion to bool.
        /// </summary>
        public string Visible { get; set; }

        public string Style { get; set; }

        public string Selected { get; set; }

        public ElementModel Id { get; set; }

        public SlicerOptions Options { get; set; }
    }

    /// <summary>The display options of a slicer: whether its header shows.</summary>
    internal class SlicerOptions
    {
        /// <summary>
        /// A null value leaves showHeader out of the options object.
        /// </summary>
        public bool? ShowHeader { get; set; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The Slicer part: an object with "slicers" holding "slicer" as an array of slicer objects
    /// (name, cache, caption, level, visible, style, selected, id, options.showHeader); members
    /// that are not set are left out. Load reads what Save writes.
    /// </summary>
    internal class SlicerPart : SerializablePart
    {
        /// <summary>
        /// A null root is written as JSON null, and a root that is not an object reads back as
        /// null.
        /// </summary>
        public Slicer.SlicersRoot Root { get; set; }

        public override string PartName => "Slicer";

        public override void Save(Stream stream)
        {
            // UTF-8 without a BOM, a 4096-character buffer and the stream left open. Disposing the
            // writers flushes the text.
            using (StreamWriter text = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                WriteRoot(writer, Root);
            }
        }

        public override void Load(Stream stream)
        {
            using (StreamReader text = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (JsonTextReader reader = new JsonTextReader(text))
            {
                // Keeps date-like strings, such as a caption, as text, so the string casts in
                // ReadSlicer return them unchanged.
                reader.DateParseHandling = DateParseHandling.None;
                JObject root = JToken.ReadFrom(reader) as JObject;
                Root = root == null ? null : ReadRoot(root);
            }
        }

        private static void WriteRoot(JsonWriter writer, Slicer.SlicersRoot root)
        {
            // The literal null written here is what Load turns back into a null Root.
            if (root == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            // Slicers and Items are each written only when set: null omits the key, while an empty
            // list writes {} or [].
            if (root.Slicers != null)
            {
                writer.WritePropertyName("slicers");
                writer.WriteStartObject();
                if (root.Slicers.Items != null)
                {
                    writer.WritePropertyName("slicer");
                    writer.WriteStartArray();
                    foreach (Slicer.SlicerItem item in root.Slicers.Items)
                    {
                        WriteSlicer(writer, item);
                    }
                    writer.WriteEndArray();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }

        private static void WriteSlicer(JsonWriter writer, Slicer.SlicerItem item)
        {
            // A null slicer keeps its place as null in the array, so positions survive the round
            // trip.
            if (item == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            WriteText(writer, "name", item.Name);
            WriteText(writer, "cache", item.Cache);
            WriteText(writer, "caption", item.Caption);
            WriteValue(writer, "level", item.Level);
            WriteText(writer, "visible", item.Visible);
            WriteText(writer, "style", item.Style);
            WriteText(writer, "selected", item.Selected);
            WriteValue(writer, "id", item.Id);
            // The options object is written even when ShowHeader is unset, so Options stays
            // non-null after reading back.
            if (item.Options != null)
            {
                writer.WritePropertyName("options");
                writer.WriteStartObject();
                if (item.Options.ShowHeader.HasValue)
                {
                    writer.WritePropertyName("showHeader");
                    writer.WriteValue(item.Options.ShowHeader.Value);
                }
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }

        private static void WriteText(JsonWriter writer, string name, string text)
        {
            if (text != null)
            {
                writer.WritePropertyName(name);
                writer.WriteValue(text);
            }
        }

        /// <summary>An integer-or-text value: the number when it has one, else its text.</summary>
        private static void WriteValue(JsonWriter writer, string name, ElementModel value)
        {
            if (value == null)
            {
                return;
            }
            writer.WritePropertyName(name);
            // c takes precedence, and d is not written when c is set. With neither set, the null d
            // is written as JSON null, which ReadValue returns as a null model.
            if (value.c.HasValue)
            {
                writer.WriteValue(value.c.Value);
            }
            else
            {
                writer.WriteValue(value.d);
            }
        }

        private static Slicer.SlicersRoot ReadRoot(JObject root)
        {
            Slicer.SlicersRoot result = new Slicer.SlicersRoot();
            // A missing or non-object "slicers" member leaves Slicers null.
            if (root["slicers"] is JObject slicers)
            {
                result.Slicers = new Slicer.SlicerList();
                if (slicers["slicer"] is JArray items)
                {
                    result.Slicers.Items = new List<Slicer.SlicerItem>();
                    foreach (JToken token in items)
                    {
                        // Items that are not objects, nulls included, are read as null, so indexes
                        // line up with what was written.
                        result.Slicers.Items.Add(token as JObject == null ? null : ReadSlicer((JObject)token));
                    }
                }
            }
            return result;
        }

        private static Slicer.SlicerItem ReadSlicer(JObject item)
        {
            Slicer.SlicerItem result = new Slicer.SlicerItem
            {
                Name = (string)item["name"],
                Cache = (string)item["cache"],
                Caption = (string)item["caption"],
                Level = ReadValue(item["level"]),
                Visible = (string)item["visible"],
                Style = (string)item["style"],
                Selected = (string)item["selected"],
                Id = ReadValue(item["id"]),
            };
            if (item["options"] is JObject options)
            {
                // The nullable cast gives null when showHeader is absent or null.
                result.Options = new Slicer.SlicerOptions { ShowHeader = (bool?)options["showHeader"] };
            }
            return result;
        }

        private static ElementModel ReadValue(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            // Only an integer token becomes c. Any other type, such as 1.5 or "2", is kept as text
            // in d.
            if (token.Type == JTokenType.Integer)
            {
                return new ElementModel { c = (long)token };
            }
            return new ElementModel { d = (string)token };
        }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.SlicerCache
{
    /// <summary>The slicer cache part's root: its definition (x14:slicerCacheDefinition).</summary>
    internal class SlicerCacheRootElement
    {
        /// <summary>
        /// When Definition is null, the shared settings leave the member out of the output.
        /// </summary>
        public SlicerCacheDefinitionElement Definition { get; set; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The SlicerCache part: its root's element tree as JSON, each element an object of its
    /// members under their names in camel case; members that are not set are left out. Load
    /// reads what Save writes.
    /// </summary>
    internal class SlicerCacheSerializer : SerializablePart
    {
        /// <summary>
        /// Shared by Save and Load, so both use camel-case member names. Null members are omitted
        /// on write and date strings are not parsed on read.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
        };

        public SlicerCache.SlicerCacheRootElement Root { get; set; }

        public override string PartName => "SlicerCache";

        public override void Save(Stream stream)
        {
            using (StreamWriter text = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                // A null Root is written as JSON null.
                JsonSerializer.Create(Settings).Serialize(writer, Root);
            }
        }

        public override void Load(Stream stream)
        {
            using (StreamReader text = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (JsonTextReader reader = new JsonTextReader(text))
            {
                reader.DateParseHandling = DateParseHandling.None;
                // JSON null at the top reads back as a null Root.
                Root = JsonSerializer.Create(Settings).Deserialize<SlicerCache.SlicerCacheRootElement>(reader);
            }
        }
    }
}
