using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf
{
    // The catalog of the document.
    public partial class EldeRaDocument
    {
        /// <summary>The document catalog (the Root of the file).</summary>
        internal DocumentCatalog Catalog;
    }
}
