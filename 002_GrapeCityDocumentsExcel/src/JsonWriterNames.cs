// The workbook part writers' XmlPartWriter is the JSON writer of the workbook's parts under
// another version's name.
global using XmlPartWriter = GrapeCity.Documents.Excel.JsonWriter2;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The short names the workbook part writers call the JSON writer by: abm writes a property
    /// name, abf a property and its value, abd a value, abi a null value, abe a value given as
    /// JSON text, abl an array of values, abg/abh and abj/abk start and end an object and an
    /// array.
    /// </summary>
    internal static class JsonWriterNames
    {
        extension(JsonWriter2 writer)
        {
            public void abm(string name) => writer.WritePropertyName(name);

            public void abf(string name, string value) => writer.WriteProperty(name, value);

            public void abf(string name, int value) => writer.WriteProperty(name, value);

            public void abf(string name, double value) => writer.WriteProperty(name, value);

            public void abf(string name, bool value) => writer.WriteProperty(name, value);

            public void abf(string name, object value) => writer.WriteProperty(name, value);

            public void abd(string value) => writer.WriteValue(value);

            public void abd(int value) => writer.WriteValue(value);

            public void abd(double value) => writer.WriteValue(value);

            public void abd(bool value) => writer.WriteValue(value);

            public void abi() => writer.WriteValue((string)null);

            public void abe(object json) => writer.WriteValue(json);

            public void abl(object[] values) => writer.WriteArray(values);

            public void abl(string[] values) => writer.WriteArray(values);

            public void abl(int[] values) => writer.WriteArray(values);

            public void abg() => writer.WriteStartObject();

            public void abh() => writer.WriteEndObject();

            public void abj() => writer.WriteStartArray();

            public void abk() => writer.WriteEndArray();
        }
    }
}
