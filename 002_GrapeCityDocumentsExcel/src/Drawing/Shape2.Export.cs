namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The boxes a shape has on an exported page (PdfExporter): the drawing list's entry records
    /// them on the shape when the page's drawings are laid out, and the exporter moves them when it
    /// draws a group's members relative to the group.
    /// </summary>
    internal abstract partial class Shape2
    {
        /// <summary>The box the shape is drawn at, in page units.</summary>
        internal RectD DrawnBox;

        /// <summary>The box the shape is placed by (its outermost group's box for a group member).</summary>
        internal RectD PlacementBox;
    }
}
