/*
 * Records the relationship id of a drawing element: ReadAttribute stores the value of the r:id
 * attribute in lastId and ignores every other attribute.
 */
using GrapeCity.Documents.Excel.Reader;
#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal class DrawingReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;
        private string lastId;

        public DrawingReader(Worksheet2 sheet, string lastId)
        {
            this.worksheet = sheet;
            this.lastId = lastId;
            this.b = "drawing";
            this.c = 2;
        }

        public override void ReadAttribute(JsonReader jsonReader)
        {
            if (!(jsonReader.aao() as string)!.Equals("r:id"))
                return;
            this.lastId = jsonReader.aam()!;
        }
    }
}
