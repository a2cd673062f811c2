// The sheet reader's name for what notes the properties it does not know.
global using UnknownPropertyCollector = GrapeCity.Documents.Excel.AutoIo.ReaderContext;

using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// What the generated JSON readers report to while they read a part: a property a type does not
    /// know and a token of the wrong shape are recoverable (they are logged and noted, and their
    /// value is skipped, so the next Read lands on the following property or item); a stream that
    /// ends or stands at an unexpected position is not (the reader throws the exception made here).
    /// Each version of the readers calls the same things by other names (EOFError / azk /
    /// CreateReadException, UnexpectedTokenError / azj / ReportUnexpectedToken,
    /// UnknownPropertyWarning / azl / HandleUnknownProperty).
    /// </summary>
    internal class ReaderContext
    {
        /// <summary>
        /// The shape a reader expected where it found another. The letters and the long names are
        /// the versions' names for the same four shapes.
        /// </summary>
        internal enum ExpectedToken
        {
            Object,
            Sequence,
            ArrayItem,
            Primitive,
            StartObject = Object,
            StartArray = Sequence,
            IntegerValue = Primitive,
            a = Object,
            b = Sequence,
            c = ArrayItem,
            d = Primitive,
        }

        private static readonly ILogger logger = AppLogger.CreateLogger<ReaderContext>();

        private readonly List<string> warnings = new List<string>();

        private readonly List<string> errors = new List<string>();

        /// <summary>
        /// The unknown properties met, as "type.property (path)".
        /// </summary>
        public IReadOnlyList<string> Warnings => warnings;

        /// <summary>
        /// The tokens of the wrong shape met, as "type: expected X, found Y (path)".
        /// </summary>
        public IReadOnlyList<string> Errors => errors;

        public Exception CreateReadException(string message)
        {
            return new JsonReaderException(message);
        }

        public Exception EOFError(string message) => CreateReadException(message);

        public Exception azk(string message) => CreateReadException(message);

        public void HandleUnknownProperty(string typeName, string propertyName, JsonReader reader)
        {
            string text = typeName + "." + propertyName + " (" + reader.Path + ")";
            warnings.Add(text);
            logger.LogWarning("Unknown property {Property} skipped.", text);
            SkipValue(reader);
        }

        public void Collect(string typeName, string propertyName, JsonReader reader) => HandleUnknownProperty(typeName, propertyName, reader);

        public void UnknownPropertyWarning(string typeName, string propertyName, JsonReader reader) => HandleUnknownProperty(typeName, propertyName, reader);

        public void azl(string typeName, string propertyName, JsonReader reader) => HandleUnknownProperty(typeName, propertyName, reader);

        public void ReportUnexpectedToken(string typeName, ExpectedToken expected, JsonReader reader)
        {
            ReportUnexpectedToken(typeName, expected.ToString(), reader);
        }

        /// <summary>
        /// The expected shape given as text: the name of the property whose value it was.
        /// </summary>
        public void ReportUnexpectedToken(string typeName, string expected, JsonReader reader)
        {
            string text = typeName + ": expected " + expected + ", found " + reader.TokenType.ToString() + " (" + reader.Path + ")";
            errors.Add(text);
            logger.LogWarning("Unexpected token skipped: {Token}.", text);
            SkipValue(reader);
        }

        public void UnexpectedTokenError(string typeName, ExpectedToken expected, JsonReader reader) => ReportUnexpectedToken(typeName, expected, reader);

        public void UnexpectedTokenError(string typeName, string expected, JsonReader reader) => ReportUnexpectedToken(typeName, expected, reader);

        public void azj(string typeName, ExpectedToken expected, JsonReader reader) => ReportUnexpectedToken(typeName, expected, reader);

        public void azj(string typeName, string expected, JsonReader reader) => ReportUnexpectedToken(typeName, expected, reader);

        /// <summary>
        /// Skips the value the reader stands on or, on a property name, that property's value; the
        /// reader ends on the value's last token.
        /// </summary>
        private static void SkipValue(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.PropertyName)
            {
                reader.Read();
            }
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray || reader.TokenType == JsonToken.StartConstructor)
            {
                reader.Skip();
            }
        }
    }
}
