/*
 * Produces the calculation error named by the text SerializerFactory captured from an error
 * property; the JSON handed to Deserialize is not read.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class ErrorSerializer : IJsonSerializer
    {
        private readonly string errorText;

        public ErrorSerializer(string errorText)
        {
            this.errorText = errorText;
        }

        public object Deserialize(string json)
        {
            // The success flag of TryParseErrorText is ignored, so an unrecognised text returns
            // whatever the out parameter holds.
            CalcErrors.TryParseErrorText(this.errorText, out var error);
            return error;
        }

        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
