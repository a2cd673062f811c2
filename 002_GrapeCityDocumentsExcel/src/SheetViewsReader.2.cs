/*
 * Container for sheet view records. Reset empties sheet.Columns2.Items, and the child
 * SheetViewReader, given the load options, adds each view back in its own Apply.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// sheetView の親になる配列
    /// </summary>
    internal class SheetViewsReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        public SheetViewsReader(Worksheet2 sheet, LoadOptions options)
        {
            this.sheet = sheet;
            b = "sheetViews";
            f.Add(new SheetViewReader(sheet) { a = options });
            c = 2;
        }

        public override void Reset()
        {
            sheet.Columns2.Items.Clear();
        }
    }
}
