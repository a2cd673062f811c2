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
        public static void WriteBooleanValue(JsonWriter2 a, BooleanValue b)
        {
            a.WriteValue(b.c);
        }

        /// <summary>An unsigned number element (CT_UnsignedInt: an index, a count): its value.</summary>
        public static void WriteUnsignedIntValue(JsonWriter2 a, UnsignedIntValue b)
        {
            a.WriteValue((double)b.b);
        }

        /// <summary>The language of a chart (c:lang): its tag.</summary>
        public static void WriteLanguage(JsonWriter2 a, LanguageValue b)
        {
            a.WriteValue(b.b);
        }

        /// <summary>The legacy header and footer drawing of a chart's print settings: its relationship id.</summary>
        public static void WriteLegacyDrawingHF(JsonWriter2 a, string b)
        {
            a.WriteValue(b);
        }

        /// <summary>
        /// An extension list, as the chart and data label extension lists are written: its entries
        /// ("ext", each with its uri) and whether it was read ("dumy"). The entries' contents (a
        /// pivot chart's options) are not kept in this form.
        /// </summary>
        public static void WriteExtensionListWithFlag(JsonWriter2 a, ExtensionListWithFlag b)
        {
            WriteExtensionList(a, b?.c, b?.d, (w, item) =>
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
        public static void WriteColorMapOverride(JsonWriter2 a, fnf b)
        {
            a.WriteStartObject();
            a.WriteProperty("bg1", (int)b.o);
            a.WriteProperty("tx1", (int)b.p);
            a.WriteProperty("bg2", (int)b.q);
            a.WriteProperty("tx2", (int)b.r);
            a.WriteProperty("accent1", (int)b.s);
            a.WriteProperty("accent2", (int)b.t);
            a.WriteProperty("accent3", (int)b.u);
            a.WriteProperty("accent4", (int)b.v);
            a.WriteProperty("accent5", (int)b.w);
            a.WriteProperty("accent6", (int)b.x);
            a.WriteProperty("hlink", (int)b.y);
            a.WriteProperty("folHlink", (int)b.z);
            a.WriteEndObject();
        }

        /// <summary>A chartex data formula: its direction (when given) and its text.</summary>
        public static void WriteFormula(JsonWriter2 a, Drawing.OOModels.FormulaReference b)
        {
            a.WriteStartObject();
            if (b.c.HasValue)
            {
                a.WriteProperty("dir", (int)b.c.Value);
            }
            if (b.d != null)
            {
                a.WriteProperty("formula", b.d);
            }
            a.WriteEndObject();
        }

        /// <summary>
        /// A chartex numeric dimension: its kind, the formula of its cells, its levels and the
        /// formula of its name.
        /// </summary>
        public static void WriteNumericDimension(JsonWriter2 a, NumericDimension b)
        {
            a.WriteStartObject();
            a.WriteProperty("type", (int)b.h);
            if (b.e != null)
            {
                a.WritePropertyName("f");
                ChartXmlWriter.WriteFormula(a, b.e);
                a.WriteEmptyProperty();
            }
            if (b.g != null && b.g.Count > 0)
            {
                a.WritePropertyName("lvl");
                a.WriteStartArray();
                foreach (Level level in b.g)
                {
                    // A level's cached points are not kept, so each level is an empty object, as
                    // ChartModelReader.ReadLevel reads it.
                    a.WriteStartObject();
                    a.WriteEndObject();
                }
                a.WriteEndArray();
                a.WriteEmptyProperty();
            }
            if (b.f != null)
            {
                a.WritePropertyName("nf");
                ChartXmlWriter.WriteFormula(a, b.f);
                a.WriteEmptyProperty();
            }
            a.WriteEndObject();
        }

        /// <summary>
        /// A level of a string dimension: its cached points are not kept, so it is an empty object,
        /// as ChartModelReader.ReadLevelItem reads it.
        /// </summary>
        public static void WriteLevelItem(JsonWriter2 a, DimensionLevelModel b)
        {
            a.WriteStartObject();
            a.WriteEndObject();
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
