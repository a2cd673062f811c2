using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// Provides access to the attributes of content items possessed by the structure element.
    /// <para/>Wraps the values of the 'A' key in the dictionary of the structure element.
    /// </summary>
    public class Attr : PdfDictWrapper
    {
        internal Attr(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Attr class.
        /// </summary>
        public Attr() : this(new PdfDict())
        {
        }

        /// <summary>
        /// Has the (doc, dict) shape that AttrCollection.Create expects for its item factory.
        /// </summary>
        internal static Attr FromDict(EldeRaDocument doc, IPdfDict dict)
        {
            return new Attr(dict);
        }

        /// <summary>
        /// The merge target is created with no dictionary.
        /// </summary>
        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new Attr(null);
        }
    }
}
