namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Specifies line breaking algorithm which should be used when breaking text.
    /// </summary>
    public enum LineBreakingRules
    {
        /// <summary>
        /// Use Unicode Standard Annex #14 Line Breaking Algorithm as described in Unicode Standard.
        /// </summary>
        Unicode,
        /// <summary>
        /// Use the Unicode algorithm with simplified rules (no dictionary based word breaking, no tailoring).
        /// </summary>
        Simplified,
    }
}
