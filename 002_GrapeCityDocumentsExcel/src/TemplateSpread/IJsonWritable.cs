/*
 * Writes itself as JSON to a Utf8JsonWriter passed by reference.
 */
using System.Text.Json;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal interface IJsonWritable
    {
        void WriteJson(ref Utf8JsonWriter writer);
    }
}
