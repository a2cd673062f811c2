using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    // The sheet data walk of the worksheet reader (WorkbookReader.ReadSheetData): element
    // boundaries with their depth, attributes read char by char from the shared buffer, and an
    // element's text read without losing the end boundary that follows it.
    public class CellReaderTests
    {
        [Fact]
        public void WalksBoundariesAttributesAndTextOfSheetData()
        {
            const string xml = "<x:worksheet xmlns:x=\"urn:s\"><x:sheetData><x:row r=\"5\"><x:c r=\"C5\" t=\"s\"><x:v> 7 </x:v></x:c>"
                + "<x:c r=\"D5\"><x:is><x:t xml:space=\"preserve\"> a </x:t></x:is></x:c><x:c r=\"E5\"><x:v/></x:c></x:row></x:sheetData></x:worksheet>";
            var seen = new List<string>();
            using (var reader = new CellReader(new StringReader(xml)))
            {
                while (reader.NextBoundary())
                {
                    string item = reader.kpe + ":" + reader.u + "@" + reader.kpf;
                    while (reader.NextAttribute())
                    {
                        item += " " + new string(reader.kpd, reader.kpi, reader.kpj) + "=" + new string(reader.kpd, reader.kpk, reader.kpl - reader.kpk);
                        if (reader.kpj == 1 && reader.kpd[reader.kpi] == 'r' && reader.u == "x:row")
                        {
                            Assert.Equal(5, reader.GetAttributeInt());
                        }
                    }
                    // The element's own name stays readable after its attributes.
                    Assert.Equal(reader.u[0], reader.kpd[reader.kpg]);
                    if (reader.kpe == ElementBoundary.Start && reader.u == "x:v" && reader.x)
                    {
                        item += " =" + reader.GetTextInt();
                    }
                    if (reader.kpe == ElementBoundary.Start && reader.u == "x:t")
                    {
                        item += " ='" + reader.GetText(true) + "'";
                    }
                    seen.Add(item);
                }
            }
            Assert.Equal(new[]
            {
                "Start:x:worksheet@0 xmlns:x=urn:s", "Start:x:sheetData@1", "Start:x:row@2 r=5",
                "Start:x:c@3 r=C5 t=s", "Start:x:v@4 =7", "End:x:v@4", "End:x:c@3",
                "Start:x:c@3 r=D5", "Start:x:is@4", "Start:x:t@5 xml:space=preserve =' a '", "End:x:t@5", "End:x:is@4", "End:x:c@3",
                "Start:x:c@3 r=E5", "StartEnd:x:v@4", "End:x:c@3", "End:x:row@2", "End:x:sheetData@1", "End:x:worksheet@0",
            }, seen);
        }

        // A range's end is checked on a row's or cell's own number (its r), not on the count of
        // elements before it: the sparse row 100 and cell Z1 lie past a range of two rows and
        // columns and are not loaded.
        [Fact]
        public void SheetDataStopsAtTheRangeEndByTheRowAndCellNumbers()
        {
            const string xml = "<worksheet><sheetData><row r=\"1\"><c r=\"A1\"><v>1</v></c><c r=\"Z1\"><v>2</v></c></row>"
                + "<row r=\"100\"><c r=\"A100\"><v>3</v></c></row></sheetData></worksheet>";
            var book = new Workbook();
            var sheet = (WorksheetImpl)book.Worksheets[0];
            using (var reader = new CellReader(new StringReader(xml)))
            {
                while (reader.NextBoundary() && reader.u != "sheetData")
                {
                }
                WorkbookReader.ReadSheetData((Worksheet2)sheet.SheetDataAccess, (SpreadsheetDocument)book.Model, reader, new CellRange5(0, 0, 2, 2));
            }
            Assert.Equal(1d, sheet.Range["A1"].Value);
            Assert.Null(sheet.Range["Z1"].Value);
            Assert.Null(sheet.Range["A100"].Value);
        }
    }
}
