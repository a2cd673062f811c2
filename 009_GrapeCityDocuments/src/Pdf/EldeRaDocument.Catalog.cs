using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf
{
    // The catalog of the document (the first commit uses it as Catalog and declares it nowhere).
    public partial class EldeRaDocument
    {
        /// <summary>The document catalog (the Root of the file).</summary>
        internal DocumentCatalog Catalog;
    }
}
