using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A content stream of a page (what its graphics drew). Writers that order objects by page
    /// (linearized saving, merging) tell it apart from the page's other objects.
    /// </summary>
    public sealed class PageContentStream : StreamPdfObject
    {
        /// <summary>A content stream holding the given data (read from its start).</summary>
        public PageContentStream(Stream stream)
            : base(stream)
        {
        }
    }
}
