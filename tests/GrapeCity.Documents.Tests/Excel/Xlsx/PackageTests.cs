using System;
using System.IO;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    // The zip package the xlsx readers open (Workbook.Open goes through IPackageOpener): parts
    // written and read back by name, as the loaders ask for them.
    public class PackageTests
    {
        [Fact]
        public void PartsWrittenAreFoundByTheirNamesWhenRead()
        {
            var stream = new MemoryStream();
            IPackageOpener opener = new WorkbookPackage();
            using (IPackage package = opener.OpenPackage(stream, FileAccessMode.Create, true))
            {
                foreach (var name in new[] { "[Content_Types].xml", "xl/workbook.xml", "xl/sharedStrings.xml" })
                {
                    using (var s = package.OpenEntry(name).Open())
                    {
                        var bytes = Encoding.UTF8.GetBytes("<" + name.Length + "/>");
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            stream.Position = 0;
            using (IPackage package = opener.OpenPackage(stream))
            {
                Assert.Equal(new[] { "[Content_Types].xml", "xl/workbook.xml", "xl/sharedStrings.xml" }, package.GetEntries().Select(e => e.Name));
                // Part names are matched without regard to case and with or without a leading slash
                // (relationship targets are often absolute).
                var entry = package.GetEntry("/XL/Workbook.xml");
                Assert.NotNull(entry);
                Assert.Equal(package.GetEntry("xl/workbook.xml").Name, entry.Name);
                Assert.Null(package.GetEntry("xl/styles.xml"));
                // A part opens as often as it is asked for, each time from its start, and seeks.
                for (int i = 0; i < 2; i++)
                {
                    using (var s = entry.Open())
                    {
                        Assert.True(s.CanSeek);
                        Assert.Equal("<15/>", new StreamReader(s).ReadToEnd());
                    }
                }
                Assert.Equal(5, entry.Length);
            }
        }

        [Fact]
        public void AStreamThatIsNoZipIsRefused()
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("not a zip package at all"));
            Assert.Throws<ArgumentException>(() => new WorkbookPackage().OpenPackage(stream));
        }

        /// <summary>
        /// The feature property bags part as the writer makes it (no whitespace between elements,
        /// booleans as 1 or 0): every item of an array is read, and a boolean 1 reads as true.
        /// </summary>
        [Fact]
        public void FeatureBagsKeepEveryArrayItemAndReadBooleanDigits()
        {
            const string xml = "<FeaturePropertyBags xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag\">"
                + "<bag type=\"Checkbox\"/>"
                + "<bag type=\"XFControls\"><bagId k=\"CellControl\">0</bagId></bag>"
                + "<bag type=\"XFComplement\"><bagId k=\"XFControls\">1</bagId></bag>"
                + "<bag type=\"XFComplements\" extRef=\"XFComplementsMapperExtRef\"><a k=\"MappedFeaturePropertyBags\"><bagId>2</bagId><bagId>2</bagId><b>1</b></a></bag>"
                + "</FeaturePropertyBags>";
            var stream = new MemoryStream();
            IPackageOpener opener = new WorkbookPackage();
            using (IPackage package = opener.OpenPackage(stream, FileAccessMode.Create, true))
            {
                using (var s = package.OpenEntry(FeaturePropertyBagLoader.FeaturePropertyBagPath).Open())
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    s.Write(bytes, 0, bytes.Length);
                }
            }
            stream.Position = 0;
            var book = new SpreadsheetDocument(new FeatureFactory(), null);
            using (IPackage package = opener.OpenPackage(stream))
            {
                FeaturePropertyBagLoader.LoadFeaturePropertyBag(package, book);
            }
            ControlTypeMapper bags = book.Events.Settings.FeatureBags;
            Assert.Equal(4, bags.Nodes.Count);
            Assert.Equal(new[] { 2, 2 }, bags.IndexMap.Values);
            var array = Assert.IsType<ChildListValue>(Assert.Single(bags.Nodes[3].h));
            Assert.Equal(3, array.Items.Count);
            Assert.True(Assert.IsType<BoolValue>(array.Items[2]).Value);
        }
    }
}
