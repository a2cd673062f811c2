/*
 * Scans a JSON stream for a "defaultStyle" property at depth two, parses it into the context's
 * default style and stops reading there.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class DefaultStyleReader : SheetPartBase
    {
        public override void Read(System.IO.Stream a)
        {
            using (var reader = new JsonStreamReader(new System.IO.StreamReader(a)))
            {
                while (reader.Read())
                {
                    if (reader.Depth == 2 && reader.TokenType == JsonTokenKind.PropertyName && object.Equals(reader.Value, "defaultStyle"))
                    {
                        base.Context.DefaultStyle = DefaultStyleParser.Parse(reader, default(CellRange?), null);
                        // Stops at the first match; a stream without one leaves DefaultStyle
                        // unchanged.
                        return;
                    }
                }
            }
        }
    }
}
