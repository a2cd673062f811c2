using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the reader of a workbook's pivot cache parts (kept as JSON) hands from a cache
    /// definition to its records: the relationship id of the records part (RecordsId) of the
    /// definition read last, cleared once its records are read.
    /// </summary>
    internal class PivotCacheInfo
    {
        public string RecordsId;
    }

    /// <summary>
    /// Reads a pivot cache definition part kept as JSON (the element tree the JSON writer makes of
    /// the part: "n_" the element's name, "c_" its children, the other entries its attributes, and
    /// "rels" the part's relationships) into a new cache of the workbook (Cache), which joins the
    /// workbook's cache list. The tree is the package part's XML under another notation, so it is
    /// read by the package's own cache definition reader; the records part is read after it, by a
    /// <see cref="PivotCacheRecordsReader"/> over Cache, found through the relationship that
    /// <see cref="PivotCacheInfo.RecordsId"/> names.
    /// </summary>
    internal class PivotCacheContext : JsonConverterBase
    {
        private readonly SpreadsheetDocument workbook;

        private readonly PivotCacheInfo info;

        public PivotCacheContext(SpreadsheetDocument workbook, PivotCacheInfo info, LoadOptions options)
        {
            this.workbook = workbook;
            this.info = info;
            this.Context = options;
        }

        /// <summary>The cache read last.</summary>
        public PivotCache2 Cache { get; private set; }

        public override void Read(Stream stream)
        {
            JObject root = JsonPartXml.Load(stream);
            this.Relationships.Clear();
            this.Relationships.AddRange(JsonPartXml.ReadRelationships(root));
            this.info.RecordsId = (string)root["r:id"];
            PivotCacheSet caches = (PivotCacheSet)this.workbook.Styles;
            using (XmlReader reader = JsonPartXml.ToXml(root))
            {
                this.Cache = PivotCacheReader.ReadPivotCacheDefinition(reader, null, new Dictionary<string, string>(), caches);
            }
            caches.ox.Add(this.Cache);
        }
    }

    /// <summary>
    /// Reads a pivot cache records part kept as JSON into the records of a cache (its ar), by the
    /// package's records reader, as <see cref="PivotCacheContext"/> reads the definition.
    /// </summary>
    internal class PivotCacheRecordsReader : JsonConverterBase
    {
        private readonly PivotCache2 cache;

        public PivotCacheRecordsReader(PivotCache2 cache)
        {
            this.cache = cache;
        }

        public override void Read(Stream stream)
        {
            JObject root = JsonPartXml.Load(stream);
            using (XmlReader reader = JsonPartXml.ToXml(root))
            {
                this.cache.ar = PivotCacheReader.ReadCacheRecords(reader, this.cache);
            }
        }
    }

    /// <summary>
    /// A part kept as JSON element trees turned back into the package part's XML. Prefixed names
    /// keep their prefix, under the relationships namespace for "r" and the spreadsheet main
    /// namespace for none.
    /// </summary>
    internal static class JsonPartXml
    {
        private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        public static JObject Load(Stream stream)
        {
            using (StreamReader text = new StreamReader(stream))
            using (JsonTextReader json = new JsonTextReader(text))
            {
                json.DateParseHandling = DateParseHandling.None;
                return JObject.Load(json);
            }
        }

        public static List<Relationship> ReadRelationships(JObject root)
        {
            List<Relationship> relationships = new List<Relationship>();
            JArray children = root["rels"]?["c_"] as JArray;
            if (children == null)
            {
                return relationships;
            }
            foreach (JObject item in children.Children<JObject>())
            {
                relationships.Add(new Relationship
                {
                    Id = (string)item["Id"],
                    Type = (string)item["Type"],
                    Target = (string)item["Target"],
                });
            }
            return relationships;
        }

        public static XmlReader ToXml(JObject root)
        {
            MemoryStream buffer = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { CloseOutput = false }))
            {
                writer.WriteStartDocument();
                WriteElement(writer, root);
                writer.WriteEndDocument();
            }
            buffer.Position = 0;
            return XmlReader.Create(buffer);
        }

        private static void WriteElement(XmlWriter writer, JObject element)
        {
            string name = (string)element["n_"];
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string prefix;
            string local = Split(name, out prefix);
            writer.WriteStartElement(prefix, local, NamespaceOf(prefix));
            foreach (JProperty property in element.Properties())
            {
                if (property.Name == "n_" || property.Name == "c_" || property.Name == "rels" || !(property.Value is JValue))
                {
                    continue;
                }
                string attributePrefix;
                string attributeLocal = Split(property.Name, out attributePrefix);
                string value = ((JValue)property.Value).Value == null ? string.Empty : System.Convert.ToString(((JValue)property.Value).Value, System.Globalization.CultureInfo.InvariantCulture);
                if (attributePrefix == null)
                {
                    writer.WriteAttributeString(attributeLocal, value);
                }
                else
                {
                    writer.WriteAttributeString(attributePrefix, attributeLocal, NamespaceOf(attributePrefix), value);
                }
            }
            JToken children = element["c_"];
            if (children is JArray array)
            {
                foreach (JToken child in array)
                {
                    if (child is JObject childElement)
                    {
                        WriteElement(writer, childElement);
                    }
                    else if (child is JValue text && text.Value != null)
                    {
                        writer.WriteString(System.Convert.ToString(text.Value, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            else if (children is JValue content && content.Value != null)
            {
                writer.WriteString(System.Convert.ToString(content.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        private static string Split(string name, out string prefix)
        {
            int colon = name.IndexOf(':');
            if (colon <= 0)
            {
                prefix = null;
                return name;
            }
            prefix = name.Substring(0, colon);
            return name.Substring(colon + 1);
        }

        private static string NamespaceOf(string prefix)
        {
            if (prefix == null)
            {
                return MainNamespace;
            }
            if (prefix == "r")
            {
                return RelationshipsNamespace;
            }
            return "urn:" + prefix;
        }
    }
}
