using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// A redaction annotation (Redact, PDF 1.7, 12.5.6.23): marks content of a page to be removed
    /// by <see cref="EldeRaDocument.Redact(RedactAnnotation, RedactOptions)"/>.
    /// </summary>
    public class RedactAnnotation : MarkupAnnotation
    {
        internal static readonly PdfName s_Redact = PdfName.GetOrCreate("Redact");

        internal RedactAnnotation(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>Initializes a new redaction annotation.</summary>
        public RedactAnnotation() : base(s_Redact)
        {
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new RedactAnnotation((IPdfDict)null);
    }

    /// <summary>Options of the redaction of the content marked by redaction annotations.</summary>
    public class RedactOptions
    {
        /// <summary>The options used when none are given.</summary>
        internal static readonly RedactOptions a = new RedactOptions();
    }
}
