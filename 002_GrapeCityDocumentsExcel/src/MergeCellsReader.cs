/*
 * Walks an array of objects and takes the ref of each one. Entire-row and entire-column ranges are
 * widened to the full xlsx grid, and each range is passed to worksheet.ClearCells. Keys other than
 * ref are ignored, and a ref repeated within one object is passed on each time.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the mergeCells array and merges each listed range.
    /// </summary>
    internal class MergeCellsReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        public MergeCellsReader(Worksheet2 worksheet)
            : base()
        {
            this.worksheet = worksheet;
            base.b = "mergeCells";
            c = 2;
        }

        public override void ReadArray(JsonReader reader)
        {
            // num is aah at the start of the array: an EndArray with that aah ends the array, and
            // an EndObject with aah num + 1 ends one entry.
            int num = reader.aah();
            while (reader.aai())
            {
                bool mIsTheme = reader.aaq() == JsonTokenType.EndArray && num == reader.aah();
                if (mIsTheme)
                {
                    break;
                }
                // Tokens other than StartObject are skipped.
                bool mIsTheme1 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme1)
                {
                    while (reader.aai())
                    {
                        bool mIsTheme2 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num + 1;
                        if (mIsTheme2)
                        {
                            break;
                        }
                        bool mIsTheme3 = reader.aaq() == JsonTokenType.PropertyName;
                        if (mIsTheme3)
                        {
                            string str = reader.aao() as string;
                            string str1 = str;
                            if (str1 == "ref")
                            {
                                CellRange5 osRow = CellRange5.Parse(reader.aam());
                                bool mIsTheme4 = osRow.IsEntireRow;
                                if (mIsTheme4)
                                {
                                    // 16384 is the xlsx column count, so an entire-row range spans
                                    // every column.
                                    osRow.ColumnCount = 16384;
                                }
                                bool mIsTheme5 = osRow.IsEntireColumn;
                                if (mIsTheme5)
                                {
                                    // 1048576 is the xlsx row count, so an entire-column range
                                    // spans every row; a range flagged both ways gets both counts.
                                    osRow.RowCount = 1048576;
                                }
                                // ClearCells adds the range to the sheet's merged ranges (ChartObjects.AddRange2).
                                this.worksheet.ClearCells(osRow);
                            }
                        }
                    }
                }
            }
        }
    }
}
