using System;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A JSON value the workbook's converters cannot turn into the type asked for (a null for a
    /// number or a pair, a token of the wrong kind): Newtonsoft's serialization error, with the
    /// reader's position added when one is given.
    /// </summary>
    internal class ConversionException : JsonSerializationException
    {
        public ConversionException(string message)
            : base(message)
        {
        }

        public ConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>The error at the reader's place: its path, and its line and position when the reader knows them.</summary>
        public static ConversionException Create(JsonReader reader, string message)
        {
            string text = message;
            if (reader != null)
            {
                text = text + " Path '" + reader.Path + "'";
                IJsonLineInfo lineInfo = reader as IJsonLineInfo;
                if (lineInfo != null && lineInfo.HasLineInfo())
                {
                    text = text + ", line " + lineInfo.LineNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + ", position " + lineInfo.LinePosition.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                text += ".";
            }
            return new ConversionException(text);
        }
    }
}
