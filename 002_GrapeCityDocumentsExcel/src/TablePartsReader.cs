/*
 * Collects table relationship ids from the tableParts element. Every r:id property of each
 * tablePart child is appended to the sheetRels list supplied by the caller, which holds the same
 * list and so sees the ids in document order.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Reader;
#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal class TablePartsReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;
        private List<string> sheetRels;
        public TablePartsReader(Worksheet2 sheet, List<string> sheetRels)
        {
            this.worksheet = sheet;
            this.sheetRels = sheetRels;
            this.b = "tableParts";
            this.c = 2;
        }

        public override void ReadElements(JsonReader jsonReader)
        {
            foreach (object item in (jsonReader.aan() as ReaderList)!)
            {
                ReaderElement? element;
                if ((element = item as ReaderElement) != null && element.c == "tablePart")
                {
                    // Other properties of a tablePart are ignored, and an id seen twice is
                    // appended twice.
                    foreach (ReaderProperty property in element.e)
                    {
                        if (property.c == "r:id")
                            this.sheetRels.Add((property.d as string)!);
                    }
                }
            }
        }

    }
}
