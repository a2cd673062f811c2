namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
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
