/*
 * Reads a legacyDrawing reference: each r:id attribute value is appended to worksheet.HiddenNames,
 * while LegacyDrawingHFReader uses HiddenNames2 for the same attribute.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class LegacyDrawingReader : SheetPartBase
    {
        private readonly Worksheet worksheet;

        public LegacyDrawingReader(Worksheet worksheet)
            : base()
        {
            this.worksheet = worksheet;
            base.b = "legacyDrawing";
            c = 2;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = (reader.aao() as string).Equals("r:id");
            if (mIsTheme)
            {
                this.worksheet.HiddenNames.Add(reader.aam());
            }
        }
    }
}
