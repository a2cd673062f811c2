using Image = GrapeCity.Documents.Drawing.Image;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// An item of a printed page's drawing list: a box (h) outlined eo wide in its colour (j), with a
    /// marker at its left or right side (go: OutsideLeft, OutsideRight): the image gr when there is
    /// one, else a drawn figure.
    /// </summary>
    internal class AxisMarkerShape : RichTextNode
    {
        /// <summary>The width of the outline.</summary>
        public double eo;

        /// <summary>The side the marker stands at.</summary>
        public AnchorPosition go;

        /// <summary>The marker's image, or null for the drawn figure.</summary>
        public Image gr;
    }
}
