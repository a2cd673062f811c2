using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads an external link part of the JSON package ("externalLinks/rIdN.json": the
    /// externalLink element, its externalBook child and the part's "rels") into an external
    /// workbook the reader is given: the book's sheet names (<see cref="ExternalSheetNamesReader"/>),
    /// defined names and cached cells (<see cref="ExternalBookPart"/>), and the linked file's name
    /// and folder from the relationship the externalBook's r:id names.
    /// </summary>
    internal class ExternalLinkReader : JsonConverterBase
    {
        private const string PathMissingType = "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing";

        private readonly WorkbookBuilder builder;

        public ExternalLinkReader(WorkbookBuilder builder)
        {
            this.builder = builder;
            this.b = "externalLink";
            this.f.Add(new ExternalBookPart(builder));
            this.f[0].f.Insert(0, new ExternalSheetNamesReader(builder));
        }

        public override void Read(Stream stream)
        {
            byte[] data;
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            base.Read(new MemoryStream(data, false));
            JObject root = JsonPartXml.Load(new MemoryStream(data, false));
            string bookId = null;
            if (root["c_"] is JArray children)
            {
                foreach (JObject child in children.Children<JObject>())
                {
                    if ((string)child["n_"] == "externalBook")
                    {
                        bookId = (string)child["r:id"];
                    }
                }
            }
            foreach (Relationship relationship in JsonPartXml.ReadRelationships(root))
            {
                if (bookId != null && relationship.Id == bookId && relationship.Target != null)
                {
                    // The target as the XML loader takes it: its _xHHHH_ and URL escapes undone and
                    // a file URL's scheme dropped.
                    string target = HttpUtility.UrlDecode(ExternalLinkHelper.DecodeName(relationship.Target));
                    if (target.StartsWith("file:///", StringComparison.Ordinal))
                    {
                        target = target.Substring(8);
                    }
                    this.builder.FileName = PathHelper.GetFileName(target);
                    this.builder.DirectoryName = PathHelper.GetDirectory(target);
                    this.builder.Flag = relationship.Type == PathMissingType;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reads the sheet names of an external workbook part kept as JSON (sheetNames under
    /// externalBook: each sheetName's val) and adds the workbook's sheets in that order, as the XML
    /// loader does; a name given twice (compared without case) makes the part invalid.
    /// </summary>
    internal class ExternalSheetNamesReader : JsonConverterBase
    {
        private readonly WorkbookBuilder builder;

        public ExternalSheetNamesReader(WorkbookBuilder builder)
        {
            this.builder = builder;
            this.b = "sheetNames";
            this.c = 4;
        }

        public override void ReadArray(JsonReader2 reader)
        {
            UniqueList<string> names = new UniqueList<string>(4, StringComparer.OrdinalIgnoreCase);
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
                while (reader.aab())
                {
                    if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
                    {
                        break;
                    }
                    if (reader.aaj() == JsonToken2.PropertyName && reader.aah() as string == "val")
                    {
                        string name = ExternalLinkHelper.DecodeName(reader.aaf());
                        if (!names.TryAdd(name))
                        {
                            throw new FormatException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "external worksheet", name, "externalLink"));
                        }
                    }
                }
            }
            foreach (string name in names)
            {
                this.builder.AddSheetEntry(name);
            }
        }
    }

    /// <summary>
    /// An external link part of the JSON package ("externalLinks/rIdN.json"): the part the
    /// package's external link writer (<see cref="ExternalLinkWriter"/>) makes for the link at the
    /// index, its XML under the JSON element notation, with the part's relationships (the linked
    /// file) under "rels", as <see cref="ExternalLinkReader"/> reads it back.
    /// </summary>
    internal class ExternalLinkPart : ExportPart
    {
        private readonly SpreadsheetDocument document;

        private readonly int index;

        public ExternalLinkPart(SpreadsheetDocument document, int index, string name) : base(name)
        {
            this.document = document;
            this.index = index;
        }

        public override bool IsStreamBased => true;

        public override void WriteContent(Stream stream)
        {
            CapturePackage package = new CapturePackage();
            ExternalLinkWriter.WriteExternalLinks(package, this.document);
            string file = "externalLink" + (this.index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + ".xml";
            JObject root = ElementOf(package.Bytes("xl/externalLinks/" + file));
            byte[] relationships = package.Bytes("xl/externalLinks/_rels/" + file + ".rels");
            if (relationships != null)
            {
                root["rels"] = ElementOf(relationships);
            }
            byte[] text = new UTF8Encoding(false).GetBytes(root.ToString(Newtonsoft.Json.Formatting.None));
            stream.Write(text, 0, text.Length);
        }

        private static JObject ElementOf(byte[] xml)
        {
            using (XmlReader reader = XmlReader.Create(new MemoryStream(xml, false)))
            {
                reader.MoveToContent();
                return JObject.Parse(XmlElementForm.Read(reader, null).ToJson());
            }
        }

        /// <summary>A package the writer writes into, whose entries are kept as bytes.</summary>
        private sealed class CapturePackage : IPackage
        {
            private readonly Dictionary<string, CaptureEntry> entries = new Dictionary<string, CaptureEntry>();

            public IPackageEntry GetEntry(string uri)
            {
                return this.entries.TryGetValue(uri, out CaptureEntry entry) ? entry : null;
            }

            public IPackageEntry OpenEntry(string partName)
            {
                CaptureEntry entry = new CaptureEntry(partName);
                this.entries[partName] = entry;
                return entry;
            }

            public IEnumerable<IPackageEntry> GetEntries()
            {
                return this.entries.Values;
            }

            public byte[] Bytes(string uri)
            {
                return this.entries.TryGetValue(uri, out CaptureEntry entry) ? entry.Data.ToArray() : null;
            }

            public void Dispose()
            {
            }
        }

        private sealed class CaptureEntry : IPackageEntry
        {
            public CaptureEntry(string name)
            {
                this.Name = name;
            }

            /// <summary>What was written (readable after the writer closed it).</summary>
            public MemoryStream Data { get; } = new MemoryStream();

            public string Name { get; }

            public long Length => this.Data.ToArray().Length;

            public Stream Open()
            {
                return this.Data;
            }
        }
    }
}
