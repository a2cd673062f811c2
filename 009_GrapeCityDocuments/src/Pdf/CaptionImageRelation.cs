namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Where the image of a signature appearance stands relative to its caption.
    /// </summary>
    public enum CaptionImageRelation
    {
        /// <summary>The image fills the appearance and the caption is drawn over it.</summary>
        ImageBehindCaption,
        /// <summary>The image stands above the caption.</summary>
        ImageAboveCaption,
        /// <summary>The image stands below the caption.</summary>
        ImageBelowCaption,
        /// <summary>The image stands left of the caption.</summary>
        ImageLeftOfCaption,
        /// <summary>The image stands right of the caption.</summary>
        ImageRightOfCaption,
    }
}
