namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The style a shape takes from the document's theme (its line, fill, effect and font
    /// references, wps:style), kept as it was read so that it is written back unchanged.
    /// </summary>
    internal sealed class ShapeStyle
    {
        internal ShapeStyle(ClonedElement element)
        {
            Element = element;
        }

        /// <summary>Gets the kept style element.</summary>
        internal ClonedElement Element { get; }
    }
}
