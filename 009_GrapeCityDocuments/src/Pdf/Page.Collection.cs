using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        private PageCollection m_Owner;

        /// <summary>
        /// Gets or sets the collection of pages the page is in; the page takes the collection's
        /// document with it.
        /// </summary>
        internal PageCollection Owner
        {
            get => m_Owner;
            set
            {
                m_Owner = value;
                m_Doc = value?.Doc;
            }
        }

        /// <summary>
        /// Gets the resources of the page or, when it has none, of the nearest node above it; from
        /// is the node they are inherited from, null when they are on the page itself.
        /// </summary>
        internal PageResources GetInheritedResources(out IPdfDict from)
        {
            from = null;
            IPdfDict dict = m_PdfObject;
            for (int depth = 0; dict != null && depth < 64; depth++)
            {
                if (dict.ContainsKey(PdfName.Std.Resources))
                {
                    var res = GrapeCity.Documents.Fonts.PdfObjectHelper.Get<PageResources, IPdfDict>(dict, PdfName.Std.Resources, m_Doc, PageResources.Wrap);
                    if (res != null)
                    {
                        from = depth == 0 ? null : dict;
                        return res;
                    }
                }
                var parent = dict.Get<IPdfDict>(PdfName.Std.Parent, true);
                if (parent == null && depth == 0)
                    parent = ParentNode?.Resolve() as IPdfDict;
                dict = parent;
            }
            return null;
        }

        /// <summary>Gets the resources the content of the page runs with (its own or inherited ones); null when it has none.</summary>
        internal PageResources InternalResources => GetInheritedResources(out _);

        /// <summary>Called when the page leaves its collection: it no longer belongs to the document.</summary>
        internal void OnRemove()
        {
            m_Doc = null;
        }
    }
}
