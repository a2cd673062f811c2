using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the markup of an element kept in a JSON sheet part (ReadChoices: the "c_" value the reader
    /// stands on, the children of the AlternateContent element).
    /// </summary>
    internal static class ControlMarkupReader
    {
        public static List<AlternateContentChoice> ReadChoices(JsonReader2 reader, ReaderContext context)
        {
            MarkupElement holder = new MarkupElement(null);
            MarkupElement.AddChildren(holder, JToken.ReadFrom(reader));
            return holder.Elements(element => new AlternateContentChoice(element));
        }
    }
}
