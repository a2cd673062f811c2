using System.IO;
using System.Xml;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    // The worksheet reader hands a sheet part's elements to the JSON element readers in this form
    // (page setup, margins, header/footer, breaks, merges ...): names, attributes, text content,
    // and the sheetData child taken out to be read as cells.
    public class XmlElementFormTests
    {
        [Fact]
        public void SheetPartElementsTakeTheJsonElementForm()
        {
            const string xml = "<worksheet xmlns=\"urn:m\" xmlns:r=\"urn:r\"><sheetData><row r=\"1\"/></sheetData>"
                + "<pageMargins left=\"0.2\" right=\"0.2\"/><pageSetup paperSize=\"9\" r:id=\"rId1\"/>"
                + "<headerFooter differentFirst=\"1\">\n  <oddHeader>&amp;R&amp;G</oddHeader><oddFooter xml:space=\"preserve\"><![CDATA[&R&P]]> of &amp;N</oddFooter>\n</headerFooter></worksheet>";
            string taken = null;
            XmlElementForm form;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                form = XmlElementForm.Read(reader, child =>
                {
                    if (child.LocalName != "sheetData")
                    {
                        return false;
                    }
                    // Read up to the child's end, as the sheet data reader does.
                    int depth = child.Depth;
                    taken = child.LocalName;
                    while (!child.IsEmptyElement && child.Read() && !(child.NodeType == XmlNodeType.EndElement && child.Depth == depth))
                    {
                        if (child.NodeType == XmlNodeType.Element)
                        {
                            taken += "/" + child.LocalName;
                        }
                    }
                    return true;
                });
                Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
                Assert.Equal("worksheet", reader.LocalName);
            }
            Assert.Equal("sheetData/row", taken);
            Assert.Equal("{\"n_\":\"worksheet\",\"c_\":[{\"n_\":\"pageMargins\",\"left\":\"0.2\",\"right\":\"0.2\"},"
                + "{\"n_\":\"pageSetup\",\"paperSize\":\"9\",\"r:id\":\"rId1\"},"
                + "{\"n_\":\"headerFooter\",\"differentFirst\":\"1\",\"c_\":[{\"n_\":\"oddHeader\",\"c_\":\"&R&G\"},{\"n_\":\"oddFooter\",\"xml:space\":\"preserve\",\"c_\":[\"&R&P\",\" of &N\"]}]}]}",
                form.ToJson());
        }

        // A shape text's equation: a delimiter (m:d) keeps each of its delimited arguments, in order.
        [Fact]
        public void DelimiterKeepsEveryArgument()
        {
            const string xml = "<m:d xmlns:m=\"http://schemas.openxmlformats.org/officeDocument/2006/math\"><m:dPr/>"
                + "<m:e><m:r><m:t>a</m:t></m:r></m:e><m:e><m:r><m:t>b</m:t></m:r></m:e></m:d>";
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                var d = ChartXmlReader.ReadDelimiter(reader);
                Assert.Equal(new[] { "a", "b" }, d.Data.ConvertAll(e => e.Pattern.Outline.Text));
            }
        }

        // The cell metadata part: its metadata strings come before the cell metadata, as the
        // part's schema orders them.
        [Fact]
        public void MetadataStringsComeBeforeCellMetadata()
        {
            RichValueMetadata metadata = new RichValueMetadata();
            metadata.Parts.Add(new MetadataType { FormatCode = "XLMDX", FontId = 120000 });
            metadata.Styles = new StyleGroup();
            metadata.Styles.Items.Add(new GrapeCity.Documents.Excel.Core.Style.SharedStringItem { Value = "[Measures].[Sales]" });
            metadata.Links.Add(new RangeBounds { FirstIndex = 1, LastIndex = 0 });
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                MetadataXmlWriter.WriteMetadataContent(metadata, writer);
            }
            Assert.True(text.ToString().IndexOf("<metadataStrings") < text.ToString().IndexOf("<cellMetadata"), text.ToString());
        }
    }
}
