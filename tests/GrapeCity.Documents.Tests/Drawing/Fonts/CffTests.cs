/*
 * Builds a two-glyph CFF font byte by byte. It checks that CffTable parses the font name and
 * charstrings, and runs a local subroutine when it computes extents and outlines. It also checks
 * that FontWriter can write the font whole, or as a subset that keeps the glyph positions.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Fonts
{
    public class CffTests
    {
        /// <summary>
        /// Builds an INDEX with a two-byte count, offset size 1 and offsets starting at 1; Index()
        /// with no items gives 0, 0, 1, 1. With one-byte offsets, the items together must stay
        /// under 255 bytes.
        /// </summary>
        static byte[] Index(params byte[][] items)
        {
            var r = new List<byte> { (byte)(items.Length >> 8), (byte)items.Length, 1 };
            int o = 1;
            r.Add((byte)o);
            foreach (var it in items) { o += it.Length; r.Add((byte)o); }
            foreach (var it in items) r.AddRange(it);
            return r.ToArray();
        }

        /// <summary>
        /// Operator 29 followed by a 32-bit big-endian integer always takes five bytes, so an
        /// offset can be written before its value is known without changing any length.
        /// </summary>
        static byte[] Int5(int v) => new byte[] { 29, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>A CFF font of two glyphs: .notdef (empty) and a 100-unit square drawn with a local subroutine.</summary>
        static byte[] BuildCff()
        {
            byte[] notdef = { 14 };                                   // endchar
            // width 500; 100 100 rmoveto; callsubr 0 (bias 107: push -107); endchar
            byte[] square = { 139 + 0, 139 + 100, 139 + 100, 21, 139 - 107, 10, 14 };
            byte[] subr = { 139 + 100, 139, 5, 139, 139 + 100, 5, 139 - 100, 139, 5, 11 }; // 3 rlinetos, return
            // With the placeholder, the private dict is six bytes. That size then replaces the
            // zero, so the Subrs offset, counted from the dict's start, points just past the dict,
            // where the subroutine INDEX is appended.
            var privateDict = new List<byte>(Int5(0)); privateDict.Add(19);   // Subrs offset, patched below
            int privSize = privateDict.Count;
            privateDict.RemoveRange(0, 5); privateDict.InsertRange(0, Int5(privSize));
            byte[] header = { 1, 0, 4, 1 };
            byte[] names = Index(System.Text.Encoding.ASCII.GetBytes("TestCFF"));
            byte[] strings = Index();
            byte[] gsubrs = Index();
            // Top DICT with fixed-size offsets: CharStrings (17) and Private (18).
            int topLen = Index(new byte[5 + 1 + 5 + 5 + 1]).Length;
            // The Top DICT is 17 bytes, so its INDEX takes 2 + 1 + 2 + 17 = 22. The names INDEX
            // for "TestCFF" is 12 bytes and the two empty INDEXes take 4 each, so charstrings
            // start at 4 + 12 + 22 + 4 + 4 = 46.
            int charStringsAt = header.Length + names.Length + topLen + strings.Length + gsubrs.Length;
            byte[] charStrings = Index(notdef, square);
            int privateAt = charStringsAt + charStrings.Length;
            var top = new List<byte>(); top.AddRange(Int5(charStringsAt)); top.Add(17);
            top.AddRange(Int5(privSize)); top.AddRange(Int5(privateAt)); top.Add(18);
            var all = new List<byte>();
            all.AddRange(header); all.AddRange(names); all.AddRange(Index(top.ToArray())); all.AddRange(strings); all.AddRange(gsubrs);
            // The order must match the offsets computed above: charstrings, then the private dict,
            // then the local subroutines right after it.
            all.AddRange(charStrings); all.AddRange(privateDict); all.AddRange(Index(subr));
            return all.ToArray();
        }

        static unsafe CffTable Load(byte[] data)
        {
            // The array is pinned only for the constructor call.
            fixed (byte* p = data)
                return new CffTable(p);
        }

        [Fact]
        public void CharstringsWithSubroutinesDecodeAndSurviveSubsetting()
        {
            var cff = Load(BuildCff());
            Assert.Equal("TestCFF", cff.FontName);
            Assert.Equal(2, cff.CharStrings.Length);
            var square = cff.CharStrings[1];
            square.CalcExtents(cff);
            // The move reaches (100, 100), and the subroutine's lines go to (200, 100), (200, 200)
            // and (100, 200), giving XMin 100 and YMax 200.
            Assert.Equal(100f, square.XMin);
            Assert.Equal(200f, square.YMax);
            Assert.Equal(4, square.ParseSafe(cff).Length);  // move and three lines from the subroutine
            // The Top DICT holds no font matrix entry, and the test expects 1/1000 em per unit.
            Assert.Equal(0.001f, cff.CharSpaceToEmX);

            // Written whole, the font reads back the same; a subset without glyph 1 keeps the glyph
            // count, with an empty program for it.
            var again = Load(new FontWriter().WholeCffToArray(cff));
            Assert.Equal(4, again.CharStrings[1].ParseSafe(again).Length);
            var writer = new FontWriter();
            // Only glyph 0 is kept.
            cff.WriteFont(writer, new HashSet<ushort> { 0 });
            var subset = Load(writer.ReadBytes(0, writer.Length));
            Assert.Equal(2, subset.CharStrings.Length);
            Assert.Empty(subset.CharStrings[1].ParseSafe(subset));
        }
    }
}
