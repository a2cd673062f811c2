using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// A revision collection of attribute objects of a structure element.
    /// </summary>
    public class AttrRevisionCollection : RevisionItemCollection<AttrRevision>
    {
        /// <summary>
        /// Entries that are not dictionaries map to null. The single-argument call binds to the
        /// public constructor, so items read here get revision 0, not a null number object.
        /// </summary>
        static AttrRevision Create(IPdfObject obj)
        {
            if (obj is IPdfDict dict)
                return new AttrRevision(new Attr(dict));
            return null;
        }

        internal static AttrRevisionCollection FromDict(EldeRaDocument doc, IPdfDict dict, PdfName key)
        {
            return CreateMaybe<AttrRevisionCollection>(doc, dict, key,
                Create);
        }

        internal AttrRevisionCollection CloneForMerge(MergeDocumentsData data)
        {
            return base.CloneForMerge<AttrRevisionCollection>(data);
        }

        /// <summary>
        /// Creates a new item and add to the end of the current collection.
        /// </summary>
        /// <returns>The new item.</returns>
        public AttrRevision Add()
        {
            // The new item wraps a fresh, empty attribute dictionary at revision 0.
            var res = new AttrRevision(new Attr());
            Add(res);
            return res;
        }

        /// <summary>
        /// Creates a new item and add to the end of the current collection.
        /// </summary>
        /// <param name="attr">The attribute object that provides the attributes.</param>
        /// <returns>The new item.</returns>
        public AttrRevision Add(Attr attr)
        {
            // attr is stored as given, including null.
            var res = new AttrRevision(attr);
            Add(res);
            return res;
        }
    }
}
