using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The style writers of StyleConverter3 (they write to a JsonWriter2) handed a part writer's
    /// JsonWriterBase: each call is passed on to the part's writer, which keeps its own separators.
    /// </summary>
    internal sealed class JsonWriterBridge : JsonWriter2
    {
        private readonly JsonWriterBase target;

        public JsonWriterBridge(JsonWriterBase target)
        {
            this.target = target;
        }

        public override void WriteString(string name) => target.WriteString(name);

        public override void WritePropertyName(string name)
        {
            target.WritePropertyName2(name);
            CurrentState = JsonWriteToken.StartWriteProperty;
        }

        public override void WriteEmptyProperty()
        {
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(string value)
        {
            target.WriteString(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(int value)
        {
            target.WriteInt(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(double value)
        {
            target.WriteDouble(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(bool value)
        {
            target.WriteBool(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        /// <summary>Numbers, texts and flags go out as such, null as null, anything else as its invariant text.</summary>
        public override void WriteValue(object value)
        {
            switch (value)
            {
                case null:
                    target.WriteNull2();
                    break;
                case string text:
                    target.WriteString(text);
                    break;
                case int number:
                    target.WriteInt(number);
                    break;
                case long number:
                    target.WriteLong(number);
                    break;
                case double number:
                    target.WriteDouble(number);
                    break;
                case bool flag:
                    target.WriteBool(flag);
                    break;
                default:
                    target.WriteRawValue2(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteRaw(object json) => target.WriteRawValue2(Convert.ToString(json, CultureInfo.InvariantCulture));

        public override void WriteStartObject()
        {
            target.BeginObject();
            CurrentState = JsonWriteToken.StartWriteObject;
        }

        public override void WriteEndObject()
        {
            target.EndObject();
            CurrentState = JsonWriteToken.EndWriteObject;
        }

        public override void WriteStartArray()
        {
            target.BeginArray();
            CurrentState = JsonWriteToken.StartWriteArray;
        }

        public override void WriteEndArray()
        {
            target.EndArray();
            CurrentState = JsonWriteToken.EndWriteArray;
        }

        public override void WriteArray(object[] value)
        {
            if (value == null)
            {
                return;
            }
            WriteStartArray();
            foreach (object item in value)
            {
                WriteValue(item);
            }
            WriteEndArray();
        }

        public override void WriteArray(string[] value) => target.WriteStringArray(value);

        public override void WriteArray(int[] value) => target.WriteIntArray(value);

        public override void WriteRawValue(string text) => target.WriteRawValue2(text);

        /// <summary>As JsonStreamWriter2 writes them: the UTF-8 text the bytes hold.</summary>
        public override void WriteRawValue(byte[] text) => target.WriteRawValue2(System.Text.Encoding.UTF8.GetString(text));

        public override void WriteRawValue(char[] valueArray) => target.WriteRawValue2(new string(valueArray));
    }

    /// <summary>
    /// The style parts of a cell style as the JSON sheet writer (SheetJsonReaders.cs WriteStyle) writes them to
    /// a part writer: WriteFont the font, WriteFill a gradient fill, WriteBorders the borders and WriteAlignment the alignment, through
    /// StyleConverter3's writers of the same parts.
    /// </summary>
    internal static class JsonStyleWriting
    {
        extension(JsonHelper)
        {
            public static void WriteFont(IWorkbookModel sheet, FontInfo2 font, JsonWriterBase writer, bool clear, bool baseFirst, FontInfo2 baseFont, bool isDgFont)
                => StyleConverter3.WriteFont(sheet, font, new JsonWriterBridge(writer), clear, baseFirst, baseFont, isDgFont);

            public static void WriteFill(SpreadsheetDocument document, SortFormat fill, JsonWriterBase writer)
                => StyleConverter3.WriteFill(document, fill, new JsonWriterBridge(writer));

            public static void WriteBorders(SpreadsheetDocument document, BorderCollection border, JsonWriterBase writer)
                => StyleConverter3.WriteBorderSection(document, border, new JsonWriterBridge(writer));

            public static void WriteAlignment(AlignmentInfo alignment, JsonWriterBase writer)
                => StyleConverter3.WriteAlignment(alignment, new JsonWriterBridge(writer));
        }
    }

    /// <summary>
    /// The part writers' value writers (ValueWriter, the alias of FormulaWriter) the other
    /// version's files call: WriteFont a font with all of StyleConverter3.WriteFont's options (the pivot
    /// part's styles, PivotCacheElements.cs), WriteValue a value kept as read (the workbook options' extra entries, WorkbookPartWriters.cs:
    /// a JSON object or array, a text, a number, a flag or null).
    /// </summary>
    internal static class JsonValueWriting
    {
        extension(FormulaWriter)
        {
            public static void WriteFont(IWorkbookModel sheet, FontInfo2 font, JsonWriterBase writer, bool clear, bool baseFirst, FontInfo2 baseFont, bool isDgFont, bool isDefineFont)
                => StyleConverter3.WriteFont(sheet, font, new JsonWriterBridge(writer), clear, baseFirst, baseFont, isDgFont, isDefineFont);

            public static void WriteValue(JsonWriterBase writer, object value)
            {
                switch (value)
                {
                    case Reader.JsonObject json:
                        writer.WriteRawValue2(json.ToString());
                        break;
                    case Reader.JsonArray array:
                        writer.BeginArray();
                        foreach (object item in array)
                        {
                            FormulaWriter.WriteValue(writer, item);
                        }
                        writer.EndArray();
                        break;
                    default:
                        new JsonWriterBridge(writer).WriteValue(value);
                        break;
                }
            }
        }
    }
}
