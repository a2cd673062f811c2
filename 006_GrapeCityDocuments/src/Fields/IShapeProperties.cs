/*
 * ContentKind2 lists four content categories starting at Unknown = 0; IShapeProperties gives a
 * shape's identity and alternative text, a Hidden flag, click and hover hyperlinks each paired
 * with a Has flag, and a settable Placement.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal enum ContentKind2
    {
        Unknown,
        Text,
        Picture,
        Table,
    }

    internal interface IShapeProperties
    {
        uint ID { get; set; }

        string Name { get; set; }

        string Title { get; set; }

        string AlternativeText { get; set; }

        /// <summary>
        /// Indicates whether the shape should be displayed or not.
        /// </summary>
        bool Hidden { get; set; }

        HyperlinkOnAction HyperlinkOnClick { get; }

        bool HasClickAction { get; }

        HyperlinkOnAction HyperlinkOnHover { get; }

        bool HasHoverAction { get; }

        ClonedElement Placement { get; set; }
    }
}
