using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.TextMap;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.TextExtraction
{
    /// <summary>
    /// Text extraction of job 013 over a small PDF written here byte by byte (Helvetica, a
    /// standard font): the page text, the text map's hit test and the fragment between two hits.
    /// </summary>
    public class TextMapTests
    {
        // A Letter page; each entry draws one string at (x, y) in PDF user space (origin bottom left).
        private static byte[] MakePdf(params (float x, float y, string text)[] strings)
        {
            var content = new StringBuilder();
            foreach (var (x, y, text) in strings)
                content.Append($"BT /F1 12 Tf {x} {y} Td ({text}) Tj ET\n");
            string stream = content.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {stream.Length} >>\nstream\n{stream}endstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int o in offsets)
                pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static EldeRaDocument Load(byte[] pdf)
        {
            var doc = new EldeRaDocument();
            doc.Load(new MemoryStream(pdf));
            return doc;
        }

        [Fact]
        public void PageTextJoinsWordsAndKeepsContentOrder()
        {
            // Two pieces on one baseline with a word-sized gap make one line with a space; a
            // paragraph far below that the content draws first comes first (reading order follows
            // the content, then the position).
            var doc = Load(MakePdf((72, 500, "Second paragraph"), (72, 720, "Hello"), (110, 720, "World")));
            string text = doc.Pages[0].GetText(true);
            Assert.Equal("Second paragraph\r\nHello World", text);
            Assert.Equal(text, doc.GetText(true));
        }

        [Fact]
        public void HitTestAndFragmentFollowTheMapOrder()
        {
            var doc = Load(MakePdf((72, 720, "First line here"), (72, 600, "Another line")));
            ITextMap map = doc.Pages[0].GetTextMap(72f, 72f, true);
            // On the first baseline (72 pt from the top), right of the end of the line: a trailing
            // position on its last character.
            var end = map.HitTest(400, 792 - 720);
            Assert.False(end.IsInside);
            Assert.Equal(0, end.Pos.LineIndex);
            Assert.Equal("First line here".Length - 1, end.Pos.CharIndex);
            Assert.True(end.Pos.IsTrailing);
            // On the second baseline, in the right half of the 'A' of "Another" (72 to 80 pt).
            var inside = map.HitTest(77, 792 - 600);
            Assert.True(inside.IsInside);
            Assert.Equal(1, inside.Pos.LineIndex);
            Assert.Equal(0, inside.Pos.CharIndex);
            Assert.True(inside.Pos.IsTrailing);
            // Given in either order, the fragment runs from the end of the first line to the
            // trailing edge of the 'A', both ends inclusive: nothing is left of the first line.
            map.GetFragment(inside.Pos, end.Pos, out TextMapFragment fragment, out string between);
            Assert.Single(fragment);
            Assert.Equal("An", between);
        }

        [Fact]
        public void FragmentRunningToTheLineEndEndsAtTheLastCharacter()
        {
            var doc = Load(MakePdf((72, 720, "First line here"), (72, 600, "Another line")));
            ITextMap map = doc.Pages[0].GetTextMap(72f, 72f, true);
            // From the first character to the trailing edge of the last one on one line, and the
            // whole map, whose end is past the last line: no piece runs past its line's end.
            var first = new MapPos { LineIndex = 0, CharIndex = 0 };
            var last = new MapPos { LineIndex = 0, CharIndex = map[0].Count - 1, IsTrailing = true };
            map.GetFragment(first, last, out TextMapFragment line, out string text);
            Assert.Equal("First line here", text);
            Assert.Equal(map[0].Count, Assert.Single(line).Length);
            map.GetFragment(out TextMapFragment all, out _);
            Assert.Equal(map[1].Count, all[all.Count - 1].Length);
        }
    }
}
