using System;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The chart part's JSON (the sjs chart, ChartXmlWriter): the value elements, written as their
    /// bare value where a property names them (as the legend position is read), and the chartex
    /// data's formula and numeric dimension objects, written as ChartModelReader reads them.
    /// </summary>
    internal partial class ChartXmlWriter
    {
        /// <summary>A boolean element (CT_Boolean): its value.</summary>
        public static void WriteBooleanValue(JsonWriter2 writer, BooleanValue value)
        {
            writer.WriteValue(value.c);
        }

        /// <summary>An unsigned number element (CT_UnsignedInt: an index, a count): its value.</summary>
        public static void WriteUnsignedIntValue(JsonWriter2 writer, UnsignedIntValue value)
        {
            writer.WriteValue((double)value.b);
        }

        /// <summary>The language of a chart (c:lang): its tag.</summary>
        public static void WriteLanguage(JsonWriter2 writer, LanguageValue value)
        {
            writer.WriteValue(value.b);
        }

        /// <summary>The legacy header and footer drawing of a chart's print settings: its relationship id.</summary>
        public static void WriteLegacyDrawingHF(JsonWriter2 writer, string value)
        {
            writer.WriteValue(value);
        }

        /// <summary>
        /// An extension list, as the chart and data label extension lists are written: its entries
        /// ("ext", each with its uri) and whether it was read ("dumy"). The entries' contents (a
        /// pivot chart's options) are not kept in this form.
        /// </summary>
        public static void WriteExtensionListWithFlag(JsonWriter2 writer, ExtensionListWithFlag value)
        {
            WriteExtensionList(writer, value?.c, value?.d, (w, item) =>
            {
                w.WriteStartObject();
                if (item.h != null)
                {
                    w.WriteProperty("uri", item.h);
                }
                w.WriteEndObject();
            });
        }

        /// <summary>
        /// A chart's colour map override (c:clrMapOvr): the theme colour each of the twelve
        /// scheme colours stands for, by the attribute names, as numbers (the enum values, as the
        /// page setup's orientation is written).
        /// </summary>
        public static void WriteColorMapOverride(JsonWriter2 writer, fnf value)
        {
            writer.WriteStartObject();
            writer.WriteProperty("bg1", (int)value.o);
            writer.WriteProperty("tx1", (int)value.p);
            writer.WriteProperty("bg2", (int)value.q);
            writer.WriteProperty("tx2", (int)value.r);
            writer.WriteProperty("accent1", (int)value.s);
            writer.WriteProperty("accent2", (int)value.t);
            writer.WriteProperty("accent3", (int)value.u);
            writer.WriteProperty("accent4", (int)value.v);
            writer.WriteProperty("accent5", (int)value.w);
            writer.WriteProperty("accent6", (int)value.x);
            writer.WriteProperty("hlink", (int)value.y);
            writer.WriteProperty("folHlink", (int)value.z);
            writer.WriteEndObject();
        }

        /// <summary>A chartex data formula: its direction (when given) and its text.</summary>
        public static void WriteFormula(JsonWriter2 writer, Drawing.OOModels.FormulaReference value)
        {
            writer.WriteStartObject();
            if (value.c.HasValue)
            {
                writer.WriteProperty("dir", (int)value.c.Value);
            }
            if (value.d != null)
            {
                writer.WriteProperty("formula", value.d);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// A chartex numeric dimension: its kind, the formula of its cells, its levels and the
        /// formula of its name.
        /// </summary>
        public static void WriteNumericDimension(JsonWriter2 writer, NumericDimension value)
        {
            writer.WriteStartObject();
            writer.WriteProperty("type", (int)value.h);
            if (value.e != null)
            {
                writer.WritePropertyName("f");
                ChartXmlWriter.WriteFormula(writer, value.e);
                writer.WriteEmptyProperty();
            }
            if (value.g != null && value.g.Count > 0)
            {
                writer.WritePropertyName("lvl");
                writer.WriteStartArray();
                foreach (Level level in value.g)
                {
                    // A level's cached points are not kept, so each level is an empty object, as
                    // ChartModelReader.ReadLevel reads it.
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
            if (value.f != null)
            {
                writer.WritePropertyName("nf");
                ChartXmlWriter.WriteFormula(writer, value.f);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// A level of a string dimension: its cached points are not kept, so it is an empty object,
        /// as ChartModelReader.ReadLevelItem reads it.
        /// </summary>
        public static void WriteLevelItem(JsonWriter2 writer, DimensionLevelModel value)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>The value elements of the chart part's JSON, read as ChartXmlWriter writes them.</summary>
    internal partial class ChartModelReader
    {
        /// <summary>A boolean element: the value after its property name.</summary>
        private static BooleanValue @as(JsonTokenReader a)
        {
            a.Read();
            return new BooleanValue { c = Convert.ToBoolean(a.Value, CultureInfo.InvariantCulture) };
        }

        /// <summary>An unsigned number element: the value after its property name.</summary>
        private static UnsignedIntValue au(JsonTokenReader a)
        {
            a.Read();
            return new UnsignedIntValue { b = Convert.ToUInt32(a.Value, CultureInfo.InvariantCulture) };
        }

        /// <summary>An extension list as ChartXmlWriter.WriteExtensionListWithFlag writes it: its entries' uris and its read flag.</summary>
        private static ExtensionListWithFlag ay(JsonTokenReader a)
        {
            var list = new ExtensionListWithFlag();
            ReadProperties(a, name =>
            {
                switch (name)
                {
                    case "ext":
                        a.Read();
                        int arrayDepth = a.Depth;
                        while (a.Read())
                        {
                            if (a.TokenType == JsonTokenType2.EndArray && arrayDepth >= a.Depth)
                            {
                                break;
                            }
                            if (a.TokenType == JsonTokenType2.StartObject)
                            {
                                list.c.Add(ReadExtensionItem(a));
                            }
                        }
                        break;
                    case "dumy":
                        a.Read();
                        list.d = Convert.ToBoolean(a.Value, CultureInfo.InvariantCulture);
                        break;
                }
            });
            return list;
        }

        private static ExtensionItem ReadExtensionItem(JsonTokenReader a)
        {
            var item = new ExtensionItem();
            ReadProperties(a, name =>
            {
                if (name == "uri")
                {
                    item.h = a.ReadAsString();
                }
            });
            return item;
        }

        /// <summary>
        /// Walks the object the reader stands in, to its end: each property's name is handed to
        /// <paramref name="property" /> with the reader on it (the handler reads the value it wants;
        /// values it leaves are passed over).
        /// </summary>
        private static void ReadProperties(JsonTokenReader a, Action<string> property)
        {
            int depth = a.Depth;
            while (a.Read())
            {
                if (a.TokenType == JsonTokenType2.EndObject && depth >= a.Depth)
                {
                    break;
                }
                if (a.TokenType != JsonTokenType2.PropertyName)
                {
                    continue;
                }
                property((string)a.Value);
            }
        }

        /// <summary>The language of a chart: its tag, the value after its property name.</summary>
        private static LanguageValue bl(JsonTokenReader a)
        {
            a.Read();
            return new LanguageValue { b = Convert.ToString(a.Value, CultureInfo.InvariantCulture) };
        }

        /// <summary>A chart's colour map override as ChartXmlWriter.WriteColorMapOverride writes it; a colour not given keeps its default.</summary>
        private static fnf ju(JsonTokenReader a)
        {
            var map = new fnf();
            ReadProperties(a, name =>
            {
                a.Read();
                var color = (OoThemeColorKind)Convert.ToInt32(a.Value, CultureInfo.InvariantCulture);
                switch (name)
                {
                    case "bg1":
                        map.o = color;
                        break;
                    case "tx1":
                        map.p = color;
                        break;
                    case "bg2":
                        map.q = color;
                        break;
                    case "tx2":
                        map.r = color;
                        break;
                    case "accent1":
                        map.s = color;
                        break;
                    case "accent2":
                        map.t = color;
                        break;
                    case "accent3":
                        map.u = color;
                        break;
                    case "accent4":
                        map.v = color;
                        break;
                    case "accent5":
                        map.w = color;
                        break;
                    case "accent6":
                        map.x = color;
                        break;
                    case "hlink":
                        map.y = color;
                        break;
                    case "folHlink":
                        map.z = color;
                        break;
                }
            });
            return map;
        }

        /// <summary>The legacy header and footer drawing's relationship id.</summary>
        private static string aw(JsonTokenReader a)
        {
            a.Read();
            return Convert.ToString(a.Value, CultureInfo.InvariantCulture);
        }
    }
}
