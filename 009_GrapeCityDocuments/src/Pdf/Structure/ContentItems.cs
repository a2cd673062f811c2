using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>A content item of a structure element (an entry of its K that is not an element).</summary>
    public abstract class ContentItemBase : StructTreeItem
    {
        /// <summary>Gets or sets the page of the content; null for the element's default page.</summary>
        public Page Page { get; set; }

        /// <summary>The page the content is on: its own, else the default page of its element or of the nearest ancestor that has one.</summary>
        internal Page EffectivePage
        {
            get
            {
                if (Page != null)
                    return Page;
                for (var se = OwnerElement; se != null; se = se.Parent)
                {
                    var page = se.DefaultPage;
                    if (page != null)
                        return page;
                }
                return null;
            }
        }

        /// <summary>The K entry for the item, for an element whose default page is the one given.</summary>
        internal abstract IPdfObject ToPdfObject(Page defaultPage);

        /// <summary>The item is written as its K entry for the element that holds it.</summary>
        public override IPdfObject PdfObject
        {
            get => ToPdfObject(OwnerElement?.DefaultPage);
            internal set => SetPdfObject(value);
        }

        /// <summary>Takes the item's values from a K entry.</summary>
        private protected abstract void SetPdfObject(IPdfObject value);

        internal override bool Empty => false;
    }

    /// <summary>
    /// A link to a marked-content sequence of a page by its MCID (an integer in K, or a marked
    /// content reference dictionary, MCR, for a page other than the element's).
    /// </summary>
    public class McidContentItemLink : ContentItemBase
    {
        internal static readonly PdfName s_MCR = StructTreeItem.s_MCR;
        internal static new readonly PdfName s_Pg = StructTreeItem.s_Pg;

        /// <summary>Initializes a link to the sequence with this MCID on the element's page.</summary>
        public McidContentItemLink(int mcid)
        {
            Mcid = mcid;
        }

        /// <summary>Initializes a link to the sequence with this MCID on a page.</summary>
        public McidContentItemLink(int mcid, Page page) : this(mcid)
        {
            Page = page;
        }

        /// <summary>Gets the marked-content identifier.</summary>
        public int Mcid { get; private set; }

        internal override IPdfObject ToPdfObject(Page defaultPage)
        {
            if (Page == null || ReferenceEquals(Page, defaultPage))
                return new PdfNumber(Mcid);
            var d = new PdfDict();
            d.Set(PdfName.Std.Type, s_MCR);
            // A page is written by reference only; a page dictionary that is not an indirect
            // object is left out rather than copied.
            if (Page.PdfObject is IPdfObject pg && pg.Indirect)
                d.Set(s_Pg, Page);
            d.Set(PdfName.Std.MCID, new PdfNumber(Mcid));
            return d;
        }

        private protected override void SetPdfObject(IPdfObject value)
        {
            var v = value.Resolve();
            if (v is IPdfNumber n)
                Mcid = n.AsInt();
            else if (v is IPdfDict d && d.TryGetInt(PdfName.Std.MCID, out var mcid))
                Mcid = mcid;
        }

        private protected override Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new McidContentItemLink(Mcid);

        private protected override void MergeInto(Wrappers.PdfWrapperBase source, MergeDocumentsData data)
        {
            var src = (McidContentItemLink)source;
            Mcid = src.Mcid;
            Page = src.Page != null && data.TryGetMapped(src.Page, out var page) ? page as Page : null;
        }
    }

    /// <summary>
    /// A content item the tree keeps as it was read: an object reference (OBJR, e.g. to an
    /// annotation) or a marked-content reference to a content stream other than the page's.
    /// </summary>
    public class ObjectContentItemLink : ContentItemBase
    {
        private IPdfDict m_Dict;

        internal ObjectContentItemLink(IPdfDict dict)
        {
            m_Dict = dict;
        }

        /// <summary>Gets the object the item refers to (the Obj entry of an OBJR); null when there is none.</summary>
        public IPdfObject Object => m_Dict.Dict.TryGetValue(s_Obj, out var obj) ? obj : null;

        internal override IPdfObject ToPdfObject(Page defaultPage) => m_Dict;

        private protected override void SetPdfObject(IPdfObject value)
        {
            if (value.Resolve() is IPdfDict d)
                m_Dict = d;
        }

        private protected override Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new ObjectContentItemLink(new PdfDict());

        private protected override void MergeInto(Wrappers.PdfWrapperBase source, MergeDocumentsData data)
        {
            m_Dict = (IPdfDict)((ObjectContentItemLink)source).m_Dict.CloneForMerge(data);
        }
    }
}
