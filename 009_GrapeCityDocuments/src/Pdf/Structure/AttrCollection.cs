/*
 * Builds the list of attribute objects under a structure element key: FromDict reads the entry at
 * key through Create, which wraps each dictionary item with Attr.FromDict. A merge starts from a
 * new, empty collection.
 */
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// A collection of <see cref="Attr"/>s.
    /// </summary>
    public class AttrCollection : PdfCollection<Attr>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static AttrCollection Create(EldeRaDocument doc, IPdfObject obj, bool forImport)
        {
            return PdfCollection<Attr>.Create<AttrCollection, Attr, IPdfDict>(doc, obj, forImport, false, false,
                Structure.Attr.FromDict
                );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static AttrCollection FromDict(EldeRaDocument doc, IPdfDict dict, PdfName key)
        {
            return PdfCollection<Attr>.Create<AttrCollection>(doc, dict, key, true, Create);
        }

        private protected override PdfCollection<Attr> CreateForMerge(MergeDocumentsData data)
        {
            return new AttrCollection();
        }
    }
}
