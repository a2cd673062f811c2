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

        /// <summary>Called when the page leaves its collection: it no longer belongs to the document.</summary>
        internal void OnRemove()
        {
            m_Doc = null;
        }
    }
}
