using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// A revision collection of attribute classes of a structure element.
    /// </summary>
    public class AttrClsRevisionCollection : RevisionItemCollection<AttrClsRevision>
    {
        /// <summary>
        /// Entries that are not names map to null. Items read here carry a null revision number
        /// object.
        /// </summary>
        static AttrClsRevision Create(IPdfObject obj)
        {
            if (obj is IPdfName name)
                return new AttrClsRevision(name, null);
            return null;
        }

        internal static AttrClsRevisionCollection FromDict(EldeRaDocument doc, IPdfDict dict, PdfName key)
        {
            return CreateMaybe<AttrClsRevisionCollection>(doc, dict, key,
                Create);
        }

        internal AttrClsRevisionCollection CloneForMerge(MergeDocumentsData data)
        {
            return base.CloneForMerge<AttrClsRevisionCollection>(data);
        }

        /// <summary>
        /// Creates a new item and add to the end of the current collection.
        /// </summary>
        /// <param name="attrCls">The name of an attribute class.</param>
        /// <returns>The new item.</returns>
        public AttrClsRevision Add(string attrCls)
        {
            // The new item gets revision 0, the constructor default.
            var res = new AttrClsRevision(attrCls);
            Add(res);
            return res;
        }
    }
}
