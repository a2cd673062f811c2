#nullable enable

using GrapeCity.Documents.Pdf.Structure;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A place in a document that a link or an outline goes to: a page (by index or object) or a
    /// structure element.
    /// </summary>
    public interface IDestination
    {
        /// <summary>Gets the index of the target page when the destination gives it as a number.</summary>
        int? PageIndex { get; }

        /// <summary>Gets the target page when the destination refers to the page object.</summary>
        Page? Page { get; }

        /// <summary>Gets the target structure element when the destination refers to one.</summary>
        StructElement? StructElement { get; }
    }
}
