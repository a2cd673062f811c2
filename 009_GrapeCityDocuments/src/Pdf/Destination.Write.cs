#nullable enable
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    // What a save asks of a destination.
    public abstract partial class Destination
    {
        /// <summary>
        /// Before a linearized save, where pages are written in order: the target page (given by
        /// index, or by a reference not yet read) is put in the array as the page itself.
        /// </summary>
        internal void PrepareRefPageToWrite(EldeRaDocument? doc)
        {
            if (m_Array.Count() < 2)
                return;
            var page = PageIndex is int i && doc != null && i >= 0 && i < doc.Pages.Count ? doc.Pages[i] : Page;
            if (page == null || ReferenceEquals(m_Array.GetItem(0), page))
                return;
            m_Array.Array[0] = page;
            m_Array.Changed = true;
        }
    }
}
