using System;

namespace GrapeCity.Documents.Pdf.Recognition.Core
{
    /// <summary>
    /// What the layout analysis of a page found out about an image drawn on it.
    /// </summary>
    [Flags]
    public enum ImageFlags
    {
        /// <summary>Nothing.</summary>
        None = 0,
        /// <summary>Text is drawn over the image, so it is a background rather than a table ruling or a figure of its own.</summary>
        IntersectsWithText = 1,
    }
}
