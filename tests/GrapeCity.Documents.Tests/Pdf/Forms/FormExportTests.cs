/*
 * Builds small PDF files in memory, loads them into an EldeRaDocument, and checks the XML that
 * ExportFormDataToXML writes. The XML holds one element per field, in Fields order, with names
 * made valid for XML. It holds values for text, check box, radio and multi-choice fields. A second
 * test loads the same bytes twice and checks that the fields are not listed twice.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    /// <summary>Job 005: a form read from a file, its fields exported as XML.</summary>
    public class FormExportTests
    {
        /// <summary>A PDF file of the objects given (numbered from 1), with its cross-reference table.</summary>
        static byte[] Pdf(params string[] objects)
        {
            var sb = new StringBuilder("%PDF-1.7\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Offsets are counted in chars. The text is ASCII, so they equal the byte offsets
                // the table needs.
                offsets.Add(sb.Length);
                sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = sb.Length;
            // Entry 0 is the head of the free list, with generation 65535. Each entry line is
            // exactly 20 bytes long, counting the space before the newline.
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
                sb.Append($"{o:D10} 00000 n \n");
            // startxref gives the offset of the xref keyword, which was recorded before the table
            // was appended.
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        [Fact]
        public void FieldsOfALoadedFormAreExportedAsXml()
        {
            // Object 7 is a radio group that is not an annotation itself; its kids, 8 and 9, are
            // the widgets on the page. Objects 4, 5, 6 and 10 are fields that are also their own
            // widgets. 49152 sets 1 << 14 and 1 << 15 in Ff. 2097152 is 1 << 21, and under it
            // Interests holds an array of values.
            var pdf = Pdf(
                "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R 5 0 R 6 0 R 7 0 R 10 0 R] >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R 5 0 R 6 0 R 8 0 R 9 0 R 10 0 R] >>",
                "<< /Type /Annot /Subtype /Widget /FT /Tx /T (Full Name) /V (Jane Smith) /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /Type /Annot /Subtype /Widget /FT /Tx /T (Email) /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /Type /Annot /Subtype /Widget /FT /Btn /T (Terms) /V /Off /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /FT /Btn /Ff 49152 /T (ContactBy) /V /Phone /Kids [8 0 R 9 0 R] >>",
                "<< /Type /Annot /Subtype /Widget /Parent 7 0 R /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /Type /Annot /Subtype /Widget /Parent 7 0 R /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /Type /Annot /Subtype /Widget /FT /Ch /T (Interests) /V [(Music) (Travel)] /Opt [(Sports) (Music) (Travel)] /Ff 2097152 /Rect [0 0 10 10] /P 3 0 R >>");

            var doc = new EldeRaDocument();
            doc.Load(new MemoryStream(pdf));
            var output = new MemoryStream();
            doc.ExportFormDataToXML(output);

            var root = XDocument.Load(new MemoryStream(output.ToArray())).Root;
            Assert.Equal("fields", root.Name.LocalName);
            var fields = root.Elements().ToList();
            // A name that is no XML name is written without its space, with the name kept in xfdf:original.
            Assert.Equal(new[] { "FullName", "Email", "Terms", "ContactBy", "Interests" }, fields.Select(f => f.Name.LocalName));
            Assert.Equal("Full Name", (string)fields[0].Attribute(XName.Get("original", "http://ns.adobe.com/xfdf-transition/")));
            Assert.Equal("Jane Smith", fields[0].Value);
            // Email has no V, so its element is empty.
            Assert.Equal("", fields[1].Value);
            Assert.Equal("Off", fields[2].Value);
            Assert.Equal("Phone", fields[3].Value);
            // The two chosen values come out as separate value child elements.
            Assert.Equal(new[] { "Music", "Travel" }, fields[4].Elements("value").Select(v => v.Value));
        }

        [Fact]
        public void ASecondLoadIntoTheSameDocumentKeepsTheFields()
        {
            var pdf = Pdf(
                "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R 5 0 R] >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R 5 0 R] >>",
                "<< /Type /Annot /Subtype /Widget /FT /Tx /T (Name) /V (Jane) /Rect [0 0 10 10] /P 3 0 R >>",
                "<< /Type /Annot /Subtype /Widget /FT /Tx /T (Email) /Rect [0 0 10 10] /P 3 0 R >>");

            var doc = new EldeRaDocument();
            doc.Load(new MemoryStream(pdf));
            // The second Load reads the same bytes again. The export must still list Name and
            // Email once each.
            doc.Load(new MemoryStream(pdf));
            var output = new MemoryStream();
            doc.ExportFormDataToXML(output);

            var root = XDocument.Load(new MemoryStream(output.ToArray())).Root;
            Assert.Equal(new[] { "Name", "Email" }, root.Elements().Select(f => f.Name.LocalName));
        }
    }
}
