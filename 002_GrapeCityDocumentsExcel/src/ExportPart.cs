using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A writer of one element of a workbook part kept as JSON, or of a part of its own. An element
    /// is written as an object: its name as "n_" (none for a nameless element), its attributes
    /// (<see cref="WriteAttributes"/>) and other entries (<see cref="WriteElement"/>), its children
    /// in "c_" (<see cref="WriteContent(JsonWriterBase)"/>: by default each of
    /// <see cref="Serializers"/>) and its relationships (<see cref="WriteRelationships"/>). A
    /// part that is a stream of its own (media, attachments, parts written by another writer)
    /// overrides <see cref="WriteTo"/> or <see cref="WriteContent(Stream)"/>, and gives its JSON
    /// text to an element that holds it inline through <see cref="ToStringValue"/>.
    /// </summary>
    internal abstract class ExportPart
    {
        private readonly string name;

        private readonly List<ExportPart> serializers = new List<ExportPart>();

        protected ExportPart(string name)
        {
            this.name = name;
        }

        protected ExportPart(string name, WorkbookExportContext context)
            : this(name)
        {
            Parent = context;
        }

        /// <summary>
        /// The element's name ("n_"); null or empty for an element written without one.
        /// </summary>
        public string Name => name;

        /// <summary>
        /// The export the part belongs to.
        /// </summary>
        public WorkbookExportContext Parent { get; set; }

        /// <summary>
        /// The writers of the element's children, written in order after its own content.
        /// </summary>
        public List<ExportPart> Serializers => serializers;

        public List<ExportPart> nq => serializers;

        /// <summary>
        /// Whether the element is written even when it has nothing in it.
        /// </summary>
        public virtual bool IsRequired => false;

        public virtual bool AlwaysWrite => IsRequired;

        /// <summary>
        /// Whether the part is a part of its own that a relationship points at.
        /// </summary>
        public virtual bool IsRelationshipTarget => false;

        /// <summary>
        /// Whether the part writes its own stream rather than an element of its parent's JSON.
        /// </summary>
        public virtual bool IsStreamBased => IsStandalone || IsSelfContained || RequiresStream;

        /// <summary>Whether the part writes its own stream (IsStreamBased), as the package writer asks it.</summary>
        public bool nm => IsStreamBased;

        /// <summary>The other names the part files give the flag; any of them set makes the part IsStreamBased.</summary>
        public virtual bool IsStandalone => false;

        public virtual bool IsSelfContained => false;

        public virtual bool RequiresStream => false;

        public virtual bool HasRelationships => false;

        /// <summary>
        /// Prepares what the part writes; runs once before each write.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void WriteAttributes(JsonWriterBase writer)
        {
        }

        public virtual void WriteElement(JsonWriterBase writer)
        {
        }

        /// <summary>
        /// Writes the element's children: by default the "c_" array of <see cref="Serializers"/>
        /// (left out when there are none); a part whose children are its own writes its "c_"
        /// itself.
        /// </summary>
        public virtual void WriteContent(JsonWriterBase writer)
        {
            if (serializers.Count == 0)
            {
                return;
            }
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (ExportPart child in serializers)
            {
                if (this is IIndexable counter && child is IIndexable taker) taker.Index = counter.Index;
                child.Write(writer);
                if (this is IIndexable counter2 && child is IIndexable taker2) counter2.Index = taker2.Index;
            }
            writer.EndArray();
        }

        public virtual void WriteRelationships(JsonWriterBase writer)
        {
        }

        /// <summary>
        /// Writes the part as a stream of its own: its element as JSON text.
        /// </summary>
        public virtual void WriteContent(Stream stream)
        {
            using (JsonStreamWriter writer = new JsonStreamWriter(stream))
            {
                Write(writer);
            }
        }

        /// <summary>
        /// The stream write the package writers call: through <see cref="Save"/> to
        /// <see cref="WriteContent(Stream)"/>, so a part may override any of the three.
        /// </summary>
        public virtual void WriteTo(Stream stream)
        {
            Save(stream);
        }

        public virtual void Save(Stream stream)
        {
            WriteContent(stream);
        }

        /// <summary>
        /// The part's JSON text, for an element that holds the part inline.
        /// </summary>
        public virtual string ToStringValue()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                WriteTo(stream);
                return new UTF8Encoding(false).GetString(stream.ToArray());
            }
        }

        /// <summary>The part's JSON text (ToStringValue), as the package writer embeds a stream part.</summary>
        public string abh() => ToStringValue();

        /// <summary>Writes the part as an element (Write), as the package writer calls it.</summary>
        public void aar(JsonWriterBase writer) => Write(writer);

        /// <summary>Writes the part as a stream of its own (WriteTo), as the package writer calls it for a part flagged nm.</summary>
        public void aar(Stream stream) => WriteTo(stream);

        /// <summary>
        /// Writes the part as an element of its parent's JSON.
        /// </summary>
        public void Write(JsonWriterBase writer)
        {
            Initialize();
            WriteBody(writer);
        }

        /// <summary>
        /// Writes the element whole: by default the object of its name, attributes, entries,
        /// children and relationships; a part whose element is a value of another form (an array
        /// of its items, a pivot area) writes that instead.
        /// </summary>
        public virtual void WriteBody(JsonWriterBase writer)
        {
            writer.BeginObject();
            if (!string.IsNullOrEmpty(name))
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, name);
            }
            WriteAttributes(writer);
            WriteElement(writer);
            WriteContent(writer);
            WriteRelationshipList(writer);
            writer.EndObject();
        }

        /// <summary>
        /// The part's relationships (<see cref="WriteRelationships"/>, one Relationship object
        /// each) under "rels" as a Relationships element, as the part readers read them; left
        /// out when the part has none.
        /// </summary>
        private void WriteRelationshipList(JsonWriterBase writer)
        {
            string relationships;
            using (MemoryStream text = new MemoryStream())
            {
                using (JsonWriterBase buffer = new JsonStreamWriter(text))
                {
                    buffer.BeginArray();
                    WriteRelationships(buffer);
                    buffer.EndArray();
                }
                relationships = new UTF8Encoding(false).GetString(text.ToArray());
            }
            if (relationships.Replace(" ", string.Empty) == "[]")
            {
                return;
            }
            writer.WritePropertyName2(XmlNames.RelsSuffix);
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, XmlNames.RelationshipsElement);
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.WriteRawValue2(relationships);
            writer.EndObject();
        }
    }
}
