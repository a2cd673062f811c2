namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// How an annotation relates to the one it refers to (the RT entry of a markup annotation,
    /// PDF 32000-1 table 170): a reply (R, the default) or a member of a group (Group).
    /// </summary>
    public enum AnnotationReferenceType
    {
        /// <summary>The annotation is a reply to the one in IRT (name R).</summary>
        Reply,
        /// <summary>The annotation is grouped with the one in IRT (name Group).</summary>
        Group,
    }

    /// <summary>
    /// The ending of a line or polyline annotation (the LE entry, PDF 32000-1 table 176); the
    /// member names are the PDF names.
    /// </summary>
    public enum LineEndingStyle
    {
        /// <summary>No line ending.</summary>
        None,
        /// <summary>A square filled with the interior color.</summary>
        Square,
        /// <summary>A circle filled with the interior color.</summary>
        Circle,
        /// <summary>A diamond filled with the interior color.</summary>
        Diamond,
        /// <summary>Two short lines meeting in an acute angle to form an open arrowhead.</summary>
        OpenArrow,
        /// <summary>Two short lines meeting in an acute angle, closed by a third and filled.</summary>
        ClosedArrow,
        /// <summary>A short line at the endpoint, perpendicular to the line itself.</summary>
        Butt,
        /// <summary>An open arrowhead pointing the other way.</summary>
        ROpenArrow,
        /// <summary>A closed arrowhead pointing the other way.</summary>
        RClosedArrow,
        /// <summary>A short line at the endpoint, 30 degrees clockwise from perpendicular.</summary>
        Slash,
    }
}
