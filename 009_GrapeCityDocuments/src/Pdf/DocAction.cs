#nullable enable

using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// What a document can do when it opens or a link is followed: an action (a dictionary with
    /// an action type) or a destination (a place in the document: an explicit array, or the name
    /// of a named destination).
    /// </summary>
    public abstract partial class DocAction : PdfWrapperBase, IPdfObject
    {
        /// <summary>State bits of the action or destination; the subclasses give them their meaning.</summary>
        private protected int m_PdfFlags;

        /// <summary>Writes the action or destination; destinations first bring their coordinates to PDF space.</summary>
        internal new virtual void Write(PdfStreamWriterBase writer) => base.Write(writer);

        void IPdfObject.Write(PdfStreamWriterBase w) => Write(w);
    }
}
