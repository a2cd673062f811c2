/*
 * Wraps a PDF array of file specifications as a typed collection, building each element with
 * FileSpecification.Create through the shared PdfCollection factory. Merging starts from a new,
 * empty AssociatedFiles.
 */
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System.Runtime.CompilerServices;


namespace GrapeCity.Documents.Pdf
{
    public class AssociatedFiles : PdfCollection<FileSpecification>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static AssociatedFiles CreateFromObject(EldeRaDocument doc, IPdfObject array, bool canCreate)
        {
            return PdfCollection<FileSpecification>.Create<AssociatedFiles, FileSpecification, IPdfObject>(doc, array, canCreate, false, false, FileSpecification.Create);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static AssociatedFiles CreateFromDict(EldeRaDocument doc, IPdfDict dict, PdfName name, bool canCreate)
        {
            // Looks up the value stored under name in dict and passes it to CreateFromObject, so
            // both entry points build items the same way.
            return PdfCollection<FileSpecification>.Create<AssociatedFiles>(doc, dict, name, canCreate, CreateFromObject);
        }

        private protected override PdfCollection<FileSpecification> CreateForMerge(MergeDocumentsData data)
        {
            return new AssociatedFiles();
        }
    }
}
