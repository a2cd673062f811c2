// A part's relationship under the name the sheet readers give it.
global using PackageRelationship = GrapeCity.Documents.Excel.Relationship;
// The other version's name for the reader of an element of a part kept as JSON.
global using SheetPartBase = GrapeCity.Documents.Excel.JsonConverterBase;
// The chart colour part reader's base: a reader of a part from its stream.
global using ColorPartReaderBase = GrapeCity.Documents.Excel.JsonConverterBase;

using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Something that reads a part of a package from its stream.
    /// </summary>
    internal interface IPartWriter
    {
        void Read(Stream stream);
    }

    /// <summary>
    /// The reader of one element of a workbook part kept as JSON, where an element is an object
    /// whose "n_" entry is its name, whose "c_" entry holds its child elements, and whose other
    /// entries are its attributes and properties:
    /// <code>{ "n_": "headerFooter", "differentFirst": "1", "c_": [ { "n_": "oddHeader", "c_": "&amp;P" } ] }</code>
    /// <see cref="ReadObject"/> walks an element: <see cref="Reset"/> as it starts; each attribute
    /// or property is offered to <see cref="ReadAttribute"/>, then to <see cref="ReadProperty"/>
    /// (a property that has a reader in <see cref="JsonReaders"/> goes to that reader's
    /// <see cref="ReadJson"/> instead), and what no hook takes is skipped; the "c_" children go
    /// to the <see cref="ChildReaders"/> by name, or, when there are none, to
    /// <see cref="ReadArray"/> and then <see cref="ReadElements"/>; <see cref="Apply"/> as it
    /// ends. <see cref="Read"/> reads a whole part whose root object is this reader's element and
    /// then calls <see cref="Complete"/>.
    /// The field names are the other version's: b the element name, c the depth of the element's
    /// object in its part (0: any), e whether string values are kept raw, f the child readers,
    /// a the load context.
    /// </summary>
    internal abstract class JsonConverterBase : IPartWriter
    {
        public string b;

        public int c;

        public bool e;

        public List<JsonConverterBase> f = new List<JsonConverterBase>();

        private readonly List<JsonConverterBase> propertyReaders = new List<JsonConverterBase>();

        private readonly List<PackageRelationship> relationships = new List<PackageRelationship>();

        private LoadOptions context;

        public string ElementName
        {
            get => b;
            set => b = value;
        }

        public int Level
        {
            get => c;
            set => c = value;
        }

        /// <summary>
        /// Keeps string values as written (no date parsing) while this reader's part is read.
        /// </summary>
        public bool KeepRawValues
        {
            get => e;
            set => e = value;
        }

        public List<JsonConverterBase> ChildReaders => f;

        /// <summary>
        /// The readers of this element's properties whose values are read whole, by property name.
        /// </summary>
        public List<JsonConverterBase> JsonReaders => propertyReaders;

        public List<JsonConverterBase> PropertyReaders => propertyReaders;

        /// <summary>
        /// The relationships of the part being read.
        /// </summary>
        public List<PackageRelationship> Relationships => relationships;

        public LoadOptions Context
        {
            get => context;
            set => context = value;
        }

        public LoadOptions a
        {
            get => context;
            set => context = value;
        }

        public LoadOptions Options
        {
            get => context;
            set => context = value;
        }

        /// <summary>
        /// Reads a part whose root object is this reader's element, then completes.
        /// </summary>
        public virtual void Read(Stream stream)
        {
            using (JsonReader2 reader = JsonReaderFactory.Create(stream))
            {
                reader.nj = e;
                if (reader.Read())
                {
                    ReadObject(reader);
                }
            }
            Complete();
        }

        /// <summary>
        /// Starts an element: a reader that gathers an element's values makes their holder here.
        /// The base reader gathers nothing.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Offered each attribute with the reader on its name; a reader that takes it reads the
        /// value. The base reader offers it on to <see cref="ReadProperty"/>.
        /// </summary>
        public virtual void ReadAttribute(JsonReader reader)
        {
            ReadProperty(reader);
        }

        /// <summary>
        /// Offered each attribute or property no other hook took, with the reader on its name. The
        /// base reader takes none, so the walk skips them.
        /// </summary>
        public virtual void ReadProperty(JsonReader reader)
        {
        }

        /// <summary>
        /// Reads the value of the property this reader is registered for, the reader on the
        /// property's name. The base reader reads it as a property.
        /// </summary>
        public virtual void ReadJson(JsonReader2 reader)
        {
            ReadProperty(reader);
        }

        /// <summary>
        /// Offered the "c_" children of an element that has no child readers, with the reader on
        /// "c_". The base reader offers them on to <see cref="ReadElements"/>.
        /// </summary>
        public virtual void ReadArray(JsonReader reader)
        {
            ReadElements(reader);
        }

        /// <summary>
        /// Offered the "c_" children no other hook took. The base reader takes none, so the walk
        /// skips them.
        /// </summary>
        public virtual void ReadElements(JsonReader reader)
        {
        }

        /// <summary>
        /// The other version's readers take their part's own reader; by default these hand it on
        /// to the hooks above.
        /// </summary>
        public virtual void ReadAttribute(JsonReader2 reader)
        {
            ReadAttribute((JsonReader)reader);
        }

        public virtual void ReadProperty(JsonReader2 reader)
        {
            ReadProperty((JsonReader)reader);
        }

        public virtual void ReadArray(JsonReader2 reader)
        {
            ReadArray((JsonReader)reader);
        }

        public virtual void ReadElements(JsonReader2 reader)
        {
            ReadElements((JsonReader)reader);
        }

        /// <summary>
        /// Ends an element: a reader puts what it gathered in place here. The base reader has
        /// nothing to put.
        /// </summary>
        public virtual void Apply()
        {
        }

        /// <summary>
        /// Runs once the whole part is read; the base reader completes its child readers.
        /// </summary>
        public virtual void Complete()
        {
            foreach (JsonConverterBase child in f)
            {
                child.Complete();
            }
        }

        /// <summary>
        /// Whether the property the reader stands on is named by a number (rows and cells keyed by
        /// index); such properties are read as children. None are by default.
        /// </summary>
        public virtual bool IsNumericKey(JsonReader reader)
        {
            return false;
        }

        public virtual bool HasNumericRef(JsonReader2 reader)
        {
            return IsNumericKey(reader);
        }

        /// <summary>
        /// Reads this reader's element: the object the reader stands on, or the object value of the
        /// property name it stands on. The reader ends on the object's last token.
        /// </summary>
        public void ReadObject(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.PropertyName)
            {
                reader.Read();
            }
            if (reader.TokenType != JsonToken.StartObject)
            {
                reader.Skip();
                return;
            }
            Reset();
            ReadBody(reader, reader.Depth);
        }

        /// <summary>
        /// Reads the entries of an element whose object starts at depth and whose start (and name)
        /// have been read already, then applies it.
        /// </summary>
        private void ReadBody(JsonReader reader, int depth)
        {
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
                {
                    break;
                }
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }
                string name = (string)reader.Value;
                if (name == "n_")
                {
                    reader.Read();
                    continue;
                }
                if (name == "c_" || (reader is JsonReader2 ? HasNumericRef((JsonReader2)reader) : IsNumericKey(reader)))
                {
                    ReadChildren(reader);
                }
                else
                {
                    ReadEntry(reader, name);
                }
                // A hook may read the rest of the element (its entries up to the object's end).
                if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
                {
                    break;
                }
            }
            Apply();
        }

        /// <summary>
        /// Offers an attribute or property to the hooks, or to the reader registered for it; what
        /// none takes is skipped.
        /// </summary>
        private void ReadEntry(JsonReader reader, string name)
        {
            JsonConverterBase propertyReader = Find(propertyReaders, name, 0);
            JsonReader2 reader2 = reader as JsonReader2;
            if (propertyReader != null && reader2 != null)
            {
                Offer(reader, () => propertyReader.ReadJson(reader2));
            }
            else
            {
                if (!Offer(reader, () => { if (reader2 != null) ReadAttribute(reader2); else ReadAttribute(reader); }))
                {
                    Offer(reader, () => { if (reader2 != null) ReadProperty(reader2); else ReadProperty(reader); });
                }
            }
            if (Stands(reader, name))
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Reads the children under the property name the reader stands on: each object named by a
        /// child reader (at that reader's depth) goes to it; without child readers the hooks are
        /// offered the whole value; anything else is skipped.
        /// </summary>
        private void ReadChildren(JsonReader reader)
        {
            string name = (string)reader.Value;
            if (f.Count == 0)
            {
                JsonReader2 reader2 = reader as JsonReader2;
                if (!Offer(reader, () => { if (reader2 != null) ReadArray(reader2); else ReadArray(reader); }))
                {
                    Offer(reader, () => { if (reader2 != null) ReadElements(reader2); else ReadElements(reader); });
                }
                if (Stands(reader, name))
                {
                    reader.Skip();
                }
                return;
            }
            reader.Read();
            if (reader.TokenType == JsonToken.StartObject)
            {
                ReadChild(reader);
                return;
            }
            if (reader.TokenType != JsonToken.StartArray)
            {
                return;
            }
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray && reader.Depth == depth)
                {
                    break;
                }
                if (reader.TokenType == JsonToken.StartObject)
                {
                    ReadChild(reader);
                }
                else if (reader.TokenType == JsonToken.StartArray)
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// With the reader on a child's StartObject: reads its name (its first entry) and hands the
        /// rest to the child reader of that name, or skips the object.
        /// </summary>
        private void ReadChild(JsonReader reader)
        {
            int depth = reader.Depth;
            if (!reader.Read())
            {
                return;
            }
            if (reader.TokenType == JsonToken.EndObject)
            {
                return;
            }
            string childName = null;
            if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "n_")
            {
                reader.Read();
                childName = reader.Value as string;
            }
            JsonConverterBase child = childName != null ? Find(f, childName, depth) : null;
            if (child == null)
            {
                SkipToEnd(reader, depth);
                return;
            }
            child.Reset();
            child.ReadBody(reader, depth);
        }

        private static void SkipToEnd(JsonReader reader, int depth)
        {
            if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
            {
                return;
            }
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
                {
                    return;
                }
            }
        }

        private static JsonConverterBase Find(List<JsonConverterBase> readers, string name, int depth)
        {
            foreach (JsonConverterBase reader in readers)
            {
                if (reader.b == name && (reader.c == 0 || depth == 0 || reader.c == depth))
                {
                    return reader;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether the reader still stands on the property name it stood on: the hooks offered it
        /// took nothing.
        /// </summary>
        private static bool Stands(JsonReader reader, string name)
        {
            return reader.TokenType == JsonToken.PropertyName && (string)reader.Value == name;
        }

        /// <summary>
        /// Offers the property the reader stands on to a hook; true when the hook took it (the
        /// reader has moved on).
        /// </summary>
        private static bool Offer(JsonReader reader, System.Action hook)
        {
            string path = reader.Path;
            hook();
            return !(reader.TokenType == JsonToken.PropertyName && reader.Path == path);
        }
    }

}
