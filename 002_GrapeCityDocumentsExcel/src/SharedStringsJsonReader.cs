using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the JSON package's shared strings part ("sharedStrings.json"), the array
    /// RichTextItemWriter writes: one entry per string index, a text for a plain string (or a
    /// string kept for its phonetic layout), an object for a rich string (its "value" text and its
    /// "richText" runs, each with its "style", "text", "level", "type" and nested "richText"). As
    /// the package's XML reader does, a plain string goes into the string table and a rich one's
    /// runs into the rich run map under the same index, its table entry left without text.
    /// </summary>
    internal class SharedStringsJsonReader : JsonConverterBase
    {
        private readonly StringTable strings;

        private readonly RichRunMap richRuns;

        public SharedStringsJsonReader(StringTable strings, RichRunMap richRuns)
        {
            this.strings = strings;
            this.richRuns = richRuns;
        }

        public override void Read(Stream stream)
        {
            this.strings.BeginLoad();
            JArray items;
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                items = reader.Read() && reader.TokenType == JsonToken.StartArray ? JArray.Load(reader) : new JArray();
            }
            int index = 0;
            foreach (JToken item in items)
            {
                if (item is JObject rich)
                {
                    this.strings.SetAt(index, null);
                    this.richRuns.Add(index, ReadRuns(rich["richText"] as JArray));
                }
                else
                {
                    this.strings.SetAt(index, item.Type == JTokenType.Null ? null : (string)item);
                }
                index++;
            }
            this.strings.EndLoad();
        }

        private static List<RichTextRun> ReadRuns(JArray items)
        {
            List<RichTextRun> runs = new List<RichTextRun>();
            if (items == null)
            {
                return runs;
            }
            foreach (JObject item in items.Children<JObject>())
            {
                RichTextRun run = new RichTextRun();
                run.naq = (string)item["text"];
                if (item["style"] is JObject style)
                {
                    run.nar = ReadFont(style);
                }
                if (item["level"] != null && item["level"].Type == JTokenType.Integer)
                {
                    run.f = (int)item["level"];
                }
                if (item["type"] != null && item["type"].Type == JTokenType.Integer)
                {
                    run.g = (int)item["type"];
                }
                if (item["richText"] is JArray children && children.Count > 0)
                {
                    run.h = ReadRuns(children);
                }
                runs.Add(run);
            }
            return runs;
        }

        /// <summary>
        /// A run's font from its style object: the colour, font text, decorations and theme font as
        /// the sheet's cell style reader reads them (SheetSerializer.ReadStyle), and the run's own
        /// vertical alignment, outline and shadow.
        /// </summary>
        private static FontInfo2 ReadFont(JObject style)
        {
            FontInfo2 font;
            using (JsonTokenReader reader = new JsonTokenReader(new StringReader(style.ToString(Formatting.None))))
            {
                font = SheetSerializer.ReadStyle(reader).style.Font;
            }
            if (style["foreColor"] != null)
            {
                font.ncr |= FontProperties.Color;
            }
            if (style["vertAlign"] != null && style["vertAlign"].Type == JTokenType.Integer)
            {
                font.l = (ScriptPosition)(int)style["vertAlign"];
                font.ncr |= FontProperties.VertAlign;
            }
            bool? outline = Flag(style["isOutlineStyle"]);
            if (outline.HasValue)
            {
                font.n = outline.Value;
                font.ncr |= FontProperties.Outline;
            }
            bool? shadow = Flag(style["isShadowStyle"]);
            if (shadow.HasValue)
            {
                font.m = shadow.Value;
                font.ncr |= FontProperties.Shadow;
            }
            return font;
        }

        /// <summary>A flag written as 1/0 (the shared strings part) or true/false (a sheet's cells); null when absent.</summary>
        private static bool? Flag(JToken value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.Type == JTokenType.Integer)
            {
                return (int)value != 0;
            }
            if (value.Type == JTokenType.Boolean)
            {
                return (bool)value;
            }
            return null;
        }
    }
}
