using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a sheet part's picture element (the sheet's background picture): its relationship id
    /// (r:id) goes to LoadOptions.BackgroundPictureIds for the sheet, where the package reader
    /// finds the picture part it names once the sheets are read.
    /// </summary>
    internal class SheetBackgroundReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        public SheetBackgroundReader(Worksheet2 sheet)
        {
            this.worksheet = sheet;
            this.b = "picture";
            this.c = 2;
        }

        public override void ReadAttribute(JsonReader jsonReader)
        {
            if (jsonReader.aao() as string != "r:id")
            {
                return;
            }
            string id = jsonReader.aam();
            if (!string.IsNullOrEmpty(id) && this.Context != null)
            {
                this.Context.BackgroundPictureIds[this.worksheet] = id;
            }
        }
    }
}
