using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// Reads the style JSON objects back as StyleJsonSerializer writes them: a cell's formatter is
    /// either its format code (a string) or an object with the culture and type of a custom
    /// formatter, whose other keys are kept as they are.
    /// </summary>
    internal static class StyleJsonReader
    {
        /// <summary>
        /// Reads the formatter the reader stands on (or, on a fresh reader, the first value); null
        /// for a JSON null, and for any other kind of value after reporting it to the context.
        /// </summary>
        public static CellFormatWrapper ReadCellFormatWrapper(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                case JsonToken.String:
                    return new CellFormatWrapper { c = (string)reader.Value };
                case JsonToken.StartObject:
                    return new CellFormatWrapper { d = ReadCellFormatDetails(reader) };
                default:
                    context.ReportUnexpectedToken("CellFormatWrapper", ReaderContext.ExpectedToken.Object, reader);
                    reader.Skip();
                    return null;
            }
        }

        private static CellFormatDetails ReadCellFormatDetails(JsonReader reader)
        {
            CellFormatDetails details = new CellFormatDetails();
            JObject others = null;
            int depth = reader.Depth;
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
                if (!reader.Read())
                {
                    break;
                }
                switch (name)
                {
                    case "customerCultureName":
                        details.CustomerCultureName = TextOf(reader);
                        break;
                    case "cultureName":
                        details.CultureName = TextOf(reader);
                        break;
                    case "typeName":
                        details.TypeName = TextOf(reader);
                        break;
                    case "formatCached":
                        details.FormatCached = TextOf(reader);
                        break;
                    default:
                        if (others == null)
                        {
                            others = new JObject();
                        }
                        others[name] = JToken.ReadFrom(reader);
                        break;
                }
            }
            details.adc = others;
            return details;
        }

        /// <summary>A scalar value as text (null for null); an object or array is passed over.</summary>
        private static string TextOf(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                reader.Skip();
                return null;
            }
            return reader.Value == null ? null : Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
