using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// An owner of structure tree items (the structure tree root, a structure element): the
    /// object the items' parent entries (P) refer to, in a document.
    /// </summary>
    internal interface IStructItemsHost : IPdfObject
    {
        EldeRaDocument Doc { get; }
    }

    /// <summary>
    /// An item of the logical structure tree (an entry of a K array): a structure element, or a
    /// content item that links an element to marked content or to an object.
    /// </summary>
    public abstract class StructTreeItem : PdfWrapperBase
    {
        /// <summary>The names of the entries of structure elements and content items.</summary>
        internal static readonly PdfName s_Pg = PdfName.GetOrCreate("Pg");
        internal static readonly PdfName s_MCR = PdfName.GetOrCreate("MCR");
        internal static readonly PdfName s_OBJR = PdfName.GetOrCreate("OBJR");
        internal static readonly PdfName s_Obj = PdfName.GetOrCreate("Obj");
        internal static readonly PdfName s_StructElem = PdfName.GetOrCreate("StructElem");
        internal static readonly PdfName s_StructParents = PdfName.GetOrCreate("StructParents");
        internal static readonly PdfName s_ParentTreeNextKey = PdfName.GetOrCreate("ParentTreeNextKey");

        /// <summary>The collection that holds the item; null while it is in none.</summary>
        internal StructTreeItemCollection Owner { get; set; }

        /// <summary>The element whose K holds the item; null for a top item (held by the root) or a free one.</summary>
        internal StructElement OwnerElement => Owner?.Host as StructElement;

        /// <summary>The document of the tree the item is in; null while it is in none.</summary>
        internal EldeRaDocument TreeDoc => Owner?.Host?.Doc;

        /// <summary>
        /// Links the items below this one to their owners (after the item was read or put in a
        /// tree); only elements have items below them.
        /// </summary>
        internal void UpdateParentChild() => (this as StructElement)?.LinkItems();

        /// <summary>
        /// Takes the page with this object number as the default page when the item has none;
        /// only elements have a default page (content items take their element's).
        /// </summary>
        internal void EnsureDefaultPage(int pageObjID) => (this as StructElement)?.AdoptDefaultPage(pageObjID);

        /// <summary>
        /// Writes the state the item keeps outside its dictionary before the document is saved;
        /// content items are written whole from their values, elements write theirs here.
        /// </summary>
        internal void SaveTag() => (this as StructElement)?.SaveElement();
    }
}
