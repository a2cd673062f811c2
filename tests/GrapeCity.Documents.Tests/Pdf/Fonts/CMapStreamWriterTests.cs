/*
 * Writes a small ToUnicode map through CMapStreamWriter one call at a time: the header, the code
 * space, one bfchar block and the end. It then checks the text and loads it back with CMapTable to
 * confirm the mapping survives.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.CMap;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class CMapStreamWriterTests
    {
        [Fact]
        public void WrittenToUnicodeMapReadsBack()
        {
            var ms = new MemoryStream();
            var w = new CMapStreamWriter(ms);
            var info = new PdfDict();
            info.SetString(PdfName.Std.Registry, "Adobe");
            info.SetString(PdfName.Std.Ordering, "UCS");
            info.Set(PdfName.Std.Supplement, new PdfNumber(0));
            w.WriteCMapBody(PdfName.GetOrCreate("Adobe-Identity-UCS"), info, DictSyntaxType.Pdf, new PdfNumber(2), null);
            // The array has one slot per code length. Only index 1, the two-byte slot, gets a
            // range, and that range covers 0000 to FFFF.
            var ranges = new List<CMapTable.CMapPair>[4];
            ranges[1] = new List<CMapTable.CMapPair> { new CMapTable.CMapPair { code = 0, unicode = 0xFFFF } };
            w.WriteCodeMappings(ranges, 1);
            // The count written before the keyword matches the two mappings that follow.
            w.WriteCountAndKeyword(Encoding.ASCII.GetBytes("beginbfchar"), 2);
            var sb = new StringBuilder();
            // X4 writes each code as four hex digits, which matches the two-byte code space.
            w.WriteUnicodeMapping(3, "X4", " ", sb);
            w.WriteUnicodeMapping(0x24, "X4", "A", sb);
            w.WriteKeyword(Encoding.ASCII.GetBytes("endbfchar"));
            w.WriteEndCMap();
            w.Flush();

            var text = Encoding.ASCII.GetString(ms.ToArray());
            Assert.StartsWith("/CIDInit /ProcSet findresource begin", text);
            Assert.Matches(@"/CMapName\s*/Adobe-Identity-UCS def", text);
            Assert.Matches(@"/CMapType\s*2 def", text);
            Assert.EndsWith("end\r\nend\r\n", text);
            Assert.Contains("1 begincodespacerange", text);
            Assert.Contains("<0000> <FFFF>", text);
            ms.Position = 0;
            var cmap = CMapTable.Load(ms);
            Assert.Equal("Adobe-Identity-UCS", cmap.CMapName.Value);
            Assert.Equal("UCS", cmap.CIDSystemInfo.GetString(PdfName.Std.Ordering, null));
            // Code 0x24 was written with the target A, and the loaded map returns A for it.
            Assert.True(cmap.CodeToUnicode(0x24u, out string a));
            Assert.Equal("A", a);
        }
    }
}
