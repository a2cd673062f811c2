using System.IO;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    public class XlsxSaveTests
    {
        /// <summary>
        /// A built workbook saved as xlsx (one save) and opened again by the library: its number,
        /// text, a logical below more rows than the sheet has columns, two formulas (each its own text, not its neighbour's moved over) with their
        /// computed results, a bold font, a merged area, a column's width, a row's height and a picture (its drawing part, its media part named .png with a content type) come back.
        /// </summary>
        [Fact]
        public void SavedXlsxOpensAgainWithValuesFormulasStyleAndMerge()
        {
            Workbook book = new Workbook();
            IWorksheet sheet = book.Worksheets[0];
            sheet.Range["A1"].Value = 5;
            sheet.Range["A2"].Value = "text";
            sheet.Range["A3"].Formula = "=A1*2";
            sheet.Range["B3"].Formula = "=A1+1";
            sheet.Range["A1"].Font.Bold = true;
            sheet.Range["B1:C1"].Merge();
            sheet.Range["A6"].Value = true;
            sheet.Columns[1].ColumnWidth = 20;
            sheet.Rows[0].RowHeight = 30;
            MemoryStream png = new MemoryStream();
            new GrapeCity.Documents.Imaging.GcBitmap(24, 20, true).SaveAsPng(png);
            png.Position = 0;
            sheet.Shapes.AddPicture("logo", png, GrapeCity.Documents.Excel.Drawing.ImageType.PNG, 100, 70, 144, 120);
            MemoryStream stream = new MemoryStream();
            book.Save(stream, SaveFileFormat.Xlsx);

            stream.Position = 0;
            using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read, true))
            {
                Assert.NotNull(zip.GetEntry("xl/media/image1.png"));
                string types = new StreamReader(zip.GetEntry("[Content_Types].xml").Open()).ReadToEnd();
                Assert.Matches("Extension=\"png\" ContentType=\"image/png\"|PartName=\"/xl/media/image1.png\" ContentType=\"image/png\"", types);
            }
            stream.Position = 0;
            Workbook opened = new Workbook();
            opened.Open(stream, OpenFileFormat.Xlsx);
            IWorksheet back = opened.Worksheets[0];
            Assert.Equal(5d, back.Range["A1"].Value);
            Assert.Equal("text", back.Range["A2"].Value);
            Assert.Equal("=A1*2", back.Range["A3"].Formula);
            Assert.Equal(10d, back.Range["A3"].Value);
            Assert.Equal("=A1+1", back.Range["B3"].Formula);
            Assert.Equal(6d, back.Range["B3"].Value);
            Assert.True(back.Range["A1"].Font.Bold);
            Assert.True(back.Range["C1"].MergeCells);
            Assert.Equal(true, back.Range["A6"].Value);
            Assert.Equal(20d, back.Columns[1].ColumnWidth, 0);
            Assert.Equal(30d, back.Rows[0].RowHeight);
            Assert.Equal(1, back.Shapes.Count);
            GrapeCity.Documents.Excel.Drawing.IShape picture = back.Shapes[0];
            Assert.Equal("logo", picture.Name);
            Assert.Equal(100d, picture.Left, 2);
            Assert.Equal(70d, picture.Top, 2);
            Assert.Equal(144d, picture.Width, 2);
            Assert.Equal(120d, picture.Height, 2);
        }

        /// <summary>
        /// A file whose styles replace the palette (indexedColors, 64 entries) keeps all 64 when it
        /// is opened and saved again, the last one included.
        /// </summary>
        [Fact]
        public void SavedXlsxKeepsAllSixtyFourIndexedColors()
        {
            Workbook book = new Workbook();
            book.Worksheets[0].Range["A1"].Value = 1;
            MemoryStream stream = new MemoryStream();
            book.Save(stream, SaveFileFormat.Xlsx);
            using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Update, true))
            {
                var entry = zip.GetEntry("xl/styles.xml");
                string xml;
                using (var reader = new StreamReader(entry.Open()))
                {
                    xml = reader.ReadToEnd();
                }
                var colors = new System.Text.StringBuilder("<colors><indexedColors>");
                for (int i = 0; i < 64; i++)
                {
                    colors.Append($"<rgbColor rgb=\"FF0000{i:X2}\"/>");
                }
                colors.Append("</indexedColors></colors>");
                xml = xml.Insert(xml.IndexOf("<extLst"), colors.ToString());
                entry.Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("xl/styles.xml").Open()))
                {
                    writer.Write(xml);
                }
            }

            stream.Position = 0;
            Workbook opened = new Workbook();
            opened.Open(stream, OpenFileFormat.Xlsx);
            MemoryStream saved = new MemoryStream();
            opened.Save(saved, SaveFileFormat.Xlsx);
            saved.Position = 0;
            using (var zip = new System.IO.Compression.ZipArchive(saved, System.IO.Compression.ZipArchiveMode.Read))
            {
                string xml = new StreamReader(zip.GetEntry("xl/styles.xml").Open()).ReadToEnd();
                Assert.Equal(64, System.Text.RegularExpressions.Regex.Matches(xml, "<rgbColor ").Count);
                Assert.Contains("rgb=\"0000003F\"", xml);
            }
        }

        /// <summary>
        /// A pivot area on the data field (field -2) is saved with an ASCII minus sign under a
        /// culture whose own minus sign is another character (sv-SE writes U+2212).
        /// </summary>
        [Fact]
        public void PivotAreaOnTheDataFieldKeepsAnAsciiMinusUnderAnyCulture()
        {
            Workbook book = new Workbook();
            book.Worksheets[0].Range["A1:C3"].Value = new object[,] { { "a", "b", "c" }, { "x", 2, 3 }, { "y", 5, 6 } };
            var json = Newtonsoft.Json.Linq.JObject.Parse(book.ToJson());
            json["pivotCaches"] = Newtonsoft.Json.Linq.JObject.Parse("{\"0\":{\"cacheId\":0,\"sourceType\":\"worksheet\",\"sheet\":\"Sheet1\",\"ref\":\"A1:C3\",\"fields\":[{\"name\":\"a\"},{\"name\":\"b\"},{\"name\":\"c\"}]}}");
            json["sheets"]["Sheet1"]["pivotTables"] = Newtonsoft.Json.Linq.JArray.Parse("[{\"cacheId\":\"0\",\"name\":\"P\",\"ref\":\"E1:G4\",\"firstHeaderRow\":1,\"firstDataRow\":2,\"firstDataCol\":1,"
                + "\"fields\":[{\"axis\":\"axisRow\"},{\"dataField\":true},{\"dataField\":true}],\"rowFields\":[0],\"columnFields\":[-2],"
                + "\"dataFields\":[{\"fld\":1,\"name\":\"Sum of b\"},{\"fld\":2,\"name\":\"Sum of c\"}],\"chartFormats\":[{\"chart\":0,\"format\":0,\"pivotArea\":{\"field\":-2,\"type\":\"button\"}}]}]");
            Workbook pivot = new Workbook();
            pivot.FromJson(json.ToString());
            MemoryStream stream = new MemoryStream();
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("sv-SE");
            try
            {
                pivot.Save(stream, SaveFileFormat.Xlsx);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            stream.Position = 0;
            using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read))
            {
                string xml = new StreamReader(zip.GetEntry("xl/pivotTables/pivotTable1.xml").Open()).ReadToEnd();
                Assert.Contains("<pivotArea field=\"-2\"", xml);
            }
        }

        /// <summary>
        /// A connector drawn with its own geometry (no preset geometry in its shape properties)
        /// opens as a connector.
        /// </summary>
        [Fact]
        public void ConnectorWithoutPresetGeometryOpens()
        {
            Workbook book = new Workbook();
            ((Worksheet2)((WorksheetImpl)book.Worksheets[0]).SheetDataAccess).Shapes.AddConnector(
                GrapeCity.Documents.Excel.Drawing.ConnectorType.Straight, 10, 10, 100, 50);
            MemoryStream stream = new MemoryStream();
            book.Save(stream, SaveFileFormat.Xlsx);
            using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Update, true))
            {
                var entry = zip.GetEntry("xl/drawings/drawing1.xml");
                string xml;
                using (var reader = new StreamReader(entry.Open()))
                {
                    xml = reader.ReadToEnd();
                }
                string custom = System.Text.RegularExpressions.Regex.Replace(xml, "<a:prstGeom [^>]*?(/>|>.*?</a:prstGeom>)", "");
                Assert.NotEqual(xml, custom);
                entry.Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("xl/drawings/drawing1.xml").Open()))
                {
                    writer.Write(custom);
                }
            }

            stream.Position = 0;
            Workbook opened = new Workbook();
            opened.Open(stream, OpenFileFormat.Xlsx);
            var shapes = ((Worksheet2)((WorksheetImpl)opened.Worksheets[0]).SheetDataAccess).Shapes.ShapeList;
            Assert.True(Assert.Single(shapes).Connector);
        }

        /// <summary>
        /// Workbook.GetNames of a saved workbook lists its sheets and its visible defined names.
        /// </summary>
        [Fact]
        public void GetNamesListsVisibleDefinedNames()
        {
            Workbook book = new Workbook();
            book.Names.Add("Rate", "=Sheet1!$A$1");
            MemoryStream stream = new MemoryStream();
            book.Save(stream, SaveFileFormat.Xlsx);
            stream.Position = 0;
            string[] names = Workbook.GetNames(stream);
            Assert.Contains("Sheet1", names);
            Assert.Contains(names, name => name.EndsWith("Rate"));
        }

        /// <summary>
        /// The book an external link writes out keeps a name of the linked book that is scoped to
        /// one of its sheets, on that sheet.
        /// </summary>
        [Fact]
        public void ExternalBookKeepsItsSheetScopedName()
        {
            Workbook linked = new Workbook();
            linked.Worksheets[0].Range["A1"].Value = 5;
            ((WorksheetImpl)linked.Worksheets[0]).Names.Add("Local", "=Sheet1!$A$1");
            Worksheet2 sheet = (Worksheet2)((WorksheetImpl)linked.Worksheets[0]).SheetDataAccess;
            WorkbookBuilder builder = new WorkbookBuilder(null) { Workbook = (SpreadsheetDocument)sheet.Book };
            builder.NameRefs.Add(new NameRef { name = "Sheet1", path = "Local" });
            SpreadsheetDocument built = builder.Build();
            Assert.Equal("Sheet1!$A$1", built.Worksheets2["Sheet1"].Formulas.ex("Local")?.Text);
        }

        /// <summary>
        /// The built-in revision number is text: its Type is String, as its value is.
        /// </summary>
        [Fact]
        public void RevisionNumberPropertyIsText()
        {
            Workbook book = new Workbook();
            book.BuiltInDocumentProperties.RevisionNumber = "3";
            IDocumentProperty revision = book.BuiltInDocumentProperties["RevisionNumber"];
            Assert.Equal(PropertyType.String, revision.Type);
            Assert.Equal("3", revision.Value);
        }

        /// <summary>
        /// A custom property linked to a name on a sheet whose name needs quotes ('My Sheet'!$A$1)
        /// reads that cell.
        /// </summary>
        [Fact]
        public void LinkedPropertyReadsCellOnQuotedSheetName()
        {
            Workbook book = new Workbook();
            IWorksheet sheet = book.Worksheets[0];
            sheet.Name = "My Sheet";
            sheet.Range["A1"].Value = 42;
            book.Names.Add("Source", "='My Sheet'!$A$1");
            IDocumentProperty linked = book.CustomDocumentProperties.AddLinkToContent("Linked", "Source");
            Assert.Equal(42d, linked.Value);
        }

        /// <summary>
        /// A rich value whose property is a linked entity: the rich data written for the save holds
        /// the entity's own block too, so the property reads back as the entity with its values.
        /// </summary>
        [Fact]
        public void RichValueKeepsTheLinkedEntityInItsProperty()
        {
            var entityType = new DescriptorDefinition("_linkedentity2core");
            foreach (string name in new[] { "%EntityServiceId", "_DisplayString", "%EntityId", "%EntityCulture", "_Icon", "Price" })
            {
                entityType.Properties.Add(new CustomProperty2 { d = name, e = name == "Price" ? RichDataKind.RealNumber : RichDataKind.String });
            }
            var entity = new RichValueRecord(entityType);
            entity.Values[entityType.Properties[0]] = "268435456";
            entity.Values[entityType.Properties[1]] = "Contoso";
            entity.Values[entityType.Properties[2]] = "XNAS:CTSO";
            entity.Values[entityType.Properties[3]] = "en-US";
            entity.Values[entityType.Properties[5]] = 12.5;
            var cardType = new DescriptorDefinition("_card");
            cardType.Properties.Add(new CustomProperty2 { d = "Company", e = RichDataKind.RichValue });
            var card = new RichValueRecord(cardType);
            card.Values[cardType.Properties[0]] = entity;

            var table = new RichValueTable();
            table.GetOrAddObject(card);
            int cardIndex = table.BuildRecords()[0];
            Assert.True(RichValueReader.Create(table).ResolveLinkedCell(cardIndex).TryGetProperty("Company", out _, out object company));
            Assert.True(((RichValueRecord)company).TryGetProperty("Price", out _, out object price));
            Assert.Equal(12.5, price);
        }
    }
}
