namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        private EldeRaDocument m_Doc;

        /// <summary>Gets the document of the page; null for a page that is in none.</summary>
        public EldeRaDocument Doc
        {
            get => m_Doc;
            internal set => m_Doc = value;
        }

        /// <summary>
        /// Turns a vertical coordinate between PDF space (from the bottom of the page, up) and page
        /// space (from the top, down); the same formula works both ways.
        /// </summary>
        internal float ConvertVerticalCoord(float y)
        {
            var box = MediaBox;
            return box.Y + box.Height - y;
        }
    }
}
