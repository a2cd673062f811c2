// The token kinds the workbook JSON readers compare against are Newtonsoft.Json's, under the names
// each version of the readers uses.
global using JsonTokenType = Newtonsoft.Json.JsonToken;
global using JsonToken2 = Newtonsoft.Json.JsonToken;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Reader;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The reader of the workbook's JSON parts (sheets, styles, parts kept as JSON). It is the JSON
    /// token reader with the names the part readers call it by: aah for Depth, aai for Read, aaq
    /// for TokenType, aao for Value, aap for the property name; aaj, aak, aal and aam read the next
    /// value as a bool, int, double or string; aan reads the next value whole, objects as
    /// <see cref="ReaderElement"/> and arrays as <see cref="ReaderList"/>.
    /// Attribute values are often written as text ("1", "0", "12.5"), so the typed reads accept
    /// text as well as JSON numbers and literals.
    /// </summary>
    internal class JsonReader : JsonTokenReader
    {
        /// <summary>
        /// The current property name, kept once a reader has looked at it (c), until the reader
        /// moves on.
        /// </summary>
        internal class PropertyKey
        {
            public string c;
        }

        private readonly PropertyKey key = new PropertyKey();

        private bool readAsElements = true;

        public JsonReader(TextReader reader)
            : base(reader)
        {
            DateParseHandling = DateParseHandling.DateTime;
        }

        public JsonReader(Stream stream)
            : this(new StreamReader(stream, Encoding.UTF8, true))
        {
        }

        public PropertyKey nt => key;

        /// <summary>
        /// Keeps string values as written: text that looks like a date stays text. Formula text and
        /// names are read with it set.
        /// </summary>
        public bool PreserveRaw
        {
            get => DateParseHandling == DateParseHandling.None;
            set => DateParseHandling = value ? DateParseHandling.None : DateParseHandling.DateTime;
        }

        public bool nv
        {
            get => PreserveRaw;
            set => PreserveRaw = value;
        }

        /// <summary>
        /// When set, an object read whole is an element named by its "n_" entry; otherwise "n_" is
        /// kept as one of its entries and the element has no name.
        /// </summary>
        public bool ReadAsElements
        {
            get => readAsElements;
            set => readAsElements = value;
        }

        public bool ExpandVal
        {
            get => ReadAsElements;
            set => ReadAsElements = value;
        }

        /// <summary>
        /// Lifts the nesting limit a strict reader keeps (64 levels).
        /// </summary>
        public bool IsLenient
        {
            get => MaxDepth == null;
            set => MaxDepth = value ? (int?)null : 64;
        }

        public override bool Read()
        {
            key.c = null;
            return base.Read();
        }

        public int aah() => Depth;

        public bool aai() => Read();

        public bool aaj() => ReadBoolean();

        public int aak() => ReadInt32();

        public double aal() => ReadDouble();

        public string aam() => ReadString();

        public object aan() => ReadElement();

        public object aao() => Value;

        public string aap() => GetPropertyName();

        public JsonToken aaq() => TokenType;

        public int GetDepth() => Depth;

        public JsonToken GetTokenType() => TokenType;

        public object GetValue() => Value;

        public string GetPropertyName() => Value as string;

        /// <summary>
        /// Moves to the next value and reads it as a bool: true, a number other than 0, or the
        /// text "1" or "true".
        /// </summary>
        public bool ReadBoolean() => ToBoolean(ReadScalar());

        public int ReadInt32()
        {
            object value = ReadScalar();
            return value == null ? 0 : Convert.ToInt32(value is string ? double.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture);
        }

        public double ReadDouble()
        {
            object value = ReadScalar();
            return value == null ? 0.0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Moves to the next value and reads it as text; null for a JSON null. A date kept as a date
        /// is written back in the round-trip form.
        /// </summary>
        public string ReadString()
        {
            object value = ReadScalar();
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool ReadAsBool() => ReadBoolean();

        public int ReadAsInt() => ReadInt32();

        /// <summary>
        /// Moves to the next value and reads it whole.
        /// </summary>
        public object ReadElement()
        {
            if (!Read())
            {
                throw new JsonReaderException("Unexpected end of JSON.");
            }
            return ReadCurrent();
        }

        /// <summary>
        /// Reads the value the reader stands on whole (the root, once the first token is read).
        /// </summary>
        public object GetRoot() => ReadCurrent();

        public object ReadValue() => ReadCurrent();

        public object ReadObject() => ReadCurrent();

        public object ReadJsonObject() => ReadCurrent();

        public object CreateReader() => ReadCurrent();

        private object ReadScalar()
        {
            if (!Read())
            {
                throw new JsonReaderException("Unexpected end of JSON.");
            }
            if (TokenType == JsonToken.StartObject || TokenType == JsonToken.StartArray)
            {
                return ReadCurrent();
            }
            return Value;
        }

        internal static bool ToBoolean(object value)
        {
            return JsonHelper.IsTrue(value);
        }

        /// <summary>
        /// The value at the current token: objects become elements, arrays lists, numbers int when
        /// they fit and double otherwise; the reader ends on the value's last token.
        /// </summary>
        protected object ReadCurrent()
        {
            switch (TokenType)
            {
                case JsonToken.StartObject:
                    {
                        string name = null;
                        List<PropertyEntry> entries = new List<PropertyEntry>();
                        while (Read() && TokenType != JsonToken.EndObject)
                        {
                            if (TokenType != JsonToken.PropertyName)
                            {
                                continue;
                            }
                            string property = (string)Value;
                            if (!Read())
                            {
                                break;
                            }
                            object value = ReadCurrent();
                            if (readAsElements && property == "n_" && name == null && value is string)
                            {
                                name = (string)value;
                            }
                            else
                            {
                                entries.Add(new ReaderProperty(property, value));
                            }
                        }
                        return new ReaderElement(name, entries);
                    }
                case JsonToken.StartArray:
                    {
                        List<object> items = new List<object>();
                        while (Read() && TokenType != JsonToken.EndArray)
                        {
                            if (TokenType != JsonToken.Comment)
                            {
                                items.Add(ReadCurrent());
                            }
                        }
                        return new ReaderList(items);
                    }
                case JsonToken.Integer:
                    {
                        long number = Convert.ToInt64(Value, CultureInfo.InvariantCulture);
                        return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : (double)number;
                    }
                case JsonToken.Float:
                    return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                case JsonToken.Null:
                case JsonToken.Undefined:
                case JsonToken.None:
                    return null;
                default:
                    return Value;
            }
        }
    }

    /// <summary>
    /// The other version's names for the same reader: aaa for Depth, aab for Read, aaj for
    /// TokenType, aah for Value, aai for the property name, aac/aad/aae/aaf for the typed reads
    /// and aag for a value read whole; nj keeps strings raw and nh holds the looked-at property
    /// name.
    /// </summary>
    internal class JsonReader2 : JsonReader
    {
        public JsonReader2(TextReader reader)
            : base(reader)
        {
        }

        public JsonReader2(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// The load options of the part being read, for readers that read through this one.
        /// </summary>
        public LoadOptions Context { get; set; }

        public PropertyKey nh => nt;

        public bool nj
        {
            get => PreserveRaw;
            set => PreserveRaw = value;
        }

        public int aaa() => Depth;

        public bool aab() => Read();

        public bool aac() => ReadBoolean();

        public int aad() => ReadInt32();

        public double aae() => ReadDouble();

        public string aaf() => ReadString();

        public object aag() => ReadCurrent();

        public new object aah() => Value;

        public new string aai() => GetPropertyName();

        public new JsonToken aaj() => TokenType;

        /// <summary>
        /// Starts again on the look of the current token: the looked-at property name is dropped.
        /// </summary>
        public void Reset()
        {
            nt.c = null;
        }
    }

    /// <summary>
    /// Makes the JSON readers of the workbook's parts.
    /// </summary>
    internal static class JsonReaderFactory
    {
        public static JsonReader2 Create(Stream stream)
        {
            return new JsonReader2(stream);
        }

        public static JsonReader2 a(Stream stream)
        {
            return Create(stream);
        }
    }

    /// <summary>
    /// Reads JSON values as the workbook's parts write them.
    /// </summary>
    internal static class JsonHelper
    {
        /// <summary>
        /// True for true, a number other than 0, and the text "1" or "true" (any case).
        /// </summary>
        public static bool IsTrue(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            string text = value as string;
            if (text != null)
            {
                text = text.Trim();
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            if (value is IConvertible)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
            }
            return false;
        }
    }
}

namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// An object read whole from a part's JSON: a <see cref="JsonObject"/>, under the names the
    /// part readers use: c for its name ("n_"), e and Properties for its entries, d and Children
    /// for its "c_" children.
    /// </summary>
    internal class ReaderElement : JsonObject
    {
        public ReaderElement(string name, List<PropertyEntry> entries)
            : base(name, entries)
        {
        }

        public string c => Name;

        public ReaderList e => new ReaderList(new List<object>(Entries));

        public ReaderList Properties => e;

        public ReaderList d => Items as ReaderList;

        public ReaderList Children => d;
    }

    /// <summary>
    /// An array read whole, or the entries of an element; the text indexer gives the value of the
    /// first entry of that name (null when there is none).
    /// </summary>
    internal class ReaderList : JsonArray
    {
        public ReaderList(List<object> list)
            : base(list)
        {
        }

        public object this[string name]
        {
            get
            {
                foreach (object item in this)
                {
                    PropertyEntry entry = item as PropertyEntry;
                    if (entry != null && entry.Name == name)
                    {
                        return entry.Value;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// One entry of an element: c is its name, d its value, e, f and g its value as int, double
    /// and text.
    /// </summary>
    internal class ReaderProperty : PropertyEntry
    {
        public ReaderProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string c => Name;

        public object d => Value;

        public int e => AsInt;

        public double f => AsDouble;

        public string g => AsString;

        public string StringValue => AsString;
    }
}
