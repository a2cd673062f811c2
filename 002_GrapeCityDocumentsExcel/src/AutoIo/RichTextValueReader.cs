using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RichTextRun = GrapeCity.Documents.Excel.RichTextRun;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// A rich text cell value of the sheet JSON as RichTextSerializer reads it: the runs under
    /// "richText", each with the names the sheet writer gives them (SheetSerializer.ValuesAndObjects.cs,
    /// WriteRichTextRun): "text", "level", "type", its child runs under "richText" and its font
    /// under "style" (read as a cell style is, with "vertAlign", "isOutlineStyle" and
    /// "isShadowStyle" beside it).
    /// </summary>
    internal sealed class JsonRichTextValue
    {
        private readonly List<RichTextRun> runs;

        private JsonRichTextValue(List<RichTextRun> runs)
        {
            this.runs = runs;
        }

        /// <summary>Reads the value the reader stands before; null when it is not a JSON object.</summary>
        public static JsonRichTextValue Read(JsonReader reader, ReaderContext context)
        {
            JObject root = JToken.ReadFrom(reader) as JObject;
            if (root == null)
            {
                return null;
            }
            return new JsonRichTextValue(ReadRuns(root["richText"] as JArray) ?? new List<RichTextRun>());
        }

        /// <summary>The value's runs.</summary>
        public List<RichTextRun> GetRuns()
        {
            return this.runs;
        }

        private static List<RichTextRun> ReadRuns(JArray array)
        {
            if (array == null)
            {
                return null;
            }
            List<RichTextRun> list = new List<RichTextRun>();
            foreach (JToken item in array)
            {
                JObject runObject = item as JObject;
                if (runObject != null)
                {
                    list.Add(ReadRun(runObject));
                }
            }
            return list;
        }

        private static RichTextRun ReadRun(JObject item)
        {
            RichTextRun run = new RichTextRun();
            run.Text = (string)item["text"];
            run.Level = (int?)item["level"];
            run.Type = (int?)item["type"];
            List<RichTextRun> children = ReadRuns(item["richText"] as JArray);
            if (children != null && children.Count > 0)
            {
                run.Children = children;
            }
            JObject style = item["style"] as JObject;
            if (style != null)
            {
                run.Font = ReadFont(style);
            }
            return run;
        }

        /// <summary>
        /// The run's font: the style object read by the sheet's cell style reader (colour, font,
        /// theme font, decorations), then the script position, outline and shadow the run writer
        /// adds to it.
        /// </summary>
        private static FontInfo2 ReadFont(JObject style)
        {
            FontInfo2 font;
            using (StringReader stringReader = new StringReader(style.ToString(Formatting.None)))
            using (JsonTokenReader tokenReader = new JsonTokenReader(stringReader))
            {
                font = SheetSerializer.ReadStyle(tokenReader, new CellRange5?()).style.Font;
            }
            int? vertAlign = (int?)style["vertAlign"];
            if (vertAlign.HasValue && vertAlign.Value != (int)ScriptPosition.Baseline)
            {
                font.VerticalAlignment = (ScriptPosition)vertAlign.Value;
                font.Flags |= FontProperties.VertAlign;
            }
            bool? outline = (bool?)style["isOutlineStyle"];
            if (outline.HasValue)
            {
                font.Outline = outline.Value;
                font.Flags |= FontProperties.Outline;
            }
            bool? shadow = (bool?)style["isShadowStyle"];
            if (shadow.HasValue)
            {
                font.Shadow = shadow.Value;
                font.Flags |= FontProperties.Shadow;
            }
            return font;
        }
    }
}
