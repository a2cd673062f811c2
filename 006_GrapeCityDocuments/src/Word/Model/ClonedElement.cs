using DocumentFormat.OpenXml;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// An element of the package that the model keeps as it was read, to write it back unchanged.
    /// Each copy handed out is a deep clone, so the kept element is never shared.
    /// </summary>
    internal sealed class ClonedElement
    {
        internal ClonedElement(OpenXmlElement element)
        {
            Element = element;
        }

        /// <summary>Gets the kept element.</summary>
        internal OpenXmlElement Element { get; }

        /// <summary>Returns a deep copy of the kept element.</summary>
        internal ClonedElement Clone() => new ClonedElement(Element.CloneNode(true));
    }
}
