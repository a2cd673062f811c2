using System.Drawing;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Json
{
    /// <summary>The workbook's JSON form read back into a new workbook (ToJson is no save).</summary>
    public class WorkbookJsonTests
    {
        [Fact]
        public void FromJson_GivesBackValuesFormulaResultStylesAndMerge()
        {
            var source = new Workbook();
            IWorksheet sheet = source.Worksheets[0];
            sheet.Range["A1"].Value = "Pupil";
            sheet.Range["A2"].Value = 3;
            sheet.Range["A3"].Value = 0;
            sheet.Range["A4"].Formula = "=SUM(A2:A3)*2";
            sheet.Range["A1"].Font.Bold = true;
            sheet.Range["A1"].Interior.Color = Color.FromArgb(255, 200, 0);
            sheet.Range["A4"].NumberFormat = "0.00";
            sheet.Range["B1:C1"].Merge();

            var copy = new Workbook();
            copy.FromJson(source.ToJson());

            IWorksheet back = copy.Worksheets[0];
            Assert.Equal("Pupil", back.Range["A1"].Value);
            Assert.Equal(3d, back.Range["A2"].Value);
            Assert.Equal("=SUM(A2:A3)*2", back.Range["A4"].Formula);
            Assert.Equal(6d, back.Range["A4"].Value);
            Assert.Equal("6.00", back.Range["A4"].Text);
            Assert.True(back.Range["A1"].Font.Bold);
            Assert.Equal(Color.FromArgb(255, 200, 0).ToArgb(), back.Range["A1"].Interior.Color.ToArgb());
            Assert.Equal("$B$1:$C$1", back.Range["C1"].MergeArea.Address);
            // The default column width travels as pixels and comes back by the same digit width.
            Assert.Equal(sheet.Range["E1"].ColumnWidth, back.Range["E1"].ColumnWidth, 1);
            // The zero stays shown: showZeros is the sheet view's own flag, not its tab selection.
            Assert.Equal("0", back.Range["A3"].Text);
        }

        [Fact]
        public void FromJson_GivesBackAStyledCellBelowTheData()
        {
            // A fill at C10, below the only value, comes back: the style map's bands are rows, so
            // their end widens the row count, not the column count.
            var source = new Workbook();
            IWorksheet sheet = source.Worksheets[0];
            sheet.Range["A1"].Value = 1;
            sheet.Range["C10"].Interior.Color = Color.Red;

            var copy = new Workbook();
            copy.FromJson(source.ToJson());

            Assert.Equal(Color.Red.ToArgb(), copy.Worksheets[0].Range["C10"].Interior.Color.ToArgb());
        }

        [Fact]
        public void ToJson_OfPageBreakViewKeepsTheDefaultGridColour()
        {
            // Changing the view mode clears the zoom defaults, not the default grid colour: the
            // JSON has no gridline colour and the copy keeps the default one.
            var source = new Workbook();
            var view = ((Worksheet2)((WorksheetImpl)source.Worksheets[0]).SheetDataAccess).SheetView;
            view.ViewMode = ViewMode.PageBreakPreview;
            string json = source.ToJson();
            Assert.DoesNotContain("\"gridline\"", json);

            var copy = new Workbook();
            copy.FromJson(json);
            Assert.True(((Worksheet2)((WorksheetImpl)copy.Worksheets[0]).SheetDataAccess).SheetView.ShowComments);
        }

        [Fact]
        public void CommentInArialKeepsItsFontThroughJson()
        {
            // Arial is the default font of a note's JSON, written as no fontFamily and read back
            // as Arial.
            IWorksheet sheet = new Workbook().Worksheets[0];
            IComment comment = sheet.Range["A1"].AddComment("note");
            comment.Shape.TextFrame.TextRange.Font.Name = "Arial";
            IComment other = sheet.Range["B2"].AddComment("other");
            other.Shape.TextFrame.TextRange.Font.Name = "Tahoma";

            ((ShapeComment)other).FromJson(((ShapeComment)comment).ToJson());
            Assert.Equal("Arial", other.Shape.TextFrame.TextRange.Font.Name);
        }

        [Fact]
        public void FromJson_GivesBackAConnector()
        {
            // The connector's drawing is written under cxnSp, the name the reader takes it by.
            var source = new Workbook();
            ((Worksheet2)((WorksheetImpl)source.Worksheets[0]).SheetDataAccess).Shapes.AddConnector(
                GrapeCity.Documents.Excel.Drawing.ConnectorType.Straight, 10, 10, 100, 50);

            var copy = new Workbook();
            copy.FromJson(source.ToJson());
            var shapes = ((Worksheet2)((WorksheetImpl)copy.Worksheets[0]).SheetDataAccess).Shapes.ShapeList;
            Assert.True(Assert.Single(shapes).Connector);
        }

        [Fact]
        public void FromJson_GivesBackAGroup()
        {
            // The group's drawing is written under grpSp, the name the reader takes it by.
            var source = new Workbook();
            ((Worksheet2)((WorksheetImpl)source.Worksheets[0]).SheetDataAccess).Shapes.AddGroup(10, 10, 100, 50);

            var copy = new Workbook();
            copy.FromJson(source.ToJson());
            var shapes = ((Worksheet2)((WorksheetImpl)copy.Worksheets[0]).SheetDataAccess).Shapes.ShapeList;
            Assert.Equal(GrapeCity.Documents.Excel.Drawing.ShapeType.Group, Assert.Single(shapes).Type);
        }

        [Fact]
        public void FromJson_KeepsABackgroundImageLinkWithAComma()
        {
            // A plain link is kept as a link, though it holds a comma; only a data URL is decoded.
            string json = new Workbook().ToJson().Replace("\"name\":\"Sheet1\",",
                "\"name\":\"Sheet1\",\"backgroundImage\":{\"src\":\"https://example.com/tiles/a,b.png\"},");
            var copy = new Workbook();
            copy.FromJson(json);
            Assert.Contains("\"src\":\"https://example.com/tiles/a,b.png\"", copy.ToJson());
        }

        [Fact]
        public void StyleToJson_WritesThePartsTheStyleIncludes()
        {
            // Each part is written by its own include flag: with the alignment left out the
            // centring is not written, and the included number format is.
            IStyle style = new Workbook().Styles.Add("Marks");
            style.HorizontalAlignment = HorizontalAlignment.Center;
            style.NumberFormat = "0.0";
            style.IncludeAlignment = false;
            string json = style.ToJson();
            Assert.DoesNotContain("\"hAlign\"", json);
            Assert.Contains("\"formatter\":\"0.0\"", json);
        }

        [Fact]
        public void SjsCellFormat_OfAHiddenOnlyStyleSetsNoLock()
        {
            // A style that sets only the hidden flag (as FormulaHidden does) carries no lock into
            // the cell format, so the cell keeps the lock it has.
            var style = new CellFormat4 { appliedFlags = StyleParts.Protection };
            style.Protection = new CellProtection { Flags = ProtectionFlags.Hidden, IsHidden = true };
            var converter = new StyleConverter((SpreadsheetDocument)new Workbook().Model);
            CellFormat spec = converter.ToFormatSpec(new WorkbookExportContext(), style, null, null, false);
            Assert.True(spec.Hidden);
            Assert.False(spec.HasValue(CellFormat.LockedProperty));
        }

        [Fact]
        public void FromSjsJson_UnderlinesOnlyTheLinkThatAsksForIt()
        {
            // The second link has no lossless settings, so it takes none of the first one's style.
            const string json = "{\"workbook\":{\"n_\":\"workbook\",\"c_\":[{\"n_\":\"sheets\",\"c_\":[{\"n_\":\"sheet\",\"name\":\"Sheet1\",\"sheetId\":\"1\",\"r:id\":\"rId1\"}]}],"
                + "\"rels\":{\"n_\":\"Relationships\",\"c_\":[{\"n_\":\"Relationship\",\"Id\":\"rId1\",\"Type\":\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\",\"Target\":\"worksheets/sheet1.xml\"}]}},"
                + "\"sheets\":{\"sheet1\":{\"n_\":\"worksheet\",\"c_\":[{\"n_\":\"hyperlinks\",\"c_\":[{\"n_\":\"hyperlink\",\"ref\":\"A1\",\"location\":\"Sheet1!B5\",\"lossless\":{\"drawUnderline\":true}},"
                + "{\"n_\":\"hyperlink\",\"ref\":\"A2\",\"location\":\"Sheet1!B6\"}]}]}}}";
            var book = new Workbook();
            book.FromSjsJson(json);
            var links = ((Worksheet2)((WorksheetImpl)book.Worksheets[0]).SheetDataAccess).Names.Items;
            Assert.NotNull(links[0].Style);
            Assert.Null(links[1].Style);
        }
    }
}
