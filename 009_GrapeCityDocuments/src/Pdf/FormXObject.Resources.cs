using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class FormXObject
    {
        /// <summary>Gets the resources of the form (its Resources entry); null when it has none.</summary>
        internal PageResources Resources => PdfObjectHelper.Get<PageResources, IPdfDict>(m_PdfObject, PdfName.Std.Resources, m_Doc, PageResources.Wrap);

        /// <summary>Gets the resources the content of the form is run with (see <see cref="Resources"/>).</summary>
        internal PageResources InternalResources => Resources;
    }
}
