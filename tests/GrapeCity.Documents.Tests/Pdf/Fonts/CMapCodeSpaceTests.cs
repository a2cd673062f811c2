/*
 * Checks how code space ranges are built from a sorted list of codes and from the mappings of a
 * loaded table.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Text.CMap;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class CMapCodeSpaceTests
    {
        [Fact]
        public void CodeSpaceRangesSplitWhereTheHighBytesChange()
        {
            // Codes are grouped by their high byte. 0x0003 to 0x00FF share 0x00, 0x0100 and 0x0142
            // share 0x01, and 0x2000 stands alone. Each pair holds the first and last code of its
            // group in code and unicode.
            var ranges = CMapTable.CMapPair.FromSortedCodes(new List<uint> { 0x0003, 0x0011, 0x00FF, 0x0100, 0x0142, 0x2000 });
            Assert.Equal(3, ranges.Count);
            Assert.Equal((0x0003u, 0x00FFu), (ranges[0].code, ranges[0].unicode));
            Assert.Equal((0x0100u, 0x0142u), (ranges[1].code, ranges[1].unicode));
            Assert.Equal((0x2000u, 0x2000u), (ranges[2].code, ranges[2].unicode));
            Assert.Empty(CMapTable.CMapPair.FromSortedCodes(new List<uint>()));
        }

        [Fact]
        public void TableCodeSpaceCoversTextAndCidCodes()
        {
            const string text = "/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CMapName /T def\n" +
                "1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n1 beginbfchar\n<0105> <0041>\nendbfchar\n" +
                "1 begincidrange\n<0010> <0012> 7\nendcidrange\nendcmap\nend\nend";
            var cmap = CMapTable.Load(new MemoryStream(Encoding.ASCII.GetBytes(text)));
            // The bfchar code and the cidrange codes are all two bytes long, so they all land in
            // Tables[1]. Their high bytes differ, so 0x0010..0x0012 and 0x0105 form separate
            // ranges. Tables[0] holds no codes and returns null.
            var ranges = cmap.Tables[1].CodeSpaceRanges();
            Assert.Equal(2, ranges.Count);
            Assert.Equal((0x0010u, 0x0012u), (ranges[0].code, ranges[0].unicode));
            Assert.Equal((0x0105u, 0x0105u), (ranges[1].code, ranges[1].unicode));
            Assert.Null(cmap.Tables[0].CodeSpaceRanges());
        }
    }
}
