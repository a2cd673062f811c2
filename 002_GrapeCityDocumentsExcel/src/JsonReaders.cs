using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using GrapeCity.Documents.Excel.Reader;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The part readers' names for Newtonsoft.Json's reader: aah for Depth, aai for Read, aaq for
    /// TokenType, aao for Value, aap for the property name; aaj, aak, aal and aam read the next
    /// value as a bool, int, double or string; aan reads the next value whole, objects as
    /// <see cref="ReaderElement"/> and arrays as <see cref="ReaderList"/>. Attribute values are
    /// often written as text ("1", "0", "12.5"), so the typed reads take text as well as JSON
    /// numbers and literals.
    /// </summary>
    internal static class JsonReaderNames
    {
        /// <summary>
        /// The current property name a reader has looked at (c), kept until the reader moves on.
        /// </summary>
        internal class PropertyKey
        {
            public string c;

            internal string path;
        }

        private class ReaderState
        {
            public readonly PropertyKey Key = new PropertyKey();

            public bool ReadAsElements = true;
        }

        private static readonly ConditionalWeakTable<JsonReader, ReaderState> states = new ConditionalWeakTable<JsonReader, ReaderState>();

        private static ReaderState StateOf(JsonReader reader) => states.GetOrCreateValue(reader);

        internal static PropertyKey KeyOf(JsonReader reader)
        {
            PropertyKey key = StateOf(reader).Key;
            string path = reader.Path + "|" + reader.TokenType.ToString();
            if (key.path != path)
            {
                key.path = path;
                key.c = null;
            }
            return key;
        }

        extension(JsonReader reader)
        {
            public PropertyKey nt => KeyOf(reader);

            /// <summary>
            /// Keeps string values as written: text that looks like a date stays text. Formula text
            /// and names are read with it set.
            /// </summary>
            public bool nv
            {
                get => reader.DateParseHandling == DateParseHandling.None;
                set => reader.DateParseHandling = value ? DateParseHandling.None : DateParseHandling.DateTime;
            }

            /// <summary>
            /// When set (the default), an object read whole is an element named by its "n_" entry;
            /// otherwise "n_" stays one of its entries and the element has no name.
            /// </summary>
            public bool ReadAsElements
            {
                get => StateOf(reader).ReadAsElements;
                set => StateOf(reader).ReadAsElements = value;
            }

            public int aah() => reader.Depth;

            public bool aai() => reader.Read();

            public bool aaj() => JsonValues.ToBoolean(JsonValues.ReadScalar(reader, StateOf(reader).ReadAsElements));

            public int aak() => JsonValues.ToInt32(JsonValues.ReadScalar(reader, StateOf(reader).ReadAsElements));

            public double aal() => JsonValues.ToDouble(JsonValues.ReadScalar(reader, StateOf(reader).ReadAsElements));

            public string aam() => JsonValues.ToText(JsonValues.ReadScalar(reader, StateOf(reader).ReadAsElements));

            public object aan() => reader.ReadElement();

            public object aao() => reader.Value;

            public string aap() => reader.Value as string;

            public JsonToken aaq() => reader.TokenType;

            public int GetDepth() => reader.Depth;

            public JsonToken GetTokenType() => reader.TokenType;

            public object GetValue() => reader.Value;

            public string GetPropertyName() => reader.Value as string;

            public bool ReadBoolean() => reader.aaj();

            public int ReadInt32() => reader.aak();

            public string ReadString() => reader.aam();

            /// <summary>
            /// Moves to the next value and reads it whole.
            /// </summary>
            public object ReadElement()
            {
                if (!reader.Read())
                {
                    throw new JsonReaderException("Error reading from JsonReader. File was truncated.");
                }
                return JsonValues.ReadCurrent(reader, StateOf(reader).ReadAsElements);
            }

            /// <summary>
            /// Reads the value the reader stands on whole (the root, once the first token is read).
            /// </summary>
            public object GetRoot() => JsonValues.ReadCurrent(reader, StateOf(reader).ReadAsElements);
        }
    }

    /// <summary>
    /// The other version's reader of the workbook's JSON parts: Newtonsoft.Json's text reader with
    /// aaa for Depth, aab for Read, aaj for TokenType, aah for Value, aai for the property name,
    /// aac/aad/aae/aaf for the typed reads and aag for a value read whole; nj (PreserveRaw) keeps
    /// strings raw and nh holds the looked-at property name.
    /// </summary>
    internal class JsonReader2 : JsonTextReader
    {
        private bool readAsElements = true;

        public JsonReader2(TextReader reader)
            : base(reader)
        {
        }

        public JsonReader2(Stream stream)
            : this(new StreamReader(stream, Encoding.UTF8, true))
        {
        }

        /// <summary>
        /// The load options of the part being read, for the readers that read through this one.
        /// </summary>
        public LoadOptions Context { get; set; }

        public JsonReaderNames.PropertyKey nh => JsonReaderNames.KeyOf(this);

        /// <summary>
        /// Keeps string values as written: text that looks like a date stays text.
        /// </summary>
        public bool PreserveRaw
        {
            get => DateParseHandling == DateParseHandling.None;
            set => DateParseHandling = value ? DateParseHandling.None : DateParseHandling.DateTime;
        }

        public bool nj
        {
            get => PreserveRaw;
            set => PreserveRaw = value;
        }

        /// <summary>
        /// When set (the default), an object read whole is an element named by its "n_" entry.
        /// </summary>
        public bool ExpandVal
        {
            get => readAsElements;
            set => readAsElements = value;
        }

        /// <summary>
        /// Lifts the nesting limit a strict reader keeps (64 levels).
        /// </summary>
        public bool IsLenient
        {
            get => MaxDepth == null;
            set => MaxDepth = value ? (int?)null : 64;
        }

        public int aaa() => Depth;

        public bool aab() => Read();

        public bool aac() => JsonValues.ToBoolean(JsonValues.ReadScalar(this, readAsElements));

        public int aad() => JsonValues.ToInt32(JsonValues.ReadScalar(this, readAsElements));

        public double aae() => JsonValues.ToDouble(JsonValues.ReadScalar(this, readAsElements));

        public string aaf() => JsonValues.ToText(JsonValues.ReadScalar(this, readAsElements));

        public object aag() => JsonValues.ReadCurrent(this, readAsElements);

        public object aah() => Value;

        public string aai() => Value as string;

        public JsonToken aaj() => TokenType;

        public int GetDepth() => Depth;

        public JsonToken GetTokenType() => TokenType;

        public object GetValue() => Value;

        public string GetPropertyName() => Value as string;

        public bool ReadBoolean() => aac();

        public bool ReadAsBool() => aac();

        public int ReadInt32() => aad();

        public int ReadAsInt() => aad();

        public string ReadString() => aaf();

        public object ReadValue() => aag();

        public object ReadObject() => aag();

        public object ReadJsonObject() => aag();

        public object CreateReader() => aag();

        /// <summary>
        /// Drops the looked-at property name, so the next look reads it again.
        /// </summary>
        public void Reset()
        {
            nh.c = null;
        }
    }

    /// <summary>
    /// Makes the readers of the workbook's JSON parts.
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
    /// Values of the workbook's JSON parts as the part readers take them.
    /// </summary>
    internal static class JsonValues
    {
        /// <summary>
        /// Moves to the next value; a scalar comes back as it is, an object or array read whole.
        /// </summary>
        internal static object ReadScalar(JsonReader reader, bool namedElements)
        {
            if (!reader.Read())
            {
                throw new JsonReaderException("Error reading from JsonReader. File was truncated.");
            }
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                return ReadCurrent(reader, namedElements);
            }
            return reader.Value;
        }

        internal static bool ToBoolean(object value) => JsonHelper.IsTrue(value);

        internal static int ToInt32(object value)
        {
            if (value == null)
            {
                return 0;
            }
            string text = value as string;
            if (text != null)
            {
                return Convert.ToInt32(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        internal static double ToDouble(object value)
        {
            if (value == null)
            {
                return 0.0;
            }
            string text = value as string;
            if (text != null)
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return value is bool ? ((bool)value ? 1.0 : 0.0) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text for a value: null for JSON null, numbers in the invariant culture, true/false in
        /// lower case, a date read as a date in the round-trip form.
        /// </summary>
        internal static string ToText(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value at the current token: objects become elements, arrays lists, integers int when
        /// they fit and double otherwise; the reader ends on the value's last token.
        /// </summary>
        internal static object ReadCurrent(JsonReader reader, bool namedElements)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    {
                        string name = null;
                        List<PropertyEntry> entries = new List<PropertyEntry>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                        {
                            if (reader.TokenType != JsonToken.PropertyName)
                            {
                                continue;
                            }
                            string property = (string)reader.Value;
                            if (!reader.Read())
                            {
                                break;
                            }
                            object value = ReadCurrent(reader, namedElements);
                            if (namedElements && property == "n_" && name == null && value is string)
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
                        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                        {
                            if (reader.TokenType != JsonToken.Comment)
                            {
                                items.Add(ReadCurrent(reader, namedElements));
                            }
                        }
                        return new ReaderList(items);
                    }
                case JsonToken.Integer:
                    {
                        if (reader.Value is System.Numerics.BigInteger)
                        {
                            return (double)(System.Numerics.BigInteger)reader.Value;
                        }
                        long number = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                        return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : (double)number;
                    }
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Null:
                case JsonToken.Undefined:
                case JsonToken.None:
                    return null;
                default:
                    return reader.Value;
            }
        }
    }

    /// <summary>
    /// Reads JSON values as the workbook's parts write them, and names the parts of the JSON
    /// package.
    /// </summary>
    internal static class JsonHelper
    {
        /// <summary>
        /// Writes a cell range as the JSON parts keep one: {row, col, rowCount, colCount}, zero-based.
        /// </summary>
        public static void WriteRange(CellRange5 range, JsonWriterBase writer)
        {
            writer.BeginObject();
            writer.WriteIntProperty("row", range.Row);
            writer.WriteIntProperty("col", range.Column);
            writer.WriteIntProperty("rowCount", range.RowCount);
            writer.WriteIntProperty("colCount", range.ColumnCount);
            writer.EndObject();
        }

        public static void am(CellRange5 range, JsonWriterBase writer) => WriteRange(range, writer);

        public static void a(CellRange5 range, JsonWriterBase writer) => WriteRange(range, writer);

        public static bool ToBool(object value) => IsTrue(value);

        /// <summary>
        /// A workbook option's flag (allowDynamicArray, tabStripVisible ...): true, a number other
        /// than 0, or "1"/"true".
        /// </summary>
        public static bool k(object value) => IsTrue(value);

        /// <summary>
        /// A colour element (CT_Color in its JSON form): auto, an ARGB value (rgb), a theme colour
        /// (theme) or a palette index (indexed), each with its tint.
        /// </summary>
        public static ThemeColor2 ReadColor(JsonObject element)
        {
            ThemeColor2 color = new ThemeColor2();
            object value;
            if (IsTrue(element.Entries["auto"]))
            {
                color.Kind = ColorKind.Auto;
            }
            else if ((value = element.Entries["rgb"]) != null)
            {
                color.Kind = ColorKind.RGB;
                color.Value = ThemeColor2.ParseHex(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if ((value = element.Entries["theme"]) != null)
            {
                color.Kind = ColorKind.Theme;
                color.Value = JsonValues.ToInt32(value);
            }
            else if ((value = element.Entries["indexed"]) != null)
            {
                color.Kind = ColorKind.Index;
                color.Value = JsonValues.ToInt32(value);
            }
            object tint = element.Entries["tint"];
            color.Tint = tint != null ? JsonValues.ToDouble(tint) : 0.0;
            color.Flags = ColorComponents.All;
            return color;
        }

        public static bool ToBoolean(object value) => IsTrue(value);

        public static bool ReadAsBool(object value) => IsTrue(value);

        /// <summary>
        /// Moves to the next value and reads it whole: an object as an element, an array as a list.
        /// </summary>
        public static object ReadValue(JsonReader reader) => JsonValues.ReadScalar(reader, true);

        public static object ReadObject(JsonReader reader) => ReadValue(reader);

        /// <summary>
        /// A cell value given as an object or array (the reader stands on its start): its JSON text
        /// goes to the serializer that text chooses (an error, rich text, a picture, an array of
        /// values), as the JSON sheet serializer's DeserializeValue does; null when none serves it.
        /// The sheet is not needed to build the value.
        /// </summary>
        public static object ReadCellObject(JsonReader reader, Worksheet2 sheet, bool isArray)
        {
            string json = Newtonsoft.Json.Linq.JToken.ReadFrom(reader).ToString(Formatting.None);
            return new SerializerFactory().CreateSerializer(json, isArray).Deserialize(json);
        }

        /// <summary>
        /// Reads the object the reader stands on (at its StartObject) into the dictionary, one
        /// entry per property (a scalar as it is, an object or array read whole, a repeated name
        /// keeps its last value), and leaves the reader on the object's end.
        /// </summary>
        public static void ReadObject(Dictionary<string, object> properties, JsonReader reader)
        {
            int depth = reader.Depth;
            while (reader.Read() && !(reader.TokenType == JsonToken.EndObject && reader.Depth == depth))
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    string name = (string)reader.Value;
                    properties[name] = ReadValue(reader);
                }
            }
        }

        public static object d(JsonReader reader) => ReadValue(reader);

        /// <summary>
        /// A sheet's or cell's tag: the next value read whole.
        /// </summary>
        public static object ReadTag(JsonReader reader) => ReadValue(reader);

        /// <summary>
        /// A cell's alternative text: the next value read whole (null for JSON null).
        /// </summary>
        public static object e(JsonReader reader) => ReadValue(reader);

        /// <summary>
        /// A cell's binding path: the next value as text.
        /// </summary>
        public static string f(JsonReader reader) => JsonValues.ToText(ReadValue(reader));

        /// <summary>
        /// A defined name's formula: the text its element holds (its "c_").
        /// </summary>
        public static string ReadFormula(JsonReader reader) => ExtValueReader.ReadText(reader);

        /// <summary>
        /// A formula as a rule or validation keeps it: with its leading "=".
        /// </summary>
        public static string NormalizeFormula(string formula) => ExtValueReader.ToRuleFormula(formula);

        /// <summary>
        /// A conditional format threshold's value by its kind (ExtValueReader.l).
        /// </summary>
        public static object ParseCfvoValue(CfvoType kind, object value) => ExtValueReader.ToThresholdValue(kind, value);

        /// <summary>
        /// A scroll bar's or tab strip's visibility: a flag (shown or hidden), a number (the
        /// mode's value), or the mode's name.
        /// </summary>
        public static VisibilityMode ParseVisibility(object value)
        {
            if (value is bool flag)
            {
                return flag ? VisibilityMode.Show : VisibilityMode.Hide;
            }
            string text = value as string;
            if (text != null)
            {
                VisibilityMode mode;
                if (System.Enum.TryParse(text, true, out mode))
                {
                    return mode;
                }
                return IsTrue(text) ? VisibilityMode.Show : VisibilityMode.Hide;
            }
            return value == null ? VisibilityMode.Auto : (VisibilityMode)JsonValues.ToInt32(value);
        }

        /// <summary>
        /// Moves to the next value and gives it as text: a string, number or flag as its text, an
        /// object or array as its JSON (null for JSON null).
        /// </summary>
        public static string ReadValueText(JsonReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonReaderException("Error reading from JsonReader. File was truncated.");
            }
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                return Newtonsoft.Json.Linq.JToken.ReadFrom(reader).ToString(Formatting.None);
            }
            return JsonValues.ToText(reader.TokenType == JsonToken.Null ? null : reader.Value);
        }

        /// <summary>
        /// The JSON package's part for a relationship target: the target's file name with .json
        /// for its extension, in the folder given ("../pivotCache/pivotCacheDefinition1.xml" in
        /// "pivotCache/" is "pivotCache/pivotCacheDefinition1.json").
        /// </summary>
        public static string ToJsonPartPath(string target, string folder)
        {
            return folder + GetFileName(target) + ".json";
        }

        /// <summary>
        /// A part's file name without its folder and extension ("../ctrlProps/ctrlProp1.xml" is
        /// "ctrlProp1").
        /// </summary>
        public static string GetFileName(string target)
        {
            if (target == null)
            {
                return null;
            }
            string name = target.Replace('\\', '/');
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// A JSON package entry's name without its folder and ".json" ("ctrlProps/ctrlProp1.json"
        /// is "ctrlProp1"), the key a part is looked up by from its relationship target.
        /// </summary>
        public static string TrimJsonFromItemName(string itemName) => GetFileName(itemName);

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

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The rule parts' name of the range writer (ValueWriter.WriteCellRange, ValueWriter being the
    /// formula writer's alias): JsonHelper.WriteRange.
    /// </summary>
    internal static class RangeJsonWriting
    {
        extension(FormulaWriter)
        {
            public static void WriteCellRange(CellRange5 range, JsonWriterBase writer) => JsonHelper.WriteRange(range, writer);

            /// <summary>A range as the part writers write it (row, col, rowCount, colCount).</summary>
            public static void d(CellRange5 range, JsonWriterBase writer) => JsonHelper.WriteRange(range, writer);

            /// <summary>An element kept as read (a sheet option object, an extra sheet entry) written back as its JSON.</summary>
            public static void c(JsonWriterBase writer, Reader.JsonObject value) => writer.WriteRawValue2(value.ToString());
        }
    }
}
