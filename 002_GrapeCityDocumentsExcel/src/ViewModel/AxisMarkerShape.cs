using Image = GrapeCity.Documents.Drawing.Image;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// An item of a printed page's drawing list: a box (h) outlined OutlineWidth wide in its colour (j), with a
    /// marker at its left or right side (Side: OutsideLeft, OutsideRight): the image MarkerImage when there is
    /// one, else a drawn figure.
    /// </summary>
    internal class AxisMarkerShape : RichTextNode
    {
        /// <summary>The width of the outline.</summary>
        public double OutlineWidth;

        /// <summary>The side the marker stands at.</summary>
        public AnchorPosition Side;

        /// <summary>The marker's image, or null for the drawn figure.</summary>
        public Image MarkerImage;
    }
}
