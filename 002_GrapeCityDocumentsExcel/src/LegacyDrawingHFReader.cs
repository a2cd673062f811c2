/*
 * Reads a legacyDrawingHF reference: each r:id attribute value is appended to
 * worksheet.HiddenNames2, and no other attribute is read.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class LegacyDrawingHFReader : SheetPartBase
    {
        private readonly Worksheet worksheet;

        public LegacyDrawingHFReader(Worksheet worksheet)
            : base()
        {
            this.worksheet = worksheet;
            base.b = "legacyDrawingHF";
            c = 2;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = (reader.aao() as string).Equals("r:id");
            if (mIsTheme)
            {
                this.worksheet.HiddenNames2.Add(reader.aam());
            }
        }
    }
}
