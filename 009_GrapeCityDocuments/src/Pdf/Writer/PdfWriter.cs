using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Writes PDF syntax where the caller numbers the objects itself (an FDF file, the operands
    /// of content operators): indirect objects by number, dictionary entries opened and closed
    /// around nested values, operators.
    /// </summary>
    public class PdfWriter : PdfStreamWriterBase
    {
        public PdfWriter(EldeRaDocument doc, Stream stream) : base(doc, stream)
        {
        }

        /// <summary>Writes "N 0 obj".</summary>
        public void BeginIndirect(int objNumber)
        {
            WriteLongValue(objNumber);
            WriteLongValue(0);
            WriteKeyword("obj");
            WriteLF();
        }

        /// <summary>Writes "endobj".</summary>
        public void EndIndirect()
        {
            WriteLF();
            WriteKeyword("endobj");
            WriteLF();
        }

        /// <summary>Opens an entry whose value (a dictionary) follows.</summary>
        public void BeginDictEntry(PdfName key)
        {
            WriteName(key);
            BeginDict();
        }

        public void EndDictEntry() => EndDict();

        /// <summary>A text entry as a string (text with rich-text markup is a string as well).</summary>
        public void AddDictEntryRichString(PdfName key, string value)
        {
            if (value == null)
                return;
            WriteName(key);
            WriteString(PdfString.FromString(value));
        }
    }
}
