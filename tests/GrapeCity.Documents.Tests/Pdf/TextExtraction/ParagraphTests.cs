using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.TextExtraction
{
    /// <summary>
    /// Paragraphs of job 013's GetText: lines of a paragraph are joined with a space, and a larger
    /// gap between lines (before and after a bold heading) starts a new paragraph (a line break).
    /// </summary>
    public class ParagraphTests
    {
        // A Letter page: a paragraph of four lines (Times-Roman 11 pt, 12.6 pt apart), a gap, a
        // heading in Helvetica-Bold 13 pt, then another paragraph of four lines.
        private static byte[] MakePdf()
        {
            var content = new StringBuilder();
            float y = 720;
            for (int i = 1; i <= 4; i++, y -= 12.6f)
                content.Append($"BT /F1 11 Tf 72 {y} Td (first paragraph line {i}) Tj ET\n");
            y -= 14;
            content.Append($"BT /F2 13 Tf 72 {y} Td (1. Services) Tj ET\n");
            y -= 17.3f;
            for (int i = 1; i <= 4; i++, y -= 12.6f)
                content.Append($"BT /F1 11 Tf 72 {y} Td (second paragraph line {i}) Tj ET\n");
            string stream = content.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Times-Roman /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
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

        [Fact]
        public void HeadingBetweenGapsStandsOnItsOwnLine()
        {
            var doc = new EldeRaDocument();
            doc.Load(new MemoryStream(MakePdf()));
            Assert.Equal(
                "first paragraph line 1 first paragraph line 2 first paragraph line 3 first paragraph line 4\r\n" +
                "1. Services\r\n" +
                "second paragraph line 1 second paragraph line 2 second paragraph line 3 second paragraph line 4",
                doc.Pages[0].GetText(true));
        }
    }
}
