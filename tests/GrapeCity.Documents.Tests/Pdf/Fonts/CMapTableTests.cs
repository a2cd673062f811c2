/*
 * Loads CMaps from text and checks four things: decoding string bytes into codes, turning codes
 * into text or CIDs, the reverse lookup, and predefined maps. It also checks that saving and
 * reloading a map keeps every mapping.
 */
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.CMap;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class CMapTableTests
    {
        const string ToUnicode = @"/CIDInit /ProcSet findresource begin
12 dict begin
begincmap
/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def
/CMapName /Adobe-Identity-UCS def
/CMapType 2 def
1 begincodespacerange
<0000> <FFFF>
endcodespacerange
2 beginbfchar
<0003> <0020>
<0011> <D835DC00>
endbfchar
2 beginbfrange
<0024> <0026> <0041>
<0030> <0031> [<0066006C> <00E9>]
endbfrange
endcmap
CMapName currentdict /CMap defineresource pop
end
end";

        static CMapTable Load(string text) => CMapTable.Load(new MemoryStream(Encoding.ASCII.GetBytes(text)));

        [Fact]
        public void ToUnicodeMapDecodesCodesOfAString()
        {
            var cmap = Load(ToUnicode);
            Assert.Equal("Adobe-Identity-UCS", cmap.CMapName.Value);
            Assert.Equal("UCS", cmap.CIDSystemInfo.GetString(PdfName.Std.Ordering, null));
            // Two-byte codes, as the code space range says: A, space, C, a ligature, e acute, a
            // character outside the basic plane.
            var s = new PdfString(new byte[] { 0, 0x24, 0, 3, 0, 0x26, 0, 0x30, 0, 0x31, 0, 0x11 });
            var sb = new StringBuilder();
            int index = 0;
            // Each call reads one code, of the length the code space allows, and moves index past
            // it. It returns false once the string is used up.
            while (cmap.CodeToUnicode(s, ref index, out uint code))
            {
                Assert.True(cmap.CodeToUnicode(code, out string text));
                sb.Append(text);
            }
            Assert.Equal(s.Bytes.Length, index);
            Assert.Equal("A Cfl\u00E9\U0001D400", sb.ToString());
            // 0x27 lies just past the 0x24..0x26 range, so it has no mapping.
            Assert.False(cmap.CodeToUnicode(0x0027u, out _));
            Assert.True(cmap.UnicodeToCode("B", out uint b, out int len));
            // B is one past A, so it comes from code 0x25, which is two bytes long.
            Assert.Equal((0x25u, 2), (b, len));
        }

        [Fact]
        public void CidRangesAndIdentityMaps()
        {
            var cmap = Load(@"/CMapName /Test def /WMode 1 def
2 begincodespacerange <00> <80> <8140> <FCFC> endcodespacerange
1 begincidrange <8140> <817E> 633 endcidrange
1 begincidchar <20> 1 endcidchar");
            Assert.True(cmap.Vertical);
            // One byte below 0x81, two bytes from it on.
            var s = new PdfString(new byte[] { 0x20, 0x81, 0x42 });
            int index = 0;
            Assert.True(cmap.CodeToUnicode(s, ref index, out uint c1));
            Assert.True(cmap.CodeToUnicode(s, ref index, out uint c2));
            Assert.True(cmap.CodeToCID(c1, out uint cid1));
            Assert.True(cmap.CodeToCID(c2, out uint cid2));
            // 0x20 maps to CID 1 through cidchar. 0x8142 is two past 0x8140, so its CID is 633 + 2
            // = 635.
            Assert.Equal((1u, 635u), (cid1, cid2));

            var identity = CMapTable.Get(PdfName.GetOrCreate("Identity-H"));
            Assert.True(identity.IsPredefined);
            Assert.False(identity.Vertical);
            index = 0;
            Assert.True(identity.CodeToUnicode(new PdfString(new byte[] { 1, 2 }), ref index, out uint code));
            Assert.True(identity.CodeToCID(code, out uint cid));
            // Identity-H reads two bytes as one code and uses that code as the CID, so the bytes 1
            // and 2 give 0x0102.
            Assert.Equal(0x0102u, cid);
            Assert.Null(CMapTable.Get(PdfName.GetOrCreate("UnknownCMap-H")));
        }

        [Fact]
        public void SavedMapReadsBackTheSame()
        {
            var cmap = Load(ToUnicode);
            var ms = new MemoryStream();
            cmap.Save(ms);
            ms.Position = 0;
            var again = CMapTable.Load(ms);
            // All four code-length tables must hold the same mappings in the original and the
            // reloaded map.
            for (int k = 0; k < 4; k++)
                Assert.True(cmap.Tables[k].SameMappings(again.Tables[k]));
            Assert.Equal("Adobe-Identity-UCS", again.CMapName.Value);
        }
    }
}
