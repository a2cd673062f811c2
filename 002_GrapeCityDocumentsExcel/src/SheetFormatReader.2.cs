/*
 * Reads the sheet's default format attributes. Most values go straight to the Rows and Columns
 * models as they arrive. The default row height and the thick top and bottom flags are kept in
 * fields until Apply writes the row height. Reset seeds the height from Rows.DefaultRowHeight, so
 * a record without defaultRowHeight writes that value into Rows.RowHeight.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// アクティブシートの SheetFormatProperties プロパティを解析する。
    /// </summary>
    internal class SheetFormatReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;
        private double defaultRowHeight;

        private double heightFactor;
        private bool thickTop;

        private bool thickBottom;

        public SheetFormatReader(Worksheet2 sheet)
        {
            this.sheet = sheet;
            b = "sheetFormatPr";
            c = 2;
        }

        public override void Reset()
        {
            defaultRowHeight = sheet.Rows.DefaultRowHeight;
            heightFactor = 1.0;
            thickTop = false;
            thickBottom = false;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aah() as string)
            {
                case "defaultRowHeight":
                    {
                        double height = reader.aae();
                        defaultRowHeight = height;
                        break;
                    }
                case "customHeight":
                    // customHeight is stored in Rows.IsLocked.
                    sheet.Rows.IsLocked = reader.aac();
                    break;
                case "baseColWidth":
                    (sheet.Columns as RowModel).BaseHeight = reader.aae();
                    break;
                case "defaultColWidth":
                    {
                        double width = reader.aae();
                        sheet.Columns.RowHeight = width;
                        break;
                    }
                case "thickTop":
                    thickTop = reader.aac();
                    break;
                case "thickBottom":
                    thickBottom = reader.aac();
                    break;
                case "zeroHeight":
                    // zeroHeight is stored in Rows.IsDirty. SheetDataReader checks this flag after
                    // the last row to decide whether to adjust row visibility.
                    sheet.Rows.IsDirty = reader.aac();
                    break;
            }
        }

        /// <summary>
        /// Each thick flag adds 0.05 to the factor, so both together give 1.1. The row height
        /// written afterwards is defaultRowHeight.
        /// </summary>
        public override void Apply()
        {
            if (thickTop)
            {
                heightFactor += 0.05;
            }
            if (thickBottom)
            {
                heightFactor += 0.05;
            }
            sheet.Rows.RowHeight = defaultRowHeight;
        }
    }
}
